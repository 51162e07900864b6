/*
 * Builds the server-side state of a sequential battle from config and from named map props.
 * InitBattle loads the JSON config or falls back to defaults, then derives timing, teams, base
 * points and capturable points in a fixed order. Props named with the objective prefix become
 * capturable points, and the two base props become main bases whose capture ends the battle. When
 * the map uses multi-digit point names, index groups after the first stay in a queue.
 * InitialisePointPair later draws from that queue at random, activates the group and tells clients
 * about it. Point events are relayed to clients through network messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic;
using static BelroTo.Mod.GameModes.SequentialBattle.Controllers.SequentialControllers;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Mod.Gui1;
using Newtonsoft.Json;

namespace BelroTo.Mod.GameModes.SequentialBattle.Server
{
    class SequentialBattleInitializer
    {
        public double GameStartTime = 0;

        /// <summary>
        /// Created in InitBattle; GetUninitialisedPointPair needs it, so InitBattle must run before
        /// any pair is drawn.
        /// </summary>
        private Random _rnd;
        private readonly SequentialBattleServer _server;
        private Transform _firstTeamSpawn;
        private Transform _freeCameraSpawn;
        private Transform _secondTeamSpawn;
        private Transform _team1BasePosition;
        private Transform _team2BasePosition;

        /// <summary>
        /// Prefixes are matched against prop names; the character right after the prefix must be a
        /// digit, because sorting and indexing parse it with int.Parse.
        /// </summary>
        public static string ObjectivePropName = "area_";
        public static string ObjectivePropNameRaid = "raid_area_";
        public static String MainBasePropNameTeam1 = "base_attackers";
        public static string MainBasePropNameTeam2 = "base_defenders";
        public static string MainBasePropNameTeam1Raid = "raidbase_attackers";
        public static string MainBasePropNameTeam2Raid = "raidbase_defenders";

        /// <summary>
        /// Counts the pairs activated through InitialisePointPair; it is only used in the broadcast
        /// message.
        /// </summary>
        public int PointPairsInitialised = 0;

        /// <summary>
        /// Holds the point indexes that have not been activated yet. It is filled only when
        /// UsingOldSystem is false, and each index leaves it once it is drawn.
        /// </summary>
        private List<int> uninitialisedPointPairs;

        public SequentialBattleConfig BattleConfig;
        public double BattleEnds;
        public double BattleStarts;
        /// <summary>
        /// Set when any single-character point name has index 1. It switches the post-loop setup to
        /// activating every point at once.
        /// </summary>
        public bool UsingOldSystem;

        public SequentialBattleInitializer(SequentialBattleServer server)
        {
            _server = server;
        }

        /// <summary>
        /// The order of steps matters. BattleConfig must be loaded before GetInputValues reads its
        /// durations. _freeCameraSpawn is set in GetInputValues and only published later in
        /// InitComponents.
        /// </summary>
        public void InitBattle() 
        {
            _rnd = new Random();
            string path = BelroTo.GetDataPath("sequentialBattleNewConfig.json");
            if (File.Exists(path))
            {
                BattleConfig = JsonConvert.DeserializeObject<SequentialBattleConfig>(File.ReadAllText(path));
            }
            else
            {
                Game.Message("could not find " + path + ", using defaults");
                BattleConfig = SequentialBattleConfig.Default;
            }
            GetInputValues();
            SetUpTeams();
            SetUpMap();
            InitComponents();
        }

        private void GetInputValues()
        {
            // The free camera spawns 50 units above the ground at the first prop with the
            // objective prefix, so the map needs at least one such prop.
            _freeCameraSpawn = World.Props.FirstOrDefault(p => Helper.Name(p).StartsWith(ObjectivePropName)).Position.GetAlignedToGround().TranslateZ(50);
            var battleDuration = BattleConfig.Duration;
            // When a session end is set, the duration is capped so the battle ends 3 minutes
            // before it. For example, with 10 minutes left and a configured 900 s, the duration
            // becomes 600 − 180 = 420 s.
            if (BattlegroundsServerController.SessionEndUTC != default(DateTime))
            {
                battleDuration = Math.Min(battleDuration, (int)(BattlegroundsServerController.SessionEndUTC.AddMinutes(-3) - DateTime.UtcNow).TotalSeconds);
                Game.Message("Setting battle duration to: " + battleDuration + " seconds, due to session end time");
            }
            else
            {
                Game.Message("Setting battle duration to standard: " + battleDuration + " seconds");
            }

            // Both times are absolute world times written to the shared battle state. The start is
            // delayed by TimeForBattleToStart, and the end adds the duration on top of that delay.
            BelroTo.SequentialBattle.State.BattleStarts = BattleConfig.TimeForBattleToStart + (int)World.Time;
            BelroTo.SequentialBattle.State.BattleEnds = BattleConfig.TimeForBattleToStart + battleDuration + (int)World.Time;
        }

        private void SetUpTeams()
        {
            _firstTeamSpawn = _firstTeamSpawn.LookAt(_secondTeamSpawn.Translation);
            _secondTeamSpawn = _secondTeamSpawn.LookAt(_firstTeamSpawn.Translation);
            // Team ids 1 and 2 are relied on elsewhere: GetTeam(1)/GetTeam(2) and the team values
            // 1/2 assigned to points from the "Atk"/"Def" names.
            var attackers = new SequentialBattleTeam(1, "Attackers", true);
            attackers.SetTeamColors(Color.Red, Color.Red, Colors.Enemy);
            var defenders = new SequentialBattleTeam(2, "Defenders", true);
            defenders.SetTeamColors(Color.Blue, Color.Blue, Colors.Friendly);
            InitializeSpawnPoints(attackers, defenders);
        }

        private void InitializeSpawnPoints(SequentialBattleTeam firstTeam, SequentialBattleTeam secondTeam)
        {
            GameStartTime = World.Time;
            // Teams are placed so that each array position equals the team id, 0 to 3.
            BelroTo.Game.Teams = new[]
            {
                new SequentialBattleTeam(0, "unassigned", false),
                firstTeam,
                secondTeam,
                new SequentialBattleTeam(3, "Spectators", false)
            };

            // Sorting uses only the first character after the prefix, so "area_2Atk" and
            // "area_2Def" sort together as 2. A name like "area_12" would sort as 1.
            var points = World.Props.Where(p => Helper.Name(p).StartsWith(ObjectivePropName)).OrderBy(flag => int.Parse(Helper.Name(flag).Remove(0, ObjectivePropName.Length)[0].ToString())).ToList();
            var prefixLength = ObjectivePropName.Length;
            var pointsRaid = new List<Prop>();
            if (Controllers.SequentialControllers.SequentialBattle.IsRaidMode)
            {
                pointsRaid = World.Props
                    .Where(p => Helper.Name(p).StartsWith(ObjectivePropNameRaid))
                    .OrderBy(flag => int.Parse(Helper.Name(flag).Remove(0, ObjectivePropNameRaid.Length)[0].ToString())).ToList();
            }
            // Raid-prefixed points replace the ordinary ones only if at least one raid point
            // exists. Otherwise raid mode falls back to the ordinary layout.
            if (pointsRaid.Count > 0)
            {
                points = pointsRaid;
                prefixLength = ObjectivePropNameRaid.Length;
            }

            // Base lookup uses Contains, not StartsWith, and skips raid base props such as
            // "raidbase_defenders". Whichever matching prop comes first is taken. If no base prop
            // exists, the next lines throw.
            Prop enemyBasePositionProp = World.Props.FirstOrDefault(p => Helper.Name(p).Contains(MainBasePropNameTeam2) && !Helper.Name(p).Contains(MainBasePropNameTeam2Raid));
            Prop playerBasePositionProp = World.Props.FirstOrDefault(p => Helper.Name(p).Contains(MainBasePropNameTeam1) && !Helper.Name(p).Contains(MainBasePropNameTeam1Raid));
            Prop enemyBasePositionPropRaid = null;
            Prop playerBasePositionPropRaid = null;
            if (Controllers.SequentialControllers.SequentialBattle.IsRaidMode)
            {
                enemyBasePositionPropRaid = World.Props.FirstOrDefault(p => Helper.Name(p).Contains(MainBasePropNameTeam2Raid));
                playerBasePositionPropRaid = World.Props.FirstOrDefault(p => Helper.Name(p).Contains(MainBasePropNameTeam1Raid));
            }
            // Each raid base replaces its normal counterpart on its own, so a map may override
            // just one side.
            if (enemyBasePositionPropRaid != null)
            {
                enemyBasePositionProp = enemyBasePositionPropRaid;
            }
            if (playerBasePositionPropRaid != null)
            {
                playerBasePositionProp = playerBasePositionPropRaid;
            }



            // Main bases are built but not added to CapturablePointsManager here. Each one gets a
            // single main spawnpoint for its owning team at the base prop position.
            var mainBase = CreateMainBasePoint(playerBasePositionProp.Position, BelroTo.SequentialBattle.AttackersTeam(), playerBasePositionProp.Id, "Attackers Base");
            var opponentBase = CreateMainBasePoint(enemyBasePositionProp.Position, BelroTo.SequentialBattle.DefendersTeam(), enemyBasePositionProp.Id, "Defenders Base");
            _team1BasePosition = playerBasePositionProp.Position;
            _team2BasePosition = enemyBasePositionProp.Position;

            mainBase.Spawnpoints = new List<SpawnPoints.AbstractSequentialBattleSpawnpoint>
            {
                Spawnpoints.AddMainSpawnpointForTeam(BelroTo.SequentialBattle.AttackersTeam(), playerBasePositionProp.Position)
            };

            opponentBase.Spawnpoints = new List<SpawnPoints.AbstractSequentialBattleSpawnpoint>
            {
                Spawnpoints.AddMainSpawnpointForTeam(BelroTo.SequentialBattle.DefendersTeam(), enemyBasePositionProp.Position)
            };
            // maxIndex ends as the highest point index plus one. It bounds the range of pair
            // indexes queued after the loop.
            var maxIndex = 0;
            var i = 0;
            UsingOldSystem = false;
            for (var t = 0; t < points.Count; t++)
            {
                var p = points[t];
                var name = Helper.Name(p).Remove(0, prefixLength);
                int index = -1;
                int team = -1;
                var position = p.Position;
                // Display names are letters given in loop order, skipping I, so the sorted order
                // decides which point is A, B and so on.
                var capturablePoint = CreateOrdinaryCapturablePoint(position, null, p.Id, "ABCDEFGHJKLMN".ToArray()[i].ToString());
                // A one-character suffix such as "area_0" makes a point active at once with no
                // origin team. Longer suffixes such as "3Atk" stay with the default Active value
                // until their pair is initialised.
                if (name.Length == 1)
                {
                    index = int.Parse(name);
                    capturablePoint.Active = true;

                    if (index == 1)
                    {
                        UsingOldSystem = true;
                    }

                    // For index 0 or 1, each team's spawn position is set 3 units beyond the point
                    // on the side away from that team's base. If several such points exist, the
                    // last one in sorted order wins.
                    if (index == 0 || index == 1)
                    {
                        var fromPlayerBase = (capturablePoint.Position - playerBasePositionProp.Position.Translation);
                        var fromEnemyBase = (capturablePoint.Position - enemyBasePositionProp.Position.Translation);
                        BelroTo.ScheduledMode.Team1SpawnPosition = capturablePoint.Position + fromPlayerBase.Normalize() * 3;
                        BelroTo.ScheduledMode.Team2SpawnPosition = capturablePoint.Position + fromEnemyBase.Normalize() * 3;
                        BelroTo.ScheduledMode.GroundingTransform = p.Position;
                    }
                }
                else
                {
                    // Only the first digit is the index. If a name contains both "Atk" and "Def",
                    // "Def" wins because it is checked last. With neither, team stays −1.
                    index = int.Parse(name[0].ToString());
                    if (name.Contains("Atk"))
                    {
                        team = 1;
                    }
                    if (name.Contains("Def"))
                    {
                        team = 2;
                    }
                }

                capturablePoint.OriginTeam = team;
                capturablePoint.Index = index;
                // Every ordinary point gets one spawnpoint for each of teams 1 and 2, at the point
                // itself.
                capturablePoint.Spawnpoints = new List<SpawnPoints.AbstractSequentialBattleSpawnpoint>
                {
                    Spawnpoints.AddOrdinarySpawnPoint(BelroTo.SequentialBattle.GetTeam(1), position, capturablePoint),
                    Spawnpoints.AddOrdinarySpawnPoint(BelroTo.SequentialBattle.GetTeam(2), position, capturablePoint)
                };

                BelroTo.Game.CapturablePointsManager.AddPoint(capturablePoint);

                i++;
                if (maxIndex < capturablePoint.Index + 1)
                {
                    maxIndex = capturablePoint.Index + 1;
                }
            }

            uninitialisedPointPairs = new List<int>();
            // In the old system, every point in the manager's list is active. Each point after the
            // first starts at 0 captured if it is nearer the attackers' base, or at 100 otherwise,
            // which is the same split main bases use for team 1 versus team 2.
            if (UsingOldSystem)
            {
                var battlePoints = BelroTo.Game.CapturablePointsManager.SequentialBattlePoints;
                for (var t = 0; t < battlePoints.Count; t++)
                {
                    var point = battlePoints[t];
                    point.Active = true;
                    if (t > 0)
                    {
                        var team1Distance = GeomHelper.GetDistance(point.Position, _team1BasePosition.Translation);
                        var team2Distance = GeomHelper.GetDistance(point.Position, _team2BasePosition.Translation);


                        if (team1Distance < team2Distance)
                        {
                            point.PointsCaptured = 0;
                        }
                        else
                        {
                            point.PointsCaptured = 100;
                        }

                    }

                }
            }
            else
            {
                // Indexes start at 1, so group 0 is never queued. For example, with indexes 0 to
                // 3, maxIndex is 4 and the queue is [1, 2, 3].
                for (var t = 1; t < maxIndex; t++)
                {
                    uninitialisedPointPairs.Add(t);
                }
            }
        }
                                                                      
        /// <summary>
        /// Activates every point whose Index matches one randomly drawn queued index. With
        /// reinforce set, each point is reinforced for its origin team (1, 2 or −1). Clients
        /// receive the index together with the inverse of reinforce.
        /// </summary>
        public void InitialisePointPair(bool reinforce)
        {
            var newPointPairIndex = GetUninitialisedPointPair();
            // −1 means the queue is empty, either because every index was drawn or because the old
            // system never filled it.
            if (newPointPairIndex.Equals(-1))
            {
                Game.Message("Not enough spawnpoints to initialise new ones.");
                return;
            }

            foreach (var point in BelroTo.Game.CapturablePointsManager.SequentialBattlePoints)
            {
                if (point.Index == newPointPairIndex)
                {
                    point.Active = true;
                    if (reinforce)
                    {
                        point.SetReinforced(point.OriginTeam);
                    }
                }
            }

            PointPairsInitialised++;
            Game.Message("Additional Flags added! There are now " + PointPairsInitialised + " pairs of points.");
            // The server is excluded from the message, since it has already applied the change
            // itself above.
            SequentialBattleNetworkCapurablePoints.PointsActivated.SendToInitializedClientsExcludeServer(newPointPairIndex, !reinforce);
        }

        /// <summary>
        /// Draws uniformly from the remaining indexes and removes the one drawn, so each index is
        /// returned at most once. It returns −1 when none are left.
        /// </summary>
        public int GetUninitialisedPointPair()
        {
            var index = -1;
            if (uninitialisedPointPairs.Count > 0)
            {
                index = uninitialisedPointPairs[_rnd.Next(0, uninitialisedPointPairs.Count)];
                uninitialisedPointPairs.Remove(index);
            }
            return index;
        }

        private void SetUpMap()
        {
        }

        /// <summary>
        /// Team id 1 starts at 0 captured and any other team at 100. Capture progress therefore
        /// starts at the opposite end for attackers and defenders.
        /// </summary>
        private SequentialBattlePoint CreateMainBasePoint(Transform position, SequentialBattleTeam team, int flagPropId, string pointName)
        {
            var point = new SequentialBattlePoint
            {
                Team = team,
                Position = position.Translation,
                PointsRequired = 20,
                PointsCaptured = team.Id == 1 ? 0 : 100,
                Radius = 15,
                StandardProgressDisplay = true,
                Name = pointName,
                FlagPropId = flagPropId,
                PointType = SequentialBattlePointType.MainBase
            };
            // Capturing a main base ends the battle. The point's current team is reported as the
            // loser and its opposite team as the winner.
            point.PointCaptured += () =>
            {
                Game.Message("Main base captured");
                _server.OnTeamLost((SequentialBattleTeam)point.Team);
                _server.OnTeamWin(((SequentialBattleTeam)point.Team).OppositeTeam);
            };
            // These handlers only relay point events to clients by point Id. Game logic stays in
            // the point and server classes.
            point.CapturingCancel += () => { SequentialBattleNetworkCapurablePoints.FlagActivatingCanceled.SendToInitializedClientsExcludeServer(point.Id); };
            point.CapturingStart += (sender, teamId) => { SequentialBattleNetworkCapurablePoints.FlagActivatingStarted.SendToInitializedClientsExcludeServer(point.Id, teamId); };
            point.PointNeutralised += () => { SequentialBattleNetworkCapurablePoints.PointBecameNeutral.SendToInitializedClientsExcludeServer(point.Id); };
            point.PointReinforced += (sender, teamId) => { SequentialBattleNetworkCapurablePoints.PointReinforced.SendToInitializedClientsExcludeServer(point.Id, teamId, true); };
            point.PointWeakened += (sender, teamId) => { SequentialBattleNetworkCapurablePoints.PointWeakened.SendToInitializedClientsExcludeServer(point.Id, teamId); };
            return point;
        }

        /// <summary>
        /// Ordinary points start at 50 captured with no team, halfway between the 0 and 100 used
        /// for the two main bases.
        /// </summary>
        private SequentialBattlePoint CreateOrdinaryCapturablePoint(Transform position, SequentialBattleTeam team, int flagPropId, string pointName)
        {
            var point = new SequentialBattlePoint
            {
                Team = team,
                Position = position.Translation,
                PointsRequired = 20,
                PointsCaptured = 50,
                Radius = 15,
                StandardProgressDisplay = true,
                Name = pointName,
                FlagPropId = flagPropId,
                PointType = SequentialBattlePointType.Ordinary
            };
            point.PointCaptured += () =>
            {
                SequentialBattleNetworkCapurablePoints.PointCaptured.SendToInitializedClientsExcludeServer(point.Id, point.Team.Id);
                // Every assisting player triggers the quest capture event. Only assistants on the
                // capturing team earn the 40 XP.
                foreach (var pair in point.PlayersWhoAssisted)
                {
                    var assistant = pair.Key;
                    if (assistant.Team == point.Team)
                    {
                        ((SequentialBattlePlayerData)assistant).EarnXp(40, Battlegrounds.Logic.Battlegrounds.XpRewards.FlagCaptured);
                    }
                    BelroTo.QuestEvents?.OnPlayerFlagCapture(assistant.Player);
                }
            };
            point.CapturingCancel += () => { SequentialBattleNetworkCapurablePoints.FlagActivatingCanceled.SendToInitializedClientsExcludeServer(point.Id); };
            point.CapturingStart += (sender, teamId) => { SequentialBattleNetworkCapurablePoints.FlagActivatingStarted.SendToInitializedClientsExcludeServer(point.Id, teamId); };
            point.PointNeutralised += () => { SequentialBattleNetworkCapurablePoints.PointBecameNeutral.SendToInitializedClientsExcludeServer(point.Id); };
            point.PointReinforced += (sender, teamId) => { SequentialBattleNetworkCapurablePoints.PointReinforced.SendToInitializedClientsExcludeServer(point.Id, teamId, true); };
            point.PointWeakened += (sender, teamId) => { SequentialBattleNetworkCapurablePoints.PointWeakened.SendToInitializedClientsExcludeServer(point.Id, teamId); };
            return point;
        }

        /// <summary>
        /// Publishes the free camera spawn found in GetInputValues to the shared state, which the
        /// player initializer later sends in welcome messages.
        /// </summary>
        private void InitComponents()
        {
            BelroTo.SequentialBattle.State.FreeCameraSpawn = _freeCameraSpawn;
        }
    }
}
