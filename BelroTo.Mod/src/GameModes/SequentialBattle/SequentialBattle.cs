/*
 * Sets up and runs the sequential battle game mode, in which team 1 attacks and team 2 defends.
 * Battle_Started builds the team table and the shared logic subsystems first. It then takes one of
 * two paths: a dedicated server gets the spawn queue, server controllers and XP handling, and a
 * network client gets the HUD, chat and notification pieces. Any other host throws an exception.
 * AgentHit runs for each hit on both sides. It tracks activity, kills and deaths, and on the
 * server it also grants XP and applies scheduled team swaps. The Client field exists only on
 * clients, and the Server field only on the dedicated server.
 */
using System;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Mod.Battlegrounds.Logic.Commands;
using BelroTo.Mod.GameModes.ConquestBattle;
using BelroTo.Mod.GameModes.SequentialBattle.Client;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Mod.GameModes.SequentialBattle.Server;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle
{
    internal class SequentialBattle : ScheduledGamemode
    {
        public SequentialBattleClient Client;
        public AllChatPanel Chat;
        public SequentialBattleServer Server;
        public static readonly uint PlayerNameColor = GuiColor.White.Value;
        private SequentialBattleNetworkMessages _networkMessages;
        public SequentialBattleNetworkSpawnpoints Spawnpoints;
        public SequentialBattleState State;
        public static GuiColor PlayerTeamColor = GuiColor.Blue;
        public static GuiColor EnemyTeamColor = GuiColor.Red;
        public int PeakAttackers;

        public SequentialBattle()
        {
            Name = "Sequentialbattle";
        }

        /// <summary>
        /// Builds a new array on each access, holding only the two playing teams, Attackers and
        /// Defenders.
        /// </summary>
        public SequentialBattleTeam[] SequentialTeams
        {
            get { return new[] {GetTeam(1), GetTeam(2)}; }
        }

        public override void Battle_Started()
        {
            base.Battle_Started();
            RewardsManager = new RewardsManager();
            ChestManager = new ChestManager();
            State = new SequentialBattleState();
            _networkMessages = new SequentialBattleNetworkMessages();
            // Each team's array index equals its id, and GetTeam, DefendersTeam and AttackersTeam
            // depend on this.
            Teams = new[]
            {
                new SequentialBattleTeam(0, "unassigned", false),
                new SequentialBattleTeam(1, "Attackers", true),
                new SequentialBattleTeam(2, "Defenders", true),
                new SequentialBattleTeam(3, "Spectators", false)
            };
            // Attackers are drawn in EnemyTeamColor and Defenders in PlayerTeamColor.
            Teams[1].SetTeamColors(new Sdk.Color(4294926946), new Sdk.Color(EnemyTeamColor.Value), Colors.Enemy);
            Teams[2].SetTeamColors(new Sdk.Color(4284198399), new Sdk.Color(PlayerTeamColor.Value), Colors.Friendly);
            PlayersEventsManager = new PlayersEventsManager(player => player.GetOrCreate<SequentialBattlePlayerData>());
            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicPropAnimation = new PropAnimation();
            LogicCombat = new Combat();
            LogicCombat.CombatEvents.AgentBlockedAgent += AgentBlockedAgent; ;
            LogicCarryAgents = new CarryAgents();
            IngameChatModular = new IngameChatModular();
            CapturablePointsManager = new CapturablePointsManager();
            Spawnpoints = new SequentialBattleNetworkSpawnpoints();

            SoundSystem = new SoundSystem();
            Suicide = new SuicideHandler();
            VoiceCommands = new VoiceCommands();
            EmoteCommands = new EmoteCommands();
            BattlegroundsNetworkMessages = new BattlegroundsNetworkMessages();
            QuestMessages = new QuestNetworkMessages();
            TeamhitsPunisher = new TeamhitsPunisher();
            VotingSystem = new VotingSystem();

            // The checks run in order, so a dedicated server never reaches the client branch even
            // when Network.IsClient is also true.
            if (Game.IsDedicatedServer)
            {
                PlayerSpawnQueue = new PlayerSpawnQueue();
                BattlegroundsServerController = new SequentialBattlegroundsServerController();
                Server = new SequentialBattleServer();
                BattlegroundsXpHandlers = new BattlegroundsXpHandlers();
                AfkKicker = new AfkKicker();
                // Every player can be kicked for inactivity in this mode.
                AfkKicker.CanBeKicked = data => true;
                SequentialControllers.SequentialBattle.Initialize();
                SequentialControllers.CapturablePoints.Initialize();
            }
            else if (Network.IsClient)
            {
                Client = new SequentialBattleClient(this);
                SequentialControllers.SequentialBattle.Initialize();
                LogicHealthbar = new Healthbar();

                KillMessagesManager = new KillMessagesManager();
                DebugMessagesManager = new DebugMessage();
                GeneralClientMessages = new GeneralClientMessages();
                QuestLog = new QuestSideLog();
                ClientNotifications = new Battlegrounds.Logic.NotificationSystem.ClientNotificationPoller(false);

                LogicShowPlayerName = Helper.CreateBattlegroundsShowPlayerName();
                LogicDayNightCycle = new DayNightCycle();
                ChatAutomute = new ChatAutomute();
                // The capture-point HUD is the client's HUD, so this line has to run after Client
                // is constructed.
                CapturablePointsManager.Hud = Client.Hud;
                global::BelroTo.Mod.SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_join_battle"].GetSound());
            }
            else
            {
                // A listen or offline host gets neither Client nor Server and cannot run this
                // mode.
                throw new Exception("Sequential battle can be hosted with dedicated server only");
            }
        }

        public override void EnableBloodbathServer()
        {
            // Controller updates and capture points stop before the base class switches to
            // bloodbath.
            SequentialControllers.SequentialBattle.StopUpdating();

            CapturablePointsManager.DisableCapturablePoints();
            base.EnableBloodbathServer();
        }

        public override void EnableBloodbathClient()
        {
            // Client is null on the server, so this is valid only in the client path.
            Client.HideUI();
            base.EnableBloodbathClient();
        }

        public override void Battle_Ended()
        {
            // Null-conditional because Client exists only on clients.
            Client?.End();
            base.Battle_Ended();
        }

        public override void AgentHit(Agent agent, Agent source, int damage, bool death)
        {
            base.AgentHit(agent, source, damage, death);
            // In bloodbath, only the base hit handling runs, with no kill, death or XP
            // bookkeeping.
            if (BloodbathEnabled)
            {
                return;
            }
            if (agent == null || source == null) return;
            var sourcePlayer = source.Player?.Get<SequentialBattlePlayerData>();
            var agentPlayer = agent.Player?.Get<SequentialBattlePlayerData>();
            // Hits where either side has no sequential player data, such as agents without a
            // player, are ignored.
            if (sourcePlayer == null || agentPlayer == null) return;

            if (sourcePlayer.Team.Id != agentPlayer.Team.Id)
            {
                // A player counts as active only after hitting an enemy, not a teammate.
                source.GetPlayerData<SequentialBattlePlayerData>().WasActive = true;      
            }

            if (death)
            {
                if (Network.IsServer && source.GetPlayerData<SequentialBattlePlayerData>() != null)
                {
                    // Sets the map UI start for the killer to 7 seconds from now.
                    source.GetPlayerData<SequentialBattlePlayerData>().MapUIShownStartTime = World.Time + 4 + 3;
                }

                if (sourcePlayer.Team == agentPlayer.Team)
                {
                    // A team kill costs the killer one kill.
                    sourcePlayer.Kills--;
                }
                else
                {
                    sourcePlayer.Kills++;

                    if (Network.IsServer && source.Player != null)
                    {
                        if (source.Player != null && sourcePlayer.Team.Id != agentPlayer.Team.Id)
                        {
                            // Bonus for ending the victim's streak plus bonus for the killer's own
                            // streak, each capped at 20. Example: victim streak 3 gives 15, and
                            // killer streak 2 gives 5, so baseXp is 20.
                            int baseXp = Mathf.Clamp(5 * agentPlayer.KillStreak, 0, 20) +
                                         Mathf.Clamp(5 * (sourcePlayer.KillStreak - 1), 0, 20);
                            // Fewer than two damage dealers counts as a solo kill, worth (base +
                            // 20) × 1.5, or 60 in the example above. Otherwise the kill is worth
                            // base + 20, which is 40.
                            if (agent.Get<HumanAgentData>().DealthDamageBy.Count < 2)
                            {
                                source.GetPlayerData<SequentialBattlePlayerData>().EarnXp((int) ((baseXp + 20) * 1.5), Battlegrounds.Logic.Battlegrounds.XpRewards.SoloKill);
                            }
                            else
                            {
                                source.GetPlayerData<SequentialBattlePlayerData>().EarnXp(baseXp + 20, Battlegrounds.Logic.Battlegrounds.XpRewards.Kill);
                            }
                        }
                        // Assist XP grows with the victim's streak: a streak of 3 gives 20 + 6 =
                        // 26.
                        var additionalKillXp = 2 * agentPlayer.KillStreak;
                        My.Gamemode.BattlegroundsServerController.DistributeAssistXp(agent.Get<HumanAgentData>(),source.Get<HumanAgentData>(), 20 + additionalKillXp);
                        My.Gamemode.BattlegroundsServerController.DistributeVicinityXp(agent.Get<HumanAgentData>(), source.Get<HumanAgentData>(), 8, 10);
                    }
                }

                // A team swap scheduled for this player takes effect when they die, and -1 marks
                // that no swap is pending.
                if(Network.IsServer && agent.Player != null && agent.Player.Get<PlayerData>()!= null && agent.Player.Get<PlayerData>().TeamSwapScheduled != -1){
                    var data = agent.Player.Get<PlayerData>();
                    data.Team = BelroTo.Game.Teams[data.TeamSwapScheduled];
                    data.TeamSwapScheduled = -1;
                }
                
                // Deaths are counted for every death, team kills included.
                agentPlayer.Deaths++;
            }

            if (Network.IsClient && agent.Player == Network.MyPlayer)
            {
                Client.OnPlayerHit();
            }
        }

        /// <summary>
        /// Throws for an index outside 0 to 3. Returns null only if that slot is empty.
        /// </summary>
        public SequentialBattleTeam GetTeam(int index)
        {
            return Teams[index] == null ? null : (SequentialBattleTeam) Teams[index];
        }

        public SequentialBattleTeam DefendersTeam()
        {
            return Teams[2] == null ? null : (SequentialBattleTeam) Teams[2];
        }

        public SequentialBattleTeam AttackersTeam()
        {
            return Teams[1] == null ? null : (SequentialBattleTeam) Teams[1];
        }

        public override void ClientCleanupOnQuit()
        {
            Game.Message("ClientCleanupOnQuit");
            base.ClientCleanupOnQuit();
            Client?.Cleanup();
        }

        public override bool ForceSquadAffinity()
        {
            return true;
        }

        public override bool ShouldGoToLobbyOnExit()
        {
            return true;
        }

        /// <summary>
        /// With no client or no auto sign-up, returns -1 with server type 0.
        /// </summary>
        public override long JoinEventOnExit(out ServerType serverType)
        {
            serverType = Client?.AutoSignUp?.NextEventSignedUpForServerType ?? 0;
            return Client?.AutoSignUp?.NextEventSignedUpFor ?? -1;
        }

        public override bool AllowBattlesMenu()
        {
            return false;
        }
    }
}
