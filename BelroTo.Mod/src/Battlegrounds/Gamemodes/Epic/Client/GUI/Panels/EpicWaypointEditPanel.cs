/*
 * Small dialog for naming one waypoint and saving it. The management panel calls `InitialFill`
 * with a waypoint and an edit flag and then shows this panel. `Save` writes the typed name into
 * the waypoint and sends it to the server. For a new waypoint it also adds it to the player's
 * list. It then refreshes the management panel and returns to it through `Close`.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    internal class EpicWaypointEditPanel : GuiPanel
    {
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        public const string Name = "WaypointEdit";
        private bool _editMode;
        private PanelHeader _header;

        private GuiTextBox _nameTextBox;
        private EpicWaypoint _waypoint;

        public EpicWaypointEditPanel()
        {
            CreateElement();
        }

        /// <summary>
        /// Must be called before the panel is shown, because `Save` writes to `_waypoint`.
        /// `editMode` is true when the waypoint is already in the player's list.
        /// </summary>
        public void InitialFill(EpicWaypoint waypoint, bool editMode)
        {
            _editMode = editMode;
            _nameTextBox.Value = waypoint.Name;
            _waypoint = waypoint;
        }

        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            _header = new PanelHeader(Close, 40, 8);
            var vLayout = new GuiVBoxLayout();
            vLayout.AddChild(_header);
            vLayout.AddSeparator(0.5f);
            vLayout.AddChild(new GuiLabel {Size = new GuiSize(30, 5), TextSize = 2, Text = "Waypoint name:"});
            _nameTextBox = new GuiTextBox("Waypoint name") {Size = new GuiSize(30, 5), TextSize = 2};
            vLayout.AddChild(_nameTextBox);
            vLayout.AddSeparator(0.5f);
            var hLayout = new GuiHBoxLayout();
            hLayout.AddChild(GuiDefaultStyle.CreateButton("Save", Save, 12, 5, 1.1f));
            hLayout.AddChild(GuiDefaultStyle.CreateButton("Close", Close, 12, 5, 1.1f));
            vLayout.AddChild(hLayout);
            Layout = vLayout;
        }

        private void Save()
        {
            _waypoint.Name = _nameTextBox.Value;
            EpicNetworkWaypoints.SaveWaypoint.SendToServer(_waypoint);
            // An edited waypoint is already in the list, so only a new one is added; this prevents
            // a duplicate entry.
            if (!_editMode)
            {
                EpicClientController.Self.MyPlayer.Waypoints.Add(_waypoint);
            }
            ((EpicWaypointsManagementPanel) GuiManager.GetControl("WaypointsManagement")).Update();
            Close();
        }

        /// <summary>
        /// Every path out of this dialog (Save, the Close button, the header) reopens the
        /// management panel.
        /// </summary>
        public override void Close()
        {
            GuiManager.HideControl(Name);
            GuiManager.ShowControl("WaypointsManagement", true);
        }
    }
}
