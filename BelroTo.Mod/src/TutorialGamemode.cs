/*
 * Runs the tutorial game mode. The static StartLocalServer path counts down a few frames, then
 * selects the tutorial mode and starts a local server on the Thurant map. When the battle starts,
 * the instance builds the teams and the shared logic components and cross-links the respawn, AI
 * and damage objects. On non-dedicated clients it also creates the client HUD pieces, the
 * TutorialClientController and a request for the character's seen-tutorial flag. The remaining
 * methods serve tutorial streams: they find named spawn props, place the player and one opponent
 * bot on the ground there, and use half-second timers to set health back to 300.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Gui1;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Assets;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class TutorialGamemode : Gamemode
    {
        public const string TARGET_DUMMY_NAME = "target_dummy";
        public const string RANGED_TARGET_NAME = "ranged_target";
        public const string CHECK_POINT_NAME = "tutorial_check_point";
        /// <summary>
        /// Set from the server reply in SeenTutorial_HandleResponse, and stays false when the
        /// request fails or is not made.
        /// </summary>
        public bool FirstTutorial = false;
        
        public TutorialClientController TutorialClientController;
        public TutorialStreamNetworkMessages NetworkMessage;
        /// <summary>
        /// The most recently spawned bot; each SpawnBot call replaces it.
        /// </summary>
        public TutorialBot OpponentBot;

        /// <summary>
        /// Set by StartLocalServer; a negative value skips the seen-tutorial request in
        /// Battle_Started.
        /// </summary>
        public static long CharacterId;

        public static void StartLocalServer(long character_id)
        {
            // Lower-casing makes the comparison ignore case, so any casing of the map name
            // suppresses unload.
            if (SuperKludge.MapName.ToLower() == "thurant")
                MapLoader.SuppressUnload = true;

            CharacterId = character_id;

            // Example: with unload suppressed the countdown is 1 and UpdateCheckStart runs at
            // once, reaching 0 and starting the server immediately. Otherwise it is 3 and the
            // server starts on the third frame, with the loading screen updated on each frame.
            if (!MapLoader.SuppressUnload)
            {
                My.MainMenu.LoadingAction("/mod/ui/mainmenu/background/LoadingScreenLobby");
                startCountdown = 3;
                BattleEvent.BattleFrameStarted(UpdateCheckStart, true);
            }
            else
            {
                startCountdown = 1;
                UpdateCheckStart(0);
            }
        }

        private static int startCountdown;

        /// <summary>
        /// Per-frame counter that unregisters itself once the count hits exactly zero, then selects
        /// the tutorial mode and starts the server.
        /// </summary>
        private static void UpdateCheckStart(float time)
        {
            if (!MapLoader.SuppressUnload)
                My.MainMenu.UpdateLoadingScreen();
            startCountdown--;
            if (startCountdown == 0)
            {
                BattleEvent.BattleFrameStarted(UpdateCheckStart, false);
                SetGamemode("tutorial", true);
                BelroTo.StartMultiplayerServer(41447, "Thurant");
            }
        }

        public TutorialGamemode()
        {
            Name = "Tutorial";
        }

        public override bool ShouldGoToLobbyOnExit()
        {
            return true;
        }

        /// <summary>
        /// Base setup runs first, and every component below is then created fresh for the battle.
        /// </summary>
        public override void Battle_Started()
        {
            base.Battle_Started();


            // The array index equals the team id; only Team 1 passes true, and SpawnBot puts bots
            // on it too.
            Teams = new Team[]
            {
                new Team(0, "unassigned", false),
                new Team(1, "Team 1", true),
                new Team(2, "Spectators", false)
            };

            Teams[1].SetTeamColors(Color.White, Color.White, Colors.Friendly);


            PlayersEventsManager = new PlayersEventsManager();

            LogicJoinTeam = new JoinTeam();
            LogicAgentAi = new AgentAi();
            LogicWeaponDamageSystem = new WeaponDamageSystem();
            LogicCombat = new Combat();
            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicCarryAgents = new CarryAgents();
            LogicCamera = new Camera(false);
            // Respawn, AI and damage objects refer to one another, so the links that cannot be
            // given at construction are assigned right after.
            LogicRespawnSteady = new RespawnSteady(false) { LogicWeaponDamageSystem = LogicWeaponDamageSystem, LogicWeaponAi = LogicAgentAi };
            BattlegroundsNetworkMessages = new BattlegroundsNetworkMessages();
            LogicAgentAi.LogicRespawnSteady = LogicRespawnSteady;
            LogicWeaponDamageSystem.LogicAgentAi = LogicAgentAi;
            AiManager = new TutorialAiManager();
            PlayerSpawnQueue = new PlayerSpawnQueue();
            SoundSystem = new SoundSystem();
            LogicStamina = new Stamina();
            NetworkMessage = new TutorialStreamNetworkMessages();

            if (Network.IsServer && ManualConfig.MyConfig.RegisterServer)
                LogicRegisterServer = new RegisterServer();

            if (!Game.IsDedicatedServer)
            {
                if (!BelroTo.HiddenWindow)
                {
                    GeneralClientMessages = new GeneralClientMessages();
                    FirstPersonStanceHUD = new FirstPersonStanceHUD();
                    ClientEntity = new DeathmatchClient();
                    LogicShowPlayerName = new ShowPlayerName(e => true, e => GuiColor.Red.Value);
                    LogicPlayerControl = new PlayerControl();
                    DebugMessagesManager = new DebugMessage();
                    FollowCamera = new FollowCamera();
                    LogicDayNightCycle = new DayNightCycle();
                }

                // Applied after the HiddenWindow block, so with FakePlayer this controller
                // replaces any PlayerControl created there.
                if (BelroTo.FakePlayer)
                {
                    LogicPlayerControl = new FakeDeathmatchPlayerController();
                }
                Network.MyPlayer.GetOrCreate<PlayerData>();

                LogicRespawnSteady.InitialAutoSpawn();

                TutorialClientController = new TutorialClientController();
                IngameMenu = new BattlegroundsMenu(true);

                // The seen-tutorial request is skipped when CharacterId is negative.
                if (CharacterId >= 0)
                {
                    My.MasterServer.Get($"api/Battlegrounds/Character/SeenTutorial/{CharacterId}?", SeenTutorial_HandleResponse, 10, false);
                }
            }
        }

        /// <summary>
        /// Reads the response body as a JSON boolean into FirstTutorial, blocking on the content
        /// read; a non-success status shows a message and leaves the flag unchanged.
        /// </summary>
        private void SeenTutorial_HandleResponse(ResponseToHttpTask task)
        {
            if (!task.Response.IsSuccessStatusCode)
            {
                Game.Message($"Tutorial Complete failed", uint.MaxValue);
                return;
            }

            FirstTutorial = JsonConvert.DeserializeObject<System.Boolean>(task.Response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Takes the player spawn prop, lifts it 10 units on z and drops the translation to the
        /// ground below. It then turns the spawn to face the bot spawn point and respawns the
        /// player with the given weapon and a fixed clothing list.
        /// </summary>
        public void SpawnPlayer(int weapon_id)
        {
            var spawn_pos = World.Props.FirstOrDefault(prop => Helper.Name(prop) == "tutorial_spawn_point_players").Position.Translate(new Vector3(0, 0, 10));
            spawn_pos = spawn_pos.ReplaceTranslation(GeomHelper.ToGround(spawn_pos.Translation));
            spawn_pos = spawn_pos.LookAt(GetBotSpawnPosition());
            LogicRespawnSteady.RespawnPlayer(Network.MyPlayer, spawn_pos, weapon_id, new List<string>() { "tunic", "gambeson_upper", "hosen" });

            // After 0.5 seconds RestorePlayerHealth sets max and current health to 300.
            BattleEvent.TimedEvent(RestorePlayerHealth, 0.5f, true);
        }

        public Vector3 GetPlayerSpawnPosition()
        {
            return World.Props.FirstOrDefault(prop => Helper.Name(prop) == "tutorial_spawn_point_players").Position.Translation;
        }

        public Vector3 GetBotSpawnPosition()
        {
            return World.Props.FirstOrDefault(prop => Helper.Name(prop) == "tutorial_spawn_point_bots").Position.Translation;
        }


        public Vector3 GetShootingRangeSpawnPosition()
        {
            return World.Props.FirstOrDefault(prop => Helper.Name(prop) == "tutorial_spawn_point_inside_range").Position.Translation;
        }

        /// <summary>
        /// Does nothing when the player has no agent.
        /// </summary>
        void RestorePlayerHealth(float time)
        { 
            if (Network.MyPlayer.Agent != null)
            {
                var data = Network.MyPlayer.Agent.Get<HumanAgentData>();
                data.MaxHealth = 300;
                data.Health = 300;
            }
        }

        /// <summary>
        /// Example: the default gives 100 of 100 health. This false-flag RestorePlayerHealth call
        /// is the counterpart of the true-flag call in SpawnPlayer.
        /// </summary>
        public void SetPlayerMortal(int hp = 100)
        {
            var data = Network.MyPlayer.Agent.Get<HumanAgentData>();
            data.MaxHealth = hp;
            data.Health = hp;
            BattleEvent.TimedEvent(RestorePlayerHealth, 0.5f, false);
        }

        void RestoreBotHealth(float time)
        {
            if (OpponentBot == null)
                return;
            var bot_data = OpponentBot.Agent.Get<HumanAgentData>();
            bot_data.MaxHealth = 300;
            bot_data.Health = 300;
        }

        /// <summary>
        /// Same pattern as SetPlayerMortal for the bot, defaulting to 300, and it returns early
        /// when no bot exists.
        /// </summary>
        public void SetBotMortal(int hp = 300)
        {
            if (OpponentBot == null)
                return;
            var bot_data = OpponentBot.Agent.Get<HumanAgentData>();
            bot_data.MaxHealth = hp;
            bot_data.Health = hp;
            BattleEvent.TimedEvent(RestoreBotHealth, 0.5f, false);
        }

        /// <summary>
        /// The null-conditional is needed because the controller exists only on non-dedicated
        /// clients; tutorial mode is cleared before base cleanup runs.
        /// </summary>
        public override void ClientCleanupOnQuit()
        {
            TutorialClientController?.ClearTutorialMode();
            base.ClientCleanupOnQuit();
        }

        /// <summary>
        /// Uses the same placement as SpawnPlayer, but from the range spawn prop and without
        /// turning the spawn.
        /// </summary>
        public void SpawnShootingRangeBot(bool ranged = false)
        {
            var spawn_pos = World.Props.FirstOrDefault(prop => Helper.Name(prop) == "tutorial_spawn_point_inside_range").Position.Translate(new Vector3(0, 0, 10));
            spawn_pos = spawn_pos.ReplaceTranslation(GeomHelper.ToGround(spawn_pos.Translation));
            SpawnBot(ranged, spawn_pos);
        }

        public void SpawnDuelBot(bool ranged = false)
        {
            var spawn_pos = World.Props.FirstOrDefault(prop => Helper.Name(prop) == "tutorial_spawn_point_bots").Position.Translate(new Vector3(0, 0, 10));
            spawn_pos = spawn_pos.ReplaceTranslation(GeomHelper.ToGround(spawn_pos.Translation));
            SpawnBot(ranged, spawn_pos);
        }

        /// <summary>
        /// A ranged bot gets weapon id 8 with "bow_short", otherwise id 3 with "short_glaive". The
        /// bot is created on Teams[1] at Very_Easy difficulty and spawned through the spawn queue.
        /// </summary>
        void SpawnBot(bool ranged, Transform position)
        {
            var weapon_id = ranged ? 8 : 3;
            var bot = new TutorialBot((WeaponType)weapon_id, Bot.Difficulty.Very_Easy, ranged?"bow_short":"short_glaive");
            bot.CreatePlayerData<TutorialPlayerData>(Teams[1]);
            BattlegroundsPlayerData battlegrounds_data = bot.PlayerData;
            My.Gamemode.PlayerSpawnQueue.Spawn(battlegrounds_data, position);
            OpponentBot = bot;

            BattleEvent.TimedEvent(RestoreBotHealth, 0.5f, true);

        }

        /// <summary>
        /// Requires a spawned bot, since OpponentBot is used without a null check.
        /// </summary>
        public void SetBotState(ETutorialBotState state)
        {
            OpponentBot.TutorialBlackboard.BotState = state;
        }

        /// <summary>
        /// The switch message is sent 0.1 seconds later from SwitchBotsWeaponTimed, which makes the
        /// false-flag call on itself first and sends the bot agent's id read through
        /// BelroTo.Tutorial.
        /// </summary>
        public void SwitchBotsWeapon()
        {
            BattleEvent.TimedEvent(SwitchBotsWeaponTimed, 0.1f, true);
        }

        private void SwitchBotsWeaponTimed(float time)
        {
            BattleEvent.TimedEvent(SwitchBotsWeaponTimed, 0.1f, false);
            TutorialStreamNetworkMessages.SwitchWeapon.SendToServer(BelroTo.Tutorial.OpponentBot.Agent.Id);
        }

        /// <summary>
        /// Every pair of agents counts as enemies, so the player and the bot fight even though both
        /// are on Team 1.
        /// </summary>
        public override bool AreEnemies(HumanAgentData agent1, HumanAgentData agent2)
        {
            return true;
        }
    }
}
