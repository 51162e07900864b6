/*
 * Runs the Duel game mode, in which one server hosts a duel area plus Waves and Arena side modes.
 * Battle_Started builds four teams and the logic shared by both sides. On a dedicated server it
 * then creates the server controllers and AI manager; on a client it creates the HUD, cameras,
 * menus and kill-message rules; any other host throws. AgentHit credits kills, deaths and score
 * according to each agent's CurrentMiniGame, and closes or removes DuelInstance entries in Duels.
 * DuelPlayerData carries that per-player mode state and the last duel death position.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Battlegrounds.Logic.Commands;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Color = BelroTo.Sdk.Color;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;

namespace BelroTo.Mod
{
    internal class DuelGamemode : Gamemode
    {
        public const double DuelStartDelay = 5;
        /// <summary>
        /// Because of the `as` cast this is null whenever AiManager is not a DuelAIManager, for
        /// example on a client, where AiManager is only assigned in the server branch.
        /// </summary>
        public DuelAIManager DuelAIManager => AiManager as DuelAIManager;
        /// <summary>
        /// The three server controllers are only created on a dedicated server, and
        /// DuelClientController only on a client, so each side must check its own before use.
        /// </summary>
        public DuelServerController DuelServerController;
        public DuelClientController DuelClientController;
        public DuelWavesServerController DuelWavesServerController;
        public DuelArenaServerController DuelArenaServerController;

        private DuelNetworkMessages _networkMessages;
        private DuelNetworkAiSync _aiMessages;
        private DuelWavesNetworkMessages _wavesMessages;
        private DuelArenaNetworkMessages _arenaMessages; 

        /// <summary>
        /// AgentHit searches this list by participant and removes every entry that involves a
        /// victim whose duel was not started.
        /// </summary>
        public List<DuelInstance> Duels = new List<DuelInstance>();

        public DuelGamemode()
        {
            Name = "Duel";
        }

        public override void Battle_Started()
        {
            base.Battle_Started();
            
            // Team index 1 is the only team whose colours are set on the client. The other three
            // teams are created with false for their last argument.
            Teams = new[]
            {
                new Team(0, "unassigned", false),
                new Team(1, "Team 1", true),
                new Team(2, "Spectators", false),
                new Team(3, "WavesBots", false)
            };

            //Init classes

            RewardsManager = new RewardsManager();
            TeamhitsPunisher = new TeamhitsPunisher
            {
                OffendingTeamHit = (agent1, agent2) =>
                {
                    // A hit only counts as an offending team hit when both agents belong to
                    // players and both are in Waves. Duel and Arena hits are never punished.
                    bool bothArePlayers = agent2.Player != null && agent1.Player != null;
                    return (agent1.GetPlayerData<DuelPlayerData>().CurrentMiniGame == DuelPlayerData.MiniGameType.Waves
                        && agent2.GetPlayerData<DuelPlayerData>().CurrentMiniGame == DuelPlayerData.MiniGameType.Waves)
                        && bothArePlayers;


                },

                IsValidVoter = (player) =>
                {
                    // The first two checks short-circuit, so Get<DuelPlayerData> is only reached
                    // for a player that has player data. Only players in Waves can vote.
                    return player != null
                    && player.Get<PlayerData>() != null
                    && player.Get<DuelPlayerData>().CurrentMiniGame == DuelPlayerData.MiniGameType.Waves;
                }
            };
            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicPropAnimation = new PropAnimation();
            LogicCombat = new Combat();
            LogicCombat.CombatEvents.AgentBlockedAgent += AgentBlockedAgent;
            LogicCarryAgents = new CarryAgents();
            // Each player gets its data through GetOrCreate<DuelPlayerData>. Bots get a
            // DuelPlayerData built with a null player, so the casts to DuelPlayerData elsewhere
            // hold for both.
            PlayersEventsManager = new PlayersEventsManager(player => player.GetOrCreate<DuelPlayerData>());
            PlayersEventsManager.BotDataCreator = () => new DuelPlayerData(null);
            DebugMessagesManager = new DebugMessage(1f, 1f, 40, 15, 2.3f, 90, 1.3f);
            SoundSystem = new SoundSystem();
            BattlegroundsNetworkMessages = new BattlegroundsNetworkMessages();
            _networkMessages = new DuelNetworkMessages();
            _aiMessages = new DuelNetworkAiSync();
            _wavesMessages = new DuelWavesNetworkMessages();
            _arenaMessages = new DuelArenaNetworkMessages();
            IngameChatModular = new IngameChatModular();
            Suicide = new SuicideHandler();
            VoiceCommands = new VoiceCommands();
            EmoteCommands = new EmoteCommands();
            VotingSystem = new VotingSystem();
            ChestManager = new DuelChestManager();

            // The server branch returns early, so none of the client setup below runs on a
            // dedicated server.
            if (Game.IsDedicatedServer)
            {
                // Every player that finishes initializing is sent the current chest state.
                PlayersEventsManager.PlayerInitialized += player => ChestManager.SyncStateWithNewPlayer(player);
                PlayerSpawnQueue = new PlayerSpawnQueue();
                BattlegroundsServerController = new BattlegroundsServerController<DuelPlayerData>();

                AiManager = new DuelAIManager();

                DuelServerController = new DuelServerController();
                DuelWavesServerController = new DuelWavesServerController();
                DuelArenaServerController = new DuelArenaServerController();
                return;
            }
            
            if (Network.IsClient)
            {
                Teams[1].SetTeamColors(new Color(0xff5BADFF), Colors.Friendly, Colors.Friendly);

                FirstPersonStanceHUD = new FirstPersonStanceHUD();
                DuelClientController = new DuelClientController();

                GeneralClientMessages = new GeneralClientMessages();

                LogicCamera = new Camera();
                // Only agents with player data in the local player's current mini game can be
                // followed. For example, a player in Arena cannot spectate someone in Waves.
                FollowCamera = new FollowCamera
                {
                    SpectatableAgents = agents => agents
                        .Where(agent => agent.GetPlayerData<PlayerData>() != null && agent.GetPlayerData<DuelPlayerData>().CurrentMiniGame == Network.MyPlayer.Get<DuelPlayerData>().CurrentMiniGame)
                        .ToList()
                };

                Scoreboard = new GenericScoreboard();

                LogicPlayerControl = new PlayerControl();
                LogicHealthbar = new Healthbar();

                IngameMenu = new BattlegroundsMenu(false);

                KillMessagesManager = new KillMessagesManager(true)
                {
                    IsFreeForAll = (agent1, agent2) =>
                    {

                        // A kill counts as free-for-all only when neither side is in Waves. Duel
                        // against Arena gives true, while Waves against anything gives false.
                        return (((DuelPlayerData)agent1).CurrentMiniGame != DuelPlayerData.MiniGameType.Waves && ((DuelPlayerData)agent2).CurrentMiniGame != DuelPlayerData.MiniGameType.Waves);
                    },
                    ShowKillMessage = (agent1, agent2) =>
                    {
                        return (Network.MyPlayer.Get<DuelPlayerData>().CurrentMiniGame == ((DuelPlayerData)agent1).CurrentMiniGame
                        && Network.MyPlayer.Get<DuelPlayerData>().CurrentMiniGame == ((DuelPlayerData)agent1).CurrentMiniGame);
                    }
                };
                
                LogicShowPlayerName = Helper.CreateDuelShowPlayerName();

                ClientEntity = new ClientEntity();
                LogicDayNightCycle = new DayNightCycle();
                ChatAutomute = new ChatAutomute();

                SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_join_battle"].GetSound());
            }
            else
            {
                // Reached when the host is neither a dedicated server nor a client.
                throw new Exception("Duel can be hosted with dedicated server only");
            }
        }

        /// <summary>
        /// Every pair of agents counts as enemies whatever their team. Waves team damage is handled
        /// by TeamhitsPunisher instead.
        /// </summary>
        public override bool AreEnemies(HumanAgentData agent1, HumanAgentData agent2)
        {
            return true;
        }

        public override void AgentHit(Agent agent, Agent source, int damage, bool death)
        {
            base.AgentHit(agent, source, damage, death);

            // Both agents must exist and be valid before any stat is touched. Kills caused by an
            // invalid source are ignored.
            if (agent == null || !agent.Valid || source == null || !source.Valid)
            {
                return;
            }

            var victim = agent?.GetPlayerData<PlayerData>();
            var killer = source?.GetPlayerData<PlayerData>();
            
            if (death && agent != null && agent.Valid && victim != null && killer != null)
            {
                //Gun waves kills count
                if (((DuelPlayerData)killer).CurrentMiniGame == DuelPlayerData.MiniGameType.Waves && source != agent)
                {
                    killer.Kills++;
                    if (victim.IsBot)
                        killer.Score += 2;
                }

                if (agent.GetPlayerData<DuelPlayerData>().CurrentMiniGame == DuelPlayerData.MiniGameType.Waves)
                {
                    agent.GetPlayerData<PlayerData>().Deaths++;
                }

                // In Arena, the source gets one kill plus 2 score for a bot victim or 5 for a
                // human. Separate mini-game checks can match the same death, so the order of these
                // blocks matters for the totals.
                if (source.GetPlayerData<DuelPlayerData>().CurrentMiniGame == DuelPlayerData.MiniGameType.Arena && source != agent)
                {
                    source.GetPlayerData<PlayerData>().Kills++;
                    if (victim.IsBot)
                        killer.Score += 2;
                    else
                        killer.Score += 5;
                }

                if (agent.GetPlayerData<DuelPlayerData>().CurrentMiniGame == DuelPlayerData.MiniGameType.Arena)
                {
                    agent.GetPlayerData<PlayerData>().Deaths++;
                }

                // When the victim is in a started duel, the kill goes to the victim's opponent in
                // that duel rather than to source. The score still goes to killer, and only the
                // server informs DuelServerController.
                if (Duels.Any(instance => instance.IsParticipant(agent) && instance.Status == DuelStatus.Started))
                {
                    Duels.First(instance => instance.IsParticipant(agent) && instance.Status == DuelStatus.Started)
                        .GetOpponent(agent).GetPlayerData<PlayerData>().Kills += 1;
                    if (victim.IsBot)
                        killer.Score += 2;
                    else
                        killer.Score += 5;
                    agent.GetPlayerData<PlayerData>().Deaths += 1;

                    if (Game.IsDedicatedServer)
                        DuelServerController.OnAgentKilled(agent, source);
                }
                else if (Game.IsDedicatedServer)
                {
                    // Arena kills earn 15 XP only on this server path, so a kill inside a started
                    // duel never earns this XP.
                    if (source.GetPlayerData<DuelPlayerData>().CurrentMiniGame == DuelPlayerData.MiniGameType.Arena && source != agent)
                    {
                        source.GetPlayerData<BattlegroundsPlayerData>().EarnXp(15, Battlegrounds.Logic.Battlegrounds.XpRewards.Kill);
                    }

                    // Duels involving the victim that are not yet Finished are closed. Both bots
                    // have DuelAccepted cleared so they can accept again. Clients are sent AddDuel
                    // with false only while both duellers are still valid.
                    Duels.Where(instance => instance.IsParticipant(agent) && instance.Status < DuelStatus.Finished)
                        .ToList().ForEach(duel =>
                        {
                            duel.Status = DuelStatus.Finished;

                            var bot1 = duel.Dueller1.GetBot<DuelistBot>();
                        
                            if (bot1 != null)
                                bot1.DuelAccepted = false;

                            var bot2 = duel.Dueller2.GetBot<DuelistBot>();
                            
                            if (bot2 != null)
                                bot2.DuelAccepted = false;

                            if (duel.Dueller1.Valid && duel.Dueller2.Valid)
                                DuelNetworkMessages.AddDuel.SendToInitializedClientsExcludeServer(false,
                                    duel.Dueller1.Id, duel.Dueller2.Id, false);
                        });
                    
                    // Removes every duel that involves the victim, including ones already marked
                    // Finished.
                    Duels.RemoveAll(instance => instance.IsParticipant(agent));
                }
                
                if (Game.IsDedicatedServer)
                {
                    // The cast assumes the player data is a DuelPlayerData, which the creators in
                    // Battle_Started provide for players and bots.
                    var devilPlayerData = (DuelPlayerData) agent.GetPlayerData<PlayerData>();

                    if (devilPlayerData.CurrentMiniGame == DuelPlayerData.MiniGameType.Duel)
                    {
                        // Only deaths in the duel area record the position and the DiedOnce flag.
                        // Waves and Arena deaths leave them unchanged.
                        devilPlayerData.LastDuelDeathPosition = agent.Position;
                        devilPlayerData.DiedOnce = true;
                    }
                }
            }
        }

        public override bool AllowBattlesMenu() => true;

        private static readonly uint PlayerNameColor = GuiColor.White.Value;
    }

    /// <summary>
    /// Pairs two agents in a duel. Agents are matched by reference, so the order of Dueller1 and
    /// Dueller2 only matters for GetOpponent's lookup.
    /// </summary>
    internal class DuelInstance
    {
        public Agent Dueller1;
        public Agent Dueller2;

        public double DuelProposedTime;
        public double DuelStartTime;

        public DuelStatus Status;

        public bool AreParticipants(Agent agent1, Agent agent2)
        {
            // Order-insensitive: (A, B) and (B, A) both match the same instance.
            return Dueller1 == agent1 && Dueller2 == agent2 || Dueller1 == agent2 && Dueller2 == agent1;
        }

        public bool IsParticipant(Agent agent)
        {
            return (Dueller1 == agent || Dueller2 == agent);
        }

        /// <summary>
        /// Returns null when the agent is neither dueller. AgentHit only calls it on an instance
        /// already found by IsParticipant.
        /// </summary>
        public Agent GetOpponent(Agent agent)
        {
            if (Dueller1 == agent)
            {
                return Dueller2;
            }

            if (Dueller2 == agent)
            {
                return Dueller1;
            }

            return null;
        }
    }

    internal class DuelPlayerData : BattlegroundsPlayerData
    {
        public bool DiedOnce;
        public bool DiedOnceInArena;
        /// <summary>
        /// None shares the value of Duel, which is 0, so a freshly created field or a cast from 0
        /// already means the duel area.
        /// </summary>
        public enum MiniGameType
        {
            Duel,
            Waves,
            Arena,
            // Not in a side mode: the duel area every player starts in
            None = Duel
        };

        public MiniGameType CurrentMiniGame;
        public Transform LastDuelDeathPosition;

        public int PreviousWaveScore;

        /// <summary>
        /// The parameterless constructor goes through OnMiniGameSwitched. The player constructor
        /// relies on field defaults instead, which give the same Duel state with DiedOnceInArena
        /// false.
        /// </summary>
        public DuelPlayerData()
        {
            OnMiniGameSwitched(MiniGameType.Duel);
            LastDuelDeathPosition = Transform.Identity;
        }

        public DuelPlayerData(Player player) : base(player)
        {
            LastDuelDeathPosition = Transform.Identity;
        }

        /// <summary>
        /// Returns false for any null, invalid or data-less agent, so a true result means both
        /// agents have data in the same mini game.
        /// </summary>
        public static bool AgentsSameMiniGame(Agent a, Agent b)
        {
            if (a == null || b == null || !a.Valid || !b.Valid)
            {
                return false;
            }

            if (a.GetPlayerData<PlayerData>() == null || b.GetPlayerData<PlayerData>() == null)
            {
                return false;
            }

            return a.GetPlayerData<DuelPlayerData>().CurrentMiniGame == b.GetPlayerData<DuelPlayerData>().CurrentMiniGame;
        }

        /// <summary>
        /// Entering Duel or Waves clears DiedOnceInArena, while entering Arena keeps it.
        /// CurrentMiniGame is set last, whatever the type.
        /// </summary>
        public void OnMiniGameSwitched(MiniGameType type)
        {
            switch (type)
            {
                case MiniGameType.Duel:
                    DiedOnceInArena = false;
                    break;
                case MiniGameType.Waves:
                    DiedOnceInArena = false;
                    break;
                default:
                    break;
            }
            CurrentMiniGame = type;
        }
    }
}
