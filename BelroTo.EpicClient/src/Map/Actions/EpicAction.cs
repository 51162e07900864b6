/*
 * Abstract base for map input modes: subclasses handle left click, right click and hover on a hex,
 * and reach the shared grid and action registry through TheEpic.Self.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Common.HexagonMap;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Actions
{
    internal abstract class EpicAction : ITheEpicAction
    {
        protected List<Entity> _guiEntities;

        public EpicActions.ActionType ActionType { get; set; }

        protected EpicGrid _grid => TheEpic.Self.Grid;
        protected EpicActions _actions => TheEpic.Self.Actions;

        public virtual void Destroy()
        {
            // Detaches each GUI entity from its scene, and skips this when the list was never
            // created.
            _guiEntities?.ForEach(x => x.Scene = null);
        }

        public abstract void MouseClickedLeftAction(MapGridHex hex);
        public abstract void MouseClickedRightAction(MapGridHex hex);
        public abstract void MouseHoverHex(MapGridHex hex);
    }
}
