/*
 * Runs a free-for-all game mode. StartLocalServer counts down frames, either through a
 * battle-frame handler or one direct call. At zero it unsubscribes, sets the mode and starts a
 * server on a random map. Battle_Started builds the teams and wires the shared logic objects,
 * creating client-only ones unless the process is a dedicated server or has a hidden window.
 * AgentHit adjusts score, kills and deaths before passing the hit to the base class, and
 * AreEnemies makes every pair hostile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Battlegrounds.Logic.Sound;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Commands;
using BelroTo.Mod.Battlegrounds.Logic.Sound.Ambience;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class Deathmatch : Gamemode
    {
        /// <summary>
        /// Frames left before the server starts; StartLocalServer sets it and UpdateCheckStart
        /// counts it down.
        /// </summary>
        static int startCountdown;

        public AnimationDebugger AnimationDebugger;

        /// <summary>
        /// One entry is picked at random when the server starts.
        /// </summary>
        static List<string> valid_maps = new List<string> {
            "ttr",
            "refuge",
            "encampment",
            "dutut1",
            "outlook",
            "push",
        };

        public static void StartLocalServer()
        {
            if (!MapLoader.SuppressUnload)
            {
                My.MainMenu.LoadingAction("/mod/ui/mainmenu/background/LoadingScreenMain");
                // Three frames: each frame refreshes the loading screen and the count goes
                // 3→2→1→0, so the server starts on the third frame.
                startCountdown = 3;
                BattleEvent.BattleFrameStarted(UpdateCheckStart);
            }
            else
            {
                // With unloading suppressed, the single direct call below takes the count from 1
                // to 0 and starts at once, with no loading screen.
                startCountdown = 1;
                UpdateCheckStart(0);
            }            
        }

        private static void UpdateCheckStart(float time)
        {
            if (!MapLoader.SuppressUnload)
            {
                My.MainMenu.UpdateLoadingScreen();
            }

            startCountdown--;

            if (startCountdown == 0)
            {
                var rnd = new System.Random();
                // The handler is unsubscribed before the server starts so it stops running once
                // the count reaches zero.
                BattleEvent.BattleFrameStarted(UpdateCheckStart, false);
                Gamemode.SetGamemode("deathmatch", true);
                BelroTo.StartMultiplayerServer(41447, valid_maps[rnd.Next(valid_maps.Count)]);
            }
        }

        public Deathmatch()
        {
            Name = "Deathmatch";
        }

        public override void Battle_Started()
        {
            base.Battle_Started();

            // Index 0 is unassigned, 1 is the only playing team and 2 is spectators; the menu's
            // team selection relies on Teams[0].
            Teams = new[] {
				new Team(0, "unassigned", false),
				new Team(1, "Team 1", true){},
				new Team(2, "Spectators", false) };
            Teams[1].SetTeamColors(Color.White, Color.White, Gui1.Colors.Friendly);

            PlayersEventsManager = new PlayersEventsManager();
            LogicJoinTeam = new JoinTeam();
            // Starts with no bots; the menu buttons raise or lower this count.
            LogicAgentAi = new AgentAi(); LogicAgentAi.BotNumber = 0;
            LogicWeaponDamageSystem = new WeaponDamageSystem();
            LogicCombat = new Combat();
            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicCarryAgents = new CarryAgents();
            LogicCamera = new Camera(false);
            // Respawn, AI and damage system refer to one another, so the cross-links are set only
            // after all three exist.
            LogicRespawnSteady = new RespawnSteady(true) { LogicWeaponDamageSystem = LogicWeaponDamageSystem, LogicWeaponAi = LogicAgentAi };
            LogicAgentAi.LogicRespawnSteady = LogicRespawnSteady;
            LogicWeaponDamageSystem.LogicAgentAi = LogicAgentAi;
            IngameChatModular = new IngameChatModular();
            SoundSystem = new SoundSystem();
            Suicide = new SuicideHandler();
            VoiceCommands = new VoiceCommands();
            EmoteCommands = new EmoteCommands();
            VotingSystem = new VotingSystem();

            if (!Game.IsDedicatedServer && !BelroTo.HiddenWindow)
            {
                AnimationDebugger = new AnimationDebugger();
                GeneralClientMessages = new GeneralClientMessages();
                ClientEntity = new DeathmatchClient();
                // Every agent's name is shown, always in red.
                LogicShowPlayerName = new ShowPlayerName(
                agent =>
                {
                    return true;
                },
                agent =>
                {
                    return GuiColor.Red.Value;
                })
                {
                };
                LogicHealthbar = new Healthbar();
                LogicMenu = new Menu();
                LogicPlayerControl = new PlayerControl();
                LogicMenu.LogicAgentAi = LogicAgentAi;
                LogicMenu.LogicJoinTeam = LogicJoinTeam;
                Scoreboard = new GenericScoreboard();
                KillMessagesManager = new KillMessagesManager();
                DebugMessagesManager = new DebugMessage();
                FollowCamera = new FollowCamera();
                DeathmatchMenus.CreateMenus();
                LogicDayNightCycle = new DayNightCycle();                
                ChatAutomute = new ChatAutomute();
                AmbianceAreaDefiner = new AmbianceAreaDefiner();
            }

            if (Network.IsServer && ManualConfig.MyConfig.RegisterServer)
            {
                LogicRegisterServer = new RegisterServer();
            }

            // Replaces the PlayerControl created above when a fake player is in use.
            if (BelroTo.FakePlayer && !Game.IsDedicatedServer)
                LogicPlayerControl = new FakeDeathmatchPlayerController();

            BattleEvent.NetworkPlayerConnected(PlayerConnected);
            // The local player goes through the same connect handler as players who connect later.
            PlayerConnected(Network.MyPlayer);

            if (!Game.IsDedicatedServer)
            {
                // Local player data is created before the first auto-spawn.
                Network.MyPlayer.GetOrCreate<PlayerData>();
                LogicRespawnSteady.InitialAutoSpawn();
            }
        }

        public override void AgentHit(Agent agent, Agent source, int damage, bool death)
        {
            // Integer division gives the score change, which is 10 on death. For example, a
            // 35-damage hit moves 3 points from the victim to the source. A self-hit or sourceless
            // hit only subtracts from the victim.
            var value = damage / 10;
            if (death)
                value = 10;
            agent.GetPlayerData<PlayerData>().Score -= value;
            if (source != null && source != agent)
                source.GetPlayerData<PlayerData>().Score += value;
            if (death)
            {
                agent.GetPlayerData<PlayerData>().Deaths++;
                if (source != null && source != agent)
                    source.GetPlayerData<PlayerData>().Kills++;
            }
            base.AgentHit(agent, source, damage, death);
        }

        /// <summary>
        /// Every pair of agents counts as enemies, regardless of team.
        /// </summary>
        public override bool AreEnemies(HumanAgentData agent1, HumanAgentData agent2)
        {
            return true;
        }

        void PlayerConnected(Player player)
        {
        }
    }
}
