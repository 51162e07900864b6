/*
 * A horizontal bar of squad and spawn actions on the strategic map, rebuilt from scratch whenever
 * CreateElement runs. The buttons it holds depend on client state at rebuild time. A
 * spawn-on-point button appears after a friendly point is picked while the player is dead,
 * spawn-on-leader appears for a dead member who is not leader, and manage appears for the leader.
 * Create, join and leave squad are always present. Other squad panels call Update after sending
 * their requests, and PointSelected rebuilds the bar with or without the chosen point.
 */
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    /// <summary>
    /// Panel for all actions on strategic map (create, join squad, callback etc.)
    /// </summary>
    internal class StrategicMapActionsPanel : GuiPanel
    {
        private static ConquestBattleClient Client => global::BelroTo.Mod.BelroTo.ConquestBattle.Client;
        /// <summary>
        /// Constructor
        /// </summary>
        public StrategicMapActionsPanel()
        {
            BackColor = new GuiColor(GuiNamedColor.LightSlateGray);
            VerticalAlignment = GuiVerticalAlignment.Top;
            CreateElement();
        }
        /// <summary>
        /// Rebuilds without a point, so a "Spawn on point" button added by an earlier PointSelected
        /// disappears.
        /// </summary>
        public void Update() => CreateElement();

        /// <summary>
        /// Rebuild action buttons
        /// </summary>
        private void CreateElement(AbstractConquestBattleSpawnpoint point = null)
        {
            // A fresh layout replaces the old one on each call, so buttons never pile up across
            // rebuilds.
            var hLayout = new GuiHBoxLayout();
            Layout = hLayout;

            if (point != null)
            {
                //Spawn panel
                hLayout.AddChild(new GuiButton("Spawn on point", () => SpawnOnPoint(point))
                {
                    TextSize = 1.5f,
                    Size = new GuiSize(8f, 5f)
                });
                hLayout.AddSeparator(0.5f);
            }

            if (Client.PlayerSquad != null)
            {
                // Writes the leader's player id and the local player's id to the game messages on
                // each rebuild while the player is in a squad.
                Game.Message($"SquadLeader is {Client.PlayerSquad.SquadLeader.PlayerId}");
                Game.Message($"i am is {Network.MyPlayer.Id}");
                // A dead member who is not leader gets "Spawn on leader". The leader gets "Manage
                // squad" whether alive or not. A living member who is not leader gets neither
                // button.
                if (Client.PlayerSquad.SquadLeader.PlayerId != Network.MyPlayer.Id
                    && !Network.MyPlayer.Get<PlayerData>().IsAlive())
                {
                    //Spawn button
                    hLayout.AddChild(new GuiButton("Spawn on leader", SpawnOnLeader)
                    {
                        TextSize = 1.5f,
                        Size = new GuiSize(8f, 5f)
                    });
                    hLayout.AddSeparator(0.5f);
                }
                else if (Client.PlayerSquad.SquadLeader.PlayerId == Network.MyPlayer.Id)
                {
                    //Manage button
                    hLayout.AddChild(new GuiButton("Manage squad", ManageSquad)
                    {
                        TextSize = 1.5f,
                        Size = new GuiSize(8f, 5f)
                    });
                    hLayout.AddSeparator(0.5f);
                }
            }
            //Create panel
            hLayout.AddChild(new GuiButton("Create squad", CreateSquad)
            {
                TextSize = 1.5f,
                Size = new GuiSize(8f, 5f)
            });
            hLayout.AddSeparator(0.5f);

            //Join panel
            hLayout.AddChild(new GuiButton("Join squad", JoinSquad)
            {
                TextSize = 1.5f,
                Size = new GuiSize(8f, 5f)
            });
            hLayout.AddSeparator(0.5f);

                //Leave panel
            hLayout.AddChild(new GuiButton("Leave squad", LeaveSquad)
            {
                TextSize = 1.5f,
                Size = new GuiSize(8f, 5f)
            });
            hLayout.AddSeparator(0.5f);
        }


        /// <summary>
        /// Leave current squad
        /// </summary>
        private void LeaveSquad()
        {
            ConquestControllers.Squads.LeaveSquad();
        }

        /// <summary>
        /// Button Spawn handy
        /// </summary>
        private void SwitchToSpawnedMode()
        {
            Client.StrategicMap.SwitchToSpawnedMode();
        }

        /// <summary>
        /// Button Spawn on squad leader
        /// </summary>
        private void SpawnOnLeader() => ConquestControllers.Squads.SpawnOnLeader();

        /// <summary>
        /// Open CreateSquad window
        /// </summary>
        private void CreateSquad()
        {
            // Refuses with a message when the player already has a squad. Otherwise it shows the
            // create panel registered as "CreateSquadPanel".
            if (Client.PlayerSquad != null)
            {
                Game.Message("Player is alreay in squad!");
                return;
            }

            BelroTo.Game.GuiManager.ShowControl("CreateSquadPanel", true);
        }

        /// <summary>
        /// Open ManageSquad window
        /// </summary>
        private void ManageSquad()
        {
            // Leadership is checked again at click time, because the bar reflects squad state only
            // as of its last rebuild.
            if (Client.PlayerSquad == null
                || Client.PlayerSquad.SquadLeader.PlayerId != Network.MyPlayer.Id)
            {
                Game.Message("Player is not squad leader!");
                return;
            }

            // The member list is refreshed before the panel is shown, so it matches the current
            // squad instead of the state from construction.
            BelroTo.Game.GuiManager.GetControl<SquadManagementPanel>("SquadManagementPanel").RefreshSquadInfo();
            BelroTo.Game.GuiManager.ShowControl("SquadManagementPanel", true);
        }

        /// <summary>
        /// Open JoinSquad window
        /// </summary>
        private void JoinSquad()
        {
            if (Client.PlayerSquad != null)
            {
                Game.Message("Player is alreay in squad!");
                return;
            }

            // The squad list is refreshed before showing, because squads can be created or removed
            // after the panel was built.
            BelroTo.Game.GuiManager.GetControl<JoinSquadPanel>("JoinSquadPanel").RefreshSquadsList();
            BelroTo.Game.GuiManager.ShowControl("JoinSquadPanel", true);
        }

        public void PointSelected(AbstractConquestBattleSpawnpoint point)
        {
            // The point button is offered only for a point that has a team, when that team is
            // friendly to the player's and the player is dead. In any other case the plain rebuild
            // drops an earlier point button.
            if (point.Team != null &&
                point.Team.IsFriendly(Client.PlayerTeam) &&
                !Network.MyPlayer.Get<PlayerData>().IsAlive())
            {
                CreateElement(point);
                return;
            }
            CreateElement();
        }

        private void SpawnOnPoint(AbstractConquestBattleSpawnpoint point)
        {
            Client.SelectedSpawnpoint = point;
            // The unit sent is the first unit in the team's ConquestUnits with Count above 0. If
            // the team has none, the id stays 0.
            var unitId = 0;
            var firstUnit = Client.PlayerTeam.ConquestUnits.FirstOrDefault(unit => unit.Count > 0);
            if (firstUnit != null)
            {
                unitId = firstUnit.Id;
            }
            ConquestBattleNetworkPlayerSync.UnitSelectedMessage
                .SendToServer(unitId, point.Id, false);
            // The map switches to spawned mode right after sending, without waiting for the server
            // to answer.
            Client.StrategicMap.SwitchToSpawnedMode();
        }
    }
}
