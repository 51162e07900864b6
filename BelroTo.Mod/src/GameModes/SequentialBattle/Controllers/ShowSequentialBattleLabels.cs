/*
 * Draws the local client's per-frame HUD markers: a flag indicator for each active capturable
 * point in range, name labels over nearby allies in front of the camera, an indicator for the
 * contested point with its timer status, and a marker at the team's main spawn. The constructor
 * hooks four handlers onto the battle frame event. Each handler first checks that the player is
 * spawned or interacting with a flag, and hides or skips its markers when that is not the case.
 * Point, contested and base indicators are created lazily and reused across frames. Ally labels
 * are added to the game GUI as allies come into view and removed as they leave it.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Mod.GameModes.SequentialBattle.Client;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;

namespace BelroTo.Mod.GameModes.SequentialBattle.Controllers
{
    class ShowSequentialBattleLabels
    {
        public static readonly uint WaypointColor = GuiColor.Purple.Value;
        private GuiObject _nearestVictoryPointLabel;
        /// <summary>
        /// Ally name widgets keyed by agent id; the cleanup at the end of UpdateAlliesLabels drops
        /// any id not seen that frame.
        /// </summary>
        private readonly Dictionary<int, GuiObject> _allyPlayers = new Dictionary<int, GuiObject>();
        private readonly Dictionary<int, PlayerIndicator> _squadMates = new Dictionary<int, PlayerIndicator>();

        private SequentialBattleClient _client;
        private FlagIndicator _flag;
        private LocationIndicator _friendlyBase;
        /// <summary>
        /// Together with the fade distance, alpha falls from 1 to 0 over the last 100 units before
        /// this limit.
        /// </summary>
        private const float MAX_DISTANCE_FOR_INDICATOR = 1500000;
        private const float FADE_DISTANCE_FOR_INDICATOR = 100;

        /// <summary>
        /// When true, UpdateSpawnPointFlags hides every point flag.
        /// </summary>
        public bool SupressLabels = false;

        public ShowSequentialBattleLabels(SequentialBattleClient client)
        {
            _client = client;
            // Handlers are hooked at construction, so they start running on the next battle frame
            // without another call.
            RegisterEvents();
        }

        public void RegisterEvents()
        {
            BattleEvent.BattleFrameStarted(UpdateSpawnPointFlags, true);
            BattleEvent.BattleFrameStarted(UpdateContestedPoint, true);
            BattleEvent.BattleFrameStarted(UpdateBases, true);
            BattleEvent.BattleFrameStarted(UpdateAlliesLabels, true);
        }

        public void UnRegisterEvents()
        {
            // Passes false for the same four handlers that RegisterEvents passes with true.
            BattleEvent.BattleFrameStarted(UpdateSpawnPointFlags, false);
            BattleEvent.BattleFrameStarted(UpdateContestedPoint, false);
            BattleEvent.BattleFrameStarted(UpdateBases, false);
            BattleEvent.BattleFrameStarted(UpdateAlliesLabels, false);
        }

        public void UpdateSpawnPointFlags(float time)
        {
            // Check if player is in spwn / alive stage
            // Else do a basic disable in all flags
            if(!PlayerActive())
            {
                DisableAllFlags();
                return;
            }

            Agent playerAgent = Network.MyPlayer.Agent;

            // A missing or dead agent, or SupressLabels, sends control to the else branch, which
            // hides every flag.
            if(playerAgent != null && !playerAgent.IsDead && !SupressLabels)
            {
                foreach(KeyValuePair<int, SequentialBattlePointClientInfo> point in _client.CapturablePoints)
                {
                    SequentialBattlePointClientInfo pointClientInfo = point.Value;
                    Vector3 position = pointClientInfo.Position;
                    // The distance ignores height, so a point far above or below still counts as
                    // near.
                    float distanceToPlayer = GeomHelper.GetDistance2D(position, playerAgent.Position.Translation);

                    if(distanceToPlayer <= MAX_DISTANCE_FOR_INDICATOR && pointClientInfo.Active)
                    {
                        FlagIndicator flagObject = null;
                        // Example: a distance of 1499950 gives (1500000 − 1499950) / 100 = 0.5;
                        // any distance of 1499900 or less clamps to 1.
                        float distanceAlpha = Mathf.Clamp((MAX_DISTANCE_FOR_INDICATOR - distanceToPlayer) / FADE_DISTANCE_FOR_INDICATOR, 0, 1);
                        // The indicator is created once and stored on the point info, so later
                        // frames reuse the same GUI object.
                        if(pointClientInfo.Indicator == null)
                        {
                            flagObject = new FlagIndicator();

                            _client.Gui.Add(flagObject);
                            pointClientInfo.Indicator = flagObject;
                        }
                        else
                        {
                            flagObject = pointClientInfo.Indicator;
                        }

                        // neutral flag
                        if(pointClientInfo.TeamId == -1)
                        {
                            flagObject.AddNameLabel(pointClientInfo.Name, Color.Gray.Alpha(distanceAlpha));
                            flagObject.BaseColor = Color.White.Alpha(distanceAlpha);
                        }
                        else
                        {
                            Team team = BelroTo.SequentialBattle.GetTeam(pointClientInfo.TeamId);
                            Color color = team.Color;
                            // Reinforced points switch to a fixed colour: team 1 draws Red and any
                            // other team Blue.
                            if(pointClientInfo.Reinforced)
                                color = team.Id == 1 ? Color.Red : Color.Blue;

                            flagObject.AddNameLabel(pointClientInfo.Name, color.Alpha(distanceAlpha));
                            flagObject.BaseColor = color.Alpha(distanceAlpha);
                        }

                        // ContestedPoint is set by PointCapturingStartedClient and cleared by
                        // PointCapturingCanceledClient.
                        flagObject.Flashing = pointClientInfo.ContestedPoint;

                        // Anchors the marker 4 units above the point.
                        MarkersHelper.UpdateLocationIndicatorPos(flagObject, position, new Vector3(0, 0, 4));
                        pointClientInfo.Indicator.Visible = true;
                    }
                    else
                    {
                        // Out-of-range or inactive points are hidden rather than removed, so their
                        // indicator can be shown again.
                        if(pointClientInfo.Indicator != null)
                        {
                            pointClientInfo.Indicator.Visible = false;
                        }
                    }
                }
            }
            else
            {
                DisableAllFlags();
            }
        }

        public void DisableAllFlags()
        {
            // Only hides indicators that exist; points that never had one are skipped.
            foreach(KeyValuePair<int, SequentialBattlePointClientInfo> point in _client.CapturablePoints)
            {
                if(point.Value.Indicator != null)
                {
                    point.Value.Indicator.Visible = false;
                }
            }
        }

        private void UpdateAlliesLabels(float time)
        {
            if(!PlayerActive())
            {
                return;
            }

            Agent myAgent = Network.MyPlayer.Agent;
            // In-front tests use the camera position and direction, while the 50-unit range below
            // is measured from the agent.
            Vector3 playerPosition = Camera.ViewerPosition.Translation;
            Vector3 forwardCam = Camera.ViewerPosition.Forward;

            if(myAgent == null)
            {
                return;
            }

            double leastDeviation = Math.PI;
            var visibleAllies = new HashSet<int>();

            // Candidates are alive, valid agents within 50 units in 2D whose team is friendly to
            // the local player's team; the local agent also passes this filter and is skipped just
            // below.
            foreach(Agent a in World.Agents.Where(agent =>
                    agent.IsAlive && agent.Valid &&
                    GeomHelper.GetDistance2D(agent.Position.Translation, myAgent.Position.Translation) < 50 &&
                    agent.Player.Get<SequentialBattlePlayerData>().Team.IsFriendly(myAgent.GetPlayerData<PlayerData>().Team)))
            {
                if(a == myAgent)
                {
                    continue;
                }

                // This is the angle between the camera forward and the direction to the ally. An
                // ally straight ahead gives dot −1, acos π and deviation 0; an ally directly
                // behind gives acos 0 and deviation π. Below π/2 means the ally is in the front
                // half.
                double deviation = Math.Abs((MathHelper.SafeAcos(forwardCam.Dot((playerPosition - a.Position.Translation).Normalize())) - Math.PI));
                if(deviation < leastDeviation && deviation < Math.PI / 2)
                {
                    leastDeviation = deviation;
                }

                // leastDeviation is kept across the loop; the check below uses this ally's own
                // deviation, so an ally behind the camera gets no widget.
                if(deviation < Math.PI / 2)
                {
                    GuiObject allyWidget;
                    // Recording the id keeps this ally's widget out of the removal loop below.
                    visibleAllies.Add(a.Id);

                    // Each agent id gets its widget built once and cached.
                    if(!_allyPlayers.TryGetValue(a.Id, out allyWidget))
                    {
                        allyWidget = BelroTo.Game.ClientEntity.Gui.Add(a.Player.Name);
                        allyWidget.TextSize = new Vector2(2, 2);
                        allyWidget.WidgetSize = new Vector2(20, 2);
                        allyWidget.WidgetTextHorizontal = TextHorizontalAlignment.Center;
                        allyWidget.TextColor = Colors.Friendly.Value;
                        allyWidget.Content = string.Format("{0}", a.Player.Name);
                        allyWidget.Display();
                        _allyPlayers.Add(a.Id, allyWidget);
                    }

                    // Projects a point 2 units above the ally, shifts it 0.1 left, then scales it
                    // by 100 for the widget position.
                    Vector2 allyPosition = World.View.Project(a.Position.Translation + new Vector3(0, 0, 2)).XY;
                    allyPosition.X = allyPosition.X - 0.1f;
                    allyWidget.WidgetPosition = allyPosition * 100f;
                    allyWidget.UpdateWidget();
                }
            }

            // ToList snapshots the stale ids first, because removing from _allyPlayers while
            // enumerating its keys would throw.
            foreach(var id in _allyPlayers.Keys.Where(id => !visibleAllies.Contains(id)).ToList())
            {
                BelroTo.Game.ClientEntity.Gui.Remove(_allyPlayers[id]);
                _allyPlayers.Remove(id);
            }
        }

        /// <summary>
        /// Through ref the method creates or clears the caller's widget field: it builds the widget
        /// the first time the position is in front of the camera, and removes it and sets it to
        /// null once the position falls behind.
        /// </summary>
        private void UpdateWidget(ref GuiObject widget, Vector3 position, string content, uint widgetColor)
        {
            Vector3 playerPosition = Camera.ViewerPosition.Translation;
            Vector3 forwardCam = Camera.ViewerPosition.Forward;
            Agent myAgent = Network.MyPlayer.Agent;

            // Starts at π and only takes a deviation below π/2, so the check below amounts to
            // deviation < π/2.
            double leastDeviation = Math.PI;

            double deviation = Math.Abs((MathHelper.SafeAcos(forwardCam.Dot((playerPosition - position).Normalize())) - Math.PI));
            if(deviation < leastDeviation && deviation < Math.PI / 2)
            {
                leastDeviation = deviation;
            }

            if(leastDeviation < Math.PI / 2)
            {
                Vector2 indicatorPosX = World.View.Project(position + new Vector3(0, 0, 2)).XY;
                // The cast truncates the 2D distance to whole units for the text.
                int indicatorDistance = (int)GeomHelper.GetDistance2D(position, myAgent.Position.Translation);

                if(widget == null)
                {
                    widget = BelroTo.Game.ClientEntity.Gui.Add(content);
                    widget.Display();
                    widget.TextSize = new Vector2(2, 2);
                    widget.WidgetSize = new Vector2(20, 2);
                    widget.WidgetTextHorizontal = TextHorizontalAlignment.Center;
                }

                widget.Content = content + "\n" + indicatorDistance + " m.";
                widget.TextColor = widgetColor;
                indicatorPosX.X = indicatorPosX.X - 0.1f;
                widget.WidgetPosition = indicatorPosX * 100f;
                widget.UpdateWidget();
            }
            else
            {
                if(widget != null)
                {
                    BelroTo.Game.ClientEntity.Gui.Remove(widget);
                    widget = null;
                }
            }
        }

        /// <summary>
        /// Moves a HUD control to the screen position of a world point, pins it to the screen edge
        /// when the point is off-screen or behind the camera, sets its distance readout and shows
        /// it.
        /// </summary>
        private void UpdateControlPos(Control control, Vector3 indicatorPosition, Vector3 controlOffset)
        {
            Vector3 playerPosition = Camera.ViewerPosition.Translation;
            Vector3 forwardCam = Camera.ViewerPosition.Forward;
            Agent myAgent = Network.MyPlayer.Agent;

            double leastDeviation = Math.PI;

            double deviation = Math.Abs((MathHelper.SafeAcos(forwardCam.Dot((playerPosition - indicatorPosition).Normalize())) - Math.PI));
            if(deviation < leastDeviation && deviation < Math.PI / 2)
            {
                leastDeviation = deviation;
            }

            var raw = World.View.Project(indicatorPosition + controlOffset);
            Vector2 indicatorPosX = raw.XY;

            float indicatorDistance = GeomHelper.GetDistance2D(indicatorPosition, myAgent.Position.Translation);
            // Which branch runs below is decided by inFront, not by the deviation computed above.
            bool inFront = GeomHelper.IsInFrontOf(indicatorPosition, playerPosition, forwardCam);

            // aproximate edge for positions behind the camera
            if(inFront)
            {
                // In front of the camera, the normalised projected coordinates are clamped to the
                // 0–1 screen range.
                if(indicatorPosX.X < 0)
                    indicatorPosX.X = 0;

                if(indicatorPosX.X > 1)
                    indicatorPosX.X = 1;

                if(indicatorPosX.Y < 0)
                    indicatorPosX.Y = 0;

                if(indicatorPosX.Y > 1)
                    indicatorPosX.Y = 1;
            }
            else
            {
                // Behind the camera the marker goes to the top edge, and X is clamped and then
                // flipped; for example 0.2 becomes 0.8.
                indicatorPosX.Y = 0;

                if(indicatorPosX.X < 0)
                    indicatorPosX.X = 0;

                if(indicatorPosX.X > 1)
                    indicatorPosX.X = 1;

                indicatorPosX.X = 1 - indicatorPosX.X;
            }

            // Scales to UI size and clamps so the whole control stays on screen; for example, a
            // width of 1920 with a 100-wide control at X 1 gives 1920, clamped to 1820.
            Point controlPosition = new Point(
                Mathf.Clamp(indicatorPosX.X * UI.Size.X, 0, UI.Size.X - control.Size.Width),
                Mathf.Clamp(indicatorPosX.Y * UI.Size.Y, 0, UI.Size.Y - control.Size.Height));

            // Distance is set for these three indicator types; any other control keeps its old
            // value.
            if(control is FlagIndicator)
            {
                (control as FlagIndicator).Distance = indicatorDistance;
            }
            else if(control is PlayerIndicator)
            {
                (control as PlayerIndicator).Distance = indicatorDistance;
            }
            else if(control is LocationIndicator)
            {
                (control as LocationIndicator).Distance = indicatorDistance;
            }

            control.Position = controlPosition;
            // Showing the control here undoes the per-frame hide at the start of UpdateBases.
            control.Visible = true;
        }


        private void UpdateContestedPoint(float time)
        {
            if(!PlayerActive())
            {
                return;
            }

            if(BelroTo.SequentialBattle.Client.ContestedPoint == null)
            {
                return;
            }

            if(Network.MyPlayer.Agent == null)
            {
                return;
            }

            Vector3 position = _client.ContestedPoint.Position;
            ClientTimers timers = _client.Timers;

            if(_flag == null)
            {
                _flag = new FlagIndicator();
                _client.Gui.Add(_flag);
            }

            // Reset every frame, so only the preparation phase shows a countdown.
            _flag.TimeLeft = 0.0f;

            if(timers.IsInPrepPhase)
            {
                _flag.Status = FlagIndicator.IndicatorStatus.Inactive;
                _flag.TimeLeft = timers.PrepTimeLeft;
            }
            else if(timers.IsInCapturePhase)
            {
                // HoldingTeam −1 means no one holds the point during capture; team 1 is shown as
                // FriendlyControl and any other holder as EnemyControl.
                if(timers.HoldingTeam == -1)
                {
                    _flag.Status = FlagIndicator.IndicatorStatus.Active;
                }
                else
                {
                    _flag.Status = (timers.HoldingTeam == 1) ? FlagIndicator.IndicatorStatus.FriendlyControl : FlagIndicator.IndicatorStatus.EnemyControl;
                }
            }
            else
            {
                _flag.Status = FlagIndicator.IndicatorStatus.Inactive;
            }

            UpdateControlPos(_flag, position, new Vector3(0, 0, 4));
        }

        private void UpdateBases(float time)
        {
            // Hidden first on every frame, so the marker stays hidden whenever the checks below
            // return early.
            if(_friendlyBase != null)
            {
                _friendlyBase.Visible = false;
            }

            if(!PlayerActive() || Network.MyPlayer.Agent == null)
            {
                return;
            }

            if(_friendlyBase == null)
            {
                _friendlyBase = new LocationIndicator();
                // The type is chosen once, at creation: team 1 gets Red and any other team Blue.
                _friendlyBase.Type = _client.PlayerTeam.Id == 1 ? LocationIndicator.IndicatorType.Red : LocationIndicator.IndicatorType.Blue;
                _client.Gui.Add(_friendlyBase);
            }

            // The spawn comes through the static SequentialControllers, which must already be
            // constructed.
            var friendlySpawn = SequentialControllers.Spawnpoints.GetTeamMainSpawpoint(_client.PlayerTeam.Id);
            UpdateControlPos(_friendlyBase, friendlySpawn.Position.Translation, new Vector3(0, 0, 4));
        }


        /// <summary>
        /// Ally widgets are removed from the GUI and forgotten. The contested flag, squad-mate and
        /// base indicators are only hidden, so the update handlers can show them again.
        /// </summary>
        public void RemoveLeftoverLabel()
        {
            if(_nearestVictoryPointLabel != null)
            {
                BelroTo.Game.ClientEntity.Gui.Remove(_nearestVictoryPointLabel);
                _nearestVictoryPointLabel = null;
            }

            foreach(var x in _allyPlayers)
            {
                BelroTo.Game.ClientEntity.Gui.Remove(x.Value);
            }

            _allyPlayers.Clear();

            if(_flag != null)
            {
                _flag.Visible = false;
            }

            foreach(var x in _squadMates)
            {
                x.Value.Visible = false;
            }

            if(_friendlyBase != null)
            {
                _friendlyBase.Visible = false;
            }
        }

        private bool PlayerActive()
        {
            // Only Spawned and FlagInteraction count as active; when neither holds, every frame
            // handler here returns early or hides its markers.
            return _client.PlayerState == PlayerState.Spawned || _client.PlayerState == PlayerState.FlagInteraction;
        }
    }
}
