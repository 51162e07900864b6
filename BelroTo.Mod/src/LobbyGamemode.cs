/*
 * Sets up the lobby mode and handles deaths in it. Battle_Started builds two teams and the shared
 * logic modules, then either the server-only parts (spawn queue, AI, lobby server controller,
 * chest sync for new players) or the client-only parts (HUD, cameras, scoreboard, name display),
 * and throws for any other host. The client's name display gets its visibility check and three
 * colour choosers through CreateShowPlayerName. AgentHit reads the shared Duels list: a death
 * inside a started duel credits kill, score and death, while a death elsewhere cancels and removes
 * the agent's duels on the server.
 */
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic.Commands;
using BelroTo.Mod.Utils;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    /// <summary>
    /// Lobby mode: free-for-all with duels, where each side builds only the modules it uses.
    /// </summary>
    class LobbyGamemode : Gamemode
    {
        /// <summary>
        /// Valid only on a dedicated server, because LobbyServerController is assigned only in the
        /// server branch of Battle_Started and stays null on clients.
        /// </summary>
        public LobbyServerController_ArcheryArea ArcheryAreaController => LobbyServerController.ArcheryArea;

        /// <summary>
        /// Exactly one of these two controllers is created, depending on whether Battle_Started
        /// runs on the dedicated server or on a client.
        /// </summary>
        public LobbyServerController LobbyServerController;
        public LobbyClientController LobbyClientController;



        /// <summary>
        /// Null unless AiManager holds a LobbyAiManager, which Battle_Started assigns only on the
        /// dedicated server.
        /// </summary>
        public LobbyAiManager LobbyAIManager => AiManager as LobbyAiManager;



        private LobbyNetworkMessages _networkMessages;
        private ObjectivesNetworkMessages _objectivesNetworkMessages;
        private LobbyPlayerNetworkMessages _playerNetworkMessages;
        private LobbyNetworkAiSync _aiMessages;

        /// <summary>
        /// Duels whose Status is below Started count as pending and those at Started as running;
        /// AgentHit relies on this order when it picks which duels to credit and which to cancel.
        /// </summary>
        public List<DuelInstance> Duels = new List<DuelInstance>();

        public const double DuelStartDelay = 5.0;

        public LobbyGamemode()
        {
            Name = "Lobby";
        }

        public override void Battle_Started()
        {
            // The base setup runs first, and the teams and modules assigned below replace whatever
            // it set.
            base.Battle_Started();

            // Team 1 is the only active team; every player goes on it.
            Teams = new Team[]
            {
                new Team(0, "unassigned", false),
                new Team(1, "Players", true),
            };

            // A dedicated server has no menus, so only a client closes them.
            if(!Game.IsDedicatedServer)
            {
                // Close potential menus
                My.MainMenu.MenuAction(false);
            }

            // Initialize modules


            RewardsManager = new RewardsManager();

            TeamhitsPunisher = new TeamhitsPunisher();
            // Team hits are never treated as offences, since everyone shares one team.
            TeamhitsPunisher.OffendingTeamHit = (agent1, agent2) => { return false; };

            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicPropAnimation = new PropAnimation();
            LogicCombat = new Combat();
            LogicCombat.CombatEvents.AgentBlockedAgent += AgentBlockedAgent;
            LogicCarryAgents = new CarryAgents();

            // Players get their LobbyPlayerData created on demand and bots get a new one each
            // time. Both kinds therefore carry LobbyPlayerData, which the casts in AgentHit and
            // the colour methods depend on.
            PlayersEventsManager = new PlayersEventsManager(player => player.GetOrCreate<LobbyPlayerData>());
            PlayersEventsManager.BotDataCreator = () => new LobbyPlayerData();

            DebugMessagesManager = new DebugMessage();

            SoundSystem = new SoundSystem();
            BattlegroundsNetworkMessages = new BattlegroundsNetworkMessages();

            

            _aiMessages = new LobbyNetworkAiSync();
            _networkMessages = new LobbyNetworkMessages();
            _playerNetworkMessages = new LobbyPlayerNetworkMessages();
            _objectivesNetworkMessages = new ObjectivesNetworkMessages();

            QuestMessages = new QuestNetworkMessages();
            IngameChatModular = new IngameChatModular();



            Suicide = new Battlegrounds.Logic.SuicideHandler();



            VoiceCommands = new VoiceCommands();
            EmoteCommands = new EmoteCommands();

            VotingSystem = new VotingSystem();
            // Created before the branch so the server's PlayerInitialized handler below can reach
            // it.
            ChestManager = new LobbyChestManager();
            if (Game.IsDedicatedServer)
            {
                // Chest state is sent to each player once they are initialised, so late joiners
                // see existing chests.
                PlayersEventsManager.PlayerInitialized += (player) => { ChestManager.SyncStateWithNewPlayer(player); };
                PlayerSpawnQueue = new PlayerSpawnQueue();
                BattlegroundsServerController = new BattlegroundsServerController<LobbyPlayerData>();
                AiManager = new LobbyAiManager();
                LobbyServerController = new LobbyServerController();
            }
            else if(Network.IsClient)
            {
                // Override team colour
                BelroTo.Game.Teams[1].SetTeamColors(new Color(4284198399U), Gui1.Colors.Friendly, Gui1.Colors.Friendly);

                FirstPersonStanceHUD = new FirstPersonStanceHUD();
                LobbyClientController = new LobbyClientController();

                GeneralClientMessages = new GeneralClientMessages();

                QuestLog = new QuestSideLog();

                LogicCamera = new Camera(false);
                FollowCamera = new FollowCamera();
                // Returning an empty list leaves the follow camera with no agent to spectate.
                FollowCamera.SpectatableAgents = (agents) => { return new List<Agent>(); };

                Scoreboard = new GenericScoreboard();

                LogicPlayerControl = new PlayerControl();
                LogicHealthbar = new Healthbar();
                IngameMenu = new BattlegroundsMenu(false);
                KillMessagesManager = new KillMessagesManager(true, false);
                // Every pair of players counts as free-for-all in kill messages, matching
                // AreEnemies.
                KillMessagesManager.IsFreeForAll = (PlayerData agent1, PlayerData agent2) => { return true; };

                LogicShowPlayerName = CreateShowPlayerName();

                ClientEntity = new ClientEntity();
                LogicDayNightCycle = new DayNightCycle();
                ChatAutomute = new ChatAutomute();

                // Plays the join sound once, when the client finishes setting up the mode.
                SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_join_battle"].GetSound());
            }
            else
            {
                // Only a dedicated server or a client may run this mode; a listen host stops here.
                throw new Exception("Arena can be hosted with dedicated server only");
            }

        }

        public global::BelroTo.Mod.ShowPlayerName CreateShowPlayerName()
        {
            // Hands over the visibility check and the highlight, body and name colour choosers as
            // callbacks, so the name display asks this mode per agent.
            return new global::BelroTo.Mod.ShowPlayerName(ShowPlayerName, GetHighlightColour, GetColour, GetNameColour);
        }

        public bool ShowPlayerName(Agent agent)
        {
            // Reads the local player, so this only works where Network.MyPlayer exists, on a
            // client.
            Team myTeam = Network.MyPlayer.Get<PlayerData>().Team;
            // With an inactive local team every name is shown; otherwise only names of teammates.
            return !myTeam.Active || agent.GetPlayerData<PlayerData>().Team == myTeam;
        }

        public uint GetHighlightColour(Agent agent)
        {
            // An agent with no Player is treated as a bot; its colours come only from its
            // hostility.
            bool isBot = agent.Player == null;
            uint result = Helper.PlayerNameColor;
            LobbyPlayerData playerData = agent.GetPlayerData<LobbyPlayerData>();
            // Bots are coloured by hostility; among players, squad comes before clan.
            if (isBot)
            {
                result = ((playerData.Hostility == LobbyHostility.Duelist) ? Helper.FriendlyBotColourHighlight : Helper.EnemyBotColourHighlight);
            }
            else if (playerData.Squad > 0 && playerData.Squad == Network.MyPlayer.Get<BattlegroundsPlayerData>().Squad)
            {
                result = Helper.SquadColorHighlighted;
            }
            else if (BelroTo.Game is LobbyGamemode && !string.IsNullOrEmpty(playerData.ClanTag) && playerData.ClanTag == Network.MyPlayer.Get<BattlegroundsPlayerData>().ClanTag)
            {
                result = Helper.ClanColorHighlighted;
            }
            return result;
        }

        public uint GetColour(Agent agent)
        {
            bool isBot = agent.Player == null;
            // The default is white at alpha 204 of 255, about 80% opacity, and it is used for
            // players with no matching squad or clan.
            uint result = Color.White.Alpha(204).Value;
            LobbyPlayerData playerData = agent.GetPlayerData<LobbyPlayerData>();
            if (isBot)
            {
                result = ((playerData.Hostility == LobbyHostility.Duelist) ? Helper.FriendlyBotColour : Helper.EnemyBotColour);
            }
            else if (playerData.Squad > 0 && playerData.Squad == Network.MyPlayer.Get<BattlegroundsPlayerData>().Squad)
            {
                result = Helper.SquadColor;
            }
            // This is not an else branch, so the clan colour overrides the squad colour here,
            // unlike in the highlight colour.
            if (BelroTo.Game is LobbyGamemode && !string.IsNullOrEmpty(playerData.ClanTag) && playerData.ClanTag == Network.MyPlayer.Get<BattlegroundsPlayerData>().ClanTag)
            {
                result = Helper.ClanColor;
            }
            return result;
        }

        public uint GetNameColour(Agent agent)
        {
            bool isBot = agent.Player == null;
            // Human players always keep white names; only bots change colour, by hostility.
            uint result = Color.White.Value;
            LobbyPlayerData playerData = agent.GetPlayerData<LobbyPlayerData>();
            if (isBot)
            {
                result = ((playerData.Hostility == LobbyHostility.Duelist) ? Helper.FriendlyBotNameColor : Helper.EnemyBotNameColour);
            }
            return result;
        }

        public override bool AreEnemies(HumanAgentData agent1, HumanAgentData agent2)
        {
            // Every agent counts as hostile to every other, which allows free-for-all combat.
            return true;
        }

        public override void AgentHit(Agent agent, Agent source, int damage, bool death)
        {
            base.AgentHit(agent, source, damage, death);
            // The base handling has already run by this point, even for hits involving invalid
            // agents.
            if (agent == null || !agent.Valid || source == null || !source.Valid)
            {
                return;
            }
            PlayerData lobbyPlayerData = agent.GetPlayerData<PlayerData>();
            PlayerData playerData = (source != null) ? source.GetPlayerData<PlayerData>() : null;
            // Non-lethal hits stop here; only deaths update the lobby data below.
            if (!death || !(agent is Agent) || !agent.Valid)
            {
                return;
            }

            ((LobbyPlayerData)lobbyPlayerData).HasDiedOnce = true;
            ((LobbyPlayerData)lobbyPlayerData).LastDeathPosition = agent.Position;
            
            // If it's in a match, go through the match logic
            if (Duels.Any(instance => instance.IsParticipant(agent) && instance.Status == DuelStatus.Started))
            {
                // The kill goes to the duel opponent, while the score goes to the hit source; the
                // two can differ.
                Duels.First(instance => instance.IsParticipant(agent) && instance.Status == DuelStatus.Started).GetOpponent(agent).GetPlayerData<PlayerData>().Kills++;
                // Score depends on the victim: killing a bot in a duel gives the source 2 points,
                // killing a human gives 5.
                if (lobbyPlayerData.IsBot)
                {
                    playerData.Score += 2;
                }
                else
                {
                    playerData.Score += 5;
                }
                // The victim's death is counted here, while the kill was counted above on the
                // opponent.
                ++agent.GetPlayerData<PlayerData>().Deaths;
                if (Game.IsDedicatedServer)
                {
                    // Only the dedicated server notifies the controller, since that is the only
                    // place where it exists.
                    LobbyServerController.OnAgentKilled(agent, source);
                    return;
                }
            }
            else
            {
                // If player dies outside of a started duel
                if (Game.IsDedicatedServer)
                {
                    // Dying before a duel starts cancels every pending duel the agent is in, frees
                    // the bots to accept again, and tells clients to remove the duel.
                    Duels.Where(instance => instance.IsParticipant(agent) && instance.Status < DuelStatus.Started).ToList().ForEach(delegate (DuelInstance duel)
                    {
                        // Marked finished before the lists are pruned, so any other holder of this
                        // instance sees it as over.
                        duel.Status = DuelStatus.Finished;
                        DuelistBot bot1 = duel.Dueller1.GetBot<DuelistBot>();
                        if (bot1 != null)
                        {
                            bot1.DuelAccepted = false;
                        }
                        DuelistBot bot2 = duel.Dueller2.GetBot<DuelistBot>();
                        if (bot2 != null)
                        {
                            bot2.DuelAccepted = false;
                        }
                        // The removal message carries both agent ids, so it is sent only while
                        // both agents are still valid.
                        if (duel.Dueller1.Valid && duel.Dueller2.Valid)
                        {
                            LobbyNetworkMessages.AddDuel.SendToInitializedClientsExcludeServer(false, duel.Dueller1.Id, duel.Dueller2.Id, false);
                        }
                    });
                    // Removes every duel involving the agent, finished or not, after the loop
                    // above has cancelled the pending ones.
                    Duels.RemoveAll(instance => instance.IsParticipant(agent));
                }
            }
        }

        public override bool ShouldGoToLobbyOnExit()
        {
            // Leaving this mode does not send the player to the lobby.
            return false;
        }

        public override bool AllowBattlesMenu()
        {
            return true;
        }

        /// <summary>
        /// The values 0 and 1 match the Ids of the two teams built in Battle_Started; no team is
        /// created for spectators here.
        /// </summary>
        public enum TeamType
        {
            unassigned,
            arena_participants,
            spectators,
        }
    }
}
