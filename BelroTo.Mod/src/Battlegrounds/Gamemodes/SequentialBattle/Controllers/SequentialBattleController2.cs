/*
 * Runs the server-side scoring loop of a sequential battle and relays capture-point events between
 * server and clients. On a dedicated server the constructor hooks Update to the battle frame.
 * Every UpdatesInterval seconds, Update gives victory points to the owners of non-main-base
 * points, sends the scores to clients and ends the battle once a team reaches the cap. It also
 * adds extra point pairs as the active player count crosses thresholds. Initialize builds the
 * area-to-point map that IsInContestedArea reads, while the Client methods update local point info
 * and recolour the strategic map.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Mod.GameModes.ConquestBattle;
using BelroTo.Mod.GameModes.SequentialBattle;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using System;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.SequentialBattle.Controllers
{
    class SequentialBattleController2
    {
        /// <summary>
        /// Also the dividend in Update's per-point award, so it sets both the timer period and the
        /// points shared out per tick.
        /// </summary>
        private const int UpdatesInterval = 5;   // each 5 secs
        /// <summary>
        /// Consumed in order: each entry can trigger one AddAdditionalFlags call from Update,
        /// because the call advances currentThresholdIndex.
        /// </summary>
        public int[] PlayerCountThresholds = new int[] {10, 30, 60};
        /// <summary>
        /// Index of the next threshold still to be crossed; it equals the array length once all are
        /// used.
        /// </summary>
        private int currentThresholdIndex = 0;

        /// <summary>
        /// Set in the constructor from the server's attacker troops per attack player, and decides
        /// whether SyncTroopsFirstFrame is hooked.
        /// </summary>
        public bool IsRaidMode = false;

        public const int TOTAL_V_POINTS_POOL = 5;
        /// <summary>
        /// Cap for each team's score: Update clamps to it, and reaching it ends the battle.
        /// </summary>
        public const int V_POINTS_TO_WIN = 500;
        /// <summary>
        /// Seconds left until the next scoring tick. It starts at 0, which is not below 0, so the
        /// first frame only counts down and scoring first runs on the second frame.
        /// </summary>
        private float _lastIntervalPoint;
        /// <summary>
        /// Passed as a flag to InitialisePointPair. With a game start at 100 s and the current time
        /// at 170 s, 70 ≤ 90 gives true.
        /// </summary>
        private const float FLAG_REINFORCE_TIME = 90;

        /// <summary>
        /// Keys are area polygons and values are the reinforcement point inside each one.
        /// Dictionary.Add throws on a repeated key, so each area may hold at most one point.
        /// </summary>
        private Dictionary<Polygon, ConquestReinforcementPoint> _reinforcementPointAreas = new Dictionary<Polygon, ConquestReinforcementPoint>();

        /// <summary>
        /// The bool passed with each handler pairs with false in StopUpdating and
        /// SyncTroopsFirstFrame to attach or detach it.
        /// </summary>
        public SequentialBattleController2()
        {
            if (!global::BelroTo.Sdk.Internals.Game.IsDedicatedServer) {
                return;
            }

            IsRaidMode = BattlegroundsServerController.ServerInitParams.AttackerTroopsPerAttackPlayer > 0;

            BattleEvent.BattleFrameStarted(Update, true);
            if (IsRaidMode) {
                BattleEvent.BattleFrameStarted(SyncTroopsFirstFrame, true);
            }
        }

        /// <summary>
        /// Detaches itself before calling SyncTroops, so it acts on one frame only.
        /// </summary>
        public void SyncTroopsFirstFrame(float time)
        {
            BattleEvent.BattleFrameStarted(SyncTroopsFirstFrame, false);
            SyncTroops();
        }


        public void SyncTroops()
        {
        }

        /// <summary>
        /// Must run before IsInContestedArea; until then the map is empty and every position counts
        /// as uncontested. It tests each point against each area.
        /// </summary>
        public void Initialize()
        {
            // The areas and their points are the server's; a client has neither.
            if (!global::BelroTo.Sdk.Internals.Game.IsDedicatedServer) {
                return;
            }

            // Each map area holds the reinforcement point inside it.
            foreach (var area in BelroTo.SequentialBattle.Server.MapAreaPolygons)
            {
                foreach (var rp in BelroTo.SequentialBattle.CapturablePointsManager.ReinforcementPoints)
                {
                    if (GeomHelper.PointInPolygon(rp.Position, area.Vertices.ToArray()))
                        _reinforcementPointAreas.Add(area, rp);
                }
            }
        }


        /// <summary>
        /// The &amp;&amp; binds tighter than ||. A point owned by friendlyTeam and not being
        /// captured gives false, the same point under capture gives true, and an enemy-held point
        /// gives true. A neutral point or a position outside every area gives false.
        /// </summary>
        public bool IsInContestedArea(Vector3 position, ConquestBattleTeam friendlyTeam)
        {
            ConquestReinforcementPoint reinforcementPoint = NearestPoint(position);
            if (reinforcementPoint?.Team == null || reinforcementPoint.Team == friendlyTeam && !reinforcementPoint.CapturingInProcess)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Not a distance search: it returns the point of the first area, in dictionary order,
        /// whose polygon contains the position, or null.
        /// </summary>
        private ConquestReinforcementPoint NearestPoint(Vector3 position)
        {
            foreach (var item in _reinforcementPointAreas)
            {
                if (GeomHelper.PointInPolygon(position, item.Key.Vertices.ToArray()))
                    return item.Value;
            }
            return null;
        }

        /// <summary>
        /// Ends the battle as a draw between teams 1 and 2 whatever their scores are.
        /// </summary>
        public void EndByTime()
        {
            var teamsWithScores = new List<SequentialBattleTeam>();
            teamsWithScores.Add(BelroTo.SequentialBattle.GetTeam(1));
            teamsWithScores.Add(BelroTo.SequentialBattle.GetTeam(2));
            BelroTo.SequentialBattle.Server.OnTeamsDraw(teamsWithScores);
        }

        /// <summary>
        /// Counts non-main-base points that team_id owns and that are reinforced; neutral points
        /// are skipped.
        /// </summary>
        public int GetReinforcedPointsForTeam(int team_id)
        {
            int points = 0;
            foreach (var pt in BelroTo.SequentialBattle.CapturablePointsManager.SequentialBattlePoints.Where(p => p.PointType != SequentialBattlePointType.MainBase))
            {
                if (pt.Team != null && pt.Team.Id == team_id && pt.Reinforced)
                    points++;
            }
            return points;
        }


        /// <summary>
        /// Does nothing under the old system. The message reads the index before the increment, so
        /// it names the threshold just crossed.
        /// </summary>
        public void AddAdditionalFlags()
        {
            if (!BelroTo.SequentialBattle.Server.Initializer.UsingOldSystem) {
                BelroTo.SequentialBattle.Server.Initializer.InitialisePointPair(
                    World.Time - BelroTo.SequentialBattle.Server.Initializer.GameStartTime <= FLAG_REINFORCE_TIME
                );
                Game.Message("Enough players to cross " + PlayerCountThresholds[currentThresholdIndex] + " player threshold!");
                currentThresholdIndex++;
            }
        }

        public void StopUpdating()
        {
            BattleEvent.BattleFrameStarted(Update, false);
        }

        /// <summary>
        /// Minimum seconds after game start before a crossed threshold may add flags.
        /// </summary>
        private const float TIME_TO_ADD_POINTS = 10f;
        /// <summary>
        /// time is subtracted from the countdown, so it is treated as the seconds elapsed since the
        /// last frame. Nothing runs once the battle is finished.
        /// </summary>
        private void Update(float time)
        {
            if (BelroTo.SequentialBattle.State.BattleStatus != Mod.GameModes.SequentialBattle.SequentialBattleStatus.Finished)
            {
                // At most one threshold is handled per frame.
                if (!BelroTo.SequentialBattle.Server.Initializer.UsingOldSystem && currentThresholdIndex < PlayerCountThresholds.Count()) {
                    int activePlayerCount = BelroTo.Game.Players.Where(p => p.Team.Active).Count();
                    if (activePlayerCount >= PlayerCountThresholds[currentThresholdIndex]) {
                        // With 30 active players at 8 s, the message is logged once. Flags are
                        // added on a later frame after 10 s if the count still holds.
                        if ((World.Time - BelroTo.SequentialBattle.Server.Initializer.GameStartTime) >= TIME_TO_ADD_POINTS) {
                            AddAdditionalFlags();
                        } else if (!tooEarlyLogShown) {
                            Game.Message("Earliest point server could have added flags. " + activePlayerCount 
                                    + " players at " + (World.Time - BelroTo.SequentialBattle.Server.Initializer.GameStartTime) 
                                    + " seconds.");
                            tooEarlyLogShown = true;
                        }
                    }
                }

                // Scoring tick, reached once the countdown drops below zero.
                if (_lastIntervalPoint < 0)
                {
                    var team1 = BelroTo.SequentialBattle.GetTeam(1);
                    var team2 = BelroTo.SequentialBattle.GetTeam(2);

                    // The countdown is reset to 5 rather than increased by 5, so any overshoot
                    // below zero is dropped.
                    _lastIntervalPoint = UpdatesInterval;
                    int currentPoints = BelroTo.SequentialBattle.CapturablePointsManager.SequentialBattlePoints.Where(p => p.PointType != SequentialBattlePointType.MainBase && p.Active).Count();

                    // Shares UpdatesInterval among the active non-main-base points and rounds up.
                    // With 3 active points, ceil(5/3) gives 2 per owned point; with 5 or more it
                    // gives 1. The loop below pays every owned non-main-base point, active or not.
                    int pointsToAdd = (int)Mathf.Ceiling((float)UpdatesInterval / currentPoints);
                    bool someFlagCaptured = false;

                    // Each owned point adds pointsToAdd to its owner, clamped at V_POINTS_TO_WIN.
                    // An owner id other than 1 or 2 throws.
                    foreach (var point in BelroTo.SequentialBattle.CapturablePointsManager.SequentialBattlePoints.Where(p => p.PointType != SequentialBattlePointType.MainBase))
                    {
                        if (point.Team != null)
                        {
                            someFlagCaptured = true;
                            if (point.Team.Id == 1)
                                team1.VictoryPoints = Mathf.Min(V_POINTS_TO_WIN, team1.VictoryPoints + pointsToAdd);
                            else if (point.Team.Id == 2)
                                team2.VictoryPoints = Mathf.Min(V_POINTS_TO_WIN, team2.VictoryPoints + pointsToAdd);
                            else
                                throw new Exception("SequentialBattleController2 wrong team!");
                        }
                    }

                    // When every point is neutral, no scores are sent and no end of battle is
                    // checked on this tick.
                    if (someFlagCaptured)
                    {
                        int team1Score = team1.VictoryPoints;
                        int team2Score = team2.VictoryPoints;


                        SequentialBattleNetworkMessages.SynchronizeVictoryPointsCount.SendToInitializedClientsExcludeServer(new object[] { team1Score, team2Score, "" });

                        var teamsWithScores = new List<SequentialBattleTeam>();
                        teamsWithScores.Add(team1);
                        teamsWithScores.Add(team2);

                        // Both teams at the cap give a draw. Otherwise the loser is reported
                        // before the winner.
                        if (team1Score >= V_POINTS_TO_WIN)
                        {
                            Game.Message("Team 1 victory points reached");
                            if (team2Score >= V_POINTS_TO_WIN)
                            {
                                Game.Message("... also for team 2");
                                BelroTo.SequentialBattle.Server.OnTeamsDraw(teamsWithScores);
                            }
                            else
                            {
                                BelroTo.SequentialBattle.Server.OnTeamLost(team2);
                                BelroTo.SequentialBattle.Server.OnTeamWin(team1);
                            }
                        }
                        else if (team2Score >= V_POINTS_TO_WIN)
                        {
                            Game.Message("Team 2 victory points reached");
                            if (team1Score >= V_POINTS_TO_WIN)
                            {
                                Game.Message("... also for team 1");
                                BelroTo.SequentialBattle.Server.OnTeamsDraw(teamsWithScores);
                            }
                            else
                            {
                                BelroTo.SequentialBattle.Server.OnTeamLost(team1);
                                BelroTo.SequentialBattle.Server.OnTeamWin(team2);
                            }
                        }
                    }
                }
                // Decremented on every unfinished frame, including the frame that just scored.
                _lastIntervalPoint -= time;
            }
        }

        public void PointCapturingStarted(ConquestReinforcementPoint point)
        {
            Game.Message("PointCapturingStarted");
            // Broadcast to initialized clients, excluding the server, with the point id and its
            // type.
            ConquestBattleNetworkCapurablePoints.PointCapturingStarted.SendToInitializedClientsExcludeServer(new object[]
            {
                    point.Id,
                    CapturablePointType.ReinforcementPoint
            });
        }

        public void PointCapturingCanceled(ConquestReinforcementPoint point)
        {
            Game.Message("PointCapturingCanceled");
            ConquestBattleNetworkCapurablePoints.PointCapturingCanceled.SendToInitializedClientsExcludeServer(new object[]
            {
                    point.Id,
                    CapturablePointType.ReinforcementPoint
            });
        }

        public void PointBecameNeutral(ConquestReinforcementPoint point)
        {
            Game.Message("PointBecameNeutral");
            ConquestBattleNetworkCapurablePoints.PointBecameNeutral.SendToInitializedClientsExcludeServer(new object[]
            {
                    point.Id,
                    CapturablePointType.ReinforcementPoint
            });
        }

        public void PointCaptured(ConquestReinforcementPoint point)
        {
            Game.Message("PointCaptured");
            // Unlike the other broadcasts, this one also carries the new owner's team id, which
            // the client applies in PointCapturedClient.
            ConquestBattleNetworkCapurablePoints.PointCaptured.SendToInitializedClientsExcludeServer(new object[]
            {
                    point.Id,
                    point.Team.Id,
                    CapturablePointType.ReinforcementPoint
            });

            // Capturing a point bound to a main spawn point makes the team recorded on that spawn
            // point lose the conquest battle.
            if (point.BindedSpawnPoint?.SpawnPointType == ConquestBattleSpawnpointType.MainSpawnpointType)
            {
                BelroTo.ConquestBattle.Server.OnTeamLost(point.BindedSpawnPoint?.Team);
            }
        }


        /// <summary>
        /// Spawning at the bound spawn point stays off until a cancel or a capture turns it back
        /// on.
        /// </summary>
        public void PointCapturingStartedClient(CapturablePointClientInfo point)
        {
            Game.Message("FlagCapturedClient");
            point.CapturingInProgress = true;
            if (point.BindedSpawnpoint != null) point.BindedSpawnpoint.SpawningAvailable = false;
            BelroTo.ConquestBattle.Client.StrategicMap.UpdateAreaColors();
        }

        public void PointBecameNeutralClient(CapturablePointClientInfo point)
        {
            Game.Message("PointBecameNeutralClient");
            point.CapturingInProgress = false;
            // -1 marks the point as owned by no team.
            point.TeamId = -1;
            BelroTo.ConquestBattle.Client.StrategicMap.UpdateAreaColors();
        }

        public void PointCapturingCanceledClient(CapturablePointClientInfo point)
        {
            Game.Message("PointCapturingCanceledClient");
            point.CapturingInProgress = false;
            if (point.BindedSpawnpoint != null) point.BindedSpawnpoint.SpawningAvailable = true;
            BelroTo.ConquestBattle.Client.StrategicMap.UpdateAreaColors();
        }

        public void PointCapturedClient(CapturablePointClientInfo point, int teamId)
        {
            Game.Message("PointCapturedClient");
            point.CapturingInProgress = false;
            point.TeamId = teamId;
            Game.Message("new team id " + teamId);
            if (point.BindedSpawnpoint != null)
            {
                // The spawn point goes to the player's team when the ids match, and to EnemyTeam
                // for any other id.
                point.BindedSpawnpoint.Team = BelroTo.ConquestBattle.Client.PlayerTeam.Id == teamId ? BelroTo.ConquestBattle.Client.PlayerTeam : BelroTo.ConquestBattle.Client.EnemyTeam;
                point.BindedSpawnpoint.SpawningAvailable = true;
            }
            BelroTo.ConquestBattle.Client.StrategicMap.UpdateAreaColors();
        }

        /// <summary>
        /// Registers each point by Id and then creates its entity. A repeated Id makes
        /// Dictionary.Add throw, which stops the rest of the list.
        /// </summary>
        public void AddCapturablePointsClient(List<CapturablePointClientInfo> points)
        {
            Game.Message("Add reinforcement points");
            Game.Message("points count " + points.Count);
            foreach (CapturablePointClientInfo item in points)
            {
                BelroTo.ConquestBattle.Client.ReinforcementPoints.Add(item.Id, item);
                item.AddEntity();
            }
        }


        /// <summary>
        /// Set after the first too-early message, so Update logs that message only once for the
        /// controller's lifetime.
        /// </summary>
        bool tooEarlyLogShown = false;
    }
}
