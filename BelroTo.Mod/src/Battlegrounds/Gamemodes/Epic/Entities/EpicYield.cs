/*
 * EpicYield places a yield, with a type and quality, on the grid with GridId 5.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities
{
    internal class EpicYield : IGridType
    {
        public const int GridId = 5;
        public long Id { get; set; }
        public YieldType Type { get; set; }
        public GridTransform Position { get; set; }
        public byte Quality { get; set; }
        /// <summary>
        /// This is recomputed from Position on every read, so it follows any change to the grid
        /// transform.
        /// </summary>
        public Transform Transform => Position.GetGlobalTransform();
    }
}
