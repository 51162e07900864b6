/*
 * Runs the client side of the sequential battle game mode. The constructor wires the mode's
 * camera, player control, teams and GUI, but per-frame work starts only when InitialSyncFinished
 * registers Update with BattleEvent. Each frame, Update recomputes the mouse, input-lock and
 * control flags, refreshes the HUD and sends input to a handler chosen by PlayerMode (Joined or
 * Spectator) and then by the shared ClientState field. The menu, chat, barracks and map code all
 * write ClientState, and MapMode is kept wherever they would otherwise overwrite it. Team-change
 * events switch between spectator and joined play, and the respawn flow runs a countdown through
 * UpdateRespawnHud.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Gui1;
using static BelroTo.Mod.Gui1.Appearances;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Mod.Gui1.Controls.Navigation;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using System;
using System.Collections.Generic;
using System.Text;

namespace BelroTo.Mod.GameModes.SequentialBattle.Client {
    class SequentialBattleClient
    {
        /// <summary>
        /// Together with AllTroopsDeployed, gates the one-time unadded-troops notification in
        /// Update.
        /// </summary>
        public bool RaidMode;
        public bool AllTroopsDeployed;
        private NonModalNotification _notificationScreen;
        public readonly SequentialBattleClientStatusChecker StatusChecker;
        /// <summary>
        /// Seconds of play added up in CheckInput, and only after Initialized is true. Compared
        /// against 20 for the raid notification.
        /// </summary>
        private float _currentRoundTime = 0;

        private Label _flagCaptureLabel;


        /// <summary>
        /// Capture point state keyed by an int id. GetReinforcedPointsForTeam counts the entries
        /// here that are reinforced and owned by a team.
        /// </summary>
        public Dictionary<int, SequentialBattlePointClientInfo> CapturablePoints = new Dictionary<int, SequentialBattlePointClientInfo>();

        public Transform WavesModeEntrance;


        private ProgressBar _flagInteractionProgressBar;
        private readonly SequentialBattle _gameMode;


        /// <summary>
        /// Set by OnRoundFinished. Unless bloodbath is enabled, Update then keeps player input
        /// locked.
        /// </summary>
        private bool _roundFinished;
        private TopMenuBar _menu;

        private Window _menuWindow;

        private GuiManager _menuGui;

        /// <summary>
        /// Toggled by SwitchSpectatorNameLabels, and starts false, so the first call disables
        /// player name display.
        /// </summary>
        private bool _spectatorLabels = false;

        public AutoSignUp AutoSignUp;

        /// <summary>
        /// Resets the control locks first so no lock from an earlier session carries over.
        /// AutoSpawning is static and shared, so it is cleared here too.
        /// </summary>
        public SequentialBattleClient(SequentialBattle gameMode)
        {
            ResetControlStates();

            AutoSpawning = false;

            _gameMode = gameMode;

            StrategicMap = new SequentialBattleStrategicMap();

            _gameMode.LogicPlayerControl = new PlayerControl();
            _gameMode.ClientEntity = new ClientEntity();
            _gameMode.LogicCamera = new Camera(false);

            ShowSequentialBattleLabels = new ShowSequentialBattleLabels(this);
            _gameMode.TeamIcons = new TeamIcons();
            new SequentialControllers();

            // Each team's id equals its array index (0 to 3), so Teams[1] and Teams[2] below are
            // the two active sides and id 3 is the spectators team used by RequestSpectate.
            _gameMode.Teams = new SequentialBattleTeam[]
            {
                new SequentialBattleTeam(0, "unassigned", false),
                new SequentialBattleTeam(1, "Attackers", true),
                new SequentialBattleTeam(2, "Defenders", true),
                new SequentialBattleTeam(3, "Spectators", false)
            };

            _gameMode.Teams[1].SetTeamColors(new Color(0xFFFF6262), new Color(EnemyTeamColor.Value), Colors.Enemy);
            _gameMode.Teams[2].SetTeamColors(new Color(0xFF5BADFF), new Color(PlayerTeamColor.Value), Colors.Friendly);

            // Created after Teams is filled and before CreateGui. Update calls
            // StatusChecker.Update every frame.
            StatusChecker = new SequentialBattleClientStatusChecker(this);

            _gameMode.State.BattleStatus = SequentialBattleStatus.Started;

            // PlayerTeamChanged sets PlayerTeam, EnemyTeam and PlayerMode. Until the first event
            // for the local player, both teams are null.
            _gameMode.PlayersEventsManager.PlayerTeamChanged += PlayerTeamChanged;

            CreateGui();

            // Locks the camera from the start.
            Camera.LockCamera = true;



            // When auto sign-up produces a message, it is shown in the general client messages and
            // the scheduled mode is marked as autosigned.
            AutoSignUp = new AutoSignUp(
                message =>
                {
                    GeneralClientMessages.AddMessage(message, GuiColor.White);
                    BelroTo.ScheduledMode.Autosigned = true;
                });
        }
        /// <summary>
        /// Passes straight to the NonModalNotification created at the end of CreateGui, so it must
        /// not be called before CreateGui. Accept defaults to F6 and dismiss to F7.
        /// </summary>
        public void ShowNotification(string message, string acceptMessage, string dismissMessage, Action onAccept, Action onDismiss, KeyCode acceptKey = KeyCode.F6, KeyCode dismissKey = KeyCode.F7)
        {
            _notificationScreen.ShowNotification(message, acceptMessage, dismissMessage, onAccept, onDismiss, acceptKey, dismissKey);
        }
        /// <summary>
        /// Clears the input and mouse locks and re-enables attacks and movement. Used at
        /// construction and again in Cleanup.
        /// </summary>
        private void ResetControlStates()
        {
            InputHandler.InputLocked = false;
            InputHandler.MousePosLocked = false;
            PlayerControl.EnableAttacks = true;
            PlayerControl.EnableControl = true;
        }
        /// <summary>
        /// Being hit drops the player out of the overview camera, if it is on.
        /// </summary>
        public void OnPlayerHit()
        {
            if (OverviewCameraEnabled)
            {
                StrategicMap.RemoveOverviewCamera();
            }
        }
        #region Properties
        public SequentialBattleTeam PlayerTeam { get; private set; }

        public SequentialBattleTeam EnemyTeam { get; private set; }

        public bool Initialized { get; private set; }

        public GuiManager Gui { get; private set; }

        public Gui.HudManager Hud { get; private set; }

        public Gui.MenuManager Menu { get; private set; }

        public PlayerMode PlayerMode { get; private set; }

        public event VoidEventHandler PlayerModeChanged;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sends a request only when the local player is on an active team. It asks for team 3, the
        /// Spectators entry built in the constructor.
        /// </summary>
        public void RequestSpectate()
        {
            if(Network.MyPlayer.Get<SequentialBattlePlayerData>().Team.Active)
                SequentialBattleNetworkPlayerSync.SwitchTeamRequest
                    .SendToServer(Network.MyPlayer.Get<SequentialBattlePlayerData>().Id, 3);
        }

        /// <summary>
        /// The reverse of RequestSpectate: sends a request only from an inactive team, and asks for
        /// team 0, the "unassigned" entry.
        /// </summary>
        public void RequestJoin()
        {
            if(!Network.MyPlayer.Get<SequentialBattlePlayerData>().Team.Active)
                SequentialBattleNetworkPlayerSync.SwitchTeamRequest
                    .SendToServer(Network.MyPlayer.Get<SequentialBattlePlayerData>().Id, 0);
        }

        public bool PlayerHasLifes()
        {
            return true;
        }

        /// <summary>
        /// Raised for every player's team change, so events whose dataId is not the local player's
        /// data Id are ignored.
        /// </summary>
        private void PlayerTeamChanged(int teamId, int dataId)
        {
            if (dataId != Network.MyPlayer.Get<SequentialBattlePlayerData>().Id) return;

            Game.Message("PlayerTeamChanged " + dataId + " team " + teamId, UInt32.MaxValue);

            var playerData = Network.MyPlayer.Get<SequentialBattlePlayerData>();
            var playerActive = playerData.Team.Active;
            // On an inactive team the client becomes a spectator: the GUI and capture flags are
            // hidden, label events are unhooked and both team references are cleared.
            if (!playerActive)
            {
                HideGui();
                ShowSequentialBattleLabels.DisableAllFlags();
                StrategicMap.SwitchToSpawnedMode();
                ShowSequentialBattleLabels.RemoveLeftoverLabel();
                ShowSequentialBattleLabels.UnRegisterEvents();
                PlayerTeam = EnemyTeam = null;
                PlayerMode = PlayerMode.Spectator;
            }
            else
            {
                ShowSequentialBattleLabels.RegisterEvents();
                // Joining clears any agent the camera was observing as a spectator.
                _gameMode.LogicCamera.ObserveredAgent = null;
                PlayerTeam = (SequentialBattleTeam)playerData.Team;
                EnemyTeam = PlayerTeam.OppositeTeam;
                PlayerMode = PlayerMode.Joined;
                // Starts at the team's main spawnpoint, or -1 when the team has none.
                SpawnId = SequentialControllers.Spawnpoints.GetTeamMainSpawpoint(PlayerTeam.Id)?.Id ?? -1;
            }
            // The JOIN/SPECTATE entry depends on PlayerMode, so the menu is rebuilt after each
            // switch before listeners are notified.
            RebuildMenu();
            PlayerModeChanged?.Invoke();
        }

        public void OnRoundFinished()
        {
            _roundFinished = true;
        }

        /// <summary>
        /// Does nothing while the menu or map mode owns ClientState, and does nothing when chat is
        /// disabled in the config.
        /// </summary>
        private void ActivateChat()
        {
            if (ClientState != ClientState.Menu && ClientState != ClientState.MapMode)
            {
                if (ManualConfig.MyConfig.DisableChat)
                    return;
                ClientState = ClientState.Chat;
            }
        }

        /// <summary>
        /// Registered with BattleFrameEnded when a chat message is entered or canceled. The final
        /// call passes false to remove it, so it runs once per chat close. ClientState returns to
        /// None only if the menu or map mode does not hold it.
        /// </summary>
        void DeactivateChat(float time)
        {
            if (ClientState != ClientState.Menu && ClientState != ClientState.MapMode)
            {
                ClientState = ClientState.None;
            }
            BelroTo.Game.IngameChatModular.DeactivateChat();

            BattleEvent.BattleFrameEnded(DeactivateChat, false);
        }

        /// <summary>
        /// Besides hiding the HUD, menu, overview camera and strategic map, this removes Update
        /// from BattleFrameStarted. No input, lock or HUD refresh happens after this until Update
        /// is registered again. SupressSbGUI then blocks the in-game menu and map toggles.
        /// </summary>
        public void HideUI()
        {
            Hud.HideUI();

            Menu.Hide();
            if (OverviewCameraEnabled)
            {
                StrategicMap.RemoveOverviewCamera();
            }

            BattleEvent.BattleFrameStarted(Update, false);

            if (StrategicMap.isActive)
            {
                StrategicMap.EndFlyCam();
                StrategicMap.OnExit();
            }

            ShowSequentialBattleLabels.SupressLabels = true;
            SupressSbGUI = true;
        }

        /// <summary>
        /// ClientState goes back to None unless map mode holds it, so closing the menu never knocks
        /// the client out of map mode.
        /// </summary>
        public void HideMenu()
        {
            if(ClientState != ClientState.MapMode)
                ClientState = ClientState.None;

            _menu.Visible = false;
            _menuWindow.Close();

        }

        /// <summary>
        /// The pair of HideMenu: both the bar's Visible flag and its window are switched, and
        /// Update reads _menu.Visible to lock input.
        /// </summary>
        void ShowMenu()
        {
            if (ClientState != ClientState.MapMode)
                ClientState = ClientState.Menu;

            _menu.Visible = true;
            _menuWindow.Open();
        }

        /// <summary>
        /// Set once the raid notification has been shown. Nothing shown here resets it, so it
        /// appears at most once per client instance.
        /// </summary>
        private bool shownTroopsNotification;

        public void CreateGui()
        {
            // All HUD controls below are added to the game mode's new GUI, while the top menu bar
            // gets its own GuiManager on a separate window.
            Gui = My.Gamemode.NewGui;

            Hud = new Gui.HudManager(this);
            Menu = new Gui.MenuManager(this);

            // The chat handlers are attached only when chat is enabled, so DeactivateChat is never
            // scheduled when chat is off.
            if (!ManualConfig.MyConfig.DisableChat)
            {
                BelroTo.Game.IngameChatModular.ChatPanel.MessageEntered += ChatMessageEntered;
                BelroTo.Game.IngameChatModular.ChatPanel.MessageCanceled += ChatMessageCanceled;
            }

            // Range 0 to 1, so the caller sets Value as a fraction of the interaction. Starts
            // hidden, 15 pixels above the bottom centre.
            _flagInteractionProgressBar = new ProgressBar();
            _flagInteractionProgressBar.Size = new Size(400, 20);
            _flagInteractionProgressBar.Direction = ProgressBarDirection.Right;
            _flagInteractionProgressBar.Minimum = 0;
            _flagInteractionProgressBar.Maximum = 1;
            _flagInteractionProgressBar.ForeColor = Colors.DarkYellow;
            _flagInteractionProgressBar.BackColor = Color.Black;
            _flagInteractionProgressBar.Anchor = AnchorStyle.Horizontal;
            _flagInteractionProgressBar.Visible = false;

            Gui.Add(_flagInteractionProgressBar, Alignment.BottomCenter, new Padding(0, 0, 0, 15));

            _flagCaptureLabel = new Label()
            {
                Text = "Press G to capture",
                Size = new Size(500, 150),
                Position = new Point(200, 200),
                ControlStyle = Appearances.WindowThinBorderWithMinShadow,
                ForeColor = global::BelroTo.Sdk.Color.White,
                Font = Appearances.SongStd.Regular(40),
                Dock =  DockStyle.None,
                Visible = false
            };

            // The bar lives in a transparent, non-solid window that starts closed. ShowMenu and
            // HideMenu open and close the window along with the bar's Visible flag.
            _menu = new TopMenuBar(true);
            _menu.Visible = false;

            _menuWindow = new Window();
            _menuWindow.BackgroundTint = global::BelroTo.Sdk.Color.Transparent.Value;
            _menuWindow.IsSolid = false;
            _menuWindow.Close();

            _menuGui = new GuiManager(_menuWindow, true);
            _menuGui.Add(_menu);

            // Menu clicks arrive in MenuAction with the action string given in RebuildMenu.
            _menu.Action += MenuAction;

            Gui.Add(_flagCaptureLabel);

            // Must come after _menu exists. At this point PlayerMode has not been set by a team
            // change, so neither JOIN nor SPECTATE is added unless it already equals one of those
            // values.
            RebuildMenu();

            // Added to the game's global GUI rather than Gui, and hidden until ShowNotification is
            // called.
            _notificationScreen = new NonModalNotification();
            _notificationScreen.Visible = false;
            BelroTo.Game.NewGui.Add(_notificationScreen);
        }

        /// <summary>
        /// The event argument is cast to string, so it is always one of the action ids registered
        /// in RebuildMenu. Unknown strings fall through the switch with no effect.
        /// </summary>
        private void MenuAction(object sender, object e)
        {
            var action = (string)e;

            switch (action)
            {
                case "spectate":
                    HideMenu();
                    RequestSpectate();
                    break;
                case "joingame":
                    HideMenu();
                    RequestJoin();
                    break;
                case "respawn":
                    HideMenu();
                    BelroTo.Game.Suicide?.Reset();
                    break;
                case "backtogame":
                    HideMenu();
                    break;
                // The barracks state is kept unless map mode holds ClientState. BarracksClosed
                // unhooks itself, so subscribing here on every open does not stack handlers once
                // the screen closes.
                case "barracks":
                    HideMenu();
                    if (ClientState != ClientState.MapMode)
                        ClientState = ClientState.Barracks;
                    My.Barracks.Closed += BarracksClosed;
                    My.Barracks.Show("");
                    break;
                // Same as barracks, but the party screen is opened on top of the barracks view.
                case "party":
                    HideMenu();
                    if (ClientState != ClientState.MapMode)
                        ClientState = ClientState.Barracks;
                    My.Barracks.Closed += BarracksClosed;
                    My.Barracks.Show("");
                    My.Barracks.ShowPartyScreen();
                    break;
                // Clears the last disconnect error before ending, then runs Cleanup so the control
                // locks and strategic map are reset first.
                case "quitgame":
                    BelroTo.LastNetworkDisconnectedError = null;
                    Cleanup();
                    BelroTo.End(false);
                    break;
                // Help and options leave the menu open, unlike the other actions.
                case "howtoplay":
                    My.MainMenu.HelpAction();
                    break;
                case "options":
                    My.MainMenu.OptionsAction();
                    break;
            }
        }

        /// <summary>
        /// Null-conditional calls let this run even if sign-up or the strategic map was never
        /// created. End calls it after the HUD cleanup.
        /// </summary>
        public void Cleanup()
        {
            AutoSignUp?.Stop();
            ResetControlStates();
            StrategicMap?.OnExit();
        }

        /// <summary>
        /// Clears the bar first, so it can be called on every team change without duplicating
        /// entries. JOIN and SPECTATE are mutually exclusive, following PlayerMode.
        /// </summary>
        private void RebuildMenu()
        {
            _menu.ClearActions();
            _menu.AddPrimaryAction("BARRACKS", "barracks", true, false, false);

            if (PlayerMode == PlayerMode.Joined)
                _menu.AddPrimaryAction("SPECTATE", "spectate", false, false, false);

            if(PlayerMode == PlayerMode.Spectator)
                _menu.AddPrimaryAction("JOIN", "joingame", false, false, false);

            _menu.AddPrimaryAction("RESPAWN", "respawn", false, false, false);
            _menu.AddPrimaryAction("RESUME", "backtogame", false, false, false);

            _menu.AddSecondaryAction("QUIT", "quitgame", false, false, false);
            _menu.AddSecondaryAction("PARTY", "party", false, false, false);
            _menu.AddSecondaryAction("OPTIONS", "options", false, false, false);
            _menu.AddSecondaryAction("HOW TO PLAY", "howtoplay", false, false, false);
        }

        /// <summary>
        /// Moves to BarracksClosing rather than None. The input dispatch then turns it into None on
        /// the next frame, so the key that closed the barracks is not also handled as game input.
        /// </summary>
        private void BarracksClosed()
        {
            My.Barracks.Closed -= BarracksClosed;

            if(ClientState != ClientState.MapMode)
                ClientState = ClientState.BarracksClosing;
        }

        private void ChatMessageEntered(ChatPanel sender, ChatPanelMessageEnteredEventArgs e)
        {
            BattleEvent.BattleFrameEnded(DeactivateChat, true);
        }

        private void ChatMessageCanceled(global::BelroTo.Sdk.Gui.Control sender)
        {
            BattleEvent.BattleFrameEnded(DeactivateChat, true);
        }

        /// <summary>
        /// Runs every battle frame from InitialSyncFinished until HideUI unhooks it. The mouse is
        /// freed in menu, scoreboard, map or chat states, in the overview camera, or while the
        /// reporting panel is open.
        /// </summary>
        private void Update(float time)
        {
            StatusChecker.Update(time);

            My.Gamemode.NewGui.MouseEnabled =
                ClientState == ClientState.Menu ||
                ClientState == ClientState.Scoreboard ||
                ClientState == ClientState.MapMode ||
                ClientState == ClientState.Chat ||
                OverviewCameraEnabled ||
                _gameMode.VotingSystem.ReportingPanel.Visible;
            // Input is locked after the round ends (unless bloodbath is on) and whenever the menu,
            // chat, overview camera or reporting panel is active. Attacks are disabled only on the
            // scoreboard.
            InputHandler.InputLocked = (_roundFinished && !BelroTo.SequentialBattle.BloodbathEnabled) ||
                _menu.Visible || BelroTo.Game.IngameChatModular.Activated || OverviewCameraEnabled ||
                _gameMode.VotingSystem.ReportingPanel.Visible;

            PlayerControl.EnableAttacks = !(ClientState == ClientState.Scoreboard);
            PlayerControl.EnableControl = !BelroTo.Game.IngameChatModular.Activated && !OverviewCameraEnabled && !_menu.Visible;

            Hud.UpdateData();

            CheckInput(time);

            // Shown once after more than 20 seconds of counted round time, in raid mode while
            // troops remain undeployed, and only to the player flagged as event initiator. The
            // dismiss label is empty and both actions do nothing.
            if (RaidMode && !AllTroopsDeployed && _currentRoundTime > 20 && !shownTroopsNotification)
            {
                if (Network.MyPlayer?.Get<BattlegroundsPlayerData>()?.IsEventInitiator ?? false)
                {
                    shownTroopsNotification = true;
                    ShowNotification(StringLookup.GetString(StringID.unadded_troops_notification), "F6: Dismiss", "", () => {}, () => {});
                }
            }
        }
        #endregion

        #region Input Handling
        /// <summary>
        /// Also advances _currentRoundTime. Both are skipped until InitialSyncFinished sets
        /// Initialized.
        /// </summary>
        void CheckInput(float time)
        {
            if (!Initialized) return;
            _currentRoundTime += time;
            switch (PlayerMode)
            {
                case PlayerMode.Joined:
                    CheckInput_Ingame();
                    break;
                case PlayerMode.Spectator:
                    CheckInput_Spectator();
                    break;
            }
        }

        /// <summary>
        /// ClientState.Barracks has no case here, so no game input is handled while the barracks
        /// screen is open.
        /// </summary>
        private void CheckInput_Ingame()
        {
            switch (ClientState)
            {
                case ClientState.None:
                case ClientState.MapMode:
                    CheckInput_Ingame_None();
                    break;
                case ClientState.Menu:
                    CheckInput_Any_Menu();
                    break;
                case ClientState.Chat:
                    CheckInput_Ingame_Chat();
                    break;
                case ClientState.ChatDeactivating:
                    CheckInput_Ingame_ChatDeactivating();
                    break;
                case ClientState.Scoreboard:
                    CheckInput_Any_Scoreboard();
                    break;
                // Second half of BarracksClosed: one frame in BarracksClosing, then back to None.
                case ClientState.BarracksClosing:
                    ClientState = ClientState.None;
                    break;
            }
        }

        /// <summary>
        /// Marks the request as pending locally. RespawnConfirmed or RespawnCancelled completes it.
        /// </summary>
        public void SendRespawnRequest(int spawn_id)
        {
            SequentialBattleNetworkPlayerSync.RespawnRequest.SendToServer(spawn_id);
            PlayerState = PlayerState.SpawnRequested;
        }

        /// <summary>
        /// Set by HideUI. Blocks the Escape menu and the overview map toggle for joined players,
        /// but not the spectator Escape handling.
        /// </summary>
        bool SupressSbGUI;

        private void CheckInput_Ingame_None()
        {
            if (!SupressSbGUI)
            {
                // Escape opens the menu while it is hidden. The else branch reads Escape from a
                // different input source to close it while it is visible.
                if (InputHandler.KeyClicked(KeyCode.Escape, true) && !_menu.Visible)
                {
                    ShowMenu();
                }
                else if (Input.KeyClicked(KeyCode.Escape) && _menu.Visible)
                {
                    HideMenu();
                }
            }

            InputHandler.KeyClicked(KeyCode.G, false);

            if (Menu.ScoreboardOpen && InputHandler.MouseDelta.Z != 0)
            {
                Menu._scoreboardScreen.Scroll(InputHandler.MouseDelta.Z);
            }
            // E toggles AutoSpawning only while the local player is dead and on an active team.
            if (InputHandler.KeyClicked(KeyCode.E, true))
            {
                if (!Network.MyPlayer.Get<PlayerData>().IsAlive() && Network.MyPlayer.Get<PlayerData>().Team.Active)
                {
                    AutoSpawning = !AutoSpawning;
                }
            }
            // Chat keys are ignored while either Alt key is held.
            if (MappedInputHandler.KeyClicked(MappedInputKey.Global_Chat, true) || MappedInputHandler.KeyClicked(MappedInputKey.Team_Chat, true))
            {
                if (!InputHandler.KeyDown(KeyCode.LeftAlt) && !InputHandler.KeyDown(KeyCode.RightAlt))
                {
                    ActivateChat();
                }
            }

            // The overview map needs a live agent and cannot be toggled while in map mode. Labels
            // are suppressed for as long as the overview camera is on.
            if (!SupressSbGUI && Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.IsAlive && MappedInputHandler.KeyClicked(MappedInputKey.Map, true) && ClientState != ClientState.MapMode)
            {
                OverviewCameraEnabled = !OverviewCameraEnabled;
                ShowSequentialBattleLabels.SupressLabels = OverviewCameraEnabled;

                if (OverviewCameraEnabled)
                {
                    StrategicMap.SetOverviewCamera();
                }
                else
                {
                    StrategicMap.RemoveOverviewCamera();
                }
            }
        }

        private void CheckInput_Ingame_Chat()
        {

        }

        private void CheckInput_Ingame_ChatDeactivating()
        {

        }

        /// <summary>
        /// The same state dispatch as CheckInput_Ingame, except that spectators get
        /// CheckInput_Spectator_None, which has no map, E or SupressSbGUI handling.
        /// </summary>
        private void CheckInput_Spectator()
        {
            switch (ClientState)
            {
                case ClientState.None:
                case ClientState.MapMode:
                    CheckInput_Spectator_None();
                    break;
                case ClientState.Menu:
                    CheckInput_Any_Menu();
                    break;
                case ClientState.Scoreboard:
                    CheckInput_Any_Scoreboard();
                    break;
                case ClientState.Chat:
                    CheckInput_Ingame_Chat();
                    break;
                case ClientState.ChatDeactivating:
                    CheckInput_Ingame_ChatDeactivating();
                    break;
                case ClientState.BarracksClosing:
                    ClientState = ClientState.None;
                    break;
            }
        }

        private void CheckInput_Spectator_None()
        {
            if (InputHandler.KeyClicked(KeyCode.Escape, true) && !_menu.Visible)
            {
                ShowMenu();
            }
            else if (Input.KeyClicked(KeyCode.Escape) && _menu.Visible)
            {
                HideMenu();
            }

            if (MappedInputHandler.KeyClicked(MappedInputKey.Global_Chat, true) || MappedInputHandler.KeyClicked(MappedInputKey.Team_Chat, true))
            {
                if (!InputHandler.KeyDown(KeyCode.LeftAlt) && !InputHandler.KeyDown(KeyCode.RightAlt))
                {
                    ActivateChat();
                }
            }
        }

        /// <summary>
        /// Escape only closes the menu here. The scoreboard still scrolls with the mouse wheel if
        /// it is open.
        /// </summary>
        private void CheckInput_Any_Menu()
        {
            if (Input.KeyClicked(KeyCode.Escape) && _menu.Visible)
            {
                HideMenu();
            }
            if (Menu.ScoreboardOpen && InputHandler.MouseDelta.Z != 0)
            {
                Menu._scoreboardScreen.Scroll(InputHandler.MouseDelta.Z);
            }
        }

        /// <summary>
        /// Handles scoreboard scrolling and lets chat open from the scoreboard, with the same Alt
        /// exclusion as in play.
        /// </summary>
        private void CheckInput_Any_Scoreboard()
        {
            if (Menu.ScoreboardOpen && InputHandler.MouseDelta.Z != 0)
            {
                Menu._scoreboardScreen.Scroll(InputHandler.MouseDelta.Z);
            }
            if (MappedInputHandler.KeyClicked(MappedInputKey.Global_Chat, true) || MappedInputHandler.KeyClicked(MappedInputKey.Team_Chat, true))
            {
                if (!InputHandler.KeyDown(KeyCode.LeftAlt) && !InputHandler.KeyDown(KeyCode.RightAlt))
                {
                    ActivateChat();
                }
            }
        }
        #endregion

        /// <summary>
        /// Seconds since the respawn map was opened. UpdateRespawnHud advances it each frame.
        /// </summary>
        public float timeSinceRespawnMapOpened;

        /// <summary>
        /// Spends one reinforcement point, if player data exists, and starts the countdown from the
        /// time already spent on the map, so time spent choosing counts toward the wait.
        /// </summary>
        public void RespawnConfirmed(int spawnpointId, float timeSinceMapOpen)
        {
            SequentialBattlePlayerData playerData = Network.MyPlayer.Get<SequentialBattlePlayerData>();

            if (playerData != null)
            {
                playerData.ReinforcementPoints -= 1;
            }

            timeSinceRespawnMapOpened = timeSinceMapOpen;
            StrategicMap.HidePoints();
            SpawnId = spawnpointId;
            BattleEvent.BattleFrameStarted(UpdateRespawnHud, true);
        }
        /// <summary>
        /// Returns to NotSpawned and stops the countdown. Spawn points are shown again only to
        /// joined players.
        /// </summary>
        public void RespawnCancelled()
        {
            PlayerState = PlayerState.NotSpawned;
            if (PlayerMode == PlayerMode.Joined)
            {
                StrategicMap.RevealPoints();
            }
            Hud.HideRespawn();
            BattleEvent.BattleFrameStarted(UpdateRespawnHud, false);
        }

        /// <summary>
        /// Counts capture points owned by team_id with Reinforced set. It reads the point table
        /// through BelroTo.SequentialBattle.Client rather than this instance's field.
        /// </summary>
        private int GetReinforcedPointsForTeam(int team_id)
        {
            var data = BelroTo.SequentialBattle.Client.CapturablePoints;
            int sum = 0;

            foreach (var pair in data)
            {
                if (pair.Value.TeamId == team_id && pair.Value.Reinforced)
                {
                    sum++;
                }
            }

            return sum;
        }

        /// <summary>
        /// The wait is 3 seconds plus 3 per reinforced point the team owns. For example, with 2
        /// reinforced points the period is 9; at 6.4 seconds the HUD shows round(2.6) = 3. At 9 or
        /// more it shows 0 and unhooks itself.
        /// </summary>
        private void UpdateRespawnHud(float time)
        {
            timeSinceRespawnMapOpened += time;

            var playerData = Network.MyPlayer.Get<SequentialBattlePlayerData>();

            float REINFORCEMENT_PERIOD = 3 + GetReinforcedPointsForTeam(playerData.Team.Id) * 3; 

            if (timeSinceRespawnMapOpened >= REINFORCEMENT_PERIOD)
            {
                Hud.ShowRespawn(0);
                BattleEvent.BattleFrameStarted(UpdateRespawnHud, false);
            }
            else
            {
                Hud.ShowRespawn((int)Mathf.Round(REINFORCEMENT_PERIOD - timeSinceRespawnMapOpened));
            }
        }

        /// <summary>
        /// Static settings shared by every instance. The constructor reads the two team colours
        /// when setting team colours.
        /// </summary>
        public static GuiColor PlayerTeamColor = GuiColor.Blue;
        public static GuiColor EnemyTeamColor = GuiColor.Red;
        public static int AreaTransparency = 100;
        public static bool AutoSpawning = false;
        public static int FlagInteractionDistance = 5;
        private void HideGui()
        {
            Menu.Hide();
        }

        /// <summary>
        /// The shared input and UI state that the menu, chat, barracks, map and input handlers all
        /// read and write.
        /// </summary>
        public ClientState ClientState;

        public SequentialBattlePointClientInfo ContestedPoint;

        public PlayerState PlayerState;

        public bool OverviewCameraEnabled;

        public int SpawnId;

        public ShowSequentialBattleLabels ShowSequentialBattleLabels;

        public SequentialBattleStrategicMap StrategicMap;

        public ClientTimers Timers = new ClientTimers();

        /// <summary>
        /// Flips between enabling and disabling player name display. The first call disables it.
        /// </summary>
        public void SwitchSpectatorNameLabels()
        {
            if (_spectatorLabels)
            {
                BelroTo.Game.LogicShowPlayerName.Enable();
            }
            else
            {
                BelroTo.Game.LogicShowPlayerName.Disable();
            }

            _spectatorLabels = !_spectatorLabels;
        }

        /// <summary>
        /// PlayerTeam must already be set by PlayerTeamChanged, since its Id picks the main
        /// spawnpoint (-1 when there is none). Setting Initialized and registering Update here is
        /// what starts input handling.
        /// </summary>
        public void InitialSyncFinished()
        {
            Game.Message("InitialSyncFinished", UInt32.MaxValue);
            StrategicMap.Initialize();
            Initialized = true;
            SpawnId = SequentialControllers.Spawnpoints.GetTeamMainSpawpoint(PlayerTeam.Id)?.Id ?? -1;
            Game.Message("SelectedSpawnpoint " + SpawnId, UInt32.MaxValue);
            BattleEvent.BattleFrameStarted(Update, true);
        }

        /// <summary>
        /// Cleans up the HUD, then performs the same reset as Cleanup.
        /// </summary>
        public void End()
        {
            Hud.CleanUp();
            Cleanup();
        }

        /// <summary>
        /// Writes the points of team 1 and team 2 straight onto those teams. The message argument
        /// is not used.
        /// </summary>
        public void SynchronizeVictoryPointsCount(int team1Points, int team2Points, string message)
        {
            BelroTo.SequentialBattle.GetTeam(1).VictoryPoints = team1Points;
	        BelroTo.SequentialBattle.GetTeam(2).VictoryPoints = team2Points;
        }

        /// <summary>
        /// Unlike HideMenu, this sets ClientState to None even from map mode, closes an open menu,
        /// and marks the player as spawned.
        /// </summary>
        public void SwitchToSpawnedMode()
        {
            if (_menu.Visible)
            {
                _menu.Visible = false;
                _menuWindow.Close();
            }
            ClientState = ClientState.None;
            PlayerState = PlayerState.Spawned;
            StrategicMap.SwitchToSpawnedMode();
        }
    }

}
