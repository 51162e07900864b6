/*
 * Terrain rules for the hex map, written as extension methods on TileTerrainType: walkability,
 * movement cost, a view value and a height value. Each is a switch over the same five terrain
 * kinds, and any value outside them throws ArgumentOutOfRangeException. Water and Mountain are the
 * kinds Walkable rejects, and SpeedPointsToPass returns -1 for both, so a cost should be used only
 * after Walkable returns true.
 */
using System;
using BelroTo.Common.Master.Dto.EpicNew;

namespace BelroTo.Common.Common.Helpers
{
    public static class EpicHelper
    {
        /// <summary>
        /// Walkable works by exclusion, so an enum value with no case below still counts as
        /// walkable here while the switches throw for it.
        /// </summary>
        public static bool Walkable(this TileTerrainType tile) => tile != TileTerrainType.Water && tile != TileTerrainType.Mountain;

        /// <summary>
        /// Field is the cheapest at 10; Forest costs 18 and Hill 30, three times a field.
        /// </summary>
        public static int SpeedPointsToPass(this TileTerrainType tile)
        {
            switch (tile)
            {
                case TileTerrainType.Field:
                    return 10;
                case TileTerrainType.Forest:
                    return 18;
                case TileTerrainType.Water:
                    return -1;
                case TileTerrainType.Mountain:
                    return -1;
                case TileTerrainType.Hill:
                    return 30;
                default:
                    throw new ArgumentOutOfRangeException("tile", tile, null);
            }
        }

        /// <summary>
        /// Forest is the only negative value, -2, and Mountain's 9999 is far above every other
        /// kind.
        /// </summary>
        public static int TerrainFov(this TileTerrainType tile)
        {
            switch (tile)
            {
                case TileTerrainType.Field:
                    return 10;
                case TileTerrainType.Forest:
                    return -2;
                case TileTerrainType.Water:
                    return 10;
                case TileTerrainType.Mountain:
                    return 9999;
                case TileTerrainType.Hill:
                    return 5;
                default:
                    throw new ArgumentOutOfRangeException("tile", tile, null);
            }
        }

        /// <summary>
        /// Forest sits at 5 and Hill at 10, while Field and Water share 0.
        /// </summary>
        public static int TerrainHeight(this TileTerrainType tile)
        {
            switch (tile)
            {
                case TileTerrainType.Field:
                    return 0;
                case TileTerrainType.Forest:
                    return 5;
                case TileTerrainType.Water:
                    return 0;
                case TileTerrainType.Mountain:
                    return 9999;
                case TileTerrainType.Hill:
                    return 10;
                default:
                    throw new ArgumentOutOfRangeException("tile", tile, null);
            }
        }
    }
}
