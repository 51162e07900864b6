/*
 * Drives the tutorial mode on the client: it builds the lesson list and the menu, shows the menu
 * on the first battle frame, and then ticks through Update each frame. _state tracks the lesson
 * session (all lessons, a single lesson, sparring or none). _menuState moves from Active to
 * Closing to Inactive. CloseMenu restores input and time scale, and the following Update calls
 * HideMenu to actually hide the menu. When a lesson ends, the next lesson starts in all-lessons
 * mode; otherwise the menu is shown again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.Tutorial
{
  internal class TutorialClient
  {
    public TutorialGameMode_Old GameMode;

    private ClientState _state;
    private MenuState _menuState;

    private List<LessonBase> _lessons;
    private LessonBase _activeLesson;

    private GuiManager _gui;
    private MenuManager _menu;

    public TutorialClient(TutorialGameMode_Old gameMode)
    {
      GameMode = gameMode;

      // Init must run before the frame hook is registered, because FirstUpdate uses the menu that
      // Init_Gui creates.
      Init();

      // Show menu on first update.
      BattleEvent.BattleFrameStarted(FirstUpdate, true);
    }

    public void Destroy()
    {
      _gui.Destroy();
    }


    public GuiManager Gui
    {
      get { return _gui; }
      private set { _gui = value; }
    }

    public ClientState State
    {
      get { return _state; }
    }

    public void End()
    {
      BelroTo.End(false);
    }

    public List<LessonBase> Lessons
    {
      get { return _lessons; }
    }

    public void StartLessons()
    {
      // First needs at least one lesson; Init_Lessons always supplies two.
      StartLessonSession(_lessons.First(), true);
    }

    public void StartLesson(LessonBase lesson)
    {
      StartLessonSession(lesson, false);
    }

    private void Init()
    {
      Init_Logic();
      Init_Lessons();
      Init_Gui();
    }

    private void Init_Logic()
    {

    }

    private void Init_Lessons()
    {
      _lessons = new List<LessonBase>
        {
          {new Test1Lesson(this)},
          {new Test2Lesson(this)}
        };
      foreach (LessonBase lesson in _lessons)
      {
        // Each lesson is subscribed once, so the lesson that ends is passed to ActiveLessonEnded.
        lesson.Ended += ActiveLessonEnded;
      }
    }

    private void Init_Gui()
    {
      _gui = My.Gamemode.NewGui;
      _menu = new MenuManager(this);
      _menu.Closing += CloseMenu;
    }

    /// <summary>
    /// forceLesson opens the lesson menu whatever the state is.
    /// </summary>
    private void ShowMenu(bool forceLesson = false)
    {
      _gui.MouseEnabled = true;
      _menuState = MenuState.Active;

      if (forceLesson)
      {
        _menu.ShowLesson();
        return;
      }

      // We try to show in general the menu for the active game state.
      switch (_state)
      {
        case ClientState.SingleLesson:
          _menu.ShowLesson();
          break;
        case ClientState.Sparring:
          _menu.ShowSparring();
          break;
        default:
          _menu.ShowMain();
          break;
      }
    }

    private void CloseMenu()
    {
      // With no session running, the menu stays Active and input is left as it is.
      if (_state == ClientState.Undefined)
      {
        // Menu should be hidden immediately.
        return;
      }

      _menuState = MenuState.Closing;

      _gui.MouseEnabled = false;
      InputHandler.InputLocked = false;
      PlayerControl.EnableControl = true;
      World.TimeScale = 1;
    }

    private void HideMenu()
    {
      _gui.MouseEnabled = false;
      _menuState = MenuState.Inactive;
      InputHandler.InputLocked = false;
      PlayerControl.EnableControl = true;
      PlayerControl.EnableAttacks = true;
      World.TimeScale = 1;

      _menu.Hide();
    }
    
    /// <summary>
    /// Swaps itself out for Update after showing the menu, so the menu opens only on the first
    /// frame.
    /// </summary>
    private void FirstUpdate(float time)
    {
      ShowMenu();

      // Show menu screen only this time.
      BattleEvent.BattleFrameStarted(FirstUpdate, false);

      BattleEvent.BattleFrameStarted(Update, true);
    }

    private void Update(float time)
    {
      // Escape is checked only while the menu is inactive; while it is active or closing, lessons
      // are not updated.
      if (_menuState == MenuState.Inactive)
      {
        // Open menu.
        if (InputHandler.KeyClicked(KeyCode.Escape))
        {
          ShowMenu();
          return;
        }

        // Lesson logic.
        if (_state == ClientState.AllLessons || _state == ClientState.SingleLesson)
        {
          _activeLesson.Update(time);
        }
      }
      else if(_menuState == MenuState.Closing)
      {
        // A Closing state lasts until the next frame, when the menu is hidden and marked Inactive.
        HideMenu();
      }
    }

    private void EndActiveSession()
    {
      if (_state == ClientState.AllLessons || _state == ClientState.SingleLesson)
      {
        _activeLesson.Abort();
        _activeLesson = null;
        _state = ClientState.Undefined;
      }
    }

    private void StartLessonSession(LessonBase lesson, bool allMode)
    {
      // Aborts any running lesson before the new one takes over.
      EndActiveSession();
      _state = allMode ? ClientState.AllLessons : ClientState.SingleLesson;
      // This must come after _state is set, because CloseMenu does nothing while the state is
      // Undefined.
      CloseMenu();

      _activeLesson = lesson;
      _activeLesson.Start();
    }

    private void ActiveLessonEnded(object sender, LessonBase e)
    {
      if (_state == ClientState.AllLessons)
      {
        // For example, with lessons [Test1, Test2]: Test1 ending gives i = 1, so Test2 starts;
        // Test2 ending gives i = 2, which is not below 2, so the session ends.
        int i = _lessons.IndexOf(e) + 1;
        if (i < _lessons.Count)
        {
          _activeLesson = _lessons[i];
          _activeLesson.Start();
          return;
        }
      }

      bool wasSingleLesson = _state == ClientState.SingleLesson;
      _activeLesson = null;
      _state = ClientState.Undefined;

      // After a single lesson, the lesson menu is forced. After the full run, the Undefined state
      // makes ShowMenu fall through to the main menu.
      ShowMenu(wasSingleLesson);
    }
  }
}
