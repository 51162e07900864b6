/*
 * Runs the battle mode: the constructor sets up the team table, and Battle_Started builds the
 * logic modules in two groups. The first group is shared by both sides; the second holds
 * server-only modules on a dedicated server or client-only modules on a client, and any other host
 * throws. The State setter pushes each change from the server to clients, and clients store it
 * through EpicBattleClientController.StateChanged. AgentHit keeps per-player kill and death counts
 * and tells the server controller about enemy kills.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Commands;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Color = BelroTo.Sdk.Color;
using GameObject = BelroTo.Sdk.Internals.GameObject;
using Transform = BelroTo.Sdk.Internals.Transform;

namespace BelroTo.Mod
{
    class EpicBattle : Gamemode
    {
        public const double SpawnWaveTime = 15;
        public List<EpicBattleSpawnPosition> SpawnPositions;
        public List<EpicBattleCompany> Companies;

        EpicBattleNetworkMessages _networkMessages;
        EpicBattleState _state = EpicBattleState.NotInitialized;
        /// <summary>
        /// An assignment of the current value returns early, so repeated sets send no message. The
        /// broadcast only happens where Network.IsServer is true.
        /// </summary>
        public EpicBattleState State
        {
            get => _state;
            set
            {
                if (_state == value) return;
                _state = value;
                
                if(Network.IsServer)
                    EpicBattleStateSyncNetworkMessages.StateChanged.SendToInitializedClientsExcludeServer(_state);
            }
        }

        public EpicBattleServerController ServerController;
        public EpicBattleClientController ClientController;

        public EpicBattle()
        {
            Name = "EpicBattle";
            // Array index equals team id. Index 0 is a plain Team, so EpicBattleTeams and GetTeam
            // rely on slots 1 and 2 being EpicBattleTeam instances.
            Teams = new Team[] {
                new Team(0, "unassigned", false),
                new EpicBattleTeam(1, "Team 1", active: true),
                new EpicBattleTeam(2, "Team 2", active: true),
            };
        }
        
        public override void Battle_Ended()
        {
            base.Battle_Ended();
        }

        public IEnumerable<EpicBattleTeam> EpicBattleTeams
        {
            get
            {
                yield return (EpicBattleTeam) Teams[1];
                yield return (EpicBattleTeam) Teams[2];
            }
        }

        /// <summary>
        /// The id must be 1 or 2. Teams[0] is not an EpicBattleTeam, so the cast throws
        /// InvalidCastException for id 0.
        /// </summary>
        public EpicBattleTeam GetTeam(int id)
        {
            return (EpicBattleTeam) Teams[id];
        }
        
        public override void Battle_Started()
        {
            base.Battle_Started();
            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicCombat = new Combat();
            LogicCarryAgents = new CarryAgents();
            _networkMessages = new EpicBattleNetworkMessages();
            // The factory means every player's data is an EpicBattlePlayerData, which the rest of
            // the mode casts to.
            PlayersEventsManager = new PlayersEventsManager(player => player.GetOrCreate<EpicBattlePlayerData>());
            DebugMessagesManager = new DebugMessage(
                1f, 
                1f,  
                40, 
                SpawnWaveTime, 
                2.3f, 
                90f, 
                1.3f
            );
            SoundSystem = new SoundSystem();
            IngameChatModular = new IngameChatModular();
            Suicide = new SuicideHandler();
            
            EmoteCommands = new EmoteCommands();
            VoiceCommands = new VoiceCommands();
            VotingSystem = new VotingSystem();
            
            // PlayerSpawnQueue and ServerController exist only here.
            // EpicBattleCompany.SpawnPlayers and the server branch of AgentHit depend on both.
            if (Game.IsDedicatedServer)
            {
                PlayerSpawnQueue = new PlayerSpawnQueue();
                ServerController = new EpicBattleServerController();
            }
            else if (Network.IsClient)
            {
                
                BelroTo.Game.Teams[1].SetTeamColors(
                    new Color(0xFF5BADFF), 
                    Colors.Friendly, 
                    Colors.Friendly
                );
                GeneralClientMessages = new GeneralClientMessages();
                LogicCamera = new Camera();
                LogicScoreboard = new GenericScoreboard();
                LogicPlayerControl = new PlayerControl();
                LogicHealthbar = new Healthbar();
                KillMessagesManager = new KillMessagesManager();
                // If the local player's team is active, names show only for agents on that same
                // team. A player on an inactive team, such as the unassigned team 0, sees all
                // names.
                LogicShowPlayerName = new ShowPlayerName(
                    agent => Network.MyPlayer.Get<PlayerData>().Team.Active ? agent.GetPlayerData<PlayerData>().Team == Network.MyPlayer.Get<PlayerData>().Team : true, 
                    agent => GuiColor.Blue.Value
                );
                ClientEntity = new ClientEntity();
                LogicDayNightCycle = new DayNightCycle();
                
                ClientController = new EpicBattleClientController();
                ChatAutomute = new ChatAutomute();
            }
            else
            {
                throw new Exception("Epic battle can be hosted with dedicated server only");
            }

            // The field already starts as NotInitialized, so on a first start the setter returns
            // early and nothing is broadcast.
            State = EpicBattleState.NotInitialized;
        }

        public override void AgentHit(Agent agent, Agent source, int damage, bool death)
        {
            base.AgentHit(agent, source, damage, death);

            // Hits missing either agent, and deaths where either agent has no player, leave the
            // counters untouched.
            if (agent == null || source == null) return;
            
            if (death)
            {
                var attackerData = source.Player?.Get<EpicBattlePlayerData>(); 
                var victimData = agent.Player?.Get<EpicBattlePlayerData>();
                if (attackerData == null || victimData == null) return;

                // A team kill costs the attacker one kill and is not reported to the server
                // controller. Example: an attacker with 3 kills who kills a teammate drops to 2,
                // while the victim's deaths still rise by one.
                if (attackerData.Team == victimData.Team)
                {
                    attackerData.Kills--;
                }
                else
                {
                    attackerData.Kills++;
                    if (Network.IsServer)
                    {
                        ServerController.OnPlayerDied(victimData);
                    }
                }

                victimData.Deaths++;
            }
           
            
        }
    }
}
