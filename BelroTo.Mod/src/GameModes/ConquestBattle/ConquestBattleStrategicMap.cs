/*
 * Runs the strategic map overlay shown while the client is in map mode. Initialize binds each map
 * area, by entity and by polygon, to the spawnpoint, victory point and reinforcement point whose
 * position lies inside the area's polygon. It must run before the other methods, because they read
 * only these tables. SwitchToMapMode moves an overview camera above the viewer, adds the area
 * entities to the scene and subscribes two per-frame handlers. One turns left clicks on terrain
 * into a waypoint, a fortify request or a spawnpoint selection. The other rebuilds player, squad
 * and waypoint markers once per second. SwitchToSpawnedMode undoes this and hides the map panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    internal class ConquestBattleStrategicMap
    {
        /// <summary>
        /// Height passed to every land marker this class creates.
        /// </summary>
        public const float MarkersHeight = 20f;
        private readonly float _updateMarkersInterval = 1f;

        /// <summary>
        /// Markers start as fresh entities so the first RemoveEntity calls have an object to act
        /// on.
        /// </summary>
        private Entity _playerMarker = new Entity();
        private Entity _waypointMarker = new Entity();
        private Entity _playerMarker2 = new Entity();
        /// <summary>
        /// Keyed by area entity, so a clicked entity can be turned into the spawnpoint shown in the
        /// actions panel.
        /// </summary>
        private readonly Dictionary<Entity, AbstractConquestBattleSpawnpoint> _spawnAreaEntities = new Dictionary<Entity, AbstractConquestBattleSpawnpoint>();
        private readonly List<Entity> _squadMarkers = new List<Entity>();
        /// <summary>
        /// Starts equal to the interval, so the first ProcessIcons frame already reaches 1 and
        /// draws markers at once.
        /// </summary>
        private float _updateMarkersTimer = 1f;

        /// <summary>
        /// Entity-keyed tables drive recoloring. The polygon-keyed tables below serve lookups by a
        /// world position.
        /// </summary>
        private readonly Dictionary<Entity, CapturablePointClientInfo> _victoryPointAreaEntities = new Dictionary<Entity, CapturablePointClientInfo>();
        private Dictionary<Entity, CapturablePointClientInfo> _reinforcementPointEntities = new Dictionary<Entity, CapturablePointClientInfo>();

        private readonly Dictionary<Polygon, CapturablePointClientInfo> _victoryPointAreas = new Dictionary<Polygon, CapturablePointClientInfo>();
        private Dictionary<Polygon, CapturablePointClientInfo> _reinforcementPointAreas = new Dictionary<Polygon, CapturablePointClientInfo>();

        /// <summary>
        /// Panels whose screen rectangles swallow clicks, so a press on a visible panel does not
        /// also select the area beneath it.
        /// </summary>
        private static readonly List<string> _strategicMapPanels = new List<string>{"strategicMapPanel", "CreateSquadPanel", "JoinSquadPanel", "SquadManagementPanel"};
        public static readonly uint NeutralReinforcementPointColor = GuiColor.LightGray.Value;
        public static readonly uint NeutralVictoryPointColor = GuiColor.Gold.Value;
        public static readonly uint ContestedAreaPoint = GuiColor.DarkRed.Value;
        public static uint SelectedPointColor = GuiColor.Green.Value;
        public static readonly uint PlayerMarker = GuiColor.Green.Value;
        public static readonly uint WaypointMarker = GuiColor.LightSalmon.Value;
        public static readonly uint SquadMatesMarker = GuiColor.YellowGreen.Value;


        public void Initialize()
        {
            // Tests every spawnpoint against every area. Dictionary.Add throws ArgumentException
            // if two spawnpoints fall inside one area, so each area may hold at most one.
            foreach (var area in BelroTo.ConquestBattle.Client.MapAreas)
            {
                foreach (var spawnpoint in ConquestControllers.Spawnpoints.Spawnpoints)
                {
                    if(GeomHelper.PointInPolygon(spawnpoint.Position.Translation, area.Key.Vertices.ToArray()))
                    {
                        _spawnAreaEntities.Add(area.Value, spawnpoint);
                    }
                }
            }
            Game.Message("Added " + _spawnAreaEntities.Count + " _spawnAreaEntities");

            // The same one-per-area rule applies to victory points, and below to reinforcement
            // points, for both the entity and polygon tables.
            foreach (var area in BelroTo.ConquestBattle.Client.MapAreas)
            {
                foreach (var point in BelroTo.ConquestBattle.Client.VictoryPoints)
                {
                    if (GeomHelper.PointInPolygon(point.Value.Position, area.Key.Vertices.ToArray()))
                    {
                        _victoryPointAreaEntities.Add(area.Value, point.Value);
                    }
                }
            }
            Game.Message("Added " + _victoryPointAreaEntities.Count + " _victoryPointAreaEntities");
            foreach (var area in BelroTo.ConquestBattle.Client.MapAreas)
            {
                foreach (var point in BelroTo.ConquestBattle.Client.ReinforcementPoints)
                {
                    if (GeomHelper.PointInPolygon(point.Value.Position, area.Key.Vertices.ToArray()))
                    {
                        _reinforcementPointEntities.Add(area.Value, point.Value);
                    }
                }
            }
            Game.Message("Added " + _reinforcementPointEntities.Count + " _victoryPointAreaEntities");


            foreach (var area in BelroTo.ConquestBattle.Client.MapAreas)
            {
                foreach (var point in BelroTo.ConquestBattle.Client.VictoryPoints)
                {
                    if (GeomHelper.PointInPolygon(point.Value.Position, area.Key.Vertices.ToArray()))
                    {
                        _victoryPointAreas.Add(area.Key, point.Value);
                    }
                }
            }
            Game.Message("Added " + _victoryPointAreas.Count + " _victoryPointAreas");

            foreach (var area in BelroTo.ConquestBattle.Client.MapAreas)
            {
                foreach (var point in BelroTo.ConquestBattle.Client.ReinforcementPoints)
                {
                    if (GeomHelper.PointInPolygon(point.Value.Position, area.Key.Vertices.ToArray()))
                    {
                        _reinforcementPointAreas.Add(area.Key, point.Value);
                    }
                }
            }
            Game.Message("Added " + _reinforcementPointAreas.Count + " _reinforcementPointAreas");

            // Colors areas right away from the current ownership.
            UpdateAreaColors();
        }


        private CapturablePointClientInfo NearestVictoryPoint(Vector3 position)
        {
            // Returns the point bound to the first polygon that contains the position, in
            // dictionary order, not the closest by distance. Returns null when no polygon contains
            // it.
            return _victoryPointAreas.Where(pair => GeomHelper.PointInPolygon(position, pair.Key.Vertices.ToArray())).Select(pair => pair.Value).FirstOrDefault();
        }


        private CapturablePointClientInfo NearestReinforcementPoint(Vector3 position)
        {
            return _reinforcementPointAreas.Where(pair => GeomHelper.PointInPolygon(position, pair.Key.Vertices.ToArray())).Select(pair => pair.Value).FirstOrDefault();
        }


        public void UpdateAreaColors()
        {
            foreach (var areaEntity in _reinforcementPointEntities)
            {
                // An ongoing capture overrides ownership. Otherwise TeamId -1 means neutral, and
                // any other value takes that team's color.
                if (areaEntity.Value.CapturingInProgress)
                {
                    Helper.SetColor(areaEntity.Key, ContestedAreaPoint);
                }
                else
                {

                    if (areaEntity.Value.TeamId == -1)
                    {
                        Helper.SetColor(areaEntity.Key, NeutralReinforcementPointColor);
                    }
                    else
                    {
                        Helper.SetColor(areaEntity.Key, ConquestBattleTeam.GetTeamColor(areaEntity.Value.TeamId).Value);

                    }
                }
            }
            foreach (var areaEntity in _victoryPointAreaEntities)
            {
                if (areaEntity.Value.CapturingInProgress)
                {
                    Helper.SetColor(areaEntity.Key, ContestedAreaPoint);
                }
                else
                {
                    // Victory areas follow the same rule but use gold for neutral instead of light
                    // gray.
                    uint color = 0;
                    switch (areaEntity.Value.TeamId)
                    {
                        case -1:
                            color = NeutralVictoryPointColor;
                            break;
                        default:
                            color = ConquestBattleTeam.GetTeamColor(areaEntity.Value.TeamId).Value;
                            break;
                    }
                    Helper.SetColor(areaEntity.Key, color);

                }
            }
        }

        private void ProcessStrategicMapRaycast(float time)
        {
            // Acts only on the frame the left button is clicked.
            if (!InputHandler.KeyClicked(KeyCode.MouseLeftButton)) return;

            if (PanelsAndMouseIntersects())
            {
                return;
            }

            var curMousePos = UI.MousePosition;
           
            // Dividing by the UI size turns pixels into viewport fractions. For example, (960,540)
            // on 1920×1080 becomes (0.5,0.5).
            var ray = World.View.Unproject(curMousePos / new Vector2(UI.Size.X, UI.Size.Y));

          
            var hit = new RaycastHit();
            // Casts 10000 units along the view ray against static terrain only, so units and other
            // dynamic objects never block the pick.
            World.Scene.Raycast(ray.Translation, (ray.Forward * 10000f), RaycastFlags.StaticGeometry, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain), ref hit);

            var selectionEntity = AreaEntityRaycast(hit.Position);

            // Modifiers are checked in order. Shift sets a waypoint only for the local squad
            // leader; otherwise it falls through. Ctrl requests fortification. A plain click
            // selects an area. A squad leader holding Shift and Ctrl gets a waypoint.
            if (InputHandler.KeyDown(KeyCode.Shift) && BelroTo.ConquestBattle.Client.PlayerSquad != null && BelroTo.ConquestBattle.Client.PlayerSquad.SquadLeader.PlayerId == Network.MyPlayer.Id)
            {
                AddWaypoint(hit.Position);
                return;

            }

            if (InputHandler.KeyDown(KeyCode.Control))
            {
                FortifyPointRequest(hit.Position);
                return;
            }

            // Clicks that land outside every area do nothing.
            if (selectionEntity == null) return;
            ProcessSelectedEntity(selectionEntity);
        }

        private void FortifyPointRequest(Vector3 pos)
        {
            // Only the team leader may request fortification. The request also needs a clicked
            // area with a bound reinforcement point, and it sends that point's Id.
            if (BelroTo.ConquestBattle.Client.PlayerTeam.TeamLeaderId != Network.MyPlayer.Id)
            {
                Game.Message("you are not teamleader");
                return;
            }
            var polygon = AreaPolygonRaycast(pos);

            if (polygon == null) return;
            CapturablePointClientInfo point;
            if (!_reinforcementPointAreas.TryGetValue(polygon, out point))
            {
                Game.Message("No binded reinforcement point!");
                return;
            }


            ConquestBattleNetworkFortifying.SendWagonRequest.SendToServer(point.Id);
        }


        private void AddWaypoint(Vector3 pos)
        {

            // Keeps a single waypoint marker. The old one is removed before a 10-unit square is
            // placed, and the server is told the squad's new waypoint.
            SuperKludge.RemoveEntity(_waypointMarker);
            _waypointMarker = MarkersHelper.CreateLandMarker(MarkersHelper.CreateSquarePolygon(pos, 10f), WaypointMarker, MarkersHeight);
            ConquestBattleNetworkSquads.SetWaypoint.SendToServer(BelroTo.ConquestBattle.Client.PlayerSquad.Id, pos);
        }

        private void ProcessIcons(float time)
        {
            // Accumulates frame time and redraws at most once per interval. Example: frames of
            // 0.4, 0.4 and 0.3 reach 1.1, trigger a redraw and reset the timer to 0, dropping the
            // extra 0.1.
            _updateMarkersTimer += time;
            if (_updateMarkersTimer < _updateMarkersInterval) return;
            _updateMarkersTimer = 0;
            
            // Markers are rebuilt from scratch. When the local agent is null, the player arrow is
            // removed and not recreated.
            SuperKludge.RemoveEntity(_playerMarker);
            SuperKludge.RemoveEntity(_playerMarker2);
            if (Network.MyPlayer.Agent != null)
            {
                var arrow = MarkersHelper.CreateArrowPolygon(Network.MyPlayer.Agent.Position.Translation, 10f);

                
                // The arrow is placed at the agent's position and then turned to its look
                // direction.
                arrow.Position = new Transform(Network.MyPlayer.Agent.Position.Translation);

                MarkersHelper.TurnPolygon(arrow, Network.MyPlayer.Agent.LookDir);
                _playerMarker = MarkersHelper.CreateLandMarker(arrow, PlayerMarker, MarkersHeight);

            }

            foreach (var marker in _squadMarkers)
            {
                SuperKludge.RemoveEntity(marker);
            }
            _squadMarkers.Clear();
            if (BelroTo.ConquestBattle.Client.PlayerSquad != null)
            {
                foreach (var mate in BelroTo.ConquestBattle.Client.PlayerSquad.Members)
                {
                    // Skips the local player. Mates with no matching network player or no agent
                    // get no arrow that refresh.
                    if (mate.PlayerId != Network.MyPlayer.Id)
                    {
                        var player = Network.Players.FirstOrDefault(p => p.Id == mate.PlayerId);
                        if (player != null && player.Agent != null)
                        {
                            var pos = player.Agent.Position.Translation;

                            var arrow = MarkersHelper.CreateArrowPolygon(pos, 10f);

                            arrow.Position = new Transform(pos);

                            MarkersHelper.TurnPolygon(arrow, player.Agent.LookDir);
                            var marker = MarkersHelper.CreateLandMarker(arrow, SquadMatesMarker, MarkersHeight);
                            _squadMarkers.Add(marker);

                        }
                    }
                }
                var waypoint = BelroTo.ConquestBattle.Client.PlayerSquad.Waypoint;
                // Vector3.Zero counts as "no waypoint", so the server's waypoint is redrawn only
                // when set. This replaces any marker placed locally by AddWaypoint.
                if (!waypoint.Equals(Vector3.Zero))
                {
                    SuperKludge.RemoveEntity(_waypointMarker);
                    _waypointMarker = MarkersHelper.CreateLandMarker(MarkersHelper.CreateSquarePolygon(BelroTo.ConquestBattle.Client.PlayerSquad.Waypoint, 10f), WaypointMarker, MarkersHeight);
                }
            }

            // Every point marker is removed each refresh. Only reinforcement point markers are
            // added back, and only while the local player has an agent.
            foreach (var point in BelroTo.ConquestBattle.Client.ReinforcementPoints.Values)
            {
                point.RemoveMarker();
            }
            foreach (var point in BelroTo.ConquestBattle.Client.VictoryPoints.Values)
            {
                point.RemoveMarker();
            }

            if (Network.MyPlayer.Agent != null)
            {
                foreach (var point in BelroTo.ConquestBattle.Client.ReinforcementPoints.Values)
                {
                    point.AddMarker();
                }

            }

        }


        private void ProcessSelectedEntity(Entity entity)
        {
            // Recoloring all areas first clears the previous selection's highlight. The highlight
            // stays even when the area has no spawnpoint and the panel is not told.
            UpdateAreaColors();
            Helper.SetColor(entity, SelectedPointColor);
            AbstractConquestBattleSpawnpoint spawnpoint;
            if(!_spawnAreaEntities.TryGetValue(entity, out spawnpoint))
            {
                Game.Message("No binded spawnpoint!");
                return;
            }
            BelroTo.Game.GuiManager.GetControl<StrategicMapActionsPanel>("strategicMapPanel").PointSelected(spawnpoint);
        }

        private Entity AreaEntityRaycast(Vector3 hitPos)
        {
            // Returns the first area in MapAreas order whose polygon contains the hit, or null.
            // AreaPolygonRaycast below is the same search returning the polygon.
            foreach (var area in BelroTo.ConquestBattle.Client.MapAreas)
            {
                if (GeomHelper.PointInPolygon(hitPos, area.Key.Vertices.ToArray()))
                {
                    return area.Value;
                }
            }
            return null;
        }

        private Polygon AreaPolygonRaycast(Vector3 hitPos)
        {
            foreach (var area in BelroTo.ConquestBattle.Client.MapAreas)
            {
                if (GeomHelper.PointInPolygon(hitPos, area.Key.Vertices.ToArray()))
                {
                    return area.Key;
                }
            }
            return null;
        }

        public void SwitchToMapMode()
        {
            BelroTo.ConquestBattle.Client.ClientState = ConquestClientState.MapMode;

            // Removes the leftover on-screen label before the view switches.
            BelroTo.ConquestBattle.Client.ShowConquestBattleLabels.RemoveLeftoverLabel();
            var pos = Camera.ViewerPosition;

            // The overview camera starts 500 units above the current viewer position.
            OverviewMapCamera.TurnOn(new Vector3(pos.Translation.X, pos.Translation.Y, pos.Translation.Z + 500),
                new Vector3(-1000, -1000, 0),
                new Vector3(1000, 1000, 0), Vector3.Zero, Vector3.Zero, 450f, 500, 45f, true, false, true, 90);

            foreach (var areaEntity in BelroTo.ConquestBattle.Client.MapAreas)
            {
                // Area entities are in the scene only in map mode. SwitchToSpawnedMode sets their
                // Scene back to null.
                areaEntity.Value.Scene = World.Scene;
            }

            // Subscribes both per-frame handlers. SwitchToSpawnedMode makes the matching calls
            // with false.
            BattleEvent.BattleFrameStarted(ProcessStrategicMapRaycast, true);
            BattleEvent.BattleFrameStarted(ProcessIcons, true);

            // The actions panel is updated before it is shown, so it opens with current data.
            BelroTo.Game.GuiManager.GetControl<StrategicMapActionsPanel>("strategicMapPanel").Update();
            BelroTo.Game.GuiManager.ShowControl("strategicMapPanel", true);
            UpdateAreaColors();

            
        }

        public void SwitchToSpawnedMode()
        {
            BelroTo.ConquestBattle.Client.ClientState = ConquestClientState.Spawned;

            OverviewMapCamera.TurnOff();

            // Leaving map mode removes reinforcement markers and takes area, squad and player
            // markers out of the scene. It also turns off the overview camera and hides the
            // strategic panels.
            foreach (var point in BelroTo.ConquestBattle.Client.ReinforcementPoints.Values)
            {
                point.RemoveMarker();
            }
            foreach (var areaEntity in BelroTo.ConquestBattle.Client.MapAreas)
            {
                areaEntity.Value.Scene = null;
            }
            foreach (var marker in _squadMarkers)
            {
                marker.Scene = null;
            }

            _playerMarker.Scene = null;


            BattleEvent.BattleFrameStarted(ProcessStrategicMapRaycast, false);
            BattleEvent.BattleFrameStarted(ProcessIcons, false);
            CloseStrategicPanels();
        }


        private void UpdateCamera(float time)
        {
            var cameraPosition = Camera.ViewerPosition; 
            World.View.SetCamera(cameraPosition, 60.0f, 0.3f, 5000);
            Camera.LockCamera = true;
        }

        public void CloseStrategicPanels()
        {
            // Hides the panels listed in ConquestBattleGui.StrategicMapPanels.
            foreach (var panelName in ConquestBattleGui.StrategicMapPanels)
            {
                BelroTo.Game.GuiManager.HideControl(panelName);
            }
        }

        private bool PanelsAndMouseIntersects()
        {
            foreach (var panelName in _strategicMapPanels)
            {
                var panel = BelroTo.Game.GuiManager.GetControl(panelName);
                if(panel.Visible)
                {
                    // Treats the widget position as the panel's top-left corner in the same pixel
                    // space as UI.MousePosition. The mouse is tested at z = 0 against the
                    // rectangle from PanelBoundingBox.
                    Vector2 leftCorner = panel.ControlWidget.Position;
                    Vector2 size = panel.ControlWidget.Size;
                    if (GeomHelper.PointInPolygon(new Vector3(UI.MousePosition, 0), PanelBoundingBox(leftCorner, size)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static Vector3[] PanelBoundingBox(Vector2 leftCorner, Vector2 size)
        {

            // Corners run in order around the rectangle. Example: corner (100,50) and size
            // (200,80) give (100,50), (100,130), (300,130), (300,50).
            return new[] { new Vector3(leftCorner.X, leftCorner.Y, 0), new Vector3(leftCorner.X, leftCorner.Y + size.Y, 0), new Vector3(leftCorner.X + size.X, leftCorner.Y + size.Y, 0), new Vector3(leftCorner.X + size.X, leftCorner.Y, 0) };
        }
    }
}
