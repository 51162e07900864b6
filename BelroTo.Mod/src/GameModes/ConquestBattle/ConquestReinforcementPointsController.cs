/*
 * On a dedicated server, Update runs once per interval and advances every reinforcement point's
 * wave counter. When a counter reaches the point's interval, the owning team gains that point's
 * income, capped at a limit summed from all points the team holds, and the new troop counts go to
 * clients. Initialize links each map area polygon to the reinforcement point inside it, and
 * IsInContestedArea uses those links. The server handlers forward capture events to clients. The
 * client handlers apply those events to local point info and spawn availability, then recolor the
 * strategic map.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    class ConquestReinforcementPointsController 
    {
        /// <summary>
        /// Resolved on every access, so each use sees the current shared battle instance.
        /// </summary>
        private static global::BelroTo.Mod.ConquestBattle ConquestBattle => global::BelroTo.Mod.BelroTo.ConquestBattle;

        /// <summary>
        /// Ticks run this many units apart, in the same units as the frame time passed to Update.
        /// </summary>
        const int UpdatesInterval = 1;
        /// <summary>
        /// Countdown to the next tick. It starts at 0, which is not below zero, so the first tick
        /// runs on the second frame after the first frame's time has been subtracted.
        /// </summary>
        float _lastIntervalPoint;
        /// <summary>
        /// Keyed by polygon. Dictionary.Add throws if two reinforcement points lie inside the same
        /// polygon.
        /// </summary>
        Dictionary<Polygon, ConquestReinforcementPoint> _reinforcementPointAreas = new Dictionary<Polygon, ConquestReinforcementPoint>();

        int _team1TroopsLimit;
        int _team2TroopsLimit;
        /// <summary>
        /// Starts false, so the first tick computes both limits. TroopsLimitChanged clears it again
        /// to force a recompute.
        /// </summary>
        bool _troopsLimitAdjusted;


        public ConquestReinforcementPointsController()
        {
            // Only a dedicated server subscribes Update. On other instances this object only
            // serves the client handlers.
            if (!Game.IsDedicatedServer)
                return;
            BattleEvent.BattleFrameStarted(Update);
        }

        public void Initialize()
        {
            foreach (var area in ConquestBattle.Server.MapAreaPolygons)
            {
                foreach (var rp in ConquestBattle.CapturablePointsManager.ReinforcementPoints)
                {
                    if (GeomHelper.PointInPolygon(rp.Position, area.Vertices.ToArray()))
                    {
                        // A point lying in no area polygon gets no entry, so positions near it are
                        // never treated as contested.
                        _reinforcementPointAreas.Add(area, rp);
                    }
                }
            }

            Game.Message($"Added {_reinforcementPointAreas.Count} reinforcement point areas");
        }

        /// <summary>
        /// Returns false when the position is in no area or that area's point is neutral. It also
        /// returns false when the friendly team holds the point and no capture is under way. Any
        /// other case counts as contested.
        /// </summary>
        public bool IsInContestedArea(Vector3 position, ConquestBattleTeam friendlyTeam)
        {
            var rp = NearestPoint(position);

            if (rp?.Team == null || (rp.Team == friendlyTeam && !rp.CapturingInProcess))
                return false;

            return true;
        }

        /// <summary>
        /// Returns the point of the first area, in dictionary enumeration order, whose polygon
        /// contains the position. No distance is compared.
        /// </summary>
        ConquestReinforcementPoint NearestPoint(Vector3 position)
        {
            foreach (var area in _reinforcementPointAreas)
            {
                if (GeomHelper.PointInPolygon(position, area.Key.Vertices.ToArray()))
                {
                    return area.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Neutral points count toward neither team. For example, team 1 holding points with limits
        /// 50 and 30 gets a limit of 80.
        /// </summary>
        void AdjustTroopsLimit()
        {
            _team1TroopsLimit = ConquestBattle.CapturablePointsManager.ReinforcementPoints.Where(point => point.Team != null && point.Team.Id == 1).Sum(p => p.ReinforcementsLimit);
            _team2TroopsLimit = ConquestBattle.CapturablePointsManager.ReinforcementPoints.Where(point => point.Team != null && point.Team.Id == 2).Sum(p => p.ReinforcementsLimit);
            Game.Message($"_team1TroopsLimit {_team1TroopsLimit}");
            Game.Message($"_team2TroopsLimit {_team2TroopsLimit}");
        }
        /// <summary>
        /// Only marks the limits stale. They are recomputed at the start of the next tick.
        /// </summary>
        public void TroopsLimitChanged()
        {
            _troopsLimitAdjusted = false;
        }

        void Update(float time)
        {
            // The countdown is reset before the work and the frame time is subtracted after it.
            // Ticks therefore fire roughly once per UpdatesInterval.
            if (_lastIntervalPoint < 0.0f)
            {
                _lastIntervalPoint = UpdatesInterval;
                if (!_troopsLimitAdjusted)
                {
                    _troopsLimitAdjusted = true;
                    AdjustTroopsLimit();
                }

                var updated = false;

                foreach (var rp in ConquestBattle.CapturablePointsManager.ReinforcementPoints)
                {
                    // Neutral points advance their counter too, so a newly captured point whose
                    // counter already passed its interval pays out on the next tick.
                    rp.CurrentReinforcementsWave += 1;
                    // With ReinforcementsInterval 3, an owned point pays on every third tick and
                    // its counter returns to 0.
                    if (rp.Team != null && rp.CurrentReinforcementsWave >= rp.ReinforcementsInterval)
                    {
                        // Any team id other than 1 uses team 2's limit.
                        var teamLimit = rp.Team.Id == 1 ? _team1TroopsLimit : _team2TroopsLimit;
                        // The cap also lowers a count that is already above the limit. For
                        // example, troops 100 with income 10 and limit 80 becomes 80, and troops
                        // 75 with income 10 and limit 80 becomes 80 as well.
                        var teamResult = Math.Min(ConquestBattle.GetTeam(rp.Team.Id).Troops + rp.ReinforcementsIncome, teamLimit);
                        ConquestBattle.GetTeam(rp.Team.Id).Troops = teamResult;
                        rp.CurrentReinforcementsWave = 0;
                        updated = true;
                    }
                }

                // At most one message per tick, carrying both teams' counts, and only when some
                // point paid out.
                if (updated) ConquestBattleNetworkTeamSync.SynchronizeTroopsCount.SendToInitializedClientsExcludeServer(ConquestBattle.GetTeam(1).Troops, ConquestBattle.GetTeam(2).Troops);
            }

            _lastIntervalPoint -= time;
        }

        // Server
        public void PointCapturingStarted(ConquestReinforcementPoint point)
        {
            Game.Message("PointCapturingStarted");
            ConquestBattleNetworkCapurablePoints.PointCapturingStarted.SendToInitializedClientsExcludeServer(point.Id, CapturablePointType.ReinforcementPoint);
        }

        // Server
        public void PointCapturingCanceled(ConquestReinforcementPoint point)
        {
            Game.Message("PointCapturingCanceled");
            ConquestBattleNetworkCapurablePoints.PointCapturingCanceled.SendToInitializedClientsExcludeServer(point.Id, CapturablePointType.ReinforcementPoint);
        }

        // Server
        public void PointBecameNeutral(ConquestReinforcementPoint point)
        {
            Game.Message("PointBecameNeutral");
            ConquestBattleNetworkCapurablePoints.PointBecameNeutral.SendToInitializedClientsExcludeServer(point.Id, CapturablePointType.ReinforcementPoint);
        }

        // Server
        public void PointCaptured(ConquestReinforcementPoint point)
        {
            Game.Message("PointCaptured");
            // The capture is broadcast first. The limit recompute is then queued, because the set
            // of owned points has changed.
            ConquestBattleNetworkCapurablePoints.PointCaptured.SendToInitializedClientsExcludeServer(point.Id, point.Team.Id, CapturablePointType.ReinforcementPoint);
            TroopsLimitChanged();
            // Capturing a point bound to a main spawn point reports a loss for the team that owned
            // that spawn point.
            if (point.BindedSpawnPoint?.SpawnPointType == ConquestBattleSpawnpointType.MainSpawnpointType)
            {
                ConquestBattle.Server.OnTeamLost(point.BindedSpawnPoint?.Team);
            }
        }


        // Client
        public void PointCapturingStartedClient(CapturablePointClientInfo point)
        {
            Game.Message("FlagCapturedClient");
            // While a capture is running, the bound spawn point cannot be used. The cancel and
            // capture handlers re-enable it.
            point.CapturingInProgress = true;
            if (point.BindedSpawnpoint != null)
            {
                point.BindedSpawnpoint.SpawningAvailable = false;
            }
            ConquestBattle.Client.StrategicMap.UpdateAreaColors();
        }

        // Client
        public void PointBecameNeutralClient(CapturablePointClientInfo point)
        {
            Game.Message("PointBecameNeutralClient");
            point.CapturingInProgress = false;
            // -1 marks the point as neutral in the client's point info.
            point.TeamId = -1;
            ConquestBattle.Client.StrategicMap.UpdateAreaColors();
        }

        // Client
        public void PointCapturingCanceledClient(CapturablePointClientInfo point)
        {
            Game.Message("PointCapturingCanceledClient");
            point.CapturingInProgress = false;
            if (point.BindedSpawnpoint != null)
            {
                point.BindedSpawnpoint.SpawningAvailable = true;
            }
            ConquestBattle.Client.StrategicMap.UpdateAreaColors();
        }

        // Client
        public void PointCapturedClient(CapturablePointClientInfo point, int teamId)
        {
            Game.Message("PointCapturedClient");
            point.CapturingInProgress = false;
            point.TeamId = teamId;
            Game.Message($"new team id {teamId}");
            if (point.BindedSpawnpoint != null)
            {
                // Any team id other than the local player's team maps to EnemyTeam.
                point.BindedSpawnpoint.Team = ConquestBattle.Client.PlayerTeam.Id == teamId ? ConquestBattle.Client.PlayerTeam : ConquestBattle.Client.EnemyTeam;
                point.BindedSpawnpoint.SpawningAvailable = true;
            }
            ConquestBattle.Client.StrategicMap.UpdateAreaColors();
        }

        // Client
        public void AddCapturablePointsClient(List<CapturablePointClientInfo> points)
        {
            Game.Message("Add reinforcement points");
            Game.Message($"points count {points.Count}");
            foreach (var cp in points)
            {
                // Dictionary.Add throws on a repeated point id, so each point must arrive only
                // once.
                ConquestBattle.Client.ReinforcementPoints.Add(cp.Id, cp);
                cp.AddEntity();
            }
        }
    }
}
