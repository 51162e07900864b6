/*
 * Shows the squads of the local player's team as numbered rows, each with a Join button, and sends
 * a join request for the squad picked. The constructor builds the fixed frame and then fills the
 * list. RefreshSquadsList can be called again later to rebuild the rows. Joining sends the
 * request, closes this panel and asks the panel registered as "strategicMapPanel" to rebuild its
 * buttons.
 */
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    /// <summary>
    /// Join squad form
    /// </summary>
    internal class JoinSquadPanel : GuiPanel
    {
        private static ConquestBattleClient Client => global::BelroTo.Mod.BelroTo.ConquestBattle.Client;
        /// <summary>
        /// Layout of list of squads
        /// </summary>
        private readonly GuiVBoxLayout _squadsLayout = new GuiVBoxLayout();

        /// <summary>
        /// Constructor
        /// </summary>
        public JoinSquadPanel()
        {
            CreateElement();
            RefreshSquadsList();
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
                Text = "Squads List",
                Size = new GuiSize(15f, 5f),
                TextSize = 1.5f
            });
            vlayout.AddSeparator(0.5f);

            //List to join
            vlayout.AddChild(_squadsLayout);
            vlayout.AddSeparator(0.5f);

            //Buttons subpanel
            var buttons = new GuiHBoxLayout();
            buttons.AddChild(GuiDefaultStyle.CreateButton("Close", Close));
            vlayout.AddChild(buttons);

            //Add to layout
            Layout = vlayout;
        }

        /// <summary>
        /// Update squad list
        /// </summary>
        public void RefreshSquadsList()
        {
            // Old rows are dropped first, so repeated refreshes replace the list instead of
            // appending to it.
            _squadsLayout.Clear();

            // Row number shown on the left, starting at 1 and going up by one per listed squad.
            var membersNumber = 1;
            // Only squads whose TeamId equals the local player's team id are listed, so
            // Client.PlayerTeam must be set. With no such squad the list stays empty.
            var AgentSquads = ConquestControllers.Squads.Squads.Where(s => s.TeamId == Client.PlayerTeam.Id);
            foreach (var squad in AgentSquads)
            {
                var layout = new GuiHBoxLayout();

                //Number in list
                layout.AddChild(new GuiLabel()
                {
                    Text = $"{membersNumber++}",
                    Size = new GuiSize(5f, 5f),
                    TextSize = 1.5f
                });

                //Squad name
                layout.AddChild(new GuiLabel()
                {
                    Text = squad.Name,
                    Size = new GuiSize(5f, 5f),
                    TextSize = 1.5f
                });

                //Join button
                var squadJoin = GuiDefaultStyle
                    .CreateButton("Join", () => JoinSquad(squad.Id));
                // Each loop iteration has its own squad variable that the button's lambda
                // captures, so every Join button sends the id of its own row's squad.
                layout.AddChild(squadJoin);
                // Writes the player's current squad and this row's squad id to the game messages
                // once per listed squad, on every refresh.
                Game.Message($"playerSquad {Client.PlayerSquad}");
                Game.Message($"squadId {squad.Id}");
                _squadsLayout.AddChild(layout);
            }
        }

        /// <summary>
        /// Sends the request without waiting for a reply. The strategic map bar is then rebuilt
        /// from the client state as it stands at that moment.
        /// </summary>
        private void JoinSquad(int squadId)
        {
            ConquestBattleNetworkSquads.JoinSquadRequest.SendToServer(squadId);
            Close();
            BelroTo.Game.GuiManager.GetControl<StrategicMapActionsPanel>("strategicMapPanel").Update();
        }
    }
}
