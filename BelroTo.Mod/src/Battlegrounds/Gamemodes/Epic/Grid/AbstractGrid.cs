/*
 * Splits the map into a square grid of 100-unit tiles and maps positions and grid coordinates to
 * tile objects. The non-generic base lets callers reach a tile by id or coordinate without knowing
 * the element type. The generic subclass builds every tile in its constructor through the abstract
 * CreateTile and stores each one twice: in a 2D array indexed from Offset and in a list indexed by
 * TileId. Lookups outside the grid return null, and radius queries combine a tile's GetNearbyTiles
 * with each tile's Elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    internal abstract class AbstractGrid
    {
        public          sbyte                         Id;
        public          byte                          BitsTransformPosition = 12;
        public          byte                          BitsTransformRotation = 12;
        /// <summary>
        /// Grid coordinate of array index 0 on both axes; GetTile subtracts it to turn a coordinate
        /// into an array index.
        /// </summary>
        protected       int                           Offset;
        protected       int                           SideSize;
        public abstract AbstractGridTile TileById(int id);
        public abstract AbstractGridTile TileByCoord(GridCoordinate coordinate);
    }

    internal abstract class AbstractGrid<TGridType, TGrid, TGridTile> : AbstractGrid where TGridType : IGridType where TGrid : AbstractGrid<TGridType, TGrid, TGridTile>
        where TGridTile : AbstractGridTile<TGridType, TGrid, TGridTile>
    {
        protected TGridTile[,]          TilesByCoord;
        public    List<TGridTile>             Tiles;

        public AbstractGrid()
        {
            // This runs inside the base constructor, so CreateTile executes before any subclass
            // constructor body.
            Tiles = FillTiles();
        }

        public override AbstractGridTile TileById(int id)
        {
            return Tiles[id];
        }

        protected abstract TGridTile CreateTile(GridCoordinate coordinate);

        protected List<TGridTile> FillTiles()
        {
            List<TGridTile> result = new List<TGridTile>();
            // Tiles are 100 units wide and the side count is truncated, so a map size of 2050
            // gives 20 tiles per side.
            SideSize     = (int)(MapHelper.MapSize / 100f);
            Offset       = (int)Math.Floor((MapHelper.MinCorner.X + float.Epsilon) / 100f);
            TilesByCoord = new TGridTile[SideSize, SideSize];
            for (int i = 0; i < SideSize; i++)
            {
                for (int j = 0; j < SideSize; j++)
                {
                    TGridTile tile = CreateTile(new GridCoordinate(i + Offset, j + Offset));
                    TilesByCoord[i, j] = tile;
                    // Ids follow row-major order, id = i * SideSize + j, so with 20 tiles per side
                    // index (1, 2) gets id 22, and Tiles[22] returns it.
                    tile.TileId        = (short)result.Count;
                    result.Add(tile);
                }
            }
            return result;
        }
        public TGridTile GetTile(Transform transform)
        {
            return GetTile(transform.Translation);
        }
        public TGridTile GetTile(Vector3 origin, bool createIfEmpty = false)
        {
            GridCoordinate coordinates = GridHelper.GetCoordinates(origin);
            return GetTile(coordinates);
        }
        public TGridTile GetTile(GridCoordinate coordinates)
        {
            return GetTile(coordinates.X, coordinates.Y);
        }
        public TGridTile GetTile(int x, int y)
        {
            int x2 = x - Offset;
            int y2 = y - Offset;
            // Example: with Offset -10, coordinate (-10, 5) maps to index (0, 15), while -11 or
            // any index at SideSize or beyond yields null.
            if (x2 < 0 || y2 < 0 || x2 >= SideSize || y2 >= SideSize)
                return default;

            return TilesByCoord[x2, y2];
        }
        public override AbstractGridTile TileByCoord(GridCoordinate coordinate)
        {
            return GetTile(coordinate);
        }
        public IEnumerable<TGridType> GetElementsInRadius(Vector3 pos, int radius)
        {
            return GetElementsInRadius(pos, radius, element => true);
        }
        public IEnumerable<TGridType> GetElementsFromTilesInRadius(TGridTile tile, int radius)
        {
            return tile.GetNearbyTiles(radius).SelectMany(tile1 => tile1.Elements);
        }
        public IEnumerable<TGridType> GetElementsInRadius(Vector3 pos, int radius, Func<TGridType, bool> predicate)
        {
            // The radius in units is rounded up to whole tiles, so 150 scans two tiles around the
            // position's tile. Each element is then kept only if it is strictly closer than radius
            // and the predicate accepts it.
            return GetTile(pos).GetNearbyTiles((int)Math.Ceiling(radius / 100f)).SelectMany(tile => tile.Elements.Where(type => (GeomHelper.GetDistance(type.Transform.Translation, pos) < radius) && predicate(type)));
        }
        internal GridTransform GetEpicTransform(Vector3 origin)
        {
            TGridTile tile = GetTile(origin);
            return new GridTransform(origin, default(Quaternion), tile);
        }
    }
}
