/*
 * Defines the arena game mode: every agent fights every other, and there is a separate spectator
 * team. Battle_Started builds the three teams and the shared logic systems. On a dedicated server
 * it then adds the AI manager, spawn queue, arena server controller and chest sync; on a client it
 * adds the client controller, HUD, cameras and menus. Any other host is refused. AgentHit turns
 * deaths into kills, deaths and score, and on the server also into XP and quest events. Name
 * plates and their colors come from callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Mod;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using Network = BelroTo.Sdk.Internals.Network.Network;

namespace BelroTo.Mod
{
    class ArenaGamemode : Gamemode
    {
        /// <summary>
        ///     Server-side controller of the arena.
        /// </summary>
        public ArenaServerController ArenaServerController;

        public ArenaClientController ArenaClientController;

        /// <summary>
        ///     This is to add any network messages you create.
        /// </summary>
        private ArenaNetworkMessages _networkMessages;
        /// <summary>
        /// Constructing it assigns the static bot network actions in ArenaNetworkAiSync.
        /// </summary>
        private ArenaNetworkAiSync _aiMessages;

        public ArenaGamemode()
            : base()
        {
            Name = "Arena";
        }

        /// <summary>
        ///     The teams of the arena.
        /// </summary>
        public enum TeamType
        {
            /// <summary>
            /// These values are used as indexes into Teams, so their order must match the array
            /// built in Battle_Started.
            /// </summary>
            unassigned,
            arena_participants,
            spectators
        }

        public ArenaAiManager ArenaAIManager
        {
            // The as-cast gives null when AiManager is null or holds another type; in
            // Battle_Started only the dedicated-server branch assigns an ArenaAiManager.
            get { return AiManager as ArenaAiManager; }
        }

        /// <summary>
        ///     Use This instead of the start method so that the server has the players on load in
        ///     Cleanup code on battle end should still be done with (IsActive == false)
        /// </summary>
        public override void Battle_Started()
        {
            base.Battle_Started();
            // Built in TeamType order, so Teams[(int)TeamType.spectators] is the spectator team.
            Teams = new Team[]
            {
                new Team( (int)TeamType.unassigned, "unassigned", false ),
                new Team( (int)TeamType.arena_participants, "Arena Players", true ),
                new Team( (int)TeamType.spectators, "Spectators", false )
            };

            RewardsManager = new RewardsManager();

            TeamhitsPunisher = new TeamhitsPunisher();
            // No team hit is ever treated as an offence.
            TeamhitsPunisher.OffendingTeamHit = ( agent1, agent2 ) => false;

            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicPropAnimation = new PropAnimation();
            LogicCombat = new Combat();
            LogicCombat.CombatEvents.AgentBlockedAgent += AgentBlockedAgent;

            LogicCarryAgents = new CarryAgents();
            // Players and bots both get ArenaPlayerData, which other arena code casts player data
            // to.
            PlayersEventsManager = new PlayersEventsManager( player => player.GetOrCreate<ArenaPlayerData>(), false, false ) { BotDataCreator = () => new ArenaPlayerData() };


            DebugMessagesManager = new DebugMessage( 1, 1, 40, 15, 2.3f, 90, 1.3f );
            SoundSystem = new SoundSystem();
            BattlegroundsNetworkMessages = new BattlegroundsNetworkMessages();
            _aiMessages = new ArenaNetworkAiSync();
            _networkMessages = new ArenaNetworkMessages();
            QuestMessages = new QuestNetworkMessages();


            #region Ingame Chat

            IngameChatModular = new IngameChatModular();

            #endregion

            #region Suicide Button

            Suicide = new Battlegrounds.Logic.SuicideHandler();

            #endregion Suicide Button

            #region Commands

            VoiceCommands = new Battlegrounds.Logic.Commands.VoiceCommands();
            EmoteCommands = new Battlegrounds.Logic.Commands.EmoteCommands();

            #endregion Commands

            #region Voting System

            VotingSystem = new VotingSystem();

            #endregion Voting System

            ChestManager = new ArenaChestManager();

            // The dedicated-server check comes first, then the client check; a host that is
            // neither reaches the throw below.
            if(Game.IsDedicatedServer)
            {
                // Each newly initialized player is sent the current chest state.
                PlayersEventsManager.PlayerInitialized += player =>
                {
                    ( (ArenaChestManager)ChestManager ).SyncStateWithNewPlayer( player );
                };

                #region Queue Management

                PlayerSpawnQueue = new PlayerSpawnQueue();

                #endregion

                #region BPromod Part - server

                BattlegroundsServerController = new BattlegroundsServerController<ArenaPlayerData>();

                #endregion

                AiManager = new ArenaAiManager();

                #region Wave Controller

                ArenaServerController = new ArenaServerController();

                #endregion
            }
            else if(Network.IsClient)
            {
                BelroTo.Game.Teams[(int)TeamType.arena_participants].SetTeamColors( new Color( 0xFF5BADFF ), Gui1.Colors.Enemy, Gui1.Colors.Enemy );
                BelroTo.Game.Teams[(int)TeamType.spectators].SetTeamColors( new Color( 0xFF5BADFF ), Gui1.Colors.DimYellow, Gui1.Colors.DimYellow );

                ArenaClientController = new ArenaClientController();
                FirstPersonStanceHUD = new FirstPersonStanceHUD();
                GeneralClientMessages = new GeneralClientMessages();
                QuestLog = new QuestSideLog();
                LogicCamera = new Camera( false );

                #region Queue Management

                // Spectators and agents without player data cannot be followed by the camera.
                FollowCamera = new FollowCamera() { SpectatableAgents = agents => agents.Where( agent => agent.GetPlayerData<PlayerData>() != null && agent.GetPlayerData<PlayerData>().Team.Id != (int)TeamType.spectators ).ToList() };

                #endregion Queue Management

                Scoreboard = new GenericScoreboard();
                LogicPlayerControl = new PlayerControl();
                LogicHealthbar = new Healthbar();

                #region BPromod Part - client

                IngameMenu = new BattlegroundsMenu( false );
                // Every pair of agents is treated as free-for-all, and the death of a spectator
                // produces no kill message.
                KillMessagesManager = new KillMessagesManager( true, false ) { IsFreeForAll = ( agent1, agent2 ) => true, ShowKillMessage = ( victim, killer ) => victim.Team.Id != (int)TeamType.spectators };
                LogicShowPlayerName = CreateShowPlayerName();

                #endregion

                ClientEntity = new ClientEntity();
                LogicDayNightCycle = new DayNightCycle();
                ChatAutomute = new ChatAutomute();
                SoundSystem.PlaySoundEvent( SoundRules.SoundRuleDict["_join_battle"].GetSound() );
            }
            else
            {
                throw new Exception( "Arena can be hosted with dedicated server only" );
            }
        }

        public ShowPlayerName CreateShowPlayerName()
        {
            return new ShowPlayerName( this.ShowPlayerName, GetHighlightColour, GetColour, GetNameColour );
        }

        public bool ShowPlayerName( Agent agent )
        {
            // Agents with no Player get no name plate.
            return agent.Player != null;
        }

        public uint GetHighlightColour( Agent agent )
        {
            return Helper.PlayerNameColor;
        }

        public uint GetColour( Agent agent )
        {
            var color = Color.White;
            // An alpha of 204 out of 255 gives about 80 percent opacity.
            return color.Alpha( 204 ).Value;
        }

        public uint GetNameColour( Agent agent )
        {
            return Color.White.Value;
        }

        public override bool ShouldGoToLobbyOnExit()
        {
            // You can change this to false while testing
            return true;
        }

        /// <summary>
        /// Every pair of agents counts as enemies, which matches the free-for-all kill messages.
        /// </summary>
        public override bool AreEnemies( HumanAgentData agent1, HumanAgentData agent2 )
        {
            // All PVP throughout
            return true;
        }

        public override void AgentHit( Agent agent, Agent source, int damage, bool death )
        {
            base.AgentHit( agent, source, damage, death );

            // Returns after the base handling when either agent is missing or invalid.
            if(agent == null || !agent.Valid || source == null || !source.Valid)
            {
                return;
            }

            PlayerData agentData = agent?.GetPlayerData<PlayerData>();
            PlayerData sourceData = source?.GetPlayerData<PlayerData>();
            if(death && agent != null && agent.Valid && agentData != null && sourceData != null)
            {
                // Self-kills add no kill or score, but the death still counts. For example, a
                // player who kills a bot gains 1 kill, 2 score and, on the server, 8 XP; killing a
                // player gives 5 score and 15 XP.
                if(source != agent)
                {
                    source.GetPlayerData<PlayerData>().Kills += 1;
                    if(agentData.IsBot)
                    {
                        sourceData.Score += 2;
                    }
                    else
                    {
                        sourceData.Score += 5;
                    }
                }

                agent.GetPlayerData<PlayerData>().Deaths += 1;

                if(Game.IsDedicatedServer)
                {
                    if(source != agent && source.Player != null)
                    {
                        if(agent.Player != null)
                        {
                            source.GetPlayerData<BattlegroundsPlayerData>().EarnXp( 15, global::BelroTo.Mod.Battlegrounds.Logic.Battlegrounds.XpRewards.Kill );
                        }
                        else
                        {
                            source.GetPlayerData<BattlegroundsPlayerData>().EarnXp( 8, global::BelroTo.Mod.Battlegrounds.Logic.Battlegrounds.XpRewards.Kill );
                            // The quest event fires only for kills of agents without a Player.
                            BelroTo.QuestEvents?.OnPlayerKilledBot( source, agent.GetBot<Bot>() );
                        }
                    }
                }
            }
        }

        public override bool AllowBattlesMenu()
        {
            return true;
        }
    }
}
