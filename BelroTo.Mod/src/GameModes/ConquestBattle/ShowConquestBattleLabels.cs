/*
 * Draws on-screen text labels over world positions while the conquest client is in game: the squad
 * leader, the nearest reinforcement and victory points not owned by the player's team, the squad
 * waypoint, and the names of nearby friendly players. The constructor registers five handlers that
 * run at the start of each battle frame. Each handler checks the client state and the local agent,
 * then places or removes its label. The four single labels go through UpdateWidget, which creates
 * a label when its target is first in front of the camera, moves it each frame and removes it once
 * the target is behind. Ally labels are kept in a dictionary by agent id, and RemoveLeftoverLabel
 * drops every label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    internal class ShowConquestBattleLabels
    {
        private static ConquestBattleClient Client => global::BelroTo.Mod.BelroTo.ConquestBattle.Client;
        /// <summary>
        /// Colors are stored as the packed uint Value of named GuiColors and are assigned to the
        /// labels' TextColor.
        /// </summary>
        public static readonly uint ReinforcementPointColor = GuiColor.Blue.Value;
        public static readonly uint VictoryPointColor = GuiColor.Salmon.Value;
        public static readonly uint WaypointColor = GuiColor.DarkOrange.Value;
        public static readonly uint SquadLeaderColor = GuiColor.Red.Value;
        public static readonly uint AllyColor = GuiColor.LightGreen.Value;

        /// <summary>
        /// Each field holds a label while its target is on screen. It is null otherwise, and
        /// UpdateWidget uses that null to decide whether to create the label again.
        /// </summary>
        private GuiObject _nearestReinforcementPointLabel;
        private GuiObject _nearestVictoryPointLabel;
        private GuiObject _squadLeaderLabel;
        private GuiObject _squadWaypointLabel;
        /// <summary>
        /// An entry exists only for an ally who was within range and in front of the camera during
        /// the last frame handled.
        /// </summary>
        private Dictionary<int, GuiObject> _allyPlayers = new Dictionary<int, GuiObject>();
        public ShowConquestBattleLabels()
        {
            // When a handler returns early, for example outside InGame, any label it already shows
            // is left where it was. RemoveLeftoverLabel is what clears those.
            BattleEvent.BattleFrameStarted(UpdateSquadLeaderWidget);
            BattleEvent.BattleFrameStarted(UpdateNearestReinforcementPointWidget);
            BattleEvent.BattleFrameStarted(UpdateNearestVictoryPointWidget);
            BattleEvent.BattleFrameStarted(UpdateSquadWaypointWidget);
            BattleEvent.BattleFrameStarted(UpdateAlliesLabels);
        }

        private void UpdateAlliesLabels(float time)
        {
            if (Client.ClientState != ConquestClientState.InGame)
            {
                return;
            }

            // The camera position and forward direction are read once per frame and used for the
            // angle test on every ally.
            var cameraPosition = Camera.ViewerPosition.Translation;
            var cameraRotation = Camera.ViewerPosition.Forward;
            var currentAgent = Network.MyPlayer.Agent;
            if (currentAgent == null)
            {
                return;
            }

            var minAngle = Math.PI;
            var visibleAllies = new HashSet<int>();

            // Keeps agents that are alive, valid, closer than 50 units on the ground plane and on
            // a team friendly to the local agent's team. The local agent is skipped below if it
            // passes this filter.
            foreach (var agent in World.Agents
                .Where(agent =>
                    agent.IsAlive == true &&
                    agent.Valid == true &&
                    agent.Position.Translation.GetDistance2D(currentAgent.Position.Translation) < 50 &&
                    agent.GetPlayerData<PlayerData>().Team.IsFriendly(currentAgent.GetPlayerData<PlayerData>().Team)
                 )
            )
            {
                if (agent == currentAgent)
                {
                    continue;
                }
                // cameraPosition minus the ally's position points from the ally to the camera.
                // acos of its dot product with forward is π minus the angle between forward and
                // the camera-to-ally direction, so this yields that angle. Example: an ally
                // straight ahead gives dot −1, acos π, and |π−π| = 0. An ally straight behind
                // gives dot 1, acos 0, and an angle of π.
                var angle = Math.Abs(MathHelper.SafeAcos(cameraRotation.Dot((cameraPosition - agent.Position.Translation).Normalize())) - Math.PI);
                // minAngle is shared across the loop; the check below uses this ally's own angle,
                // so an ally behind the camera gets no label.
                if (angle < minAngle && angle < Math.PI / 2)
                {
                    minAngle = angle;
                }


                // Only allies in the front half (angle below π/2) are marked visible. Any ally not
                // marked loses its label in the cleanup loop at the end.
                if (angle < Math.PI / 2)
                {
                    visibleAllies.Add(agent.Id);
                    // Labels are cached per agent id and created once; they are removed when the
                    // ally dies, leaves range or turns away, and in RemoveLeftoverLabel.
                    if (!_allyPlayers.TryGetValue(agent.Id, out GuiObject playerLabel))
                    {
                        // The label is made once with the player's name, and only its position
                        // changes on later frames.
                        playerLabel = BelroTo.Game.ClientEntity.Gui.Add(agent.Player.Name);
                        playerLabel.TextSize = new Vector2(2f, 2f);
                        playerLabel.WidgetSize = new Vector2(20, 2);
                        playerLabel.WidgetTextHorizontal = TextHorizontalAlignment.Center;
                        playerLabel.TextColor = AllyColor;
                        playerLabel.Content = agent.Player.Name;
                        playerLabel.Display();
                        _allyPlayers.Add(agent.Id, playerLabel);
                    }
                    // Projects a point 2 units above the agent along Z and takes its XY. X is
                    // lowered by 0.1 and the result is scaled by 100 to give WidgetPosition, the
                    // same mapping UpdateWidget uses.
                    var objectPosScreenSafe = World.View.Project(agent.Position.Translation + new Vector3(0, 0, 2)).XY;
                    objectPosScreenSafe.X -= 0.1f;
                    playerLabel.WidgetPosition = objectPosScreenSafe * 100;
                    playerLabel.UpdateWidget();
                }
            }

            // ToList copies the stale keys first, so entries can be removed from the dictionary
            // inside the loop without changing the collection being enumerated.
            foreach (var id in _allyPlayers.Keys.Where(id => !visibleAllies.Contains(id)).ToList())
            {
                BelroTo.Game.ClientEntity.Gui.Remove(_allyPlayers[id]);
                _allyPlayers.Remove(id);
            }
        }

        /// <summary>
        /// The widget is passed by ref, so a newly created label or a reset to null lands in the
        /// caller's field. The content is a prefix, and the shown text adds a line with the ground
        /// distance truncated to whole units, for example 37.8 becomes "Victory point: \n37 m.".
        /// The angle is found as in UpdateAlliesLabels.
        /// </summary>
        private void UpdateWidget(ref GuiObject widget, Vector3 position, string content, uint widgetColor)
        {
            var cameraPosition = Camera.ViewerPosition.Translation;
            var cameraRotation = Camera.ViewerPosition.Forward;
            var currentAgent = Network.MyPlayer.Agent;

            // minAngle starts at π and only takes the angle when it is below π/2, so the check
            // below amounts to angle < π/2.
            var minAngle = Math.PI;
            var angle = Math.Abs(MathHelper.SafeAcos(cameraRotation.Dot((cameraPosition - position).Normalize())) - Math.PI);

            if (angle < minAngle && angle < Math.PI / 2)
            {
                minAngle = angle;
            }

            if (minAngle < Math.PI / 2)
            {
                var objectPosScreenSafe = World.View.Project(position + new Vector3(0, 0, 2)).XY;

                // Distance on the ground plane, truncated to whole metres; currentAgent must be
                // non-null, which every caller checks.
                int distance = (int)position.GetDistance2D(currentAgent.Position.Translation);

                // Size and alignment are set only when the label is created. Content, color and
                // position are refreshed on every visible frame.
                if (widget == null)
                {
                    widget = BelroTo.Game.ClientEntity.Gui.Add(content);
                    widget.Display();
                    widget.TextSize = new Vector2(2f, 2f);
                    widget.WidgetSize = new Vector2(20, 2);
                    widget.WidgetTextHorizontal = TextHorizontalAlignment.Center;
                }
                widget.Content = $"{content}\n{distance} m.";
                widget.TextColor = widgetColor;
                objectPosScreenSafe.X -= 0.1f;
                widget.WidgetPosition = objectPosScreenSafe * 100;
                widget.UpdateWidget();
            }
            else
            {
                // When the target is behind the camera, the label is removed and the field is
                // reset, so the next frame where the target is in front creates a new one.
                if (widget != null)
                {
                    BelroTo.Game.ClientEntity.Gui.Remove(widget);
                    widget = null;
                }
            }
        }


        private void UpdateSquadWaypointWidget(float time)
        {
            // A waypoint equal to Vector3.Zero is treated as none set, and so is a missing squad
            // or local agent. The label is not touched in those cases.
            if (Client.PlayerSquad == null
                || Client.ClientState != ConquestClientState.InGame
                || Client.PlayerSquad.Waypoint.Equals(Vector3.Zero)
                || Network.MyPlayer.Agent == null)
            {
                return;
            }
            var waypointPosition = Client.PlayerSquad.Waypoint;
            var waypointLabel = $"Squad waypoint: ";

            UpdateWidget(ref _squadWaypointLabel, waypointPosition, waypointLabel, WaypointColor);
        }

        private void UpdateNearestVictoryPointWidget(float time)
        {
            if (Client.ClientState != ConquestClientState.InGame)
            {
                return;
            }
            var currentAgent = Network.MyPlayer.Agent;
            if (currentAgent == null)
            {
                return;
            }

            var playerTeamId = Client.PlayerTeam.Id;
            // Among the points whose TeamId differs from the player's team, this takes the one
            // with the smallest ground distance to the local agent. OrderBy is stable, so on a tie
            // the first in Values order wins. With no such point the label is left as it is.
            var nearestPoint = Client.VictoryPoints.Values
                .Where(point => point.TeamId != playerTeamId)
                .OrderBy(p => p.Position.GetDistance2D(currentAgent.Position.Translation))
                .FirstOrDefault();

            if (nearestPoint == null)
            {
                return;
            }

            var vpPosition = nearestPoint.Position;
            var vpLabel = $"Victory point: ";

            UpdateWidget(ref _nearestVictoryPointLabel, vpPosition, vpLabel, VictoryPointColor);
        }

        private void UpdateNearestReinforcementPointWidget(float time)
        {
            if (Client.ClientState != ConquestClientState.InGame)
            {
                return;
            }
            var currentAgent = Network.MyPlayer.Agent;
            if (currentAgent == null)
            {
                return;
            }

            var playerTeamId = Client.PlayerTeam.Id;
            // Same choice as for victory points, applied to reinforcement points.
            var nearestPoint = Client.ReinforcementPoints.Values
                .Where(point => point.TeamId != playerTeamId)
                .OrderBy(p => p.Position.GetDistance2D(currentAgent.Position.Translation))
                .FirstOrDefault();

            if (nearestPoint == null)
            {
                return;
            }

            var rpPosition = nearestPoint.Position;
            var rpLabel = $"Reinforcement point: ";

            UpdateWidget(ref _nearestReinforcementPointLabel, rpPosition, rpLabel, ReinforcementPointColor);
        }

        private void UpdateSquadLeaderWidget(float time)
        {
            // A squad leader gets no leader label for himself. SquadLeader must be non-null
            // whenever PlayerSquad is.
            if (Client.PlayerSquad == null
                || Client.ClientState != ConquestClientState.InGame
                || Client.PlayerSquad.SquadLeader.PlayerId == Network.MyPlayer.Id)
            {
                return;
            }

            var currentAgent = Network.MyPlayer.Agent;
            // Finds the leader's agent by player id. If the leader has no agent in the world, the
            // handler returns and leaves any existing label.
            var squadLeader = World.Agents.FirstOrDefault(a => a.Player.Id == Client.PlayerSquad.SquadLeader.PlayerId);
            if (squadLeader == null || currentAgent == null)
            {
                return;
            }
            var squadLeaderPosition = squadLeader.Position.Translation;
            var squadLeaderLabel = $"Squad leader: ";

            UpdateWidget(ref _squadLeaderLabel, squadLeaderPosition, squadLeaderLabel, SquadLeaderColor);
        }


        /// <summary>
        /// Removes every label from the GUI, resets the four fields and clears the ally map, so the
        /// frame handlers start again from nothing and recreate labels when their targets come into
        /// view.
        /// </summary>
        public void RemoveLeftoverLabel()
        {
            if (_squadLeaderLabel != null)
            {
                BelroTo.Game.ClientEntity.Gui.Remove(_squadLeaderLabel);
                _squadLeaderLabel = null;
            }

            if (_nearestReinforcementPointLabel != null)
            {
                BelroTo.Game.ClientEntity.Gui.Remove(_nearestReinforcementPointLabel);
                _nearestReinforcementPointLabel = null;
            }
            if (_nearestVictoryPointLabel != null)
            {
                BelroTo.Game.ClientEntity.Gui.Remove(_nearestVictoryPointLabel);
                _nearestVictoryPointLabel = null;
            }
            if (_squadWaypointLabel != null)
            {
                BelroTo.Game.ClientEntity.Gui.Remove(_squadWaypointLabel);
                _squadWaypointLabel = null;
            }
            foreach (var ally in _allyPlayers)
            {
                BelroTo.Game.ClientEntity.Gui.Remove(ally.Value);
            }
            _allyPlayers.Clear();
        }
    }
}
