/*
 * Runs the conquest battle in-game menu: a menu bar plus score, spawn and squad screens, all
 * created hidden in Init and switched by the bar's actions. Show turns the bar on, switches to a
 * screen, locks game input and enables the mouse. Hide reverses all of that and returns the
 * strategic map to spawned mode. _selectedScreen remembers the last tab, so Show() reopens it. A
 * spawn choice from the spawn screen is sent to the server, and it closes the menu once the battle
 * has started and a real unit was chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Mod.GameModes.ConquestBattle;
namespace BelroTo.Mod.GameModes.ConquestBattle.Client.Gui
{
  class MenuManager
  {
    private static ConquestBattleState State => global::BelroTo.Mod.BelroTo.ConquestBattle.State;

    private ConquestBattleClient _client;
    private GuiManager _gui;
    private bool _visible = false;
    private MenuBar _menuBar;
    

    private ScoreScreen _scoreScreen = null;
    private SpawnScreen _spawnScreen = null;
    private SquadScreen _squadScreen = null;

    /// <summary>
    /// Starts on Spawn, so the first Show() opens the spawn screen.
    /// </summary>
    private MenuAction _selectedScreen = MenuAction.Spawn;

    public MenuManager(ConquestBattleClient client)
    {
      _client = client;
      _gui = client.Gui;
      Init();
    }

    /// <summary>
    /// Setting it acts only on a real change. Show and Hide write _visible directly, so calling
    /// them bypasses this check and always rerun their steps.
    /// </summary>
    public bool Visible
    {
      get { return _visible; }
      set
      {
        if (_visible == value)
        {
          return;
        }

        _visible = value;

        if (_visible)
        {   
          Show();
        }
        else
        {
          Hide();
        }
      }
    }

    public void Show()
    {
      Show(_selectedScreen);
    }

    /// <summary>
    /// Any action without a screen, such as Close, reaches default: the screens are hidden, but the
    /// bar stays visible and _selectedScreen is unchanged.
    /// </summary>
    public void Show(MenuAction screen)
    {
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
        case MenuAction.Squad:
          SwitchToSquadScreen();
          break;
        case MenuAction.Map:
          SwitchToMapScreen();
          break;
        default:
          HideScreens();
          break;
      }

      InputHandler.InputLocked = true;
      _gui.MouseEnabled = true;
    }

    public void Hide()
    {
      _visible = false;
      _menuBar.Visible = false;

      HideScreens();

      InputHandler.InputLocked = false;
      _gui.MouseEnabled = false;
      _client.StrategicMap.SwitchToSpawnedMode();
    }

    /// <summary>
    /// Rebuilds the squad list only while the menu is open on the squad tab, so background
    /// refreshes never bring the screen into view.
    /// </summary>
    public void RefreshSquadScreen()
    {
      if (!Visible) { return; }

      if (_selectedScreen != MenuAction.Squad) { return; }

      SwitchToSquadScreen();
    }

    /// <summary>
    /// Assumes Init has created all three screens. The map tab has no panel here, so it is not
    /// listed.
    /// </summary>
    private void HideScreens()
    {
      _scoreScreen.Visible = false;
      _spawnScreen.Visible = false;
      _squadScreen.Visible = false;
    }

    private void SwitchToScoreScreen()
    {
      HideScreens();
      _scoreScreen.Visible = true;
      _selectedScreen = MenuAction.Score;
      _menuBar.Selected = MenuAction.Score;
    }

    private void SwitchToSpawnScreen()
    {
      HideScreens();
      _spawnScreen.Visible = true;
      _selectedScreen = MenuAction.Spawn;
      _menuBar.Selected = MenuAction.Spawn;

      // With no player team, both lists stay null, and SpawnScreen then clears its lists and adds
      // nothing.
      List<AbstractConquestBattleSpawnpoint> spawnPoints = null;
      List<ConquestBattleUnit> units = null;

      if (_client.PlayerTeam != null)
      {
        // Keeps the team's spawnpoints that can spawn now, plus the main spawnpoint even when it
        // reports no availability.
        spawnPoints = ConquestControllers.Spawnpoints.Spawnpoints.Where(e => e.Team == _client.PlayerTeam && (e.SpawningAvailable || e.SpawnPointType == ConquestBattleSpawnpointType.MainSpawnpointType)).ToList();
        units = _client.PlayerTeam.ConquestUnits;
      }

      _spawnScreen.UpdateData(spawnPoints, units);
    }

    private void SwitchToSquadScreen()
    {
      HideScreens();
      _squadScreen.Visible = true;
      _selectedScreen = MenuAction.Squad;
      _menuBar.Selected = MenuAction.Squad;

      // update data.

      List<ConquestSquad> squads = ConquestControllers.Squads.Squads;
      _squadScreen.UpdateData(_client.PlayerSquad, squads);
    }

    /// <summary>
    /// Hides every panel so the strategic map itself becomes the visible content.
    /// </summary>
    private void SwitchToMapScreen()
    {
      HideScreens();
      _selectedScreen = MenuAction.Map;
      _menuBar.Selected = MenuAction.Map;
      _client.StrategicMap.SwitchToMapMode();
    }

    private void Init()
    {
      _menuBar = new MenuBar();
      // The bar sits 25 units from the top; each screen below sits at 100 so it clears the bar.
      _menuBar.Position = _gui.CenterHorizontal(_menuBar, 25);
      _menuBar.Anchor = AnchorStyle.Top;
      _menuBar.Visible = false;
      _menuBar.Action += MenuBarAction;

      _scoreScreen = new ScoreScreen();
      _scoreScreen.Position = _gui.CenterHorizontal(_scoreScreen, 100);
      _scoreScreen.Anchor = AnchorStyle.Top;
      _scoreScreen.Visible = false;

      _spawnScreen = new SpawnScreen();
      _spawnScreen.Position = _gui.CenterHorizontal(_spawnScreen, 100);
      _spawnScreen.Anchor = AnchorStyle.Top;
      _spawnScreen.Visible = false;
      _spawnScreen.Selected += SpawnScreenSelected;
      

      _squadScreen = new SquadScreen();
      _squadScreen.Position = _gui.CenterHorizontal(_squadScreen, 100);
      _squadScreen.Anchor = AnchorStyle.Top;
      _squadScreen.Visible = false;

      _gui.Add(_menuBar, _scoreScreen, _spawnScreen, _squadScreen);
    }

    void MenuBarAction(object sender, MenuAction e)
    {
      switch (e)
      {
        case MenuAction.Score:
          SwitchToScoreScreen();
          break;
        case MenuAction.Spawn:
          SwitchToSpawnScreen();
          break;
        case MenuAction.Squad:
          SwitchToSquadScreen();
          break;
        case MenuAction.Map:
          SwitchToMapScreen();
          break;
        case MenuAction.Close:
          Hide();
          break;
      }
    }

    /// <summary>
    /// SpawnScreen raises this only with a spawn point set, so e.SpawnPoint.Id is available. A null
    /// unit stands for spectator and is sent as id 0.
    /// </summary>
    void SpawnScreenSelected(object sender, SpawnSelectedEventArgs e)
    {
      _client.SelectedUnit = e.Unit;
      _client.SelectedSpawnpoint = e.SpawnPoint;

      ConquestBattleNetworkPlayerSync.UnitSelectedMessage.SendToServer(e.Unit == null ? 0 : e.Unit.Id, e.SpawnPoint.Id, false);

      // Choosing spectator, or choosing before the battle starts, only records the choice and
      // leaves the menu open.
      if (State.BattleStatus.Equals(ConquestBattleStatus.Started) && e.Unit != null)
      {
        Hide();
        BelroTo.Game.GuiManager.ShowControl("respawnCountdown", false);
      }
    }
  }
}
