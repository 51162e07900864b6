/*
 * Keeps a server-side pool of computer-controlled players, sized from configuration, and drives
 * them each game frame. The pool size goes through SetBots, which adds or removes one bot at a
 * time at the end of BotPlayers until the count matches. Adding puts the bot on Teams[1], and
 * removing also strips it from the game's player list. Combat settings come from combat_ai.json,
 * loaded once into a static name-to-settings map, and the entry chosen by configuration is shared
 * by reference with every bot. Each frame, after a 100-frame warm-up, dead or missing bots are
 * respawned through LogicRespawnSteady and live bots act according to the exact type of the
 * current game mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Newtonsoft.Json;

namespace BelroTo.Mod
{
    class AgentAi
    {
        /// <summary>
        /// Must be assigned before the warm-up ends, since every bot respawn after that goes
        /// through it.
        /// </summary>
        public RespawnSteady LogicRespawnSteady;
        /// <summary>
        /// Stays false until AgentAiOnframe has been called more than 100 times; _frameCount counts
        /// those warm-up calls.
        /// </summary>
        private bool _fullyInitialized;
        private int _frameCount;
        /// <summary>
        /// Read only in the constructor, so it must be set before an AgentAi is built for the
        /// movement-stopping hooks to be registered.
        /// </summary>
        public static bool DebugMoveOnlyEnterPressed { get; set; } = false;

        /// <summary>
        /// Built once when the type is first used. Keys are the names matched against
        /// ManualConfig.MyConfig.BotSettings, and the map is null if loading failed.
        /// </summary>
        public static readonly Dictionary<string, CombatAiSettings> AvailableAiSettings = ReadAiSettings();

        /// <summary>
        /// Null until UpdateAiSettings runs; the object is handed to each bot by reference, not
        /// copied.
        /// </summary>
        private CombatAiSettings _selectedAiSettings;

        private int _botNumber;

        /// <summary>
        /// Setting goes through SetBots, so out-of-range values are ignored and the stored count
        /// becomes 0 when no teams exist.
        /// </summary>
        public int BotNumber
        {
            get => _botNumber;
            set => SetBots(value);
        }

        private Transform _botsRallyPoint = Transform.Identity;

        /// <summary>
        /// The setter only copies the point onto bots already in BotPlayers.
        /// </summary>
        public Transform BotsRallyPoint
        {
            get => _botsRallyPoint;
            set => SetBotsPoint(value);
        }

        /// <summary>
        /// Each argument turns its feature on only when exactly 1, so any other value, such as 2 or
        /// -1, turns it off; notPacifist other than 1 selects Pacifist. The flags are written into
        /// the shared selected settings object, so every bot holding it sees the change, as does
        /// the AvailableAiSettings or Default entry it came from.
        /// </summary>
        public void SetAdvancedAiSettings(int shout, int jump, int footwork, int sprint, int notPacifist)
        {
            _selectedAiSettings.VoiceCommandsEnabled = shout == 1;
            _selectedAiSettings.Jumping = jump == 1;
            _selectedAiSettings.FootworkEnabled = footwork == 1;
            _selectedAiSettings.FastMovementsEnabled = sprint == 1;
            _selectedAiSettings.Mentality = notPacifist == 1 ? CombatAiSettings.CombatAiMentality.Normal :
                CombatAiSettings.CombatAiMentality.Pacifist;
            
            // With the count unchanged this adds or removes no bots; it still logs the count, and
            // drops all bots if Teams is null.
            SetBots(_botNumber);
        }

        public List<AgentAiFakePlayer> BotPlayers = new List<AgentAiFakePlayer>();

        /// <summary>
        /// On clients nothing is set up: no bots, no settings and no frame hooks.
        /// </summary>
        public AgentAi()
        {
            // disable bots setup for clients
            
            if (!Sdk.Internals.Network.Network.IsClient)
            {
                // Creates the configured number of bots through SetBots before any settings are
                // chosen; the UpdateAiSettings call below then hands its choice to each of those
                // bots.
                BotNumber = ManualConfig.MyConfig.Bots;
                
                Gui.Message("bots: " + BotNumber);
                
                UpdateAiSettings();

                // AgentAiOnframe drives the warm-up, respawns and per-mode AI on every game frame.
                BattleEvent.GameFrameStarted(AgentAiOnframe, true);
                // Clearing flags at several frame points wipes whatever the AI set in between,
                // unless NumpadPlus is held.
                if (DebugMoveOnlyEnterPressed)
                {
                    BattleEvent.BattleFrameStarted(DebugStopMovement, true);
                    BattleEvent.BattleFrameEnded(DebugStopMovement, true);
                    BattleEvent.GameFrameStarted(DebugStopMovement, true);
                }

                BattleEvent.NetworkPlayerConnected(SendPlayerFullBotUpdate);
            }
        }
        
        
        private void DebugStopMovement(float time)
        {
            if (InputHandler.KeyDown(KeyCode.NumpadPlus) == false)
            {
                foreach (var bot in BotPlayers)
                {
                    if (bot == null) continue;
                    var botAgent = bot.Agent;
                    if(botAgent == null) continue;
                    botAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
                }
            }
        }

        /// <summary>
        /// Looks up the configured name. On a miss it keeps the current settings if some are
        /// already chosen, and falls back to CombatAiSettings.Default only when none are. On a hit
        /// or a fallback it pushes the settings onto every existing bot; the early return skips
        /// that push.
        /// </summary>
        public void UpdateAiSettings()
        {
            if (AvailableAiSettings.TryGetValue(ManualConfig.MyConfig.BotSettings, out var combatAiSettings))
            {
                _selectedAiSettings = combatAiSettings;
            }
            else
            {
                if (_selectedAiSettings != null)
                {
                    Profile.Message("Wrong ai settings name, don't change anything");
                    return;
                }

                Profile.Message("Wrong ai settings name, setting to default");
                _selectedAiSettings = CombatAiSettings.Default;
            }

            foreach (var bot in BotPlayers)
            {
                bot.CombatAiSettings = _selectedAiSettings;
            }
        }

        void SendPlayerFullBotUpdate(Player player)
        {
            foreach (var bot in BotPlayers)
            {
            }
        }

        /// <summary>
        /// Acts only on clients, and RemoveBot takes the last entry of BotPlayers.
        /// </summary>
        void ReceiveRemoveBot(Dictionary<string, object> args, Player player, NetmsgConnection senderIsClient)
        {
            if (!Sdk.Internals.Network.Network.IsClient)
                return;

            var id = (int) args["id"];

            RemoveBot();
        }

        /// <summary>
        /// Acts only on clients; the bot is created locally with the name sent in args.
        /// </summary>
        void ReceiveAddBot(Dictionary<string, object> args, Player player, NetmsgConnection senderIsClient)
        {
            if (!Sdk.Internals.Network.Network.IsClient)
                return;

            var id = (int) args["id"];
            var name = (string) args["name"];

            AddBot(name);
        }

        void AgentAiOnframe(float time)
        {
            // wait for teams initiation and then drop bots on the arena
            if (!_fullyInitialized)
            {
                // Pre-increment: calls 1 to 100 return early, and the 101st call sets the flag and
                // falls through to process bots.
                if (++_frameCount > 100)
                {
                    _fullyInitialized = true;
                }
                else
                {
                    return;
                }
            }

            // Caps respawns at 10 per frame. If each respawn succeeds, 25 dead bots take three
            // frames: 10, then 10, then 5.
            int numOfRespawns = 0;

            foreach (var botPlayer in BotPlayers)
            {
                if (botPlayer.Agent == null || !botPlayer.Agent.Valid || botPlayer.Agent.IsDead)
                {
                    if (numOfRespawns < 10)
                    {
                        BotRespawn(botPlayer);
                        ++numOfRespawns;
                    }

                    // Dead bots are skipped whether or not they were respawned this frame, so they
                    // act from a later frame on.
                    continue;
                }

                // Types are compared exactly, so a subclass of one of these modes matches none of
                // them and its bots do not act.
                if (BelroTo.Game.GetType() == typeof(Deathmatch))
                {
                    botPlayer.AiAction(time);
                }

                if (BelroTo.Game.GetType() == typeof(GameModes.Tutorial.TutorialGameMode_Old))
                {
                    botPlayer.AiAction(time);
                }

                if (BelroTo.Game.GetType() == typeof(TutorialGamemode))
                {
                    botPlayer.AiAction(time);
                }

                if (BelroTo.Game.GetType() == typeof(GameModes.SequentialBattle.SequentialBattle))
                {
                    botPlayer.AiAction(time);
                }

                // In Development the hit test, not the bot's own AiAction, controls the agent, and
                // only when HitTest is set.
                if (BelroTo.Game.GetType() == typeof(Development) && ((Development) BelroTo.Game).HitTest != null)
                {
                    ((Development) BelroTo.Game).HitTest.SetAiAction(botPlayer.Agent);
                }
            }
        }

        /// <summary>
        /// Always returns true; the respawn itself is done by LogicRespawnSteady.
        /// </summary>
        private bool BotRespawn(AgentAiFakePlayer botPlayer)
        {
            Gui.Message("respawned " + botPlayer.Name);
            LogicRespawnSteady.RespawnBot(botPlayer);
            return true;
        }

        private void SetBotsPoint(Transform t)
        {
            foreach (var botPlayer in BotPlayers)
            {
                botPlayer.BotsRallyPoint = t;
            }
        }
        
        private void SetBots(int value)
        {
            // Values outside 0 to 250 are dropped silently, leaving the current bots untouched.
            if (value < 0) return;
            if (value > 250) return;

            Sdk.Internals.Game.Message("BOTS>" + value);
            
            // Packs the time into the high digits and the count into the low three: at World.Time
            // 1.5 with value 42 this gives 15000 × 1000 + 42 = 15000042.
            DebugMessage.Add((int) (World.Time * 10000) * 1000 + value);


            // AddBot assigns Teams[1], so with no teams the target becomes 0 and existing bots are
            // removed.
            if (BelroTo.Game.Teams == null)
            {
                value = 0;
            }

            _botNumber = value;

            // Each pass removes or adds a single bot; going from 3 to 5 runs AddBot twice, and
            // from 5 to 3 runs RemoveBot twice.
            while (BotPlayers.Count - _botNumber != 0)
            {
                if (BotPlayers.Count > _botNumber)
                {
                    RemoveBot();
                }

                if (BotPlayers.Count < _botNumber)
                {
                    AddBot();
                }
            }
        }

        /// <summary>
        /// An empty name makes the bot pick a random one in its constructor.
        /// </summary>
        private void AddBot(string name = "")
        {
            Gui.Message("adding new bot player");

            var bot = new AgentAiFakePlayer(_selectedAiSettings, name);
            // The events manager is told before the bot joins BotPlayers and gets a team.
            if (BelroTo.Game.PlayersEventsManager != null)
            {
                BelroTo.Game.PlayersEventsManager.OnBotAdd(bot);
            }

            BotPlayers.Add(bot);
            // Bots always join the second team, so Teams must hold at least two entries.
            bot.Team = BelroTo.Game.Teams[1];
        }

        /// <summary>
        /// Removes the most recently added bot. SetBots only reaches this when BotPlayers has more
        /// entries than the target, so the list is non-empty there.
        /// </summary>
        private void RemoveBot()
        {
            var index = BotPlayers.Count - 1;
            BotPlayers[index].BotDisconnect();
            BotPlayers[index].Team = null;
            
            // The lambda reads BotPlayers[index] on each check, so the bot must stay in the list
            // through this and the events call; removing it is the last step.
            BelroTo.Game.Players.RemoveAll(data => data.Id == BotPlayers[index].Id);

            if (BelroTo.Game.PlayersEventsManager != null)
            {
                BelroTo.Game.PlayersEventsManager.OnBotRemove(BotPlayers[index]);
            }

            BotPlayers.Remove(BotPlayers[index]);
        }

        private void KillBot(Agent bot)
        {
            bot.Die();
        }

        /// <summary>
        /// Runs once from the static field initializer. A read or parse failure is reported through
        /// Engine.Fatal, and the method then returns null.
        /// </summary>
        private static Dictionary<string, CombatAiSettings> ReadAiSettings()
        {
            try
            {
                var dataText = File.ReadAllText(BelroTo.GetDataPath("combat_ai.json"));
                return JsonConvert.DeserializeObject<Dictionary<string, CombatAiSettings>>(dataText);
            }
            catch (Exception ex)
            {
                Engine.Fatal("Combat AI loading error", ex.ToString());
            }

            return null;
        }
    }
}
