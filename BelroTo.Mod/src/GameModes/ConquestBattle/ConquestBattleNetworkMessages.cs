/*
 * Sets up the conquest battle's network message handling. The constructor creates one instance of
 * each sync, event, squad, fortifying and team-leader helper and keeps it in a private field. It
 * also creates two nested message actions and publishes them through static properties. The error
 * action carries a text that a client shows with Game.Message. The chat action carries a text and
 * a chat type that the server relays to other clients. The static properties stay null until an
 * instance is constructed, and each new instance replaces them.
 */
namespace BelroTo.Mod.GameModes.ConquestBattle
{
    #region

    using System;
    using Sdk.Internals;
    using Sdk.Internals.Network;

    #endregion

    internal class ConquestBattleNetworkMessages
    {
        #region Fields

        private readonly ConquestBattleNetworkSquads _conquestBattleNetworkSquads;
        private readonly ConquestBattleNetworkAiSync _networkAiSync;
        private readonly ConquestBattleNetworkBattleEvents _networkBattleEvents;
        private readonly ConquestBattleNetworkPlayerInitialization _networkPlayerInitialization;
        private readonly ConquestBattleNetworkPlayerSync _networkPlayerSync;
        private readonly ConquestBattleNetworkTeamSync _networkTeamSync;
        private readonly ConquestBattleNetworkUnitSync _networkUnitSync;

        private readonly ConquestBattleNetworkFortifying _battleNetworkFortifying;
        private readonly ConquestBattleNetworkTeamLeader _battleNetworkTeamLeader;

        #endregion

        #region Constructors and Destructors

        public ConquestBattleNetworkMessages()
        {
            _networkPlayerInitialization = new ConquestBattleNetworkPlayerInitialization();
            _networkTeamSync = new ConquestBattleNetworkTeamSync();
            _networkPlayerSync = new ConquestBattleNetworkPlayerSync();
            _networkAiSync = new ConquestBattleNetworkAiSync();
            _networkUnitSync = new ConquestBattleNetworkUnitSync();
            _networkBattleEvents = new ConquestBattleNetworkBattleEvents();
            _conquestBattleNetworkSquads = new ConquestBattleNetworkSquads();
            _battleNetworkFortifying = new ConquestBattleNetworkFortifying();
            _battleNetworkTeamLeader = new ConquestBattleNetworkTeamLeader();
            // These static setters run on every construction, so callers reading
            // ConquestBattleError or ConquestChatMessage get the actions of the most recently
            // built instance.
            ConquestBattleError = new ConquestBattleErrorNetworkActon();
            ConquestChatMessage = new ConquestChatMessageNetworkActon();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The setter is private, so outside code can read and use the action but only this class's
        /// constructor can assign it.
        /// </summary>
        public static AbstractNetmsgAction ConquestBattleError { get; private set; }
        public static AbstractNetmsgAction ConquestChatMessage { get; private set; }

        #endregion

        #region Nested Types

        /// <summary>
        /// This action carries one string payload that is displayed on the receiving client.
        /// </summary>
        private class ConquestBattleErrorNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly StringNetworkElement _message;

            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "ConquestBattleErrorNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public ConquestBattleErrorNetworkActon()
            {
                // The element is built with this action as its argument, and OnMessageReceived
                // reads its Value as the text to display.
                _message = new StringNetworkElement(this);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Any connection other than Client throws a SystemException, so the text is only
                // ever shown on the client side.
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Should be Client!");
                }

                Game.Message(_message.Value);
            }
            #endregion
        }

        /// <summary>
        /// This action carries a chat text plus its chat type, and the server forwards it rather
        /// than displaying it.
        /// </summary>
        private class ConquestChatMessageNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly StringNetworkElement _message;
            private readonly EnumNetworkElement<ChatType> _chatType;

            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "ConquestChatMessage";
                }
            }

            #endregion

            #region Constructors and Destructors

            public ConquestChatMessageNetworkActon()
            {
                _message = new StringNetworkElement(this);
                // The type is sent as this file's ChatType enum and only converted to the in-game
                // chat's enum on receipt.
                _chatType = new EnumNetworkElement<ChatType>(this);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Only the server handles this action, and any other connection throws before
                // anything is relayed.
                if (connection != NetmsgConnection.Server)
                {
                    throw new SystemException("Should be Server!");
                }

                // The text goes to initialized clients, excluding the server and the sender,
                // together with sender.Id and the chat type's name. The enum is cast by numeric
                // value, so a message sent as All arrives named Global.
                var message = _message.Value;

                // All, Team and Squad share their values with the in-game chat's Global, Team and Squad.
                IngameChat.ChatMessage.SendToInitializedClientsExcludeServerAndPlayer(sender, sender.Id, message,
                    ((IngameChatModular.ChatType)_chatType.Value).ToString());
            }


            #endregion
        }

        #endregion
    }
}
