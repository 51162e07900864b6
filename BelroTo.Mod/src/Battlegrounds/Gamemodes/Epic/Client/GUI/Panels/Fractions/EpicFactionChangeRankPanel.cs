/*
 * Lets a manager pick a new rank for one faction member. InitialFill(playerId) stores the target
 * player, and the ChangeRank button sends the chosen rank to the master server. After that the
 * FactionManagement panel is pointed at the current player's faction, refilled and shown again.
 */
using System.Collections.Generic;
using BelroTo.Common;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Fractions
{
    internal class EpicFactionChangeRankPanel : EpicFactionPanel
    {
        #region ELEMENTS

        public const string Name = "ChangeFactionRank";
        protected override string PanelName => Name;

        #endregion

        #region FIELDS

        /// <summary>
        /// Holds the three selectable ranks. It is built once in CreateElement, with FACTION_MEMBER
        /// preselected.
        /// </summary>
        private GuiItemList<FactionRank> _ranks;
        /// <summary>
        /// Set only by InitialFill. It stays 0 if InitialFill was never called before Change.
        /// </summary>
        private long _selectedPlayerId;

        #endregion

        public EpicFactionChangeRankPanel()
        {
            CreateElement();
        }

        public void InitialFill(long playerId)
        {
            _selectedPlayerId = playerId;
        }

        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            GuiVBoxLayout mainLayout = new GuiVBoxLayout();
            mainLayout.AddChild(new GuiLabel {Text = "Change Rank", Size = new GuiSize(15, 5), TextSize = 1.5f});
            mainLayout.AddSeparator(0.5f);
            GuiHBoxLayout rankList = new GuiHBoxLayout();
            _ranks = new GuiItemList<FactionRank>(rank => rank.ToString(), 20, 50, true)
            {ElementSize = new GuiSize(20, 5), TextSize = 2};
            _ranks.SetItems(new List<FactionRank> {FactionRank.FACTION_MEMBER, FactionRank.FACTION_MANAGER, FactionRank.FACTION_LEADER});
            // Starts on the lowest rank, so a selection always exists and the cast in Change has a
            // value to send.
            _ranks.SelectedItem = FactionRank.FACTION_MEMBER;
            rankList.AddChild(_ranks);
            mainLayout.AddChild(rankList);
            GuiHBoxLayout exitLayout = new GuiHBoxLayout();
            exitLayout.AddChild(GuiDefaultStyle.CreateButton("Close", Close, 12, 5, 1.1f));
            exitLayout.AddChild(GuiDefaultStyle.CreateButton("ChangeRank", Change, 12, 5, 1.1f));
            mainLayout.AddChild(exitLayout);
            Layout = mainLayout;
        }

        private void Change()
        {
            Close();
            My.MasterServer.Post("Api/Faction/ChangeMemberRank?playerId=" + _selectedPlayerId +
                                 "&leaderId=" + EpicClientController.Self.MyPlayer.Id + "&rank=" + (int) _ranks.SelectedItem);
            // Reloads the management panel's data with the player's current faction before showing
            // it, so that it reflects the rank change.
            EpicFactionManagementPanel panel = GuiManager.GetControl<EpicFactionManagementPanel>("FactionManagement");
            panel.FactionInfo = EpicClientController.Self.MyPlayer.Faction;
            panel.InitialFill();
            GuiManager.ShowControl("FactionManagement");
        }
    }
}
