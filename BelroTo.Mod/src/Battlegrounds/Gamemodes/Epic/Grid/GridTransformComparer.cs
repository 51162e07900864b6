/*
 * Treats two transforms as equal when grid, tile, rotation and local origin all match within 0.1;
 * every other pair yields 1, so it answers only equal or not equal.
 */
using BelroTo.Sdk.Internals;
using System.Collections.Generic;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    class GridTransformComparer : Comparer<GridTransform>
    {
        public override int Compare(GridTransform x, GridTransform y)
        {
            if(x.GridId == y.GridId &&
                x.TileId == y.TileId &&
                MathHelper.QuaternionsEqual(x.Rotation, y.Rotation, 0.1f) &&
                MathHelper.VectorsEqual(x.LocalOrigin, y.LocalOrigin, 0.1f))
            {
                return 0;
            }
            return 1;
        }
    }
}
