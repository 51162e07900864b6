/*
 * Runs the raid battle mode, in which attackers try to take capture points and bases that the
 * defenders hold. Battle_Started picks a raid type from the map name and builds the shared logic
 * objects. It then creates four teams, each stored at the index equal to its id, and splits by
 * role. The dedicated server builds capture points from named map props and wires the server
 * capture events, while a client builds the HUD, camera and input pieces and wires the client
 * capture events. AgentHit keeps kill and death counts everywhere and, on the server, awards kill
 * and assist XP and throttles troop-usage reports to the master server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Logic.Commands; using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Gui1 = BelroTo.Mod.Gui1;

namespace BelroTo.Mod
{
    class RaidGamemode : Gamemode
    {
        public static Color RaidGold = new Color(0xFFA67F62);
        /// <summary>
        /// When set, Battle_Started forces 5 troops per player, peak counts of 1 and loot level 3
        /// instead of using the server init parameters.
        /// </summary>
        public bool LocalTesting = false;

        public RaidServerController Server { get; set; }
        public RaidClientController Client { get; set; }

        /// <summary>
        /// Times are in seconds. The activation time is cast to int for each point, and
        /// GetCapturePointTime switches to the expanded capture time once BattleHasExpanded is set.
        /// </summary>
        public const float POINT_ACTIVATION_TIME = 10f;
        public const float POINT_CAPTURE_TIME = 60f;
        public const float POINT_CAPTURE_TIME_EXPANDED = 180f;

        public bool BattleHasExpanded = false;
        /// <summary>
        /// Team ids double as indexes into Teams and as capture point ids. Because 1 and 2 are the
        /// bases, flag points are shifted to start at 3.
        /// </summary>
        public const int SPECTATORS_TEAM_ID = 3;
        public const int ATTACKER_BASE_ID = 1;
        public const int DEFENDERS_BASE_ID = 2;
        /// <summary>
        /// Prop name fragments: any prop whose name contains one becomes a capture point, and the
        /// number after the fragment is parsed as its index or team id.
        /// </summary>
        public const string FLAG_NAME = "raid_point_";
        public const string BASE_NAME = "raid_base_";

        /// <summary>
        /// Substrings matched against the map name in Battle_Started; a map that matches none of
        /// them plays as Castle.
        /// </summary>
        public static Dictionary<string, RaidType> MapReferences = new Dictionary<string, RaidType>
        {
            {"castle", RaidType.Castle},
            {"village", RaidType.Village},
            {"stronghold", RaidType.Stronghold},
            {"field", RaidType.Field},
            {"forest", RaidType.Forest}
        };
        public static GuiColor DefendersColor = GuiColor.Blue;
        public static GuiColor AttackersColor = GuiColor.Red;

        public int LootLevel = 0;
        public int PeakAttackers = 0;
        public int PeakDefenders = 0;
        public RaidPingsManager PingsManager;
        private RaidNetworkMessages _networkMessages;

        /// <summary>
        /// World time of the last troop-usage post. Starting at -30 lets the first death after
        /// battle start pass the 10-second throttle in AgentHit.
        /// </summary>
        private double timeLastTroopBackendSync = -30;

        public RaidGamemode()
        {
            Name = "Raid";
        }

        /// <summary>
        /// Returns 60 seconds normally and 180 once the battle has expanded.
        /// </summary>
        public float GetCapturePointTime()
        {
            if (BattleHasExpanded)
                return POINT_CAPTURE_TIME_EXPANDED;
            return POINT_CAPTURE_TIME;
        }

        /// <summary>
        /// Releases the camera, mouse, character input, attack, input lock and barracks flags that
        /// the raid client may have set, then runs the base cleanup.
        /// </summary>
        public override void ClientCleanupOnQuit()
        {
            Sdk.Internals.Game.Message("RaidGameMode: ClientCleanupOnQuit", uint.MaxValue);
            OverviewMapCamera.TurnOff();
            if (My.Gamemode.NewGui != null)
                My.Gamemode.NewGui.MousePermanentlyEnabled = false;
            PlayerControl.SupressCharacterInputs = false;
            PlayerControl.EnableAttacks = true;
            InputHandler.InputPermanentlyLocked = false;
            InputHandler.InputLocked = false;
            My.Barracks.SupressBarracksOpenning = false;

            base.ClientCleanupOnQuit();
        }

        public static RaidTeam AttackersTeam
        {
            // The cast requires the team at index 1 to be a RaidTeam.
            get { return (RaidTeam)BelroTo.Raid.Teams[ATTACKER_BASE_ID]; }
        }

        public static RaidTeam DefendersTeam
        {
            get { return (RaidTeam)BelroTo.Raid.Teams[DEFENDERS_BASE_ID]; }
        }

        public static bool IsAttackersTeam(int id)
        {
            return id == ATTACKER_BASE_ID;
        }

        public static bool IsDefendersTeam(int id)
        {
            return id == DEFENDERS_BASE_ID;
        }

        /// <summary>
        /// Team and base ids share the same constants, so the team and base checks give the same
        /// answer for any id.
        /// </summary>
        public static bool IsAttackersBase(int id)
        {
            return id == ATTACKER_BASE_ID;
        }

        public static bool IsDefendersBase(int id)
        {
            return id == DEFENDERS_BASE_ID;
        }

        /// <summary>
        /// Any id other than the attackers' id returns the attackers' id, so 0 and the spectators'
        /// 3 also map to the attackers.
        /// </summary>
        public static int GetOppositeTeamId(int id)
        {
            return (id == AttackersTeam.Id) ? DefendersTeam.Id : AttackersTeam.Id;
        }

        /// <summary>
        /// Bases show as X and O. Other ids index the letter string starting from id 3, so id 3 is
        /// A and id 5 is C, matching flag props raid_point_0 and raid_point_2.
        /// </summary>
        public static string GetPointName(int id)
        {
            if (IsAttackersBase(id))
                return "X";
            if (IsDefendersBase(id))
                return "O";
            return "ABCDEFGHIJKLMN"[id - 3].ToString();
        }

        public override void Battle_Started()
        {
            base.Battle_Started();

            // Each key is tested against the map name. If several keys match, the last one
            // enumerated wins, and Castle is kept when none match.
            RaidType raidType = RaidType.Castle;
            foreach (KeyValuePair<string, RaidType> pair in MapReferences)
            {
                if (SuperKludge.MapName.Contains(pair.Key))
                    raidType = pair.Value;
            }

            _networkMessages = new RaidNetworkMessages();

            ChestManager = new ChestManager();

            RewardsManager = new RaidRewardsManager();
            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicPropAnimation = new PropAnimation();
            LogicCombat = new Combat();
            LogicCombat.CombatEvents.AgentBlockedAgent += AgentBlockedAgent;

            LogicCarryAgents = new CarryAgents();

            IngameChatModular = new IngameChatModular();

            // The factory attaches RaidPlayerData to each player, which AgentHit later reads
            // through Get<RaidPlayerData>.
            PlayersEventsManager = new PlayersEventsManager(player => player.GetOrCreate<RaidPlayerData>(), false, true);
            DebugMessagesManager = new DebugMessage(1f, 1f, 40, 15d, 2.3f, 90f, 1.3f);

            SoundSystem = new SoundSystem();

            Suicide = new SuicideHandler();
            BattlegroundsNetworkMessages = new BattlegroundsNetworkMessages();
            QuestMessages = new QuestNetworkMessages();
            VoiceCommands = new VoiceCommands();
            EmoteCommands = new EmoteCommands();
            TeamhitsPunisher = new TeamhitsPunisher();

            VotingSystem = new VotingSystem();

            PingsManager = new RaidPingsManager();

            NewCapturablePointsManager = new RaidCapturablePointsManager();
            NewCapturablePointsManager.PointCanBeCaptured = DefaultCapturablePointHandlers.PointCanBeCapturedByMultiple;

            // Each team sits at the index equal to its id, which lets Teams[ATTACKER_BASE_ID],
            // Teams[DEFENDERS_BASE_ID] and Teams[teamId] find it. Troops per player come from the
            // server init parameters and stay 0 on clients.
            Teams = new RaidTeam[]
            {
                new RaidTeam(0, "unassigned", false),
                new RaidTeam(ATTACKER_BASE_ID, "Attackers", true)
                {
                    TroopsPerAttackPlayer = Sdk.Internals.Game.IsDedicatedServer ?
                            BattlegroundsServerController.ServerInitParams.AttackerTroopsPerAttackPlayer : 0
                },
                new RaidTeam(DEFENDERS_BASE_ID, "Defenders", true)
                {
                    TroopsPerDefendPlayer = Sdk.Internals.Game.IsDedicatedServer ?
                            BattlegroundsServerController.ServerInitParams.DefenderTroopsPerDefendPlayer : 0
                },
                new RaidTeam(SPECTATORS_TEAM_ID, "Spectators", false),
            };

            // Attackers get the enemy GUI color and defenders the friendly one in the third color
            // slot.
            Teams[ATTACKER_BASE_ID].SetTeamColors(new Color(0xFFFF6262), new Color(AttackersColor.Value), Gui1.Colors.Enemy);
            Teams[DEFENDERS_BASE_ID].SetTeamColors(new Color(0xFF5BADFF), new Color(DefendersColor.Value), Gui1.Colors.Friendly);

            // Must run after the teams exist, because it writes their troop counts through
            // AttackersTeam and DefendersTeam.
            if (LocalTesting)
            {
                PeakAttackers = 1;
                PeakDefenders = 1;
                AttackersTeam.TroopsPerAttackPlayer = 5;
                DefendersTeam.TroopsPerDefendPlayer = 5;
            }

            // Server and client set up different managers. A process that is neither leaves both
            // Server and Client null.
            if (Sdk.Internals.Game.IsDedicatedServer)
            {
                LootLevel = LocalTesting ? 3 : BattlegroundsServerController.ServerInitParams.LootLevel;
                // Points need the teams built above for their holders and capture durations, and
                // they are created before the server controller.
                SetupCapturablePoints(raidType);
                PlayerSpawnQueue = new PlayerSpawnQueue();
                BattlegroundsServerController = new BattlegroundsRaidServerController();
                Server = new RaidServerController(raidType);
                BattlegroundsXpHandlers = new BattlegroundsXpHandlers();
                AfkKicker = new AfkKicker();
                InteractableObjectServerManager = new InteractableObjectServerManager();

                NewCapturablePointsManager.CapturablePointsEvents.PointActivatingStartedServer += DefaultCapturablePointHandlers.PointActivatingStartedServer;
                NewCapturablePointsManager.CapturablePointsEvents.PointCapturedServer += DefaultCapturablePointHandlers.PointCapturedServer;
                // A captured point goes both to the default handler and to the raid server
                // controller, in the order they are subscribed.
                NewCapturablePointsManager.CapturablePointsEvents.PointCapturedServer += Server.OnPointContested;
                NewCapturablePointsManager.CapturablePointsEvents.PointCapturingAvailableServer += DefaultCapturablePointHandlers.PointCapturingAvailableServer;
                NewCapturablePointsManager.CapturablePointsEvents.PointCapturingCanceledServer += DefaultCapturablePointHandlers.PointCapturingCanceledServer;
                NewCapturablePointsManager.CapturablePointsEvents.PointActivatedServer += DefaultCapturablePointHandlers.PointActivatedServer;
            }
            else if (Network.IsClient)
            {
                InteractableObjectClientManager = new InteractableObjectClientManager();
                GeneralClientMessages = new GeneralClientMessages();
                QuestLog = new QuestSideLog();
                FirstPersonStanceHUD = new FirstPersonStanceHUD();
                ChatAutomute = new ChatAutomute();
                Scoreboard = new GenericScoreboard();
                LogicCamera = new Camera(false) { FreeCamEnabled = false };
                FollowCamera = new FollowCamera()
                {
                    Supress = true
                };
                LogicPlayerControl = new PlayerControl();
                LogicHealthbar = new Healthbar();
                TeamIcons = new TeamIcons();
                KillMessagesManager = new KillMessagesManager(false, false);
                LogicShowPlayerName = Helper.CreateBattlegroundsShowPlayerName();
                ClientEntity = new ClientEntity();
                // Created before the capture events are wired, because its OnPointAssaulted is
                // subscribed below.
                Client = new RaidClientController(raidType);
                IngameMenu = new BattlegroundsMenu(false);
                LogicDayNightCycle = new DayNightCycle();

                NewCapturablePointsManager.CapturablePointsEvents.PointActivatingStartedClient += DefaultCapturablePointHandlers.PointActivatingStartedClient;
                NewCapturablePointsManager.CapturablePointsEvents.PointCapturedClient += DefaultCapturablePointHandlers.PointCapturedAndLockClient;
                NewCapturablePointsManager.CapturablePointsEvents.PointActivatedClient += DefaultCapturablePointHandlers.PointActivatedClient;
                NewCapturablePointsManager.CapturablePointsEvents.PointActivatedClient += Client.OnPointAssaulted;
                NewCapturablePointsManager.CapturablePointsEvents.PointCapturingAvailableClient += DefaultCapturablePointHandlers.PointCapturingAvailableClient;
                NewCapturablePointsManager.CapturablePointsEvents.PointCapturingCanceledClient += DefaultCapturablePointHandlers.PointCapturingCanceledClient;
                NewCapturablePointsManager.CapturablePointsEvents.PointInteractionResponseClient += DefaultCapturablePointHandlers.PointInteractionResponseClient;
                // Requests to stop an interaction are routed back to the points manager itself.
                NewCapturablePointsManager.CapturablePointsEvents.StopPointInteractionClient += NewCapturablePointsManager.StopPointInteractionClient;

                SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_join_battle"].GetSound());
            }
        }

        /// <summary>
        /// Leaving a raid goes to the strategic map rather than the lobby.
        /// </summary>
        public override bool ShouldGoToLobbyOnExit()
        {
            return false;
        }

        public override bool ShouldGoToStrategicMapOnExit()
        {
            return true;
        }

        /// <summary>
        /// Builds one RaidCapturablePoint per flag prop and per base prop. Each starts inactive and
        /// enabled, with one team as both holder and activated team.
        /// </summary>
        private void SetupCapturablePoints(RaidType type)
        {
            // Attackers always need POINT_CAPTURE_TIME. Defenders retake a point in that same time
            // only on Field and Forest raids and get 0 elsewhere.
            float activatedCaptureTime = type == RaidType.Field || type == RaidType.Forest ?
                        POINT_CAPTURE_TIME : 0f;

            // The name is cut by the prefix length from its start, so a flag prop must begin with
            // raid_point_ followed only by digits, or int.Parse throws. For example, raid_point_2
            // gets id 2 + 3 = 5, is held by the defenders and shows as C.
            foreach (Prop point in Sdk.Internals.World.Props.Where(p => Helper.Name(p).Contains(FLAG_NAME)))
            {
                var capturablePoint = new RaidCapturablePoint
                {
                    ActivatingDuration = (int)POINT_ACTIVATION_TIME,
                    TeamCaptureDuration = new Dictionary<int, float>() { { AttackersTeam.Id, POINT_CAPTURE_TIME }, { DefendersTeam.Id, activatedCaptureTime } },
                    Enabled = true,
                    PointStatus = ActivatableCapturablePoint.Status.Inactive,
                    Prop = point,
                    Id = int.Parse(Helper.Name(point).Remove(0, FLAG_NAME.Length)) + 3, //Offset needed due to bases having IDs 1 and 2
                    TeamHolder = Teams[DEFENDERS_BASE_ID],
                    ActivatedTeam = Teams[DEFENDERS_BASE_ID],
                };

                NewCapturablePointsManager.AddNewPoint(capturablePoint, false);
            }

            // The base suffix is both the point id and the Teams index, so raid_base_1 becomes
            // point 1 held by the attackers and raid_base_2 becomes point 2 held by the defenders.
            // A suffix outside 0 to 3 fails the array lookup.
            foreach (Prop basePoint in Sdk.Internals.World.Props.Where(p => Helper.Name(p).Contains(BASE_NAME)))
            {
                int teamId = int.Parse(Helper.Name(basePoint).Remove(0, BASE_NAME.Length));
                var capturablePoint = new RaidCapturablePoint
                {
                    ActivatingDuration = (int)POINT_ACTIVATION_TIME,
                    TeamCaptureDuration = new Dictionary<int, float>() { { AttackersTeam.Id, POINT_CAPTURE_TIME }, { DefendersTeam.Id, activatedCaptureTime } },
                    Enabled = true,
                    PointStatus = ActivatableCapturablePoint.Status.Inactive,
                    Prop = basePoint,
                    Id = teamId,
                    TeamHolder = Teams[teamId],
                    ActivatedTeam = Teams[teamId],
                };

                NewCapturablePointsManager.AddNewPoint(capturablePoint, false);
            }
        }

        /// <summary>
        /// Base handling runs first. Then the server reports player deaths, any cross-team hit
        /// marks the source player as active, and deaths update kills, deaths, XP and the troop
        /// sync.
        /// </summary>
        public override void AgentHit(Agent agent, Agent source, int damage, bool death)
        {
            base.AgentHit(agent, source, damage, death);

            if (Network.IsServer && agent.Player != null && death)
                Server.OnPlayerDied(agent.Player);

            if (agent.GetPlayerData<PlayerData>().Team != source.GetPlayerData<PlayerData>().Team)
            {
                source.GetPlayerData<BattlegroundsPlayerData>().WasActive = true;
            }

            if (death)
            {
                // Posts the cumulative died-troop counts of both teams at most once every 10
                // seconds of world time, so deaths inside that window are only covered by a later
                // post.
                if (Sdk.Internals.Game.IsDedicatedServer && World.Time - timeLastTroopBackendSync > 10)
                {
                    My.MasterServer.Post("api/Battlegrounds/Map/UpdateTroopsUsed?cumulativeAttackUsed=" + AttackersTeam.TroopsDied + "&cumulativeDefendUsed=" + DefendersTeam.TroopsDied, "", null, null, false, false);
                    timeLastTroopBackendSync = World.Time;
                }

                // Killing a teammate costs the killer one kill instead of adding one.
                if (agent.GetPlayerData<PlayerData>().Team == source.GetPlayerData<PlayerData>().Team)
                {
                    source.GetPlayerData<PlayerData>().Kills--;
                }
                else
                {
                    source.GetPlayerData<PlayerData>().Kills++;

                    if (Network.IsServer && source.Player != null)
                    {
                        var sourcePlayer = source.Player?.Get<RaidPlayerData>();
                        var agentPlayer = agent.Player?.Get<RaidPlayerData>();

                        if (source.Player != null && (agentPlayer == null || sourcePlayer.Team.Id != agentPlayer.Team.Id))
                        {
                            // The victim's streak adds 5 per kill, and the killer's own streak
                            // adds 5 per kill beyond the first, each capped at 20. For example, a
                            // killer on streak 2 who kills a victim on streak 3 gets 5 + 15 = 20
                            // bonus.
                            int killstreakBonus = Mathf.Clamp(5 * (agentPlayer?.KillStreak ?? 0), 0, 20) + Mathf.Clamp(5 * (sourcePlayer.KillStreak - 1), 0, 20);
                            // With fewer than two damage dealers recorded, the kill counts as solo
                            // and earns 1.5 times the base plus bonus, so 20 + 20 becomes 60.
                            // Otherwise it earns 40.
                            if (agent.Get<HumanAgentData>().DealthDamageBy.Count < 2)
                            {
                                sourcePlayer.EarnXp((int)((killstreakBonus + 20) * 1.5f), Battlegrounds.Logic.Battlegrounds.XpRewards.SoloKill);
                            }
                            else
                            {
                                sourcePlayer.EarnXp(killstreakBonus + 20, Battlegrounds.Logic.Battlegrounds.XpRewards.Kill);
                            }
                        }

                        // Assisting players share 20 XP plus 2 per point of the victim's kill
                        // streak, which is 26 for a streak of 3.
                        int assistXp = 2 * (agentPlayer?.KillStreak ?? 0);
                        My.Gamemode.BattlegroundsServerController.DistributeAssistXp(agent.Get<HumanAgentData>(), source.Get<HumanAgentData>(), 20 + assistXp);
                        My.Gamemode.BattlegroundsServerController.DistributeVicinityXp(agent.Get<HumanAgentData>(), source.Get<HumanAgentData>(), 8, 10);
                    }
                }

                // The victim's death is counted for every death, team kills included.
                agent.GetPlayerData<PlayerData>().Deaths++;
            }
        }
    }
}
