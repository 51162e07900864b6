/*
 * Owns the tutorial's three menu screens, creating and wiring them once in the constructor.
 * ShowMain and ShowLesson hide every screen before revealing theirs, so at most one is visible.
 * Screen events go either to the client (start all lessons, start one, end) or to navigation, and
 * each close funnels into the single Closing event.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.Tutorial
{
    internal class MenuManager
    {
        private TutorialClient _client;
        private GuiManager _gui;

        private MainScreen _mainScreen;
        private LessonScreen _lessonScreen;
        private SparringScreen _sparringScreen;

        public MenuManager(TutorialClient client)
        {
            _client = client;
            _gui = client.Gui;
            Init();
        }
        public event VoidEventHandler Closing;

        public void ShowMain()
        {
            _mainScreen.ShowBack = false;
            // With ClientState.None the close label is hidden, yet Escape still raises Close here
            // because ScreenBase closes whenever Back is hidden too.
            _mainScreen.ShowClose = _client.State != ClientState.None;
            Hide();
            _mainScreen.Visible = true;

        }
        public void ShowLesson()
        {
            _lessonScreen.ShowBack = true;
            _lessonScreen.ShowClose = _client.State != ClientState.None;
            Hide();
            _lessonScreen.Visible = true;
        }
        public void ShowSparring()
        {
            // Rather than showing the sparring screen, this calls BelroTo.End, sets a loading
            // screen, switches the game mode to Deathmatch and starts a multiplayer server on port
            // 41447.
            BelroTo.End(false);
            My.MainMenu.LoadingAction(@"/mod/ui/mainmenu/background/LoadingScreenMain");
            Gamemode.SwitchGamemode(typeof(Deathmatch), true);
            BelroTo.StartMultiplayerServer(41447, "ttr");
        }

        public void Hide()
        {
            _mainScreen.Visible = false;
            _lessonScreen.Visible = false;
            _sparringScreen.Visible = false;
        }

        private void Init()
        {
            _mainScreen = new MainScreen();
            _mainScreen.Close += sender => Closing?.Invoke();
            _mainScreen.AllLessons += sender => _client.StartLessons();
            _mainScreen.PickLesson += sender => ShowLesson();
            _mainScreen.Sparring += sender => ShowSparring();
            _mainScreen.Leave += sender => _client.End();
            _lessonScreen = new LessonScreen();
            // The list is filled once here from a copy, so lessons added to the client later do
            // not appear.
            _lessonScreen.PopulateData(_client.Lessons);
            _lessonScreen.Back += sender => ShowMain();
            _lessonScreen.Close += sender => Closing?.Invoke();
            _lessonScreen.Start += (sender, e) => _client.StartLesson(e);
            _sparringScreen = new SparringScreen();
            _sparringScreen.Back += sender => ShowMain();
            _sparringScreen.Close += sender => Closing?.Invoke();

            _gui.Add(Alignment.Center, _mainScreen, _lessonScreen, _sparringScreen);
        }
    }
}
