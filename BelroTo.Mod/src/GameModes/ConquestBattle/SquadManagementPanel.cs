/*
 * Lists the members of the local player's squad as numbered rows and gives every member other than
 * the local player a Kick and a Ban button. The constructor builds the frame and fills the list,
 * and RefreshSquadInfo rebuilds the rows; StrategicMapActionsPanel.ManageSquad calls it before
 * showing the panel. Both actions send a request with the squad id and member id, close this panel
 * and have the strategic map bar rebuild its buttons.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    /// <summary>
    /// Squad management form
    /// </summary>
    internal class SquadManagementPanel : GuiPanel
    {
        private static ConquestBattleClient Client => global::BelroTo.Mod.BelroTo.ConquestBattle.Client;
        /// <summary>
        /// Layout of list of squad members
        /// </summary>
        private readonly GuiVBoxLayout _squadMembersLayout = new GuiVBoxLayout();

        /// <summary>
        /// Constructor
        /// </summary>
        public SquadManagementPanel()
        {
            CreateElement();
            RefreshSquadInfo();
        }

        /// <summary>
        /// Create sruct of panel and whole childs
        /// </summary>
        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            var vlayout = new GuiVBoxLayout();

            //Title
            vlayout.AddChild(new GuiLabel()
            {
                Text = "ConquestSquad management",
                Size = new GuiSize(15f, 5f),
                TextSize = 1.5f
            });
            vlayout.AddSeparator(0.5f);

            //Members list
            vlayout.AddChild(_squadMembersLayout);
            vlayout.AddSeparator(0.5f);

            //Buttons subpanel
            var buttons = new GuiHBoxLayout();
            buttons.AddChild(GuiDefaultStyle.CreateButton("Close", Close));
            vlayout.AddChild(buttons);

            //Add to layout
            Layout = vlayout;
        }

        /// <summary>
        /// Update squad members list
        /// </summary>
        public void RefreshSquadInfo()
        {
            // Clears first so that refreshes replace the rows. If there is no squad, the list is
            // left empty.
            _squadMembersLayout.Clear();

            if (Client.PlayerSquad == null)
            {
                return;
            }

            var membersNumber = 1;
            // The squad id is read into a local once, so every button's lambda sends that fixed
            // value instead of reading Client.PlayerSquad at click time.
            var squadId = Client.PlayerSquad.Id;
            foreach (var member in Client.PlayerSquad.Members)
            {
                var layout = new GuiHBoxLayout();

                //Number in list
                layout.AddChild(new GuiLabel()
                {
                    Text = $"{membersNumber++}",
                    Size = new GuiSize(5f, 5f),
                    TextSize = 1.5f
                });

                //Member name
                layout.AddChild(new GuiLabel()
                {
                    Text = member.PlayerName,
                    Size = new GuiSize(5f, 5f),
                    TextSize = 1.5f
                });

                // The local player's own row shows only a number and a name. Because continue
                // skips the code below, the row has to be added to the list here as well.
                if (member.PlayerId == Network.MyPlayer.Id)
                {
                    _squadMembersLayout.AddChild(layout);
                    continue;
                }
                //Kick button
                var kickButton = GuiDefaultStyle
                    .CreateButton("Kick", () => KickPlayer(squadId, member.PlayerId));
                layout.AddChild(kickButton);

                layout.AddSeparator(0.5f);

                //Ban button
                var banButton = GuiDefaultStyle
                    .CreateButton("Ban", () => BanPlayer(squadId, member.PlayerId));
                layout.AddChild(banButton);

                _squadMembersLayout.AddChild(layout);
            }
        }

        /// <summary>
        /// Sends the request and closes the panel without waiting for a reply. The strategic map
        /// bar is then rebuilt from the client state as it stands at that moment.
        /// </summary>
        private void KickPlayer(int squadId, int memberId)
        {
            ConquestBattleNetworkSquads.KickPlayer.SendToServer(squadId, memberId);
            Close();
            BelroTo.Game.GuiManager.GetControl<StrategicMapActionsPanel>("strategicMapPanel").Update();
        }

        /// <summary>
        /// Same flow as KickPlayer, but sends a ban request for the member.
        /// </summary>
        private void BanPlayer(int squadId, int memberId)
        {
            ConquestBattleNetworkSquads.BanPlayer.SendToServer(squadId, memberId);
            Close();
            BelroTo.Game.GuiManager.GetControl<StrategicMapActionsPanel>("strategicMapPanel").Update();
        }
    }
}
