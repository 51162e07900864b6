/*
 * Lists the player's named waypoints, shows the selected one's name, and offers edit, remove and
 * create actions. `InitialFill` sets an optional prop and calls `Update`. `Update` rebuilds the
 * list buttons, the `_buttons` map and the bottom row of create buttons. Create and edit both hide
 * this panel and hand a waypoint to the edit dialog, which saves it and reopens this panel. Remove
 * changes the local list and the server directly and then redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    internal class EpicWaypointsManagementPanel : GuiPanel
    {
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        public const string Name = "WaypointsManagement";

        /// <summary>
        /// Maps each listed waypoint to its button and is rebuilt on every `Update`. Selection code
        /// looks buttons up here, so the selected waypoint must be one of the listed ones.
        /// </summary>
        private readonly Dictionary<EpicWaypoint, GuiButton> _buttons = new Dictionary<EpicWaypoint, GuiButton>();
        private GuiHBoxLayout _buttonsLayout;
        private GuiButton _editButton;
        private GuiLabel _nameLabel;
        private GuiButton _removeButton;
        /// <summary>
        /// When set, the bottom row also offers creating a waypoint tied to this prop.
        /// </summary>
        private PropGridCellObject _selectedProp;
        private EpicWaypoint _selectedWaypoint;
        private GuiVBoxLayout _waypointDetailsLayout;
        private GuiVBoxLayout _waypointsList;
        private GuiScrollablePanel _waypointsPanel;

        public EpicWaypointsManagementPanel()
        {
            CreateElement();
        }

        /// <summary>
        /// Clears the selection; a null `prop` leaves only the place-based create button.
        /// </summary>
        public void InitialFill(PropGridCellObject prop)
        {
            _selectedWaypoint = null;
            _selectedProp = prop;
            Update();
        }

        public void Update()
        {
            _waypointsList.Clear();
            _buttons.Clear();
            _buttonsLayout.Clear();
            // Anonymous waypoints are skipped, so they never get a button or a map entry.
            foreach (EpicWaypoint waypoint in EpicClientController.Self.MyPlayer.Waypoints.Where(waypoint => !waypoint.IsAnonymous))
            {
                _waypointsList.AddChild(CreateWaypointEntry(waypoint));
            }
            // The dictionary indexer throws for a missing key. The selected waypoint therefore has
            // to still be listed here, which is why `RemoveWaypoint` clears the selection before
            // calling `Update`.
            if (_selectedWaypoint != null)
            {
                _buttons[_selectedWaypoint].Selected = true;
                _nameLabel.Text = _selectedWaypoint.Name;
            }
            if (_selectedProp != null)
            {
                _buttonsLayout.AddChild(CreateButton("Create for this prop", CreateForProp));
            }
            _buttonsLayout.AddChild(CreateButton("Create for this place", CreateInCurrentPoint));
            _buttonsLayout.AddChild(CreateButton("Close", Close));
        }

        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            var vLayout = new GuiVBoxLayout();
            vLayout.AddChild(new PanelHeader(Close, 60, 7, "Waypoints"));
            vLayout.AddSeparator(0.5f);
            var hLayout = new GuiHBoxLayout();
            _waypointsPanel = new GuiScrollablePanel {MinSize = new GuiSize(25, 40), MaxSize = new GuiSize(25, 40)};
            _waypointsList = new GuiVBoxLayout();
            _waypointsPanel.Layout = _waypointsList;
            hLayout.AddChild(_waypointsPanel);
            hLayout.AddSeparator(0.5f);
            _waypointDetailsLayout = new GuiVBoxLayout();
            _waypointDetailsLayout.AddChild(CreateLabel("Name:"));
            _nameLabel = CreateLabel("");
            _waypointDetailsLayout.AddChild(_nameLabel);
            _waypointDetailsLayout.AddSeparator(0.5f);
            _editButton = CreateButton("Edit", EditWaypoint);
            _waypointDetailsLayout.AddChild(_editButton);
            _removeButton = CreateButton("Remove", RemoveWaypoint);
            _waypointDetailsLayout.AddChild(_removeButton);
            hLayout.AddChild(_waypointDetailsLayout);
            vLayout.AddChild(hLayout);
            vLayout.AddSeparator(0.5f);
            _buttonsLayout = new GuiHBoxLayout();
            // `Update` clears and refills this row, so it reflects a `_selectedProp` set later by
            // `InitialFill`.
            if (_selectedProp != null)
            {
                _buttonsLayout.AddChild(CreateButton("Create for this prop", CreateForProp));
            }
            _buttonsLayout.AddChild(CreateButton("Create for this place", CreateInCurrentPoint));
            _buttonsLayout.AddChild(CreateButton("Close", Close));
            vLayout.AddChild(_buttonsLayout);
            Layout = vLayout;
        }

        private GuiButton CreateButton(string text, Action action)
        {
            var button = new GuiButton(text, action) {Size = new GuiSize(20, 5), TextSize = 1.5f};
            GuiDefaultStyle.ApplyDefaultStyleToButton(button);
            return button;
        }

        private GuiLabel CreateLabel(string text)
        {
            return new GuiLabel {Size = new GuiSize(20, 5), TextSize = 1.5f, Text = text};
        }

        /// <summary>
        /// Closes this panel before opening the edit dialog in create mode. The new id is one above
        /// the largest id in the whole list, anonymous waypoints included, or 0 if the list is
        /// empty; for example ids 0 and 3 give 4. The position comes from the camera, and the prop
        /// id and type come from `_selectedProp`.
        /// </summary>
        private void CreateForProp()
        {
            Close();
            var waypoint = new EpicWaypoint
            {
                Id = EpicClientController.Self.MyPlayer.Waypoints.Count == 0 ? 0 : EpicClientController.Self.MyPlayer.Waypoints.Max(epicWaypoint => epicWaypoint.Id) + 1,
                Position = Camera.ViewerPosition.Translation,
                PropId = PropObjectMapper.GridTileId(_selectedProp),
                PropType = _selectedProp.PropType,
                Name = "Name"
            };
            ((EpicWaypointEditPanel) GuiManager.GetControl(EpicWaypointEditPanel.Name)).InitialFill(waypoint, false);
            GuiManager.ShowControl(EpicWaypointEditPanel.Name, true);
        }

        /// <summary>
        /// Same as `CreateForProp` but with no prop fields set, so the waypoint is tied only to the
        /// camera position.
        /// </summary>
        private void CreateInCurrentPoint()
        {
            Close();
            var waypoint = new EpicWaypoint
            {
                Id = EpicClientController.Self.MyPlayer.Waypoints.Count == 0 ? 0 : EpicClientController.Self.MyPlayer.Waypoints.Max(epicWaypoint => epicWaypoint.Id) + 1,
                Position = Camera.ViewerPosition.Translation,
                Name = "Name"
            };
            ((EpicWaypointEditPanel) GuiManager.GetControl(EpicWaypointEditPanel.Name)).InitialFill(waypoint, false);
            GuiManager.ShowControl(EpicWaypointEditPanel.Name, true);
        }

        /// <summary>
        /// Unhighlights the previous button before highlighting the new one. Passing null shows
        /// "Nothing selected" in the name label.
        /// </summary>
        private void SelectWaypoint(EpicWaypoint waypoint)
        {
            if (_selectedWaypoint != null)
            {
                _buttons[_selectedWaypoint].Selected = false;
            }
            _selectedWaypoint = waypoint;
            if (waypoint != null)
            {
                _buttons[waypoint].Selected = true;
                _nameLabel.Text = waypoint.Name;
            }
            else
            {
                _nameLabel.Text = "Nothing selected";
            }
        }

        private GuiButton CreateWaypointEntry(EpicWaypoint waypoint)
        {
            // Each button captures its own waypoint, so a click selects that entry.
            var button = new GuiButton(waypoint.Name, () => { SelectWaypoint(waypoint); })
            {
                Size = new GuiSize(20, 5), TextSize = 1.5f
            };
            GuiDefaultStyle.ApplyDefaultStyleToButton(button);
            _buttons.Add(waypoint, button);
            return button;
        }

        /// <summary>
        /// Passes the same instance that is in the player's list with `editMode` true, so the
        /// dialog renames it in place and does not add it again.
        /// </summary>
        private void EditWaypoint()
        {
            if (_selectedWaypoint == null)
            {
                return;
            }
            Close();
            ((EpicWaypointEditPanel) GuiManager.GetControl("WaypointEdit")).InitialFill(_selectedWaypoint, true);
            GuiManager.ShowControl("WaypointEdit", true);
        }

        private void RemoveWaypoint()
        {
            if (_selectedWaypoint == null)
            {
                return;
            }
            // Removed locally first, then the server is told by id.
            EpicClientController.Self.MyPlayer.Waypoints.Remove(_selectedWaypoint);
            EpicNetworkWaypoints.RemoveWaypoint.SendToServer(_selectedWaypoint.Id);
            _selectedWaypoint = null;
            Update();
        }

        /// <summary>
        /// Only hides the panel; the selection and prop stay until the next `InitialFill`.
        /// </summary>
        public override void Close()
        {
            GuiManager.HideControl(Name);
        }
    }
}
