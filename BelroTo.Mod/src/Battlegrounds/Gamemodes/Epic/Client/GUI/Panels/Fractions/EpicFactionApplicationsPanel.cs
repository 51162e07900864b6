/*
 * Shows the pending requests to join a faction, fetched from the master server, as numbered rows
 * that each have Decline and Accept buttons. InitialFill reads FactionInfo.Id, so FactionInfo has
 * to be set before it is called. The server's reply replaces the _applications dictionary, and
 * RefreshApllicationsLayout then rebuilds the rows from it. Accepting or declining posts the
 * decision, removes that player from the dictionary and rebuilds the rows. Closing the panel
 * brings back the FactionManagement panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Utils;
using Math = System.Math;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Fractions
{
    internal class EpicFactionApplicationsPanel : EpicFactionPanel
    {
        #region ELEMENTS

        public const string Name = "FactionApllications";
        protected override string PanelName => Name;
        private readonly GuiVBoxLayout _applicationsLayout = new GuiVBoxLayout();

        #endregion

        #region FIELDS

        /// <summary>
        /// Keyed by player id, so that Accept and Decline can drop a row with Remove(playerId); an
        /// id with no entry is simply ignored.
        /// </summary>
        private Dictionary<long, PlayerBaseDto> _applications = new Dictionary<long, PlayerBaseDto>();

        #endregion

        public EpicFactionApplicationsPanel()
        {
            CreateElement();
        }

        public void InitialFill()
        {
            // The callback runs when the response arrives, and it replaces the whole dictionary.
            // ToDictionary throws if the server lists the same player id twice.
            My.MasterServer.Get("Api/Faction/GetJoinFactionApplications?factionId=" + FactionInfo.Id,
                typeof(List<PlayerBaseDto>),
                task =>
                {
                    _applications =
                        ((List<PlayerBaseDto>) task.Data).ToDictionary((i => i.Id), (i => i));
                    RefreshApllicationsLayout(_applications);
                });
        }

        private void RefreshApllicationsLayout(Dictionary<long, PlayerBaseDto> applications)
        {
            // All rows are cleared first, so every rebuild starts empty and removed applicants do
            // not linger.
            _applicationsLayout.Clear();
            // The row numbers are positions in the current dictionary order, not stored values.
            // For example, removing the second of three applicants renumbers the rows as 1 and 2.
            int count = 1;
            foreach (PlayerBaseDto player in applications.Values)
            {
                GuiHBoxLayout layout = new GuiHBoxLayout();
                layout.AddChild(new GuiLabel {Text = count.ToString(), Size = new GuiSize(5, 5), TextSize = 1.5f});
                count++;
                layout.AddChild(new GuiLabel {Text = player.Name, Size = new GuiSize(5, 5), TextSize = 1.5f});
                // Each loop pass has its own player variable, so every button's lambda acts on the
                // applicant in its own row.
                GuiButton declineButton = GuiDefaultStyle.CreateButton("Decline", () => CancelJoinFactionRequest(player.Id),
                    12, 5, 1.1f);
                layout.AddChild(declineButton);
                GuiButton acceptButton = GuiDefaultStyle.CreateButton("Accept", () => JoinFaction(player.Id), 12, 5,
                    1.1f);
                layout.AddChild(acceptButton);
                _applicationsLayout.AddChild(layout);
            }
        }

        private void JoinFaction(long playerId)
        {
            // No response callback is passed, so the row is removed locally right after the
            // request is sent, whatever the server replies.
            My.MasterServer.Post("Api/Faction/AcceptJoinToFactionRequest?playerId=" + playerId +
                                 "&factionId=" + FactionInfo.Id +
                                 "&managerId=" + EpicClientController.Self.MyPlayer.Id);
            _applications.Remove(playerId);
            RefreshApllicationsLayout(_applications);
        }

        private void CancelJoinFactionRequest(long playerId)
        {
            My.MasterServer.Post("Api/Faction/CancelJoinToFactionRequest?playerId=" + playerId +
                                 "&factionId=" + FactionInfo.Id +
                                 "&managerId=" + EpicClientController.Self.MyPlayer.Id);
            _applications.Remove(playerId);
            RefreshApllicationsLayout(_applications);
        }

        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            GuiVBoxLayout mainLayout = new GuiVBoxLayout();
            mainLayout.AddChild(new GuiLabel {Text = "Faction Join Applications", Size = new GuiSize(15, 5), TextSize = 1.5f});
            mainLayout.AddSeparator(0.5f);
            mainLayout.AddChild(_applicationsLayout);
            GuiHBoxLayout exitLayout = new GuiHBoxLayout();
            exitLayout.AddChild(GuiDefaultStyle.CreateButton("Close", Close, 12, 5, 1.1f));
            mainLayout.AddChild(exitLayout);
            Layout = mainLayout;
        }

        #region ABSTRACTGUIPANEL_METHODS

        /// <summary>
        /// After the base close, this panel is hidden by its Name and the FactionManagement panel
        /// is shown in its place.
        /// </summary>
        public override void Close()
        {
            base.Close();
            GuiManager.HideControl(Name);
            GuiManager.ShowControl("FactionManagement");
        }

        #endregion
    }
}
