/*
 * Client-side controller for the Waves mode that runs a four-state status machine once per battle
 * frame and shows prompts in two centred labels. The constructor hooks up chat input locking, the
 * XP panel and the frame callback, then waits in NotInitialized until InitMessageReceived switches
 * to Dead. From Dead, a spectator can ask to join, and a player can request a respawn with SPACE
 * or spectate with E. Both Dead and WaitingForRespawn move to Spawned once the local agent is
 * alive, and Spawned falls back to Dead when it dies. UpdateWavesStatus supplies the wave number,
 * start flag and countdown used in these texts.
 */
using System;
using System.Linq;
using BelroTo.Mod.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic.Gui;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Gui1.Controls;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Mod.BelroTo;

namespace BelroTo.Mod
{
    public class WavesClientController : LobbyMinigameClientController
    {
        private const string WAVES_SPECTATOR_SPAWN_POINTS_NAMES = "waves_mode_spawn_point_spectators";
        public int CastleHP;
        public int CurrentWave;
        public bool WaveStarted;
        public float NextWaveTime;
        /// <summary>
        /// Compared against a cap of 15 while spectating; at 15 or more the join prompt is replaced
        /// by a "full" message.
        /// </summary>
        public int CurrentWavePopulation;

        public WavesClientController()
        {
            // Chat handlers are attached only when chat is enabled, so with DisableChat the chat
            // never toggles the input locks.
            if (!ManualConfig.MyConfig.DisableChat)
            {
                BelroTo.Game.IngameChatModular.ChatPanel.ChatOpenned +=  OnChatOpen;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageEntered += OnMessageEntered;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageCanceled += OnChatClosed;
            }

            _sideLog = new WavesSideLog();
            _xpPanel = new XpPanel(BelroTo.Game.NewGui);
            BattlegroundsNetworkMessages.OnXpReceived += _xpPanel.OnXpReceived;
            BattlegroundsNetworkMessages.OnCpReceived += _xpPanel.OnCpRecieved;

            // Hooks Update to battle frames so the status machine advances every frame.
            BattleEvent.BattleFrameStarted(Update, true);

            _centerLabel = new Label
            {
                Text = "Center label",
                Size = new Size(800, 100),
                Anchor = AnchorStyle.None,
                ControlStyle = Gui1.Appearances.WindowThinBorderWithMinShadow,
                ForeColor = Color.White,
                Visible = false,
                Font = Gui1.Appearances.SongStd.Regular(40),
            };
            _bottomLabel = new Label
            {
                Text = "Press E to automatically spawn after dying.",
                Size = new Size(500, 70),
                Anchor = AnchorStyle.None,
                ControlStyle = Gui1.Appearances.WindowThinBorderWithMinShadow,
                ForeColor = Color.White,
                Visible = false,
                Font = Gui1.Appearances.SongStd.Regular(25),
            };
            // Both labels are centred horizontally. The centre label's top is 300 px above the UI
            // bottom (100 high plus a 200 margin). The bottom label's top is 360 px above it (70
            // high plus a 290 margin), so the bottom label is drawn higher on screen. For a
            // 1920-wide UI the centre label starts at x = (1920 - 800) / 2 = 560.
            _centerLabel.Position = new Point((UI.Size.X - _centerLabel.Size.Width) / 2, UI.Size.Y - _centerLabel.Size.Height - 200);
            _bottomLabel.Position = new Point((UI.Size.X - _bottomLabel.Size.Width) / 2, UI.Size.Y - _bottomLabel.Size.Height - 290);
            BelroTo.Game.NewGui.Add(_centerLabel, _bottomLabel);

            // Shows the waiting text until the server's init message arrives.
            SwitchToNotInitStatus();
        }

        private void SwitchToNotInitStatus()
        {
            _centerLabel.Text = "Wait for server to obtain data";
            _centerLabel.Visible = true;
            _bottomLabel.Visible = false;

            _status = WavesClientStatus.NotInitialized;
        }

        /// <summary>
        /// Holds the status until the agent is alive, at which point UpdateWaitingForRespawn moves
        /// it to Spawned.
        /// </summary>
        public void SetWaitingForRespawn()
        {
            _status = WavesClientStatus.WaitingForRespawn;
        }

        /// <summary>
        /// Leaving NotInitialized here lets Update run UpdateDead from the next frame.
        /// </summary>
        public void InitMessageReceived()
        {
            _status = WavesClientStatus.Dead;

            // The prop query is copied to a list before the loop. Each spectator spawn is raised 6
            // units on Z and turned toward the mean bot spawn position, which is recomputed for
            // every prop.
            foreach (var prop in World.Props.Where(prop => prop.Name() == WAVES_SPECTATOR_SPAWN_POINTS_NAMES).ToList())
            {
                SpectatorsSpawns.Add(prop.Position.TranslateZ(6).LookAt(GetBotsSpawnCenter()));
            }
        }

        private void Update(float time)
        {
            // Each state has its own per-frame handler; NotInitialized does nothing, and a value
            // outside the enum throws.
            switch (_status)
            {
                case WavesClientStatus.NotInitialized:
                    return;
                case WavesClientStatus.Dead:
                    UpdateDead();
                    return;
                case WavesClientStatus.Spawned:
                    UpdateSpawned();
                    return;
                case WavesClientStatus.WaitingForRespawn:
                    UpdateWaitingForRespawn();
                    return;
                default:
                    throw new Exception("Wrong client state: "+_status);
            }
        }

        private void UpdateDead()
        {
            // The cast relies on player data being created as WavesPlayerData by the game mode's
            // PlayersEventsManager.
            var my_data = (WavesPlayerData)Network.MyPlayer.Get<PlayerData>();

            // An agent with Id -1, or one that is not alive, is not treated as spawned.
            if (my_data.Agent != null && my_data.Agent.Id != -1 && my_data.Agent.IsAlive)
            {
                _status = WavesClientStatus.Spawned;
                return;
            }

            // Spectators get the join prompt and the spectator camera, then return early, so the
            // SPACE and E handling below never applies to them.
            if (my_data.Team.Id == (int) WavesGamemode.TeamType.spectators)
            {
                // Example: with 9 players the prompt ends "(9/15) Playing"; only the Interact key
                // sends the join request.
                if (CurrentWavePopulation < 15)
                {
                    _centerLabel.Text =
                        "Press " + Helper.GetMappingName(MappedInputKey.Interact) + " to join Hold Your Ground!" +
                        " (" + CurrentWavePopulation + "/" + 15 + ")" +
                        " Playing";
                    _bottomLabel.Text = "You will need to respawn when the wave starts.";
                    _bottomLabel.Visible = true;
                }
                else
                {
                    _centerLabel.Text = "Hold Your Ground is currently full.";
                    _bottomLabel.Visible = false;
                }
                _centerLabel.Visible = true;

                UpdateSpecCam();

                if (MappedInputHandler.KeyClicked(MappedInputKey.Interact))
                {
                    WavesNetworkMessages.PlayerRequestJoinWaves.SendToServer();
                }
                return;
            }

            // Between waves the player may respawn with SPACE; once a wave is running, only the
            // spectate option is offered.
            if (!WaveStarted)
            {
                _centerLabel.Text = "Press SPACE to join. Press E to Spectate.";
                // A negative NextWaveTime means no countdown was given (see UpdateWavesStatus).
                // Example: NextWaveTime 130 and World.Time 112.4 give Clamp(17.6, 0, 100), rounded
                // to "starts in 18.".
                if (NextWaveTime > 0)
                {
                    _bottomLabel.Text = "Wave " + CurrentWave + " starts in " + Math.Round(Mathf.Clamp(NextWaveTime - (float)World.Time, 0, 100)) +
                                        ".";
                }
                else
                {
                    _bottomLabel.Text = "Spawn to begin Hold Your Ground.";
                }

                _centerLabel.Visible = true;
                _bottomLabel.Visible = true;


                // Hiding the labels and switching to WaitingForRespawn before sending stops
                // UpdateDead from running again and resending the request on later frames.
                if (InputHandler.KeyClicked(KeyCode.SPACE))
                {
                    _centerLabel.Visible = false;
                    _bottomLabel.Visible = false;
                    _status = WavesClientStatus.WaitingForRespawn;
                    WavesNetworkMessages.WavesRespawn.SendToServer();
                }
            }
            else
            {
                _centerLabel.Text =
                    "Wave " + CurrentWave + " is currently in progress.";
                _bottomLabel.Text = "Press E to Spectate.";
                _centerLabel.Visible = true;
                _bottomLabel.Visible = true;
            }

            // E is read from the raw key code here, not from the Interact mapping used for
            // spectators; the request carries the player's id and false.
            if (InputHandler.KeyClicked(KeyCode.E))
            {
                WavesNetworkMessages.PlayerLeftWaves.SendToServer(my_data.Player.Id, false);
            }
        }

        private void UpdateSpawned()
        {
            // A missing or dead agent returns the controller to Dead, where the respawn prompts
            // are shown again.
            var agent = Network.MyPlayer.Agent;
            if (agent == null || agent.IsDead)
            {
                _status = WavesClientStatus.Dead;
                return;
            }

            // A living agent on the spectator team is still offered the Interact join request.
            if (((WavesPlayerData)agent.GetPlayerData<PlayerData>()).Team.Id == (int) WavesGamemode.TeamType.spectators)
            {
                _centerLabel.Visible = true;
                _centerLabel.Text =
                    "Press " + Helper.GetMappingName(MappedInputKey.Interact) + " to join Hold Your Ground.";
                if (MappedInputHandler.KeyClicked(MappedInputKey.Interact))
                {
                    WavesNetworkMessages.PlayerRequestJoinWaves.SendToServer();
                }
            }
            else
            {
                if (WaveStarted)
                {
                    _centerLabel.Visible = false;
                }
                else
                {
                    _centerLabel.Visible = true;
                    // The countdown is clamped to 0–100 seconds, so a negative NextWaveTime shows
                    // 0.
                    _centerLabel.Text =
                        "Wave " + CurrentWave + " starts in " + Math.Round(Mathf.Clamp(NextWaveTime - (float)World.Time, 0, 100));
                }
            }

            // The bottom label is hidden in every spawned case.
            _bottomLabel.Visible = false;
        }

        private void UpdateWaitingForRespawn()
        {
            // Leaves this state only when the respawn shows up as a living agent, and unlocks the
            // camera's look direction at that moment.
            if (Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.IsAlive)
            {
                _status = WavesClientStatus.Spawned;
                Camera.LookDirectionLocked = false;
            }
        }

        /// <summary>
        /// Stores the server's wave state. A non-negative time until the next wave becomes an
        /// absolute world time: 30 at World.Time 100 becomes 130. A negative value is kept as is to
        /// mark that no countdown is running.
        /// </summary>
        public void UpdateWavesStatus(int current_wave, bool started, float time_til_next_wave)
        {
            CurrentWave = current_wave;
            WaveStarted = started;
            NextWaveTime = time_til_next_wave >= 0 ? time_til_next_wave + (float)World.Time : time_til_next_wave;
        }

        /// <summary>
        /// Returns the mean translation of all props named as bot spawn points; for example, props
        /// at (0,0,0) and (10,0,4) give (5,0,2).
        /// </summary>
        public Vector3 GetBotsSpawnCenter()
        {
            var spawns = World.Props.Where(prop => prop.Name() == WAVES_BOTS_SPAWN_POINTS_NAMES).ToList();

            var center = Vector3.Zero;
            foreach (var prop in spawns)
            {
                center += prop.Position.Translation;
            }
            
            return center / spawns.Count;
        }

        /// <summary>
        /// Restores keyboard input, mouse position, attacks and movement control together.
        /// </summary>
        private void ResetControlStates()
        {
            InputHandler.InputLocked = false;
            InputHandler.MousePosLocked = false;
            PlayerControl.EnableAttacks = true;
            PlayerControl.EnableControl = true;
        }

        /// <summary>
        /// Runs when chat input is cancelled and, through OnMessageEntered, after a message is
        /// sent.
        /// </summary>
        private void OnChatClosed(Control sender)
        {
            // Should not unlock control if the game itself has locked mouse
            if (!((BattlegroundsMenu)Waves.IngameMenu).Visable)
            {
                InputHandler.InputLocked = false;
                PlayerControl.EnableControl = true;
            }
        }

        /// <summary>
        /// Locks input and movement while typing, unless the in-game menu is visible.
        /// </summary>
        private void OnChatOpen(Control sender)
        {
            if (!((BattlegroundsMenu)Waves.IngameMenu).Visable)
            {
                InputHandler.InputLocked = true;
                PlayerControl.EnableControl = false;
            }
        }

        private void OnMessageEntered(ChatPanel sender, ChatPanelMessageEnteredEventArgs e)
        {
            OnChatClosed(sender);
        }

        /// <summary>
        /// Current state of the per-frame status machine; the constructor sets it to
        /// NotInitialized.
        /// </summary>
        private WavesClientStatus _status;

        private Label _centerLabel;
        private Label _bottomLabel;

        private XpPanel _xpPanel;

        private WavesSideLog _sideLog;

        /// <summary>
        /// Name of the props averaged by GetBotsSpawnCenter.
        /// </summary>
        private const string WAVES_BOTS_SPAWN_POINTS_NAMES = "waves_mode_spawn_point_bots";
        
        private enum WavesClientStatus
        {
            NotInitialized,
            Dead,
            Spawned,
            WaitingForRespawn,
        }
    }
}
