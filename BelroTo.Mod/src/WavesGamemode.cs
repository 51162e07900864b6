/*
 * Defines the Waves game mode. On battle start it builds four teams in TeamType order and the
 * logic shared by both sides, then branches on the host. A dedicated server gets the spawn queue,
 * the server controllers and a WavesAiManager; a network client gets the HUD, cameras, menus and a
 * WavesClientController; any other host throws. Both player and bot data are created as
 * WavesPlayerData, which the client controller's casts depend on. Every pair of agents counts as
 * enemies, and AgentHit adds kill, death and score counts on top of the base handling.
 */
using System;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Mod.Battlegrounds.Logic.Gui;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;
using static BelroTo.Mod.BelroTo;


namespace BelroTo.Mod
{
    class WavesGamemode : Gamemode
    {
        public const int CASTLE_BASE_HP = 10;

        public enum TeamType
        {
            unassigned,
            waves_players,
            waves_bots,
            spectators,
        }

        /// <summary>
        /// Null when AiManager is unset or is not a WavesAiManager; the client branch of
        /// Battle_Started never assigns it.
        /// </summary>
        public WavesAiManager WavesAIManager => AiManager as WavesAiManager;

        public WavesServerController WavesServerController;
        public WavesClientController WavesClientController;

        private WavesNetworkMessages _networkMessages;
        private WavesNetworkAiSync _aiMessages;

        public WavesGamemode()
        {
            Name = "Waves";
        }

        public override void Battle_Started()
        {
            // Base setup runs before the mode's own components are created.
            base.Battle_Started();

            // Entries follow TeamType values 0 to 3, each built with its own value, so a team's id
            // matches its position; the client branch indexes Teams by these values.
            Teams = new[]
            {
                new Team((int) TeamType.unassigned, "unassigned", false),
                new Team((int) TeamType.waves_players, "HYG Players", true),
                new Team((int) TeamType.waves_bots, "WavesBots", false),
                new Team((int) TeamType.spectators, "Spectators", false),
            };

            RewardsManager = new RewardsManager();

            // A team hit counts as offending only when both agents belong to players, so hits
            // involving a bot are never punished.
            this.TeamhitsPunisher = new TeamhitsPunisher()
            {
                OffendingTeamHit = (agent1, agent2) =>
                {
                    return agent2.Player != null && agent1.Player != null;
                }
            };

            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicPropAnimation = new PropAnimation();
            LogicCombat = new Combat();
            LogicCombat.CombatEvents.AgentBlockedAgent += AgentBlockedAgent;
            LogicCarryAgents = new CarryAgents();
            // Players reuse or create WavesPlayerData on the player object, while each bot gets a
            // fresh instance from BotDataCreator.
            this.PlayersEventsManager = new PlayersEventsManager((player => { return player.GetOrCreate<WavesPlayerData>(); }), false, false);
            this.PlayersEventsManager.BotDataCreator = () =>
            {
                return new WavesPlayerData();
            };
            DebugMessagesManager = new DebugMessage(1f, 1f, 40, 15d, 2.3f, 90f, 1.3f);

            SoundSystem = new SoundSystem();
            BattlegroundsNetworkMessages = new BattlegroundsNetworkMessages();
            _aiMessages = new WavesNetworkAiSync();
            _networkMessages = new WavesNetworkMessages();
            QuestMessages = new QuestNetworkMessages();

            IngameChatModular = new IngameChatModular();



            Suicide = new SuicideHandler();
            VoiceCommands = new Battlegrounds.Logic.Commands.VoiceCommands();
            EmoteCommands = new Battlegrounds.Logic.Commands.EmoteCommands();
            VotingSystem = new VotingSystem();

            // The server branch returns early, so none of the client setup below runs on a
            // dedicated server.
            if (Sdk.Internals.Game.IsDedicatedServer)
            {
                PlayerSpawnQueue = new PlayerSpawnQueue();

                BattlegroundsServerController = new BattlegroundsServerController<WavesPlayerData>();

                AiManager = new WavesAiManager();

                WavesServerController = new WavesServerController();
                return;
            }

            if (Network.IsClient)
            {
                // All three teams share the same first colour and differ only in the friendly,
                // enemy and dim yellow colours.
                BelroTo.Game.Teams[(int) TeamType.waves_players].SetTeamColors(new Color(0xFF5BADFF), Gui1.Colors.Friendly, Gui1.Colors.Friendly);
                BelroTo.Game.Teams[(int) TeamType.waves_bots].SetTeamColors(new Color(0xFF5BADFF), Gui1.Colors.Enemy, Gui1.Colors.Enemy);
                BelroTo.Game.Teams[(int) TeamType.spectators].SetTeamColors(new Color(0xFF5BADFF), Gui1.Colors.DimYellow, Gui1.Colors.DimYellow);

                WavesClientController = new WavesClientController();
                FirstPersonStanceHUD = new FirstPersonStanceHUD();
                GeneralClientMessages = new GeneralClientMessages();
                QuestLog = new QuestSideLog();
                LogicCamera = new Camera(false);
                FollowCamera = new FollowCamera();
                // Agents without player data, and spectators, cannot be followed by the follow
                // camera.
                FollowCamera.SpectatableAgents = agents =>
                {
                    return agents.Where(agent => agent.GetPlayerData<PlayerData>() != null &&
                                                 agent.GetPlayerData<PlayerData>().Team.Id != (int) TeamType.spectators).ToList();
                };
                Scoreboard = new GenericScoreboard();
                LogicPlayerControl = new PlayerControl();
                LogicHealthbar = new Healthbar();
                IngameMenu = new BattlegroundsMenu(false);
                KillMessagesManager = new KillMessagesManager(true, false);
                // Every kill is treated as free-for-all, and a spectator's death never produces a
                // kill message.
                KillMessagesManager.IsFreeForAll = (agent1, agent2) =>
                {
                    return true;
                };
                KillMessagesManager.ShowKillMessage = (victim, killer) =>
                {
                    return victim.Team.Id != (int) TeamType.spectators;
                };
                LogicShowPlayerName = Helper.CreateBattlegroundsShowPlayerName();
                ClientEntity = new ClientEntity();
                LogicDayNightCycle = new DayNightCycle();
                ChatAutomute = new ChatAutomute();

                Mod.SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_join_battle"].GetSound());
                return;
            }

            // Reached on a host that is neither a dedicated server nor a network client.
            throw new Exception("Waves can be hosted with dedicated server only");
        }

        public override bool ShouldGoToLobbyOnExit()
        {
            return true;
        }

        /// <summary>
        /// Every pair, players against players included, counts as enemies.
        /// </summary>
        public override bool AreEnemies(HumanAgentData agent1, HumanAgentData agent2)
        {
            return true;
        }

        public override void AgentHit(Agent agent, Agent source, int damage, bool death)
        {
            base.AgentHit(agent, source, damage, death);

            // The scoring below needs both agents to be present and valid.
            if (agent == null || !agent.Valid || source == null || !source.Valid)
                return;

            var agentData = agent?.GetPlayerData<PlayerData>();
            var killerData = source?.GetPlayerData<PlayerData>();

            // Only deaths are counted. A player killing a bot adds 1 kill and 2 score to the
            // player and 1 death to the bot. A player killing another player adds only the kill
            // and the death, and a self-kill adds only a death.
            if (death && agent != null && agent.Valid && agentData != null && killerData != null)
            {
                if (source != agent)
                {
                    killerData.Kills++;

                    if (agent.Player == null)
                    {
                        killerData.Score += 2;

                        // Quest events for bot kills are raised only on the dedicated server.
                        if (Sdk.Internals.Game.IsDedicatedServer)
                        {
                            QuestEvents?.OnPlayerKilledBot(source, agent.GetBot<Bot>());
                        }
                    }
                }
                agent.GetPlayerData<PlayerData>().Deaths++;
            }
        }

        public override bool AllowBattlesMenu()
        {
            return true;
        }
    }
}
