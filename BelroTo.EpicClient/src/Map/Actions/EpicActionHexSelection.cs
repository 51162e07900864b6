/*
 * Default hex selection mode: left click selects the hex, hover marks it, and right click clears
 * the selection and installs a fresh plain selection mode as the active action.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Common.HexagonMap;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Tiles;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Actions
{
    internal class EpicActionHexSelection : EpicAction
    {
        public EpicActionHexSelection()
        {
        }

        public override void Destroy()
        {
            base.Destroy();
        }
        
        public override void MouseClickedLeftAction(MapGridHex hex)
        {
            SelectHex(hex);
        }

        protected void SelectHex(MapGridHex hex)
        {
            _actions?.TileSelection.SelectHex(hex);
        }
        
        public override void MouseClickedRightAction(MapGridHex hex)
        {
            // Null clears the current selection before the active action is replaced.
            _actions.TileSelection.SelectHex(null);
            // Any subclass mode, once right-clicked, reverts to this plain selection mode.
            _actions.ActiveAction = new EpicActionHexSelection();
        }

        public override void MouseHoverHex(MapGridHex hex)
        {
            _actions.TileSelection.HoverHex(hex);
        }
    }
}
