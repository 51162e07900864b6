/*
 * Marks a grid type as anything that exposes a Transform.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    internal interface IGridType
    {
        Transform Transform { get; }
    }
}
