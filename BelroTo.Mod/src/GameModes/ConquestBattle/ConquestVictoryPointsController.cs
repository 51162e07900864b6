/*
 * On a dedicated server, each tick sums VictoryPointsReduceAmount over the victory points each
 * team holds. The difference between the two sums is drained from the team holding less, and the
 * new totals go to clients. When a team's points reach zero, its main-base reinforcement point
 * becomes capturable. Capturing that point leads to the team-lost call in the reinforcement
 * controller. Area lookup works as in the reinforcement controller. The capture handlers forward
 * events to clients or apply them, without touching spawn points.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    class ConquestVictoryPointsController 
    {
        private static global::BelroTo.Mod.ConquestBattle ConquestBattle => global::BelroTo.Mod.BelroTo.ConquestBattle;

        const int UpdatesInterval = 1;
        /// <summary>
        /// Countdown to the next tick, with the same timing as in the reinforcement controller: the
        /// first tick runs on the second frame.
        /// </summary>
        float _lastIntervalPoint;

        /// <summary>
        /// Each flag makes the depletion step run at most once for its team.
        /// </summary>
        bool _team1PointsDepleted;
        bool _team2PointsDepleted;

        /// <summary>
        /// Dictionary.Add throws if two victory points lie inside the same polygon.
        /// </summary>
        Dictionary<Polygon, ConquestVictoryPoint> _victoryPointAreas = new Dictionary<Polygon, ConquestVictoryPoint>();


        public ConquestVictoryPointsController()
        {
            if (!Game.IsDedicatedServer)
                return;
            BattleEvent.BattleFrameStarted(Update);
        }

        public void Initialize()
        {
            foreach (var area in ConquestBattle.Server.MapAreaPolygons)
            {
                foreach (var rp in ConquestBattle.CapturablePointsManager.VictoryPoints)
                {
                    if (GeomHelper.PointInPolygon(rp.Position, area.Vertices.ToArray()))
                    {
                        _victoryPointAreas.Add(area, rp);
                    }
                }
            }

            Game.Message($"Added {_victoryPointAreas.Count} victory point areas");
        }

        /// <summary>
        /// Returns false outside every area, for a neutral point, or for a friendly point that is
        /// not being captured. Otherwise it returns true.
        /// </summary>
        public bool IsInContestedArea(Vector3 position, ConquestBattleTeam friendlyTeam)
        {
            var rp = NearestPoint(position);

            if (rp?.Team == null || (rp.Team == friendlyTeam && !rp.CapturingInProcess))
                return false;

            return true;
        }

        /// <summary>
        /// Returns the point of the first containing area in enumeration order, not the point
        /// nearest by distance.
        /// </summary>
        ConquestVictoryPoint NearestPoint(Vector3 position)
        {
            foreach (var area in _victoryPointAreas)
            {
                if (GeomHelper.PointInPolygon(position, area.Key.Vertices.ToArray()))
                {
                    return area.Value;
                }
            }

            return null;
        }

        void Update(float time)
        {
            if (_lastIntervalPoint < 0.0f)
            {
                _lastIntervalPoint = UpdatesInterval;

                var updated = false;

                // Neutral points add to neither sum.
                var team1Value = ConquestBattle.CapturablePointsManager.VictoryPoints.Where(point => point.Team != null && point.Team.Id == 1).Sum(p => p.VictoryPointsReduceAmount);
                var team2Value = ConquestBattle.CapturablePointsManager.VictoryPoints.Where(point => point.Team != null && point.Team.Id == 2).Sum(p => p.VictoryPointsReduceAmount);

                // For example, if team 1 holds points worth 5 and team 2 holds points worth 2, the
                // delta is 3 and team 2 loses 3. A negative delta drains team 1 instead. Equal
                // holdings drain nobody.
                var delta = team1Value - team2Value;
                if (delta != 0)
                {
                    var team = delta < 0 ? ConquestBattle.GetTeam(1) : ConquestBattle.GetTeam(2);
                    // The drain is clamped at zero, so a team with 1 point and a delta of 3 ends at
                    // 0.
                    if (team.VictoryPoints > 0)
                    {
                        updated = true;
                        team.VictoryPoints = Math.Max(0, team.VictoryPoints - Math.Abs(delta));
                    }
                }

                if (updated) ConquestBattleNetworkTeamSync.SynchronizeVictoryPointsCount.SendToInitializedClientsExcludeServer(ConquestBattle.GetTeam(1).VictoryPoints, ConquestBattle.GetTeam(2).VictoryPoints);

                // Depletion fires when the points reach zero, at most once per team.
                if (ConquestBattle.GetTeam(1).VictoryPoints == 0 && !_team1PointsDepleted)
                {
                    _team1PointsDepleted = true;
                    OnVictoryPointsDepleted(ConquestBattle.GetTeam(1));
                }
                if (ConquestBattle.GetTeam(2).VictoryPoints == 0 && !_team2PointsDepleted)
                {
                    _team2PointsDepleted = true;
                    OnVictoryPointsDepleted(ConquestBattle.GetTeam(2));
                }
            }

            _lastIntervalPoint -= time;
        }

        void OnVictoryPointsDepleted(ConquestBattleTeam team)
        {
            // Looks for the first reinforcement point still held by the team whose bound spawn
            // point is a main spawn point. If there is none, nothing happens.
            var rp = ConquestBattle.CapturablePointsManager.ReinforcementPoints.FirstOrDefault(p => p.Team != null && p.Team.Equals(team) && p.BindedSpawnPoint?.SpawnPointType == ConquestBattleSpawnpointType.MainSpawnpointType);
            if (rp != null)
            {
                Game.Message(team.Name + " main base is vulnerable");
                rp.CapturingAvailable = true;
            }
        }

        // Server
        public void PointCapturingStarted(ConquestVictoryPoint point)
        {
            Game.Message("VictoryPointCapturingStarted");
            ConquestBattleNetworkCapurablePoints.PointCapturingStarted.SendToInitializedClientsExcludeServer(point.Id, CapturablePointType.VictoryPoint);
        }

        // Server
        public void PointCapturingCanceled(ConquestVictoryPoint point)
        {
            Game.Message("VictoryPointCapturingCanceled");
            ConquestBattleNetworkCapurablePoints.PointCapturingCanceled.SendToInitializedClientsExcludeServer(point.Id, CapturablePointType.VictoryPoint);
        }

        // Server
        public void PointCaptured(ConquestVictoryPoint point)
        {
            Game.Message("VictoryPointCaptured");
            ConquestBattleNetworkCapurablePoints.PointCaptured.SendToInitializedClientsExcludeServer(point.Id, point.Team.Id, CapturablePointType.VictoryPoint);
        }

        // Server
        public void PointBecameNeutral(ConquestVictoryPoint point)
        {
            Game.Message("PointBecameNeutral");
            ConquestBattleNetworkCapurablePoints.PointBecameNeutral.SendToInitializedClientsExcludeServer(point.Id, CapturablePointType.VictoryPoint);
        }

        // Client
        public void PointBecameNeutralClient(CapturablePointClientInfo point)
        {
            Game.Message("PointBecameNeutralClient");
            point.CapturingInProgress = false;
            // -1 marks the point as neutral on the client.
            point.TeamId = -1;
            ConquestBattle.Client.StrategicMap.UpdateAreaColors();
        }

        // Client
        public void PointCapturingStartedClient(CapturablePointClientInfo point)
        {
            Game.Message("VictoryPointCapturingStartedClient");
            // Unlike the reinforcement handlers, the victory-point handlers leave spawn
            // availability alone.
            point.CapturingInProgress = true;
            ConquestBattle.Client.StrategicMap.UpdateAreaColors();
        }

        // Client
        public void PointCapturingCanceledClient(CapturablePointClientInfo point)
        {
            Game.Message("VictoryPointCapturingCanceledClient");
            point.CapturingInProgress = false;
            ConquestBattle.Client.StrategicMap.UpdateAreaColors();
        }

        // Client
        public void PointCapturedClient(CapturablePointClientInfo point, int teamId)
        {
            Game.Message("VictoryPointCapturedClient");
            point.CapturingInProgress = false;
            point.TeamId = teamId;
            Game.Message($"new team id {teamId}");
            ConquestBattle.Client.StrategicMap.UpdateAreaColors();
        }

        // Client
        public void AddCapturablePointsClient(List<CapturablePointClientInfo> points)
        {
            Game.Message("Add victory points");
            Game.Message($"points count {points.Count}");
            foreach (var cp in points)
            {
                // Dictionary.Add throws on a repeated point id.
                ConquestBattle.Client.VictoryPoints.Add(cp.Id, cp);
                cp.AddEntity();
            }
        }
    }
}
