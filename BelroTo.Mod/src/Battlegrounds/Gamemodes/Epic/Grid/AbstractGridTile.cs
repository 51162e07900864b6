/*
 * Defines a grid tile: its coordinate, its id and a center whose height is sampled from the
 * terrain, plus neighborhood queries that go back to the owning grid's GetTile. Tiles are 100
 * units wide, so their corners lie 50 units from the center on X and Y. GetNearbyTiles scans a
 * square or circle of tiles around this one, and GetTilesInExactRadius returns only the ring at a
 * given distance. Both skip coordinates outside the grid because GetTile returns null there.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.Engine;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    internal abstract class AbstractGridTile
    {
        public          GridCoordinate                                              Coordinate;
        /// <summary>
        /// Stays -1 until the grid assigns the tile's index in its Tiles list.
        /// </summary>
        public          short                                                       TileId = -1;
        public          Vector3                                                 TileCenter;
        public Vector3 MinCorner => TileCenter - 50f;
        public Vector3 MaxCorner => TileCenter + 50f;
        public IEnumerable<Vector3> Corners
        {
            get
            {
                float halfSize = 50f;
                float minX = TileCenter.X - halfSize;
                float maxX = TileCenter.X + halfSize;
                float minY = TileCenter.Y - halfSize;
                float maxY = TileCenter.Y + halfSize;
                // The corners keep the center's Z, in the order min/min, min/max, max/min,
                // max/max.
                yield return new Vector3(minX, minY, TileCenter.Z);
                yield return new Vector3(minX, maxY, TileCenter.Z);
                yield return new Vector3(maxX, minY, TileCenter.Z);
                yield return new Vector3(maxX, maxY, TileCenter.Z);
            }
        }
        public abstract AbstractGrid GetGrid();
    }

    internal abstract class AbstractGridTile<TGridType, TGrid, TGridTile> : AbstractGridTile where TGridType : IGridType where TGrid : AbstractGrid<TGridType, TGrid, TGridTile>
        where TGridTile : AbstractGridTile<TGridType, TGrid, TGridTile>
    {
        public TGrid Grid;
        public AbstractGridTile() { }
        /// <summary>
        /// Without an explicit center the terrain is sampled here, so building a grid queries
        /// ground height at several points for each tile.
        /// </summary>
        public AbstractGridTile(GridCoordinate coordinate, TGrid grid, Vector3? tilecenter = null)
        {
            this.Coordinate = coordinate;
            this.Grid = grid;
            if (!tilecenter.HasValue)
            {
                TileCenter = FindTileCenterPos(coordinate, 100f);
                return;
            }
            TileCenter = tilecenter.Value;
        }
        public override AbstractGrid GetGrid() => Grid;

        public abstract IEnumerable<TGridType> Elements { get; }

        /// <summary>
        /// Yields the tiles of a (2 * radius + 1) square, by x then y, including this tile. With
        /// circle set, only tiles with dx² + dy² &lt;= radius² remain, so radius 1 gives 9 tiles as
        /// a square and 5 as a circle.
        /// </summary>
        public IEnumerable<TGridTile> GetNearbyTiles(int radius = 1, bool circle = false)
        {
            for (int x = Coordinate.X - radius; x <= Coordinate.X + radius; ++x)
            {
                for (int y = Coordinate.Y - radius; y <= Coordinate.Y + radius; ++y)
                {
                    int distX = System.Math.Abs(x - Coordinate.X);
                    int distY = System.Math.Abs(y - Coordinate.Y);

                    if (circle && !(distX * distX + distY * distY <= radius * radius))
                        continue;

                    TGridTile tile = Grid.GetTile(x, y);
                    if (tile != null)
                    {
                        yield return tile;
                    }
                }
            }
        }
        public IEnumerable<Player> GetPlayersInTileRadius(int radius, bool circle = false)
        {
            return GetNearbyTiles(radius, circle).SelectMany(tile => GridHelper.GetActiveCharacters(tile).Select(character => character.Player.EnginePlayer));
        }

        public IEnumerable<TGridTile> GetTilesInExactRadius(int radius)
        {
            // Yields the square ring at Chebyshev distance radius: the four corners first, then
            // the edge tiles between them. Radius 0 yields only this tile, radius 1 yields 8 tiles
            // and radius 2 yields 16.
            TGridTile head = Grid.GetTile(Coordinate.X - radius, Coordinate.Y - radius);
            if (head != null) yield return head;
            // Skipped at radius 0, where all four corners are the head tile.
            if (radius > 0)
            {
                TGridTile tmpTile = Grid.GetTile(Coordinate.X + radius, Coordinate.Y + radius);
                if (tmpTile != null) yield return tmpTile;
                tmpTile = Grid.GetTile(Coordinate.X + radius, Coordinate.Y - radius);
                if (tmpTile != null) yield return tmpTile;
                tmpTile = Grid.GetTile(Coordinate.X - radius, Coordinate.Y + radius);
                if (tmpTile != null) yield return tmpTile;
            }
            // i runs from 1 - radius to radius - 1, which covers each edge without its corners.
            for (int i = 1 - radius; i < radius; i++)
            {
                TGridTile tmpTile = Grid.GetTile(Coordinate.X + radius, Coordinate.Y + i);
                if (tmpTile != null) yield return tmpTile;
                tmpTile = Grid.GetTile(Coordinate.X - radius, Coordinate.Y + i);
                if (tmpTile != null) yield return tmpTile;
                tmpTile = Grid.GetTile(Coordinate.X + i, Coordinate.Y + radius);
                if (tmpTile != null) yield return tmpTile;
                tmpTile = Grid.GetTile(Coordinate.X + i, Coordinate.Y - radius);
                if (tmpTile != null) yield return tmpTile;
            }
        }

        protected Vector3 FindTileCenterPos(GridCoordinate tile, float tileSize)
        {
            // The start position is the tile's center on X and Y; for example, tile (3, -2) at
            // size 100 gives (350, -150).
            Transform transform = new Transform(new Vector3(tile.X * tileSize + tileSize / 2f, tile.Y * tileSize + tileSize / 2f, 0.0f));
            List<Vector3> samplePoints =
                new List<Vector3>()
                {
                    transform.Translation,
                    transform.Translation + (transform.Forward * tileSize * 0.5f) + (transform.Right * tileSize * 0.5f),
                    transform.Translation - (transform.Forward * tileSize * 0.5f) + (transform.Right * tileSize * 0.5f),
                    transform.Translation + (transform.Forward * tileSize * 0.5f) - (transform.Right * tileSize * 0.5f),
                    transform.Translation - (transform.Forward * tileSize * 0.5f) - (transform.Right * tileSize * 0.5f)
                };
            // Samples within a third of a tile (about 33 units) of the map boundary are dropped.
            samplePoints.RemoveAll(x =>
                x.X <= MapHelper.MinCorner.X + (tileSize / 3) || x.X >= MapHelper.MaxCorner.X - (tileSize / 3) || x.Y <= MapHelper.MinCorner.Y + (tileSize / 3) ||
                x.Y >= MapHelper.MaxCorner.Y - (tileSize / 3));
            List<float> heights = new List<float>();
            foreach (Vector3 point in samplePoints)
                heights.Add(TerrainHelper.GetGroundHeight(World.Scene, point));
            // float.MinValue marks a failed height lookup and is left out of the average.
            heights.RemoveAll(x => x.Equals(float.MinValue));
            if (heights.Count == 0)
            {
                Log(LogType.Warning, "invalid position for tileCenter");
                // When no sample is usable, the fallback keeps the same X and Y with a height of
                // 0.
                return new Vector3(tile.X * tileSize + tileSize / 2, tile.Y * tileSize + tileSize / 2, 0.0f);
            }

            Vector3 center = transform.Translation;
            // The height is the mean of the remaining samples; for example, 10, 12 and 14 give 12.
            center.Z = heights.Sum() / heights.Count;
            return center;
        }
    }
}
