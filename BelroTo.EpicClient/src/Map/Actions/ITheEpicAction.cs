using BelroTo.Common.HexagonMap;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Actions
{
    /// <summary>
    ///     Represents a The Epic action.
    /// </summary>
    internal interface ITheEpicAction
    {
        /// <summary>
        ///     Gets or sets the type of the action, e.g. move, cleave action ...
        /// </summary>
        EpicActions.ActionType ActionType { get; set; }

        /// <summary>
        ///     Destroys the current action.
        /// </summary>
        void Destroy();

        /// <summary>
        ///     Left mouse click action.
        /// </summary>
        /// <param name="hex">The clicked hex.</param>
        void MouseClickedLeftAction(MapGridHex hex);
        /// <summary>
        ///     Right mouse click action.
        /// </summary>
        /// <param name="hex">The clicked hex.</param>
        void MouseClickedRightAction(MapGridHex hex);
        /// <summary>
        ///     The action to be taken when hovering over a certain hex
        /// </summary>
        /// <param name="hex">The hex hovered upon</param>
        void MouseHoverHex(MapGridHex hex);
    }
}
