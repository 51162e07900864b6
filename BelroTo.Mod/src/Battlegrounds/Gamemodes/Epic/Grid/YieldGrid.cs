/*
 * Grid of EpicYield objects that GridHelper.Initialize creates only on the server.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    class YieldGrid : AbstractGrid<EpicYield, YieldGrid, YieldGridTile>
    {

        protected override YieldGridTile CreateTile(GridCoordinate coordinate)
        {
            return new YieldGridTile(coordinate, this);
        }

        /// <summary>
        /// Queries the shared GridHelper.YieldGrid instance, so it returns nothing useful before
        /// server initialization.
        /// </summary>
        public static IEnumerable<EpicYield> GetYieldsInRadius(Vector3 pos, int radius, Func<EpicYield, bool> predicate)
        {
            return GridHelper.YieldGrid.GetElementsInRadius(pos, radius, predicate);
        }
    }
}
