/*
 * Runs the in-battle client menu: a menu bar with a scoreboard, squad screen and two prompt
 * labels, built once in the constructor. Show, Hide and the menu bar's Action event pick which
 * screen is active and set the client state, mouse and input-lock flags to match. A per-frame
 * Update separately opens or closes the scoreboard from the held key or the selected screen.
 * ScoreboardOpen reports the result to callers each frame.
 */
using System;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.Client.Gui
{
    internal class MenuManager
    {
        /// <summary>
        /// Source of the GUI manager and the ClientState that the screen switches and Update write
        /// to.
        /// </summary>
        private readonly SequentialBattleClient _client;
        private readonly GuiManager _gui;
        private MenuBar _menuBar;
        /// <summary>
        /// Assigned in Init and never replaced, so Update and HideScreens can use it without a null
        /// check once the constructor has run.
        /// </summary>
        public Scoreboard _scoreboardScreen;
        private SquadScreen _squadScreen;
        private Label _respawnLabel;
        private Label _teamLabel;

        /// <summary>
        /// Defaults to Map, so a first parameterless Show opens the respawn map screen.
        /// </summary>
        private MenuAction _selectedScreen = MenuAction.Map;
        private bool _visible;

        /// <summary>
        /// Copied from the scoreboard's visibility at the end of every Update, so it lags any
        /// change made between frames.
        /// </summary>
        public bool ScoreboardOpen;

        public MenuManager(SequentialBattleClient client)
        {
            _client = client;
            _gui = client.Gui;

            // Init must run before the frame callback is registered, because Update reads
            // _scoreboardScreen on its first call.
            Init();

            BattleEvent.BattleFrameStarted(Update, true);
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                // Setting the same value does nothing. Show(MenuAction) sets _visible directly, so
                // a later Visible = true after it will not run Show again.
                if (_visible == value) return;
                _visible = value;

                if (_visible) Show();
                else Hide();
            }
        }

        private void Update(float time)
        {
            // The scoreboard opens while its key is held or while the Scoreboard screen is
            // selected in the shown menu, and closes only when both are false. ClientState is left alone in Menu and
            // MapMode so the scoreboard never pulls the player out of those states.
            if (!_scoreboardScreen.Visible)
            {
                if (MappedInputHandler.KeyDown(MappedInputKey.Scoreboard, true) || IsInScoreboard())
                {
                    // The data source is built only in this opening branch, so it is not rebuilt
                    // while the scoreboard stays open.
                    _scoreboardScreen.DataSource = ScoreboardModel.CreateFrom(BelroTo.SequentialBattle.SequentialTeams);
                    _scoreboardScreen.Visible = true;

                    if (_client.ClientState != ClientState.Menu && _client.ClientState != ClientState.MapMode)
                        _client.ClientState = ClientState.Scoreboard;
                }
            }
            else if (_scoreboardScreen.Visible
              && !MappedInputHandler.KeyDown(MappedInputKey.Scoreboard, true)
              && !IsInScoreboard())
            {
                _scoreboardScreen.Visible = false;

                if (_client.ClientState != ClientState.Menu && _client.ClientState != ClientState.MapMode)
                    _client.ClientState = ClientState.None;
            }
            ScoreboardOpen = _scoreboardScreen.Visible;
        }

        public void Show()
        {
            Show(_selectedScreen);
        }

        public void Show(MenuAction screen)
        {
            // Writes the backing field directly rather than the Visible property, which would call
            // back into Show.
            _visible = true;
            _menuBar.Visible = true;

            switch (screen)
            {
                case MenuAction.Score:
                    SwitchToScoreScreen();
                    break;
                case MenuAction.Spawn:
                    SwitchToSpawnScreen();
                    break;
                case MenuAction.Map:
                    SwitchToSpawnMapScreen();
                    break;
                // Unlike the menu bar's Close action, this hides only the sub-screens and leaves
                // the menu bar shown.
                case MenuAction.Close:
                    HideScreens();
                    break;
                case MenuAction.Scoreboard:
                    SwitchToScoreboardScreen();
                    break;
                default:
                    HideScreens();
                    break;
            }

            // Runs after the switch, so it overrides the MouseEnabled = false that
            // SwitchToSpawnScreen sets on BelroTo.Game.NewGui when this is the same manager.
            _gui.MouseEnabled = true;
        }

        public void Hide()
        {
            _visible = false;
            _menuBar.Visible = false;
            HideScreens();
            // Releases the input lock that SwitchToScoreboardScreen takes.
            InputHandler.InputLocked = false;
            _gui.MouseEnabled = false;
        }

        private void HideScreens()
        {
            _squadScreen.Visible = false;
            _scoreboardScreen.Visible = false;
        }

        /// <summary>
        /// Each Switch method starts with HideScreens so only one sub-screen stays open.
        /// </summary>
        private void SwitchToScoreScreen()
        {
            HideScreens();
            _selectedScreen = MenuAction.Score;
            _menuBar.Selected = MenuAction.Score;
        }

        private void SwitchToScoreboardScreen()
        {
            // This hides the scoreboard too, but IsInScoreboard is now true, so the next Update
            // shows it again with fresh data.
            HideScreens();
            InputHandler.InputLocked = true;
            _selectedScreen = MenuAction.Scoreboard;
            _menuBar.Selected = MenuAction.Scoreboard;
        }

        public bool IsInScoreboard()
        {
            // Uses the Visible property, which only reads _visible.
            return Visible && _selectedScreen == MenuAction.Scoreboard;
        }

        private void SwitchToSpawnScreen()
        {
            HideScreens();
            _selectedScreen = MenuAction.Spawn;
            _menuBar.Selected = MenuAction.Spawn;
            // Gameplay state with the mouse turned off on the game GUI.
            _client.ClientState = ClientState.None;
            BelroTo.Game.NewGui.MouseEnabled = false;
            _respawnLabel.Visible = false;
            _teamLabel.Visible = false;
        }

        public void SwitchToViewMapScreen()
        {
            _respawnLabel.Text = "Press M to Return.";
            _respawnLabel.Visible = true;
        }

        public void HideViewMapScreen()
        {
            _respawnLabel.Visible = false;
        }

        private void SwitchToSpawnMapScreen()
        {
            HideScreens();
            _selectedScreen = MenuAction.Map;
            _menuBar.Selected = MenuAction.Map;
            // MapMode also keeps Update from changing ClientState while the scoreboard opens or
            // closes.
            _client.ClientState = ClientState.MapMode;
            BelroTo.Game.NewGui.MouseEnabled = true;
            // UpdateUI, called next, overwrites this text.
            _respawnLabel.Text = "Select A Respawn Location";
            _respawnLabel.Visible = true;
            UpdateUI();
            // Shown only after UpdateUI has set its text and colour, so the label never displays
            // its placeholder text.
            _teamLabel.Visible = true;
        }

        public void UpdateUI()
        {
            // Reads the local player's team each time, so the label follows team changes whenever
            // the map screen is reopened.
            var sourceteam = Network.MyPlayer.Get<PlayerData>().Team;
            _teamLabel.Text = "You are on Team " + sourceteam.Id + ".";
            _teamLabel.ForeColor = sourceteam.Color;

            var teamInfo = (SequentialBattleTeam)Network.MyPlayer.Get<PlayerData>().Team;
            
            _respawnLabel.Text = "Select A Respawn Location!";
        }

        private void Init()
        {
            // Both parent and gparent are docked to the top and centred. The menu controls go into
            // parent, which is nested in gparent, and only gparent is added to the GUI.
            var parent = new Label
            {
                Dock = DockStyle.Top,
                Anchor = AnchorStyle.Center
            };

            var gparent = new Label
            {
                Dock = DockStyle.Top,
                Anchor = AnchorStyle.Center
            };

            gparent.Children.Add(parent);

            // Menu bar clicks go to MenuBarAction, which handles Close differently from
            // Show(MenuAction.Close).
            _menuBar = new MenuBar { Anchor = AnchorStyle.Center, Visible = false };
            _menuBar.Action += MenuBarAction;

            _squadScreen = new SquadScreen { Anchor = AnchorStyle.Center, Visible = false };

            _scoreboardScreen = new Scoreboard();
            _scoreboardScreen.Anchor = AnchorStyle.Center;
            _scoreboardScreen.Visible = false;

            _respawnLabel = new Label
            {
                Size = new Size(500, 60),
                Text = "Select A Respawn Location",
                ControlStyle = Appearances.WindowThinBorderWithMinShadow,
                Anchor = AnchorStyle.Center,
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(30)
            };

            _teamLabel = new Label
            {
                Size = new Size(300, 40),
                Text = "You are on Team X",
                ControlStyle = Appearances.WindowThinBorderWithMinShadow,
                Anchor = AnchorStyle.Center,
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(25)
            };

            // Top paddings stack the controls: menu bar and squad screen at 30, respawn label at
            // 150, team label at 225 and scoreboard at 275.
            parent.Children.Add(_scoreboardScreen, Alignment.Center, new Padding(0f, 275f, 0f, 0f));
            parent.Children.Add(_menuBar, Alignment.Center, new Padding(0f, 30, 0f, 0f));
            parent.Children.Add(_squadScreen, Alignment.Center, new Padding(0f, 30, 0f, 0f));
            parent.Children.Add(_respawnLabel, Alignment.Center, new Padding(0f, 150, 0f, 0f));
            parent.Children.Add(_teamLabel, Alignment.Center, new Padding(0f, 225, 0f, 0f));
            _respawnLabel.Visible = false;
            _teamLabel.Visible = false;

            // The voting system is handed the same parent container.
            BelroTo.Game.VotingSystem.UpdateParent(parent);

            _gui.Add(gparent);

            parent.Tag = "MENU MANAGER PARENT";
            // Both containers are set to zero size after their children are added.
            parent.Size = new Size(0, 0);

            gparent.Tag = "MENU MANAGER GPARENT";
            gparent.Size = new Size(0, 0);
        }

        private void MenuBarAction(object sender, MenuAction e)
        {
            switch (e)
            {
                case MenuAction.Score:
                    SwitchToScoreScreen();
                    break;
                case MenuAction.Spawn:
                    SwitchToSpawnScreen();
                    break;
                case MenuAction.Map:
                    SwitchToSpawnMapScreen();
                    break;
                // Hides the whole menu, menu bar included, and resets input lock and mouse.
                case MenuAction.Close:
                    Hide();
                    break;
                // These actions leave the current screen unchanged. Any value not listed throws.
                case MenuAction.MagicShop:
                case MenuAction.Inventory:
                case MenuAction.Scoreboard:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("e", e, null);
            }
        }
    }
}
