/*
 * Computes which hex cells can be seen from a position. GetTile must be assigned before use; when
 * it returns null for the origin the set is empty, and a null further along a line ends that line.
 * Lines run from the origin to each hex on a ring whose radius grows with the origin's altitude.
 * Each line is walked cell by cell, and the cell's altitude relative to the origin, together with
 * forest, decides whether the cell is added and whether the walk continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Common.Master.Epic;

namespace BelroTo.Common.Common.Helpers
{
    public static class VisibilityHelper
    {
        public static Func<CubeCoordinates, ITile> GetTile;
        
        /// <summary>
        /// HeightDiff sets the thresholds for higher and lower cells; HeightBonusMeters turns
        /// origin altitude into extra range and sets the drop needed beyond maxVisibility.
        /// </summary>
        const int HeightDiff = 20;
        const int HeightBonusMeters = 80;

        public static HashSet<CubeCoordinates> GetVisiblePoints(CubeCoordinates position, int maxVisibility)
        {
            HashSet<CubeCoordinates> visiblePoints = new HashSet<CubeCoordinates>();

            ITile positionTile = GetTile(position);

            if (positionTile == null)
                return visiblePoints;

            visiblePoints.Add(position);

            // Example: maxVisibility 5 and origin Alt 200 give 200 / 80 = 2 by integer division,
            // so range 7; a negative altitude shrinks the range.
            int range = maxVisibility + (positionTile.Alt / HeightBonusMeters);

            foreach (CubeCoordinates ringHex in position.Ring(range))
            {
                var distance = 0;
                // Skip(1) drops the line's first element, and distance counts steps along the line
                // starting at 1.
                foreach (CubeCoordinates cubeCoordinates in position.Linedraw(ringHex).Skip(1))
                {
                    distance += 1;

                    ITile tile = GetTile(cubeCoordinates);

                    if (tile == null)
                        break;

                    TileTerrainType terrain = tile.TerrainType;
                    int alt = tile.Alt - positionTile.Alt;

                    // Beyond maxVisibility a cell is only considered while it is at least 80 per
                    // extra step below the origin. Example: maxVisibility 5 at distance 7 needs
                    // alt of -160 or lower, otherwise the line stops.
                    if (distance > maxVisibility && alt > -HeightBonusMeters * (distance - maxVisibility))
                        break;

                    // в низине, без высоких препятствий видно далеко
                    if (alt < -HeightDiff * 2)
                    {
                        // A lower forest cell is left out but does not end the line either, so
                        // cells behind it can still be seen.
                        if (terrain != TileTerrainType.Forest)
                            visiblePoints.Add(cubeCoordinates);

                        continue;
                    }

                    // A cell more than 20 higher blocks everything behind it; it is itself added
                    // unless it is forest further than one step away.
                    if (alt > HeightDiff)
                    {
                        // на высоком холме в лесу видно только в лес, за ним не видно
                        if (terrain == TileTerrainType.Forest && distance > 1)
                            break;

                        visiblePoints.Add(cubeCoordinates);
                        break;
                    }

                    // на ровном месте 
                    if (terrain == TileTerrainType.Forest)
                    {
                        // лес видно максимум в радиусе 2
                        if (distance > 2)
                            break;

                        visiblePoints.Add(cubeCoordinates);
                        break;
                    }

                    // Reached for non-forest cells from 40 below up to 20 above the origin; they
                    // are added and the line goes on.
                    visiblePoints.Add(cubeCoordinates);
                }
            }

            return visiblePoints;
        }
    }
}
