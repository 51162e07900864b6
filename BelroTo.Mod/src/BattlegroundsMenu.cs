/*
 * Drives the in-battle escape menu: a per-frame callback toggles a top menu bar inside a
 * transparent window, and button ids from that bar are routed to help, options, respawn, barracks
 * screens, the strategic map or quitting. Showing the menu locks input and player control and
 * enables the mouse, and HideMenu is what restores them. A separate non-modal notification screen
 * is created alongside the menu and reached through ShowNotification.
 */
using static BelroTo.Mod.My;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Mod.GameModes.StrategicMap;
using BelroTo.Mod.Gui1.Controls.Navigation;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class BattlegroundsMenu
    {
        /// <summary>
        /// When true, RebuildMenu leaves out respawn, party, clan, battles and the strategic map
        /// entry.
        /// </summary>
        private bool _tutorial;
        private TopMenuBar _menu;
        private NonModalNotification _notificationScreen;
        private Window _window;
        private GuiManager _gui;

        /// <summary>
        /// Mirrors the menu bar's flag, which ShowMenu and HideMenu keep in step with the window.
        /// </summary>
        public bool Visable => _menu.Visible;

        public BattlegroundsMenu(bool tutorial = false)
        {
            _tutorial = tutorial;

            // UpdateMenu is hooked to the start of battle frames here, and it is the only caller
            // of ShowMenu, so Escape is the only way the menu opens.
            BattleEvent.BattleFrameStarted(UpdateMenu, true);
            _menu = new TopMenuBar(true);
            _menu.Visible = false;
            _menu.Action += MenuAction;

            _window = new Window();
            _window.BackgroundTint = Color.Transparent.Value;
            _window.IsSolid = false;
            // The window starts closed so the menu stays hidden until Escape opens it.
            _window.Close();

            _gui = new GuiManager(_window, true);

            _gui.Add(_menu);

            RebuildMenu();

            // The notification screen goes into the game's NewGui rather than into _gui, so it is
            // not part of _window.
            _notificationScreen = new NonModalNotification();
            _notificationScreen.Visible = false;
            BelroTo.Game.NewGui.Add(_notificationScreen);
        }

        public void ShowNotification(string message, string acceptMessage, string dismissMessage, System.Action onAccept, System.Action onDismiss, KeyCode acceptKey = KeyCode.F6, KeyCode dismissKey = KeyCode.F7)
        {
            _notificationScreen.ShowNotification(message, acceptMessage, dismissMessage, onAccept, onDismiss, acceptKey, dismissKey);
        }

        /// <summary>
        /// Replaces all actions with a reduced set that always says QUIT and never adds respawn,
        /// party, clan or the strategic map, whatever the tutorial flag.
        /// </summary>
        public void BuildBasicMenu()
        {
            _menu.ClearActions();
            _menu.AddPrimaryAction("BARRACKS", "barracks", true);
            _menu.AddPrimaryAction("RESUME", "backtogame");
            _menu.AddSecondaryAction("QUIT", "quitgame");
            _menu.AddSecondaryAction("OPTIONS", "options");
            _menu.AddSecondaryAction("HOW TO PLAY", "howtoplay");
            if (BelroTo.Game.AllowBattlesMenu())
                _menu.AddSecondaryAction("BATTLES", "battles");
        }

        private void RebuildMenu()
        {
            // Clearing first lets this run again without duplicating buttons.
            _menu.ClearActions();

            _menu.AddPrimaryAction("BARRACKS", "barracks", true);
            _menu.AddPrimaryAction("RESUME", "backtogame");
            // Both labels share the quitgame id, and QuitGame decides where the player actually
            // goes.
            if (BelroTo.Game.ShouldGoToLobbyOnExit())
            {
                _menu.AddSecondaryAction("RETURN TO LOBBY", "quitgame");
            }
            else
            {
                _menu.AddSecondaryAction("QUIT", "quitgame");
            }
            _menu.AddSecondaryAction("OPTIONS", "options");
            _menu.AddSecondaryAction("HOW TO PLAY", "howtoplay");

            if (!_tutorial)
            {
                _menu.AddPrimaryAction("RESPAWN", "respawn");
            
                _menu.AddSecondaryAction("PARTY", "party");
                _menu.AddSecondaryAction("CLAN", "clan");
                if (BelroTo.Game.AllowBattlesMenu())
                {
                    _menu.AddSecondaryAction("BATTLES", "battles");
                    // Added as inactive, but its id is still mapped to the stratmap case in
                    // MenuAction.
                    _menu.AddSecondaryAction("MILITARI", "stratmap", isInactive: true);
                }
            }
        }

        public void GoToStratMap() {
            StrategicMapGameMode.StartWithDataCenterGuess(true);
        }

        private void MenuAction(object sender, object e)
        {
            // The payload is the id string given as the second argument of AddPrimaryAction or
            // AddSecondaryAction. An id with no case is ignored.
            var buttonAction = (string)e;
            // Help, options and stratmap leave the menu open. Quitgame hides it only on the
            // tutorial path. Every other case hides it first so that control and input come back
            // before the next screen.
            switch (buttonAction)
            {
                case "howtoplay":
                    MainMenu.HelpAction();
                    break;
                case "options":
                    MainMenu.OptionsAction();
                    break;
                case "respawn":
                    HideMenu();
                    // Null-conditional, so respawn just hides the menu when the game has no
                    // Suicide object.
                    BelroTo.Game.Suicide?.Commit();
                    break;
                case "backtogame":
                    HideMenu();
                    break;
                case "barracks":
                    HideMenu();
                    Barracks.Show("");
                    break;
                case "party":
                    HideMenu();
                    Barracks.Show("");
                    Barracks.ShowPartyScreen();
                    break;
                case "clan":
                    HideMenu();
                    Barracks.Show("");
                    Barracks.ShowClanScreen();
                    break;
                case "battles":
                    HideMenu();
                    Barracks.Show("");
                    Barracks.ShowBattlesScreen(false);
                    break;
                case "stratmap":
                    GoToStratMap();
                    break;
                case "quitgame":
                    QuitGame();
                    break;
            }
        }

        public void QuitGame()
        {
            // Clears any stored disconnect error before leaving the battle.
            BelroTo.LastNetworkDisconnectedError = null;
            
            // The tutorial goes straight to the lobby with map unloading suppressed, and returns
            // early so the exit checks below are skipped.
            if (BelroTo.Game is TutorialGamemode)
            {
                MapLoader.SuppressUnload = true;
                HideMenu();
                BelroTo.Game.ClientCleanupOnQuit();
                BelroTo.End(false);
                BelroTo.BackToLobby();

                return;
            }

            // Example: a game that should go neither to the lobby nor to the strategic map sends
            // the player to the barracks. If either flag is set, End(false) is called instead.
            if (!BelroTo.Game.ShouldGoToLobbyOnExit() && !BelroTo.Game.ShouldGoToStrategicMapOnExit())
                BarracksGameMode.EnterBarracks(0f);
            else
                BelroTo.End(false);
        }

        public void HideMenuEndFrame()
        {
            // Defers the hide to the end of the game frame by registering the float overload. That
            // overload passes false to GameFrameEnded for itself, so it runs at a single frame
            // end.
            BattleEvent.GameFrameEnded(HideMenu, true);
        }

        private void HideMenu(float time)
        {
            HideMenu();
            BattleEvent.GameFrameEnded(HideMenu, false);
        }

        private void HideMenu()
        {
            _menu.Visible = false;
            _window.Close();
            BelroTo.Game.NewGui.MouseEnabled = false;

            // Restores movement, attacks and input, undoing ShowMenu. Escape and every hiding case
            // in MenuAction go through here.
            PlayerControl.EnableControl = true;
            PlayerControl.EnableAttacks = true;
            InputHandler.InputLocked = false;
        }

        private void ShowMenu()
        {
            // Input and player control are locked before the menu becomes visible.
            InputHandler.InputLocked = true;
            PlayerControl.EnableControl = false;
            BelroTo.Game.NewGui.MouseEnabled = true;

            _menu.Visible = true;
            _window.Open();
        }

        // Handles hiding of the menu when open or showing when closed
        private void UpdateMenu(float time)
        {
            // While barracks opening is suppressed, Escape neither opens nor closes the menu.
            if (Barracks.SupressBarracksOpenning)
                return;
            // Opening reads Escape through InputHandler, while closing reads it through Input.
            // ShowMenu sets InputHandler.InputLocked, so the close check does not go through the
            // locked handler.
            if (InputHandler.KeyClicked(KeyCode.Escape, false) && !_menu.Visible)
            {
                ShowMenu();
            }
            else if (Input.KeyClicked(KeyCode.Escape) && _menu.Visible)
            {
                HideMenu();
            } 
        }
    }
}
