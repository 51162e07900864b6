/*
 * Shows one settlement's name and army size, with buttons to march its garrison out or close. The
 * labels copy their text when they are built, so InitialFill stores the settlement and then
 * rebuilds the whole layout. MoveOut closes the global-map panels, posts a garrison-out request
 * for the settlement's id to the master server, and then asks for a fresh map state.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.GlobalMap
{
    internal class GlobalMapSettlementManagementPanel : GuiPanel
    {
        public const string Name = "SettlementPanel";
        /// <summary>
        /// Army size shown in the label and checked by MoveOut; 0 stands for no army.
        /// </summary>
        private int _armySize;

        private GlobalMapSettlementDto _settlement;
        private string _settlementName = "";

        public GlobalMapSettlementManagementPanel()
        {
            // The first build uses an empty name and army 0, so the panel has a layout before
            // InitialFill supplies real data.
            CreateElement();
        }

        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            var mainLayout = new GuiVBoxLayout();

            mainLayout.AddChild(new PanelHeader(Close, 40, 8, "Create settlement"));
            mainLayout.AddSeparator(0.5f);

            // The label copies the field's value now; a later change to _settlementName only shows
            // after CreateElement runs again.
            var nameLabel = new GuiLabel {Size = new GuiSize(15.0f, 5.0f), Text = _settlementName, TextSize = 1.5f};
            mainLayout.AddChild(nameLabel);

            var armyLabel = new GuiLabel
            {
                Size = new GuiSize(15.0f, 5.0f),
                Text = $"Army: {_armySize}",
                TextSize = 1.5f
            };
            mainLayout.AddChild(armyLabel);

            var buttonsLayout = new GuiHBoxLayout();
            buttonsLayout.AddChild(GuiDefaultStyle.CreateButton("MoveOut", MoveOut));
            buttonsLayout.AddChild(GuiDefaultStyle.CreateButton("Close", Close));
            mainLayout.AddChild(buttonsLayout);

            Layout = mainLayout;
        }

        public override void Close()
        {
            // Every global-map panel is closed, not just this one.
            EpicClientGameplay.Gameplay.GlobalMapClientGameplay.CloseGlobalMapPanels();
            // Resetting to 0 also drops the map selection.
            EpicClientGameplay.Gameplay.GlobalMapClientGameplay.LastSelectedEntityId = 0;
        }

        public void MoveOut()
        {
            // With army 0 nothing happens. This also keeps MoveOut from reading _settlement before
            // InitialFill has set it, because the army is still 0 then.
            if (_armySize == 0)
                return;

            Close();
            // The request is keyed only by the settlement id in the path.
            My.Gamemode.MasterServer.SerializeAndPost($"Api/GlobalMap/GarrisonOut/{_settlement.Id}");
            EpicClientGameplay.Gameplay.GlobalMapClientGameplay.UpdateMapState();
        }

        public void InitialFill(GlobalMapSettlementDto settlement)
        {
            _settlement = settlement;
            _settlementName = "Name: " + settlement.Name;
            // A settlement without a DeprecatedArmy counts as army 0, which disables MoveOut.
            _armySize = settlement.DeprecatedArmy?.Size ?? 0;

            // Rebuilds the labels so they show the values just stored.
            CreateElement();
        }
    }
}
