/*
 * Runs the server side of a raid battle as it moves through the Preparing, InProgress and Ended
 * states. The constructor wires the connection, disconnection and per-frame events, so Update
 * drives state changes each frame while other methods react to respawn requests, point captures
 * and deaths. Every outcome goes through OnAttackersWin or OnDefendersWin, which grant rewards to
 * each player, report troop usage to the master server and set Ended. Timing fields hold absolute
 * World.Time values, so deadlines are compared directly with the current time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.UI;
using BelroTo.Mod.Battlegrounds.Logic;
using System.Net.Http;
using BelroTo.Common;
using static BelroTo.Mod.Utils.MasterServer;
using Newtonsoft.Json;
using BelroTo.Mod.Utils;
using static BelroTo.Mod.BelroTo;

namespace BelroTo.Mod
{
    public class RaidServerController
    {
        /// <summary>
        /// Chooses the starting state of point 1 in InitialiseBattle: Field and Forest start it
        /// contested by attackers, and the other types start it captured.
        /// </summary>
        public RaidType RaidType;
            
        /// <summary>
        /// Seconds from server start until the battle begins; StartBattle fires once World.Time
        /// passes ServerStartTime plus this value.
        /// </summary>
        public const float RAID_GRACE_TIME = 120f;
        /// <summary>
        /// Raid duration in seconds for a battle that has not expanded; expanded battles use 1800
        /// instead.
        /// </summary>
        public const float BASE_ATTACKER_TIME = 900f;
        /// <summary>
        /// Seconds added to RaidEndTime for each point captured after the battle starts, when the
        /// battle has not expanded.
        /// </summary>
        public const float ATTACKER_TIME_PER_BASE = 60f;
        /// <summary>
        /// Seconds between the end of the raid and OnServerEnd.
        /// </summary>
        public const float POST_BATTLE_TINE = 30f;
        /// <summary>
        /// Seconds one team must stay empty while the other has players before the occupied team
        /// wins.
        /// </summary>
        public const float AFK_TIMEOUT = 300f;
        /// <summary>
        /// Final part of the grace period during which defenders are told to prepare; with a 120 s
        /// grace this starts 60 s after server start.
        /// </summary>
        public const float DEFENDERS_PREP_TIME = 60f;
        /// <summary>
        /// Per-capture extension once the battle has expanded; StartBattle also sets it as the
        /// attackers' capture duration on every activatable point.
        /// </summary>
        public const float ATTACKER_TIME_PER_BASE_EXPANDED = 180f;
        public const int PLAYERS_PER_TEAM_FOR_EXPANSION = 25;

        /// <summary>
        /// Minimum gap, compared against LastPing, before a time-remaining update is sent.
        /// </summary>
        public const float TIME_BETWEEN_PINGS = 60f;
        public float LastPing = 0f;
        public float ServerStartTime;
        public float DefendersPrepStartTime;
        public float RaidStartTime;
        /// <summary>
        /// Deadline for the attackers. Passing it gives the defenders the win, and SetPointCaptured
        /// pushes it back.
        /// </summary>
        public float RaidEndTime;
        /// <summary>
        /// Set in OnRaidEnd; Update calls OnServerEnd once World.Time passes it.
        /// </summary>
        public float ServerEndTime;

        /// <summary>
        /// Absolute deadline for an AFK win. -1 means no countdown is running, and Update starts or
        /// cancels the countdown as the team populations change.
        /// </summary>
        public float DefendersWinFromAFKTime = -1f;
        public float AttackersWinFromAFKTime = -1f;
        public AdjacencyMap AdjacencyMap;
        /// <summary>
        /// Tracks dead, queued and recently spawned players; both the hit rule and the
        /// end-of-troops check read it.
        /// </summary>
        private RaidRespawnManager _respawnManager;

        public RaidServerState _status;
        /// <summary>
        /// 1 for attackers and 2 for defenders, set on victory and passed to GoToPostBattle.
        /// </summary>
        private int winningTeam;


        public RaidServerController(RaidType type)
        {
            AdjacencyMap = new AdjacencyMap();
            RaidType = type;
            _respawnManager = new RaidRespawnManager();
            // Blocks damage whenever either agent's raid player data is in the recently-spawned
            // set, so spawn protection works in both directions.
            My.Gamemode.LogicCombat.AgentCanBeHitByAgent = (Agent victim, Agent attacker) => {
                return !_respawnManager.RecentlySpawned.ContainsKey(attacker.GetPlayerData<RaidPlayerData>()) && !_respawnManager.RecentlySpawned.ContainsKey(victim.GetPlayerData<RaidPlayerData>());
            };
            // Join chain: the network event reaches the battlegrounds controller, its
            // PlayerDataObtained feeds the events manager, and that manager's PlayerInitialized
            // finally calls OnPlayerConnected here.
            BattleEvent.NetworkPlayerConnected(BelroTo.Game.BattlegroundsServerController.OnPlayerConnected, true);
            BelroTo.Game.BattlegroundsServerController.PlayerDataObtained += BelroTo.Game.PlayersEventsManager.OnPlayerConnected;
            BelroTo.Game.PlayersEventsManager.PlayerInitialized += OnPlayerConnected;


            // Disconnects run the other way: this class kills the agent first, then forwards to
            // the events manager, whose PlayerDisconnected reaches the battlegrounds controller.
            BattleEvent.NetworkPlayerDisconnected(OnPlayerDisconnected, true);
            BelroTo.Game.PlayersEventsManager.PlayerDisconnected += BelroTo.Game.BattlegroundsServerController.OnPlayerDisconnected;


            // InitialiseBattle unsubscribes itself on its first call, so it runs once, while
            // Update stays subscribed for every frame.
            BattleEvent.BattleFrameStarted(InitialiseBattle, true);
            BattleEvent.BattleFrameStarted(Update, true);

            this.ServerStartTime = (float)World.Time;
        }

        /// <summary>
        /// Returns 60 s normally and 180 s once StartBattle has marked the battle as expanded.
        /// </summary>
        public float GetAttackCaptureExpansionTime()
        {
            if(!Raid.BattleHasExpanded)
                return ATTACKER_TIME_PER_BASE;
            return ATTACKER_TIME_PER_BASE_EXPANDED;
        }


        public void OnPlayerDied(Player player)
        {            
            _respawnManager.AddDeadPlayer(player.Get<RaidPlayerData>());            
        }

        private void Update(float time)
        {
            // Preparing waits out the grace period. InProgress checks the deadlines, AFK state and
            // troop exhaustion each frame. Ended waits for ServerEndTime.
            switch(this._status)
            {
                case RaidServerState.Preparing:
                    // Example: with ServerStartTime 10, the battle starts on the first frame after
                    // World.Time 130.
                    if (World.Time > this.ServerStartTime + RAID_GRACE_TIME)
                        StartBattle();
                    // Sent once, when at most DEFENDERS_PREP_TIME remains. With ServerStartTime 10
                    // that is from World.Time 70, and the message carries the whole seconds left,
                    // floored and never negative.
                    if(!_defendersPrepFired && ServerStartTime + RAID_GRACE_TIME - World.Time <= DEFENDERS_PREP_TIME)
                    {
                        RaidNetworkMessages.StartDefendersPrepClient.SendToInitializedClientsExcludeServer(
                            Mathf.Max(0f,Mathf.Floor(this.ServerStartTime + RAID_GRACE_TIME - (float)World.Time))
                        );
                        _defendersPrepFired = true;
                    }
                    // Sends the remaining grace seconds with the flag false; during InProgress the
                    // same message carries the raid time with true.
                    if(World.Time > this.LastPing + TIME_BETWEEN_PINGS)
                    {
                        RaidNetworkMessages.UpdateTimeRemaining.SendToInitializedClientsExcludeServer(
                            Mathf.Max(0f, Mathf.Floor(this.ServerStartTime + RAID_GRACE_TIME - (float)World.Time)),
                            false
                        );
                        break;
                    }
                    break;
                case RaidServerState.InProgress:
                    if (World.Time > this.LastPing + TIME_BETWEEN_PINGS)
                    {
                        RaidNetworkMessages.UpdateTimeRemaining.SendToInitializedClientsExcludeServer(
                            Mathf.Max(0f, Mathf.Floor(this.RaidEndTime - (float)World.Time)),
                            true
                        );                        
                    }
                    // AFK countdown for defenders: it starts when defenders are present and
                    // attackers are empty, e.g. at World.Time 500 the deadline becomes 800. It is
                    // cancelled as soon as the defenders empty or any attacker returns.
                    if (this.DefendersWinFromAFKTime < 0f)
                    {
                        if (RaidGamemode.DefendersTeam.Players.Count > 0 && RaidGamemode.AttackersTeam.Players.Count == 0)
                        {
                            DefendersWinFromAFKTime = (float)World.Time + AFK_TIMEOUT;
                        }
                    }
                    else
                    {
                        if(RaidGamemode.DefendersTeam.Players.Count == 0 || RaidGamemode.AttackersTeam.Players.Count > 0)
                        {
                            DefendersWinFromAFKTime = -1f;
                        }
                    }
                    // Mirror of the defenders' countdown with the roles swapped.
                    if(AttackersWinFromAFKTime < 0f)
                    {
                        if(RaidGamemode.AttackersTeam.Players.Count > 0 && RaidGamemode.DefendersTeam.Players.Count == 0)
                        {
                            AttackersWinFromAFKTime = (float)World.Time + AFK_TIMEOUT;
                        }
                    } else
                    {
                        if(RaidGamemode.AttackersTeam.Players.Count == 0 || RaidGamemode.DefendersTeam.Players.Count > 0)
                        {
                            AttackersWinFromAFKTime = -1f;
                        }
                    }
                    // Deadlines count only when positive, since -1 means no countdown. Several
                    // wins can fire in one frame, but the Ended guard in the win methods keeps
                    // only the first.
                    if (AttackersWinFromAFKTime > 0f && World.Time > AttackersWinFromAFKTime)
                        OnAttackersWin();
                    if (DefendersWinFromAFKTime > 0f && World.Time > DefendersWinFromAFKTime)
                        OnDefendersWin();
                    // Running out the raid clock is a defenders' victory.
                    if (World.Time > this.RaidEndTime)
                    {
                        OnDefendersWin();
                    }
                    // Troop exhaustion is judged only once both peak counts are positive.
                    // Defenders are tested only when the attackers have not already lost.
                    if(Raid.PeakAttackers > 0 && Raid.PeakDefenders > 0) {
                        if(!TestTroopsCondition(RaidGamemode.AttackersTeam)) {
                        TestTroopsCondition(RaidGamemode.DefendersTeam);                            
                        }
                    }
                    break;
                case RaidServerState.Ended:
                    if (World.Time > this.ServerEndTime)
                    {
                        OnServerEnd();
                    }
                    break;
            }
        }

        /// <summary>
        /// Declares the other side the winner when this team has no troops left to spawn, no living
        /// player, and no player in either respawn queue; returns whether that happened.
        /// </summary>
        private bool TestTroopsCondition(RaidTeam team)
        {
            bool has_won = false;

            if (team.TroopsRemainingForSpawn <= 0)
            {
                // Null entries in the player list count as not alive.
                bool is_team_dead = !team.Players.Any((PlayerData a) =>
                {
                    return a != null && a.IsAlive();
                });
                // Scheduled respawns and players currently respawning both count, so a team with
                // one troop still on its way is not yet beaten.
                bool is_team_out_of_respawnees = !_respawnManager.Respawns.Any((Tuple<RaidPlayerData, double, int, Transform> a) =>
                {
                    return a.Item1.Team == team;
                }) && !_respawnManager.Respawning.Any((RaidPlayerData a) =>
                {
                    return a.Team == team;
                });

                if (is_team_dead && is_team_out_of_respawnees)
                {
                    if (RaidGamemode.IsAttackersTeam(team.Id))
                    {
                        OnDefendersWin();
                    }
                    else
                    {
                        OnAttackersWin();
                    }
                    has_won = true;
                }
            }
            return has_won;
        }
        /// <summary>
        /// Keeps the defenders' prep broadcast to a single send.
        /// </summary>
        private bool _defendersPrepFired = false;
        private void InitialiseBattle(float time)
        {
            // Unsubscribing first turns this into a one-shot setup on the first battle frame.
            BattleEvent.BattleFrameStarted(InitialiseBattle, false);
            if (this.RaidType != RaidType.Field && this.RaidType != RaidType.Forest)
            {
                this.AdjacencyMap.OnPointCaptured(1);
            }
            else
            {
                this.AdjacencyMap.OnPointContested(1, RaidGamemode.AttackersTeam.Id);
            }
            // Pushes the starting troop counts to clients already connected.
            this.SyncTroops();
        }
        /// <summary>
        /// Reports the end of preparation to the master server. On a failed status it arms a 5 s
        /// retry through RepostPrepComplete, which calls this method again, so it keeps retrying
        /// until a post succeeds.
        /// </summary>
        private void PostPrepTimeCompleteToMaster()
        {
            global::BelroTo.Sdk.Internals.Game.Message("PrepTimeComplete posting ...");
            My.MasterServer.Post("api/BattlegroundsServers/PrepTimeComplete",
                "",
                (task) =>
                {
                    if (!task.Response.IsSuccessStatusCode)
                    {
                        global::BelroTo.Sdk.Internals.Game.Message("PrepTimeComplete to be reposted");
                        repostPrepCompleteDelay = 5;
                        BattleEvent.BattleFrameStarted(RepostPrepComplete, true);
                        return;
                    }
                    global::BelroTo.Sdk.Internals.Game.Message("PrepTimeComplete posted successfully");
                });
        }

        private float repostPrepCompleteDelay = 0;

        /// <summary>
        /// Counts repostPrepCompleteDelay down by each frame's time value. Once it reaches zero it
        /// unsubscribes itself before reposting, so only one retry loop is active.
        /// </summary>
        private void RepostPrepComplete(float time)
        {
            repostPrepCompleteDelay -= time;

            if (repostPrepCompleteDelay <= 0)
            {
                BattleEvent.BattleFrameStarted(RepostPrepComplete, false);
                this.PostPrepTimeCompleteToMaster();                    
            }
        }

        private void StartBattle()
        {
            this.PostPrepTimeCompleteToMaster();

            // Seconds available to the battle: 1800 by default, or the time until three minutes
            // before the session end when one is set.
            int time_left = 1800;
            if(BattlegroundsServerController.SessionEndUTC != DateTime.MinValue)
            {
                time_left = (int)(BattlegroundsServerController.SessionEndUTC.AddMinutes(-3) - DateTime.UtcNow).TotalSeconds;
            }

            // Expansion needs more than 2100 s. E.g. a session ending in 40 minutes gives 2400 -
            // 180 = 2220 s, so the battle expands and the attackers' capture durations become 180
            // s.
            Raid.BattleHasExpanded = time_left > 2100;
            if (Raid.BattleHasExpanded)
            {
                foreach(ActivatableCapturablePoint point in Raid.NewCapturablePointsManager.ActivatableCapturablePoints)
                {
                    point.TeamCaptureDuration[RaidGamemode.AttackersTeam.Id] = ATTACKER_TIME_PER_BASE_EXPANDED;
                }
            }

            this.RaidStartTime = (float)World.Time;
            // Expanded battles run 1800 s and others 900 s; later captures push this deadline
            // back.
            this.RaidEndTime = (float)World.Time + (Raid.BattleHasExpanded ? 1800f : RaidServerController.BASE_ATTACKER_TIME);
            RaidNetworkMessages.StartBattleClient.SendToInitializedClientsExcludeServer(RaidServerController.BASE_ATTACKER_TIME, Raid.BattleHasExpanded);
            // Once the status is InProgress, Update stops calling StartBattle.
            this._status = RaidServerState.InProgress;
        }

        /// <summary>
        /// Broadcasts both teams' remaining spawn troops. It is called after setup, after each
        /// accepted respawn and for each new player.
        /// </summary>
        public void SyncTroops()
        {
            int attackers = RaidGamemode.AttackersTeam.TroopsRemainingForSpawn;
            int defenders = RaidGamemode.DefendersTeam.TroopsRemainingForSpawn;
            RaidNetworkMessages.SyncTroops.SendToInitializedClientsExcludeServer(attackers, defenders);
        }

        /// <summary>
        /// Accepts a client's spawn choice only when the team has troops left, the point is allowed
        /// for that side, and the player is not already queued. On success one troop is spent and
        /// broadcast before the respawn is queued.
        /// </summary>
        public void PlayerRequestRespawn(int player_id, int point_id)
        {
            Player player = Network.Players.FirstOrDefault((p) => { return p.Id == player_id; });
            RaidPlayerData raid_player = player.Get<RaidPlayerData>();
            // Players without raid data are ignored.
            if(raid_player == null)
            {
                return;
            }
            RaidTeam team = (RaidTeam)raid_player.Team;
            if (team.TroopsRemainingForSpawn <= 0 || !AdjacencyMap.TeamCanSpawnOnPoint(point_id, RaidGamemode.IsAttackersTeam(team.Id)) || _respawnManager.Respawns.Any((Tuple<RaidPlayerData, double, int, Transform> r) => { return r.Item1 == raid_player; }))
            {
                global::BelroTo.Sdk.Internals.Game.Message("Respawn for " + raid_player.Name + " failed server side");
                return;
            }
            team.SpawnTroop();
            this.SyncTroops();
            _respawnManager.AddRespawn(raid_player, point_id);
        }

        /// <summary>
        /// A still-living agent is killed with a fall-death animation before the rest of the
        /// disconnect handling runs.
        /// </summary>
        private void OnPlayerDisconnected(Player player)
        {
            Agent agent = player.Agent;
            if (agent != null && agent.Valid && agent.IsAlive)
            {
                AgentExtension.Get<HumanAgentData>(agent).Die(HitAnimations.Instance.GetFallDeathAnimation(agent, 100), true);
            }
            BelroTo.Game.PlayersEventsManager.OnPlayerDisconnected(player);
        }

        /// <summary>
        /// Gives a joining player a team, the current troop counts, and point and map state, then
        /// the timer that matches the current phase.
        /// </summary>
        private void OnPlayerConnected(Player player)
        {
            this.AssignPlayerToTeam(player);
            SyncTroops();
            Raid.NewCapturablePointsManager.SyncStateWithNewPlayer(player);
            AdjacencyMap.SyncMapForNewPlayer(player);

            // Seconds of grace left. E.g. joining 100 s after start leaves 20 s, so the player
            // gets both the prep and grace messages with 20; a later joiner gets the remaining
            // raid time instead.
            float grace = this.ServerStartTime + RAID_GRACE_TIME - (float)World.Time;
            if(grace > 0)
            {
                if(grace < DEFENDERS_PREP_TIME)
                    RaidNetworkMessages.StartDefendersPrepClient.SendToClient(player, Mathf.Clamp(grace, 0f, RAID_GRACE_TIME));
                RaidNetworkMessages.GraceBegun.SendToClient(player, Mathf.Clamp(grace,0f,RAID_GRACE_TIME));
            } else
            {
                float raid_runtime_remaining = RaidEndTime - (float)World.Time;
                RaidNetworkMessages.StartBattleClient.SendToClient(player, raid_runtime_remaining, Raid.BattleHasExpanded);
            }
        }

        public void AssignPlayerToTeam(Player player)
        {
            // In local testing every player joins the attacker base team; otherwise the
            // battlegrounds team balancer picks, using the squad affinity setting.
            if (Raid.LocalTesting)
            {
                player.Get<RaidPlayerData>().Team = Raid.Teams[RaidGamemode.ATTACKER_BASE_ID];
                return;
            }
            BattlegroundsTeamBalancer.SelectTeamForPlayer(player.Get<BattlegroundsPlayerData>(), BelroTo.Game.ForceSquadAffinity());
        }

        public void OnPointContested(int point_id, int team_id)
        {
            this.AdjacencyMap.OnPointContested(point_id, team_id);
        }

        /// <summary>
        /// Disables the captured point, extends the raid clock once the battle is under way, and
        /// ends the raid when the point is the defenders' base.
        /// </summary>
        public void SetPointCaptured(int point_id)
        {
            ActivatableCapturablePoint point = Raid.NewCapturablePointsManager.ActivatableCapturablePoints.FirstOrDefault((p) =>
            {
                return p.Id == point_id;
            });
            point.Enabled = false;           

            // Captures during Preparing add no time. Later ones add 60 s, or 180 s when expanded,
            // and resend the seconds remaining.
            if (_status != RaidServerState.Preparing)
            {
                RaidEndTime += GetAttackCaptureExpansionTime();
                RaidNetworkMessages.UpdateTimeRemaining.SendToInitializedClientsExcludeServer(RaidEndTime - (float)World.Time, true);
            }

            if (RaidGamemode.IsDefendersBase(point_id))
            {
                OnAttackersWin();
            }
        }

        public void OnAttackersWin()
        {
            // The Ended check makes repeated calls harmless: only the first win in a raid hands
            // out rewards, because OnRaidEnd sets Ended.
            if (_status == RaidServerState.Ended)
                return;
            this.OnTeamWin(RaidGamemode.AttackersTeam.Players);
            this.OnTeamLose(RaidGamemode.DefendersTeam.Players);
            this.OnRaidEnd();
            winningTeam = 1;
        }

        public void OnDefendersWin()
        {
            // Same guard and order as OnAttackersWin, with the teams swapped.
            if (_status == RaidServerState.Ended)
                return;
            this.OnTeamWin(RaidGamemode.DefendersTeam.Players);
            this.OnTeamLose(RaidGamemode.AttackersTeam.Players);
            this.OnRaidEnd();
            winningTeam = 2;
        }


        /// <summary>
        /// Reports both teams' cumulative troop deaths to the master server without a callback,
        /// then marks the raid Ended and schedules OnServerEnd for 30 s later.
        /// </summary>
        public void OnRaidEnd()
        {
            My.MasterServer.Post("api/Battlegrounds/Map/UpdateTroopsUsed?cumulativeAttackUsed=" + RaidGamemode.AttackersTeam.TroopsDied + "&cumulativeDefendUsed=" + RaidGamemode.DefendersTeam.TroopsDied, "", null);

            _status = RaidServerState.Ended;
            My.Gamemode.BattlegroundsServerController.OnBattleEnd();
            ServerEndTime = (float)World.Time + POST_BATTLE_TINE;
        }

        public void OnServerEnd()
        {            
            BelroTo.Game.BattlegroundsServerController.GoToPostBattle(this.winningTeam);
        }
        
        /// <summary>
        /// Each winner gets 300 XP and 2 CP, or 600 XP and 3 CP with the daily-win bonus. It also
        /// gets a win stat, rewards from the rewards manager and a TeamWon summary.
        /// </summary>
        private void OnTeamWin(List<PlayerData> creditable_players)
        {
            foreach(PlayerData player in creditable_players)
            {
                // Extra troops as reward
                int troops_extra = 0;

                // Base XP reward
                int xp_base_reward = 300;
                int cp_base_reward = 2;

                // Rest for all bonuses.
                int extra_xp = 0;
                int extra_cp = 0;

                // XP reason
                global::BelroTo.Mod.Battlegrounds.Logic.Battlegrounds.XpRewards xp_reward_type = global::BelroTo.Mod.Battlegrounds.Logic.Battlegrounds.XpRewards.BattleWon;
                global::BelroTo.Mod.Battlegrounds.Logic.Battlegrounds.CpRewards cp_reward_type = global::BelroTo.Mod.Battlegrounds.Logic.Battlegrounds.CpRewards.BattleWon;

                // Daily bonus
                bool gets_daily_bonus = false;

                if (My.Gamemode.BattlegroundsServerController.DailyWinAvailable(player.Player))
                {
                    extra_xp = 300;
                    extra_cp = 1;

                    xp_reward_type = global::BelroTo.Mod.Battlegrounds.Logic.Battlegrounds.XpRewards.DailyWin;
                    cp_reward_type = global::BelroTo.Mod.Battlegrounds.Logic.Battlegrounds.CpRewards.DailyWin;

                    gets_daily_bonus = true;
                }

                ((RaidPlayerData)player).EarnXpAndCp(xp_base_reward + extra_xp, xp_reward_type, cp_base_reward + extra_cp, cp_reward_type);
                ((RaidPlayerData)player).Stats.Wins += 1;

                // Only non-bot players are sent the daily troop bonus; bots still receive the XP
                // and CP bonus.
                if(gets_daily_bonus && !player.IsBot)
                {
                    troops_extra += BattlegroundsConstants.DailyWinTroops;
                    BattlegroundsNetworkMessages.TroopsRecieved.SendToClient(player.Player, new object[]
                    {
                            troops_extra
                    });
                }

                // The four reward values become the last four TeamWon fields.
                Tuple<int, int, int, int> rewards = ((RaidRewardsManager)BelroTo.Game.RewardsManager).GrantWinnerRewards(player.Player, Raid.LootLevel, gets_daily_bonus);

                string fief_name = "";
                int attackers_losses = 0, defenders_losses = 0;
                ServerInitResponseDto init_params = BattlegroundsServerController.ServerInitParams;
                // Without init parameters or a fief name, the battle is labelled Ambush.
                if (init_params == null || string.IsNullOrEmpty(init_params.FiefName))
                {
                    fief_name = "Ambush";
                }
                else
                {
                    fief_name = init_params.FiefName;
                }
                // A winner on the attacking side gets the attackers' on-win loss figure, and a
                // winning defender gets the attackers' on-lose one; defender losses are chosen the
                // same way.
                attackers_losses = this.GetAttackersTroopsLost(init_params, RaidGamemode.AttackersTeam.Id == player.Team.Id);
                defenders_losses = this.GetDefendersTroopsLost(init_params, RaidGamemode.DefendersTeam.Id == player.Team.Id);
                // Field order: winning team id, fief name, both loss figures, XP, CP, extra
                // troops, then the four reward values. OnTeamLose sends the same layout.
                RaidNetworkMessages.TeamWon.SendToClient(player.Player, new object[]
                {
             player.Team.Id,
             fief_name,
             attackers_losses,
             defenders_losses,
             xp_base_reward + extra_xp,
             cp_base_reward + extra_cp,
             troops_extra,
             rewards.Item1,
             rewards.Item2,
             rewards.Item3,
             rewards.Item4
                });
            }
        }

        /// <summary>
        /// Each loser gets 150 XP and 1 CP, a loss stat and side-specific loser rewards. It also
        /// gets the same TeamWon summary, naming the opposing team as winner and showing zero extra
        /// troops.
        /// </summary>
        private void OnTeamLose(List<PlayerData> creditable_players)
        {
            foreach(PlayerData player in creditable_players)
            {
                // Base XP reward
                int xp_base_reward = 150;
                int cp_base_reward = 1;

                ((RaidPlayerData)player).EarnXpAndCp(xp_base_reward, global::BelroTo.Mod.Battlegrounds.Logic.Battlegrounds.XpRewards.BattlePlayed, cp_base_reward, global::BelroTo.Mod.Battlegrounds.Logic.Battlegrounds.CpRewards.BattlePlayed);
                ((RaidPlayerData)player).Stats.Loses += 1;

                Tuple<int, int, int, int> rewards;
                RaidRewardsManager manager = (RaidRewardsManager)BelroTo.Game.RewardsManager;
                if (RaidGamemode.IsAttackersTeam(player.Team.Id))
                {
                    rewards = manager.GrantAttackersLosersRewards(player.Player, Raid.LootLevel);
                }
                else
                {
                    rewards = manager.GrantDefendersLosersRewards(player.Player, Raid.LootLevel);
                }

                string fief_name = "";
                int attackers_losses = 0, defenders_losses = 0;
                ServerInitResponseDto init_params = BattlegroundsServerController.ServerInitParams;
                if (init_params == null || string.IsNullOrEmpty(init_params.FiefName))
                {
                    fief_name = "Ambush";
                }
                else
                {
                    fief_name = init_params.FiefName;
                }
                // The flags are inverted from OnTeamWin: a losing defender means the attackers
                // won, so the attackers' on-win figure is used.
                attackers_losses = this.GetAttackersTroopsLost(init_params, RaidGamemode.DefendersTeam.Id == player.Team.Id);
                defenders_losses = this.GetDefendersTroopsLost(init_params, RaidGamemode.AttackersTeam.Id == player.Team.Id);
                RaidNetworkMessages.TeamWon.SendToClient(player.Player, new object[]
                {
                    RaidGamemode.GetOppositeTeamId(player.Team.Id),
                    fief_name,
                    attackers_losses,
                    defenders_losses,
                    xp_base_reward,
                    cp_base_reward,
                    0,
                    rewards.Item1,
                    rewards.Item2,
                    rewards.Item3,
                    rewards.Item4
                });
            }
        }

        /// <summary>
        /// Attackers' loss is TroopsDied times the multiplier plus the constant, clamped to 0 to
        /// 10000 and rounded; e.g. 40 deaths, 0.5 and 5 give 25. It returns -1 with no init
        /// parameters, no matching loss entry, or when both factors are at most zero.
        /// </summary>
        private int GetAttackersTroopsLost(ServerInitResponseDto init_params, bool attackers_won)
        {
            if (init_params != null)
            {
                TroopLossDto troop_loss = attackers_won ? init_params.AttackerTroopLossOnWin : init_params.AttackerTroopLossOnLose;
                if (troop_loss != null)
                {
                    float troops_lost = Mathf.Clamp((RaidGamemode.AttackersTeam.TroopsDied * troop_loss.UsedMultiplier + troop_loss.AddConstant), 0f, 10000f);
                    if (troop_loss.UsedMultiplier <= float.Epsilon && troop_loss.AddConstant <= float.Epsilon)
                        troops_lost = -1f;
                    return (int)Mathf.Round(troops_lost);
                }
                return -1; // n/a
            }
            return -1; // n/a
        }

        /// <summary>
        /// Same formula for defenders, except that a missing parameter set or loss entry gives 0
        /// rather than -1. Factors that are both at most zero still give -1.
        /// </summary>
        private int GetDefendersTroopsLost(ServerInitResponseDto init_params, bool defenders_won)
        {
            if (init_params != null)
            {
                TroopLossDto troop_loss = defenders_won ? init_params.DefenderTroopLossOnWin : init_params.DefenderTroopLossOnLose;
                if (troop_loss != null)
                {
                    float troops_lost = Mathf.Clamp((RaidGamemode.DefendersTeam.TroopsDied * troop_loss.UsedMultiplier + troop_loss.AddConstant), 0f, 10000f);
                    if (troop_loss.UsedMultiplier <= float.Epsilon && troop_loss.AddConstant <= float.Epsilon)
                        troops_lost = -1f;
                    return (int)Mathf.Round(troops_lost);
                }
                return 0;
            }
            return 0;
        }
    }
}
