/*
 * Lets the player pick a spawn point and a unit, then confirm with Apply. UpdateData rebuilds the
 * spawn and unit button columns, and the selections kept in fields are highlighted again when the
 * same instances reappear. Clicking a button reads its Tag into the matching field. Picking a unit
 * also rebuilds the gear column. Apply raises Selected only for a chosen spawn point with either
 * spectator or a unit that has count left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.ConquestBattle.Client.Gui
{
  /// <summary>
  /// Unit is null when the player picked the spectator entry.
  /// </summary>
  internal class SpawnSelectedEventArgs
  {
    public SpawnSelectedEventArgs(AbstractConquestBattleSpawnpoint spawnPoint, ConquestBattleUnit unit)
    {
      SpawnPoint = spawnPoint;
      Unit = unit;
    }

    public AbstractConquestBattleSpawnpoint SpawnPoint { get; private set; }
    public ConquestBattleUnit Unit { get; private set; }
  }

  class SpawnScreen : ScreenBase
  {
    private FlowLayoutPanel _spawnPointList;
    private FlowLayoutPanel _unitList;
    private FlowLayoutPanel _gearList;
    private Button _buttonApply;
    private AbstractConquestBattleSpawnpoint _selectedSpawnPoint = null;
    private ConquestBattleUnit _selectedUnit = null;

    public event EventHandler<SpawnSelectedEventArgs> Selected = null;

    public void UpdateData(List<AbstractConquestBattleSpawnpoint> spawnPoints, List<ConquestBattleUnit> units)
    {
      UpdateData_SpawnPoints(spawnPoints);
      UpdateData_Units(units);
    }
   
    protected override void Init()
    {
      base.Init();
      Title = "Spawn";
      Description = "Select the unit you want to play with.";

      _buttonApply = new Button(DefaultAppearances.Button) { Text = "Apply", Size = new Size(100, 40), Margin = new Padding(10, 10, 0, 0), Dock = DockStyle.Left };
      _buttonApply.Click += ButtonApplyClick;
      Buttons.Children.Add(_buttonApply);

      _spawnPointList = new FlowLayoutPanel { BackColor = new Color(NamedColor.White, 64), Size = new Size(250, 100), Dock = DockStyle.Right, FlowDirection = FlowDirection.LeftToRight };

      // Both list columns dock to the right, with the gear column filling whatever width is left.
      _unitList = new FlowLayoutPanel { BackColor = new Color(NamedColor.White, 64), Size = new Size(250, 100), Dock = DockStyle.Right, Margin = new Padding(10, 0, 0, 0), FlowDirection = FlowDirection.LeftToRight };
      _gearList = new FlowLayoutPanel { BackColor = new Color(NamedColor.White, 64), Size = new Size(100, 100), Dock = DockStyle.Fill, Margin = new Padding(10, 0, 0, 0), FlowDirection = FlowDirection.LeftToRight };
      Content.Children.Add(_spawnPointList, _unitList, _gearList);
    }

    /// <summary>
    /// Buttons are recreated on every call, so handlers and Tags always refer to the current list.
    /// A stored selection stays set even if its object is absent from the new list.
    /// </summary>
    private void UpdateData_SpawnPoints(List<AbstractConquestBattleSpawnpoint> spawnPoints)
    {
      _spawnPointList.Children.Clear();

      if (spawnPoints == null)
      {
        return;
      }

      foreach (AbstractConquestBattleSpawnpoint i in spawnPoints)
      {
        Button b = new Button(DefaultAppearances.Button) { Text = i.GetDescription(), Size = new Size(250, 50), Margin = new Padding(0, 0, 0, 5), Tag = i };
        b.Click += SelectSpawnPoint;
        if (i == _selectedSpawnPoint)
        {
          b.Appearance = DefaultAppearances.ButtonSelected;
        }
        _spawnPointList.Children.Add(b);
      }
    }

    private void UpdateData_Units(List<ConquestBattleUnit> units)
    {
      _unitList.Children.Clear();

      if (units == null)
      {
        return;
      }
      
      foreach (ConquestBattleUnit u in units)
      {
        // A null entry becomes the Spectator button; any other entry shows its name and count, for
        // example Count 3 gives "<name>: 3".
        Button b = new Button(DefaultAppearances.Button) { Text = u == null ? "Spectator" : string.Format("{0}: {1}", u.Name, u.Count), Size = new Size(250, 50), Margin = new Padding(0, 0, 0, 5), Tag = u };
        b.Click += SelectUnit;
        if (u == _selectedUnit)
        {
          b.Appearance = DefaultAppearances.ButtonSelected;
        }
        _unitList.Children.Add(b);
      }
    }

    /// <summary>
    /// Shows the selected unit's gear parts as labels; picking spectator leaves the column empty.
    /// </summary>
    private void UpdateData_Gear()
    {
      _gearList.Children.Clear();

      if (_selectedUnit == null)
      {
        return;
      }

      foreach (AbstractItemPart p in _selectedUnit.Gear)
      {
        Label l = new Label(DefaultAppearances.ButtonSelected) { Text = p.ToString(), Size = new Size(250, 100), Margin = new Padding(0, 0, 0, 5) };
        _gearList.Children.Add(l);
      }
    }

    /// <summary>
    /// Walks every spawn button so that exactly the clicked one is highlighted and all others are
    /// reset.
    /// </summary>
    private void SelectSpawnPoint(Control sender)
    {
      foreach (Control c in _spawnPointList.Children)
      {
        if (c == sender)
        {
          // c is selected.
          AbstractConquestBattleSpawnpoint spawn = (AbstractConquestBattleSpawnpoint)c.Tag;
          _selectedSpawnPoint = spawn;
          c.Appearance = DefaultAppearances.ButtonSelected;
        }
        else
        {
          // is not selected.
          c.Appearance = DefaultAppearances.Button;
        }
      }
    }

    private void SelectUnit(Control sender)
    {
      foreach (Control c in _unitList.Children)
      {
        if (c == sender)
        {
          // c is selected.
          ConquestBattleUnit unit = c.Tag as ConquestBattleUnit;
          _selectedUnit = unit;
          c.Appearance = DefaultAppearances.ButtonSelected;
        }
        else
        {
          // is not selected.
          c.Appearance = DefaultAppearances.Button;
        }
      }

      UpdateData_Gear();
    }

    private void ButtonApplyClick(Control sender)
    {
      // Blocks Apply with no spawn point, or with a unit whose count is 0 or less. A null unit
      // (spectator) passes.
      if (_selectedSpawnPoint == null || (_selectedUnit != null && _selectedUnit.Count <= 0))
      {
        return;
      }

      if (Selected != null)
      {
        Selected(this, new SpawnSelectedEventArgs(_selectedSpawnPoint, _selectedUnit));
      }
    }
  }
}
