/*
 * Describes the hex currently under the cursor, read from the tile selection in the shared actions
 * state: its coordinates, terrain, altitude and movement cost. Every value is read through
 * HoveredHex with null-conditional access, so with no hovered hex all four rows still appear but
 * their values are blank or partial. The content is built once per Recreate call, so it reflects
 * the hex hovered at that moment rather than following the cursor.
 */
using BelroTo.Common.Common.Helpers;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Panel = BelroTo.Sdk.Gui.Panel;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GUI.Actions
{
    class GuiTileInfo : Panel, ITheEpicElement
    {
        private EpicActions _actions => TheEpic.Self.Actions;

        public GuiTileInfo()
        {
            Dock = DockStyle.Fill;
            Anchor = AnchorStyle.All;
            Recreate();
        }

        private Control CreateContent()
        {
            var list = new TheEpicLines();

            // With no hovered hex both coordinates interpolate as empty, leaving just ":".
            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f, new TheEpicLabel("Coordinates", true){TooltipContent = $"The X/Y Coordinates of this tile, useful when planning strategies in wars"},
                new TheEpicLabel($"{_actions.TileSelection.HoveredHex?.EpicCoords.X}:{_actions.TileSelection.HoveredHex?.EpicCoords.Y}", false)));

            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                new TheEpicLabel("Terrain", true){TooltipContent = "Each tile is either a field, a forest, a mountain or a hill, with different affects on movement speed and visibility"},
                new TheEpicLabel(_actions.TileSelection.HoveredHex?.Tile.TerrainType.ToString(), false)));

            // With no hovered hex this shows only "m".
            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                new TheEpicLabel("Altitude", true) { TooltipContent = $"The altitude affects visibility of your troops" },
                new TheEpicLabel($"{_actions.TileSelection.HoveredHex?.Tile.Alt}m", false)));

            var hex = _actions.TileSelection.HoveredHex;
            // The movement cost comes from EpicHelper.SpeedPointsToPass for the terrain type, and
            // it stays null when nothing is hovered.
            int? movement = hex == null ? (int?)null : EpicHelper.SpeedPointsToPass(hex.Tile.TerrainType);
            // A negative cost marks the terrain as impassable. A null cost compares false under
            // the lifted "<" and concatenates with "" to an empty string, so with no hover the
            // value is blank rather than "Impassable".
            string movementText = movement < 0 ? "Impassable" : movement + "";
            list.Children.Add(TheEpicGuiLine.GetLine2Elements(0.5f, 0.5f,
                new TheEpicLabel("Movement Cost", true){TooltipContent = "The cost for an army to enter this tile. Peasants move at a cost of 10, no matter the terrain. "},
                new TheEpicLabel(movementText, false)));

            list.AutoSize(false);
            return list;
        }

        protected override void OnKeyDown(KeyCode key)
        {
            base.OnKeyDown(key);
        }

        public void Recreate()
        {
            Destroy();
            Children.Clear();
            var content = CreateContent();
            Children.Add(content);
            AutoSize(false);
        }

        public void Destroy()
        {
            foreach (var child in Children)
            {
                foreach (var tChild in child.Children)
                {
                }
            }
        }
    }
}
