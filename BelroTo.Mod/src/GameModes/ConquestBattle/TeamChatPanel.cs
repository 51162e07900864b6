using BelroTo.Mod.GameModes.ConquestBattle;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    /// <summary>
    /// Message Panel
    /// </summary>
    internal class TeamChatPanel : AbstractChatPanel
    {
        /// <summary>
        /// Panel name
        /// </summary>
        public const string Name = "TeamChatPanel";

        /// <summary>
        /// Panel name
        /// </summary>
        protected override string PanelName => Name;

        /// <summary>
        /// Send button name
        /// </summary>
        protected override string ChatName() => "Say to team";

        /// <summary>
        /// Send message to team
        /// </summary>
        protected override void SendMessage()
        {
            // Same request as the squad panel but tagged as team chat, so the server routes it to
            // the whole team rather than the squad.
            ConquestBattleNetworkMessages.ConquestChatMessage.SendToServer(_message.Value, ChatType.Team);
        }
    }
}
