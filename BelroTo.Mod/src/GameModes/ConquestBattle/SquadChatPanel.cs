using BelroTo.Mod.GameModes.ConquestBattle;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    /// <summary>
    /// Message Panel
    /// </summary>
    internal class SquadChatPanel : AbstractChatPanel
    {
        /// <summary>
        /// Panel name
        /// </summary>
        public const string Name = "SquadChatPanel";

        /// <summary>
        /// Panel name
        /// </summary>
        protected override string PanelName => Name;

        /// <summary>
        /// Send button name
        /// </summary>
        protected override string ChatName() => "Say to squad";

        /// <summary>
        /// Send message to squad
        /// </summary>
        protected override void SendMessage()
        {
            // The message text and the squad channel are sent to the server, which decides who
            // receives it; the panel only supplies the text from the base class input.
            ConquestBattleNetworkMessages.ConquestChatMessage.SendToServer(_message.Value, ChatType.Squad);
        }
    }
}
