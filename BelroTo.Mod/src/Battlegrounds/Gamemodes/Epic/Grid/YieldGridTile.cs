/*
 * Yield tile whose Yields list backs Elements for the base grid's radius queries; both
 * constructors create the list, so a new tile starts empty rather than null.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    class YieldGridTile : AbstractGridTile<EpicYield, YieldGrid, YieldGridTile>
    {
        public List<EpicYield> Yields;
        public override IEnumerable<EpicYield> Elements => Yields;

        public YieldGridTile() : base()
        {
            Yields = new List<EpicYield>();
        }

        public YieldGridTile(GridCoordinate coordinate, YieldGrid grid, Vector3? tilecenter = null) : base(coordinate, grid, tilecenter)
        {
            Yields = new List<EpicYield>();
        }
    }
}
