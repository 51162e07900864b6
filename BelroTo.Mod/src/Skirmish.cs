/*
 * Runs a two-team, round-based game mode. Battle_Started builds the shared logic managers and the
 * teams, and wires capturable-point events. It then branches into a dedicated-server setup (spawn
 * queue, server controller, XP, AFK kicking, AI) or a client setup (HUD, camera, menus, map
 * preparation). Round state lives in Status, RoundStarted, RoundEnd, BattleEnded and LastWinner.
 * SkirmishClient reads and writes this state through forwarding properties, and any Status change
 * made on the server is broadcast to clients. AgentHit keeps kill and death counts and, on the
 * server, hands out kill, assist and vicinity XP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic.Commands;
using BelroTo.Mod.Battlegrounds.Logic.Gui;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;

namespace BelroTo.Mod
{
    internal class Skirmish : ScheduledGamemode
    {
        public const double MapChangeTimeout = 15;
        public const double RoundTimeout = 300;
        public const double ServerRestartAfterEnd = 15;
        /// <summary>
        /// AFK grace period: a player who has not spawned this round can only be kicked once more
        /// than this much time has passed since RoundStarted.
        /// </summary>
        private const double _roundStayTime = 15;
        /// <summary>
        /// SkirmishClient reads this each frame; leaving it null hides the flag indicator.
        /// </summary>
        public ActivatableCapturablePoint Flag;

        SkirmishRoundStatus _status;
        private SkirmishNetworkMessages _networkMessages;
        public SkirmishRoundStatus Status
        {
            get { return _status; }
            // Assigning the current value is a no-op, so nothing is resent. Only the server
            // broadcasts, and it does so before storing the value; clients assigning through
            // SkirmishClient just update their local copy.
            set
            {
                if (_status == value)
                    return;
                if (Network.IsServer)
                    SkirmishNetworkBattleEvents.StatusChanged.SendToInitializedClientsExcludeServer(value);

                _status = value;
            }
        }
        public double RoundEnd { get; set; }
        public double RoundStarted { get; set; }
        public double BattleEnded { get; set; }
        public double LastKill { get; set; }
        public SkirmishTeam LastWinner { get; set; }

        /// <summary>
        /// Because of the 'as' cast, this is null whenever AiManager is not a SkirmishAIManager.
        /// </summary>
        public SkirmishAIManager SkirmishAIManager => AiManager as SkirmishAIManager;

        public SkirmishServer Server { get; set; }
        public SkirmishClient Client { get; set; }

        public Skirmish()
        {
            Name = "Skirmish";
        }

        public override void Battle_Started()
        {
            base.Battle_Started();

            ChestManager = new ChestManager();
            RewardsManager = new RewardsManager();

            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicPropAnimation = new PropAnimation();
            LogicCombat = new Combat();
            LogicCombat.CombatEvents.AgentBlockedAgent += AgentBlockedAgent;
            LogicCarryAgents = new CarryAgents();

            this.IngameChatModular = new IngameChatModular();

            _networkMessages = new SkirmishNetworkMessages();

            // Every human player gets a SkirmishPlayerData attached on first access, and bots get
            // one built with a null argument, so the casts to SkirmishPlayerData elsewhere rely on
            // this creator.
            PlayersEventsManager = new PlayersEventsManager(
                (player) => player.GetOrCreate<SkirmishPlayerData>(),
                false,
                true);

            PlayersEventsManager.BotDataCreator = () => new SkirmishPlayerData(null);

            DebugMessagesManager = new DebugMessage(1f, 1f, 40, 15f, 2.3f, 90f);

            this.SoundSystem = new SoundSystem();

            Suicide = new SuicideHandler();
            QuestMessages = new QuestNetworkMessages();
            BattlegroundsNetworkMessages = new BattlegroundsNetworkMessages();
            VoiceCommands = new VoiceCommands();
            EmoteCommands = new EmoteCommands();
            CreateTeams();


            this.TeamhitsPunisher = new TeamhitsPunisher();

            this.VotingSystem = new VotingSystem();
            this.NewCapturablePointsManager = new NewCapturablePointsManager();

            NewCapturablePointsManager.PointCanBeCaptured = DefaultCapturablePointHandlers.PointCanBeCaptured;

            // Client-side point events go to the default handlers, except
            // StopPointInteractionClient, which is routed to the manager's own method.
            NewCapturablePointsManager.CapturablePointsEvents.PointActivatingStartedClient += DefaultCapturablePointHandlers.PointActivatingStartedClient;

            NewCapturablePointsManager.CapturablePointsEvents.PointCapturedClient += DefaultCapturablePointHandlers.PointCapturedClient;

            NewCapturablePointsManager.CapturablePointsEvents.PointActivatedClient += DefaultCapturablePointHandlers.PointActivatedClient;

            NewCapturablePointsManager.CapturablePointsEvents.PointCapturingAvailableClient += DefaultCapturablePointHandlers.PointCapturingAvailableClient;

            NewCapturablePointsManager.CapturablePointsEvents.PointCapturingCanceledClient += DefaultCapturablePointHandlers.PointCapturingCanceledClient;


            NewCapturablePointsManager.CapturablePointsEvents.PointInteractionResponseClient += DefaultCapturablePointHandlers.PointInteractionResponseClient;

            NewCapturablePointsManager.CapturablePointsEvents.StopPointInteractionClient += NewCapturablePointsManager.StopPointInteractionClient;



            // Server-side counterparts; both sets are subscribed on every machine, and the manager
            // decides which side raises them.
            NewCapturablePointsManager.CapturablePointsEvents.PointActivatingStartedServer += DefaultCapturablePointHandlers.PointActivatingStartedServer;

            NewCapturablePointsManager.CapturablePointsEvents.PointCapturedServer += DefaultCapturablePointHandlers.PointCapturedServer;

            NewCapturablePointsManager.CapturablePointsEvents.PointCapturingAvailableServer += DefaultCapturablePointHandlers.PointCapturingAvailableServer;

            NewCapturablePointsManager.CapturablePointsEvents.PointCapturingCanceledServer += DefaultCapturablePointHandlers.PointCapturingCanceledServer;

            NewCapturablePointsManager.CapturablePointsEvents.PointActivatedServer += DefaultCapturablePointHandlers.PointActivatedServer;

            if (Game.IsDedicatedServer)
            {
                PlayerSpawnQueue = new PlayerSpawnQueue();
                BattlegroundsServerController = new BattlegroundsSkirmishServerController();
                Server = new SkirmishServer();
                BattlegroundsXpHandlers = new BattlegroundsXpHandlers();

                AfkKicker = new AfkKicker();

                // A late joiner receives the current state of all capturable points as soon as it
                // is initialized.
                PlayersEventsManager.PlayerInitialized += (player) => { NewCapturablePointsManager.SyncStateWithNewPlayer(player); };
                // Kickable only if the player has not spawned this round, the round is Started,
                // and more than _roundStayTime has elapsed. For example, with RoundStarted = 100,
                // a non-spawned player is kickable at 116 but not at 110.
                AfkKicker.CanBeKicked = (data) =>
                    !((SkirmishPlayerData)data).SpawnedThisRound
                    && Status == SkirmishRoundStatus.Started && World.Time - RoundStarted > _roundStayTime;


                AiManager = new SkirmishAIManager();

                // On the server, every prop whose path contains the conquest flag folder is
                // removed from the world.
                foreach (var prop in World.Props.Where(prop => Helper.Path(prop).Contains("/mod/maps/conquest area flags")))
                {
                    prop.Remove();
                }
            }
            else if (!Network.IsClient)
            {
                // Reached only when the process is neither a dedicated server nor a client, so a
                // locally hosted battle fails immediately.
                throw new Exception("Instant battle can be hosted with dedicated server only");
            }
            else
            {
                GeneralClientMessages = new GeneralClientMessages();
                QuestLog = new QuestSideLog();
                ChatAutomute = new ChatAutomute();
                Scoreboard = new GenericScoreboard();
                LogicCamera = new Camera(false);
                FollowCamera = new FollowCamera();
                LogicPlayerControl = new PlayerControl();
                LogicHealthbar = new Healthbar();
                TeamIcons = new TeamIcons();
                KillMessagesManager = new KillMessagesManager(false, false);
                LogicShowPlayerName = Helper.CreateBattlegroundsShowPlayerName();
                ClientEntity = new ClientEntity();

                Client = new SkirmishClient();

                IngameMenu = new BattlegroundsMenu();

                LogicDayNightCycle = new DayNightCycle();

                PrepareMap();

                SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_join_battle"].GetSound());
            }
        }

        /// <summary>
        /// The Skirmish HUD is hidden before the base switches to bloodbath; Client is only
        /// assigned on clients.
        /// </summary>
        public override void EnableBloodbathClient()
        {
            Client.HideUI();
            base.EnableBloodbathClient();
        }

        /// <summary>
        /// The base switches to bloodbath first, and then the server is flagged as stopped.
        /// </summary>
        public override void EnableBloodbathServer()
        {
            base.EnableBloodbathServer();
            Server.ServerStopped = true;
        }


        public override void Battle_Ended()
        {
            // Null-conditional because Client stays null on the dedicated server.
            Client?.End();
        }



        /// <summary>
        /// Creates one activatable point per prop named exactly "spawn_point". Each starts Inactive
        /// and enabled, with an activating duration of 5 and a capturing duration of 10.
        /// </summary>
        private void SetupCapturablePoints()
        {
            var spawnpoints = World.Props.Where(p => Helper.Name(p) == "spawn_point");

            foreach (var point in spawnpoints)
            {
                var capturablePoint = new ActivatableCapturablePoint()
                {
                    ActivatingDuration = 5,
                    CapturingDuration = 10,
                    Enabled = true,
                    PointStatus = ActivatableCapturablePoint.Status.Inactive,
                    Prop = point,
                };

                NewCapturablePointsManager.AddNewPoint(capturablePoint);
            }
        }
        private void PrepareMap()
        {
            // Prefix match, unlike the exact "spawn_point" match above; the entities of the team
            // spawn props are cleared on this client.
            var spawns = World.Props.Where(prop => Helper.Name(prop).StartsWith("spawn_point_team"));

            foreach (var spawn in spawns)
                SuperKludge.ClearEntity(spawn.Entity);
        }




        public override void AgentHit(Agent agent, Agent source, int damage, bool death)
        {
            base.AgentHit(agent, source, damage, death);

            // During bloodbath, nothing beyond the base handling is counted.
            if (BloodbathEnabled)
                return;

            // Only hits on another team mark the attacker as active; team hits do not.
            if (!ReferenceEquals(
                agent.GetPlayerData<PlayerData>().Team,
                source.GetPlayerData<PlayerData>().Team))
            {
                source.GetPlayerData<BattlegroundsPlayerData>().WasActive = true;
            }

            if (death)
            {
                LastKill = Engine.Time;

                agent.GetPlayerData<PlayerData>().Deaths++;

                // A team kill costs the killer one kill and returns early, so no XP is awarded.
                if (ReferenceEquals(
                    agent.GetPlayerData<PlayerData>().Team,
                    source.GetPlayerData<PlayerData>().Team))
                {
                    source.GetPlayerData<PlayerData>().Kills--;
                    return;
                }

                source.GetPlayerData<PlayerData>().Kills++;


                // XP is computed only on the server and only when the killer is a player, so bot
                // kills give nothing here.
                if (Network.IsServer && source.Player != null)
                {
                    var killer = source.Player?.Get<SkirmishPlayerData>();
                    var victim = agent.GetPlayerData<SkirmishPlayerData>();

                    if (source.Player != null && killer.Team.Id != victim.Team.Id)
                    {

                        // Each half is capped at 20. For example, victim streak 3 gives 15 and
                        // killer streak 2 gives 5, for a bonus of 20; a killer on streak 1 adds 0.
                        var killstreakBonus = Mathf.Clamp(5 * victim.KillStreak, 0, 20) + Mathf.Clamp(5 * (killer.KillStreak - 1), 0, 20);

                        // Fewer than two damage entries on the victim counts as a solo kill worth
                        // 1.5 times the base, truncated: bonus 20 gives (20+20)*1.5 = 60, against
                        // 40 for a shared kill.
                        if (agent.Get<HumanAgentData>().DealthDamageBy.Count < 2)
                        {
                            killer.EarnXp((int)((killstreakBonus + 20) * 1.5f), XpRewards.SoloKill);
                        }
                        else
                        {
                            killer.EarnXp(killstreakBonus + 20, XpRewards.Kill);
                        }
                    }


                    // Assist XP is 20 plus twice the victim's streak, e.g. streak 3 gives 26. The
                    // server controller distributes it among the other damage dealers.
                    var assistXpBonus = 2 * victim.KillStreak;

                    My.Gamemode.BattlegroundsServerController.DistributeAssistXp(
                        agent.Get<HumanAgentData>(),
                        source.Get<HumanAgentData>(),
                        20 + assistXpBonus);

                    My.Gamemode.BattlegroundsServerController.DistributeVicinityXp(
                        agent.Get<HumanAgentData>(),
                        source.Get<HumanAgentData>(), 8, 10);
                }
            }
        }

        public SkirmishTeam GetTeam(int index)
        {
            // Indexes Teams by position: 0 is the plain spectator Team, so the 'as' cast yields
            // null for it, while 1 and 2 return the skirmish teams.
            return Teams[index] as SkirmishTeam;
        }

        /// <summary>
        /// A new array is allocated on every access.
        /// </summary>
        public SkirmishTeam[] InstantTeams => new[] { GetTeam(1), GetTeam(2) };

        public int TEAM_A_ID => 1;
        public int TEAM_B_ID => 2;

        /// <summary>
        /// Enumeration throws InvalidCastException if any player entry is not a SkirmishPlayerData.
        /// </summary>
        public IEnumerable<SkirmishPlayerData> InstantPlayers => Players.Cast<SkirmishPlayerData>();

        /// <summary>
        /// Team ids equal their array positions (0, 1, 2), which is what lets GetTeam and the id
        /// checks in SkirmishClient use ids as indexes.
        /// </summary>
        void CreateTeams()
        {
            var team1 = new SkirmishTeam(1, "Team A");
            team1.SetTeamColors(new Color(0xff5badff), Color.Blue, Colors.Friendly);
            var team2 = new SkirmishTeam(2, "Team B");
            team2.SetTeamColors(new Color(0xffff6262), Color.Red, Colors.Enemy);

            Teams = new Team[]
            {
                new Team(0, "Spectators", false),
                team1,
                team2
            };

            team1.Initialize();
            team2.Initialize();
        }

        public override bool ShouldGoToLobbyOnExit()
        {
            return true;
        }
        
        /// <summary>
        /// Falls back to the default server type and -1 when there is no client or no auto sign-up.
        /// </summary>
        public override long JoinEventOnExit(out Common.ServerType serverType)
        {
            serverType = Client?.AutoSignUp?.NextEventSignedUpForServerType ?? default(Common.ServerType);
            return Client?.AutoSignUp?.NextEventSignedUpFor ?? -1;
        }

        public override bool AllowBattlesMenu()
        {
            return false;
        }
    }
}
