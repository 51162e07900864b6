/*
 * Builds a terrain hex map from a list of TileDto, creating one terrain-specific hex object per
 * coordinate through InitializeHex, and converts between world positions and map positions by
 * adding or subtracting TheEpicVariables.Offset. FinishLoading then copies the hexes into the flat
 * Tiles array in index order, spawning each tile's entity where it is missing. RegisterMapEntity
 * and UnRegisterMapEntity keep each map entity in the typed list of one tile, record that tile on
 * the entity and rebuild the mesh of every tile they change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Common.Helpers;
using BelroTo.Common.HexagonMap;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map.Tiles;
using BelroTo.Sdk.Internals;
using PGNapoleonics.HexUtilities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic
{
    /// <summary>
    /// Hex map containing only terrain type data
    /// </summary>
    internal class EpicTerrainHexMap : EpicHexagonMap, IEpicHexagonMap<TileDto>
    {
        /// <summary>
        /// Holds Size.X * Size.Y slots that stay null until FinishLoading fills them in ascending
        /// index order.
        /// </summary>
        public EpicMapGridHex[] Tiles;

        public PointDto TileSize { get; internal set; }

        public List<HexArea<EpicMapGridHex, KingdomDto>> KingdomAreas;
        /// <summary>
        /// Index of the last slot FinishLoading has filled; -1 means none yet, so loading starts at
        /// slot 0.
        /// </summary>
        private int _finishLoadingPosition = -1;

        public EpicTerrainHexMap(IList<TileDto> tiles, int tileSize) : base(tiles, tileSize)
        {
            DebugMessage.List("x1");
            TileSize = new PointDto { X = tileSize, Y = tileSize };
            DebugMessage.List("x2");

            Tiles = new EpicMapGridHex[Size.X * Size.Y];
            DebugMessage.List("x3");
        }

        protected override MapGridHex InitializeHex(HexCoords coords)
        {
            // Source is indexed by the board's array index for these coordinates, and a null entry
            // aborts with an exception that names the converted coordinates.
            TileDto tile = Source[Board.ArrayIndex(coords)];

            if (tile == null)
                throw new Exception("tile missing: " + Board.Convert(coords));

            // Each known terrain type gets its own tile class; any other value throws
            // ArgumentOutOfRangeException.
            switch (tile.TerrainType)
            {
                case TileTerrainType.Field:
                    return new TileField(Board, coords, tile);
                case TileTerrainType.Forest:
                    return new TileForest(Board, coords, tile);
                case TileTerrainType.Water:
                    return new TileWater(Board, coords, tile);
                case TileTerrainType.Mountain:
                    return new TileMountain(Board, coords, tile);
                case TileTerrainType.Hill:
                    return new TileHill(Board, coords, tile);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Adds the offset that Offset() subtracts, turning a world position into a map position:
        /// with Offset.X = 100, a cursor at X = 20 looks up map X = 120, and Offset(120) gives 20
        /// back.
        /// </summary>
        public MapGridHex GetHexByPosition(Vector3 cursor)
        {
            return GetHexByCoordinate(GetHexCoords(new PointDto { X = cursor.X + TheEpicVariables.Offset.X, Y = cursor.Y + TheEpicVariables.Offset.Y }));
        }

        public Vector2 HexCornerPosition(MapGridHex hex)
        {
            return Offset(Board.GetHexCorner(hex));
        }

        public Vector2 HexCenterPosition(MapGridHex hex)
        {
            return Offset(Board.GetHexCenter(hex));
        }

        /// <summary>
        /// Starts at the hex centre, turns -30°, then turns a further -60° per direction step
        /// (direction 2 gives -150° in total). The translation is computed from edge.Forward before
        /// that second turn and is half of HexSize long. The result is aligned to the ground.
        /// </summary>
        public Transform HexEdgePosition(EdgeCoordinates coords)
        {
            var hex = Board.GetHexCenter(Board.Convert(coords.Coordinates));
            var edge = new Transform(new Vector3(Offset(hex), 0));
            edge = edge.RotateUp(-MathHelper.Rad30Degrees);
            edge = TransformHelper.GetAlignedToGround(edge.RotateUp(-2 * MathHelper.Rad30Degrees * coords.Direction)
                .Translate(edge.Forward * (float)TheEpicVariables.HexSize / 2), true);
            return edge;
        }

        /// <summary>
        /// Same placement as HexEdgePosition but without ground alignment, so the result stays on
        /// the flat map plane.
        /// </summary>
        public Transform HexEdgePosition2d(EdgeCoordinates coords)
        {
            var hex = Board.GetHexCenter(Board.Convert(coords.Coordinates));
            var edge = new Transform(new Vector3(Offset(hex), 0));
            edge = edge.RotateUp(-MathHelper.Rad30Degrees);
            edge = edge.RotateUp(-2 * MathHelper.Rad30Degrees * coords.Direction).Translate(edge.Forward * (float)TheEpicVariables.HexSize / 2);
            return edge;
        }

        public Vector2 Offset(PointDto point)
        {
            return new Vector2(-TheEpicVariables.Offset.X + point.X, -TheEpicVariables.Offset.Y + point.Y);
        }

        public PointDto[] GetHexagonVertices()
        {
            // X and Y are swapped for every point of the board's hexagon outline.
            return Board.HexgridPath.PathPoints.Select(x => new PointDto() { Y = x.X, X = x.Y }).ToArray();
        }

        public MapGridHex Tile(int index)
        {
            // A negative index yields null, while an index past the end throws.
            if (index < 0) return null;
            return Tiles[index];
        }

        /// <summary>
        /// Each pass fills the next slot and advances the position. The method returns true once
        /// every slot is filled. It returns false without advancing if that slot is already set or
        /// its hex is missing or not an EpicMapGridHex, so a later call retries the same index.
        /// </summary>
        public bool FinishLoading()
        {
            while (true)
            {
                int nextIndex = _finishLoadingPosition + 1;
                if (nextIndex >= Tiles.Length) return true;

                if (Tiles[nextIndex] != null) return false;

                var coords = GetCoordinatesByIndex(nextIndex);
                EpicMapGridHex hex = GetHexByCoordinate(coords) as EpicMapGridHex;
                if (hex == null) return false;
                // A tile entity is spawned only when the hex has none, so hexes that already have
                // one are not spawned again.
                if (hex.Entity == null)
                {
                    hex.SpawnTile();
                }

                Tiles[nextIndex] = hex;
                _finishLoadingPosition = nextIndex;
            }
        }

        public Vector3 GetHexPositionByCoordinate(DiscretePointDto coords)
        {
            // The hex centre is dropped onto the ground and then raised by TileHeight.
            return GeomHelper.ToGround(HexCenterPosition(GetHexByCoordinate(coords)), true) + new Vector3(0, 0, TheEpicVariables.TileHeight);
        }

        #region map entity

        /// <summary>
        /// Call this whenever a map entity is moved from one tile to another.
        /// It automatically refreshes both tiles
        /// </summary>
        /// <param name="mapEntity"></param>
        public void RegisterMapEntity(MapEntity mapEntity)
        {
            // The cast throws if the hex at the entity's coordinates is not an EpicMapGridHex.
            var tile = (EpicMapGridHex)GetHexByCoordinate(mapEntity.Coords);
            // The mesh is rebuilt before the early return, so even an unchanged registration
            // refreshes the tile.
            tile.CreateMapEntityMesh();
            // Nothing else changes when the entity is already registered to, and listed in, the
            // tile at its current coordinates.
            if (tile == mapEntity.RegisteredToTile && tile.EpicCoords == mapEntity.Coords && tile.ContainsEntity(mapEntity)) return;
            // Removal from the old tile also rebuilds that tile's mesh.
            if (mapEntity.RegisteredToTile != null)
            {
                UnRegisterMapEntity(mapEntity);
            }

            // Exact type comparison: a subclass of any listed type falls through to the
            // NotImplementedException.
            if (mapEntity.GetType() == typeof(Army))
            {
                tile.Armies.Add(mapEntity as Army);
            }
            else if (mapEntity.GetType() == typeof(Castle))
            {
                tile.Castles.Add(mapEntity as Castle);
            }
            else if (mapEntity.GetType() == typeof(Peasant))
            {
                tile.Peasants.Add(mapEntity as Peasant);
            }
            else if (mapEntity.GetType() == typeof(HomeCastle))
            {
                tile.HomeCastles.Add(mapEntity as HomeCastle);
            }
            else if (mapEntity.GetType() == typeof(Battle))
            {
                tile.Battles.Add(mapEntity as Battle);
            }
            else if (mapEntity.GetType() == typeof(TileClaimInProgress))
            {
                tile.TileClaimsInProgress.Add(mapEntity as TileClaimInProgress);
            }
            else
            {
                throw new NotImplementedException(mapEntity.GetType().ToString());
            }

            mapEntity.RegisteredToTile = tile;
        }

        public void UnRegisterMapEntity(MapEntity mapEntity)
        {
            // Requires RegisteredToTile to be set. When that tile no longer lists the entity,
            // nothing happens and the reference is kept.
            if (mapEntity.RegisteredToTile.ContainsEntity(mapEntity))
            {
                TypeSwitch.Do(mapEntity,
                    TypeSwitch.Case<Army>(x => mapEntity.RegisteredToTile.Armies.Remove(x)),
                    TypeSwitch.Case<Peasant>(x => mapEntity.RegisteredToTile.Peasants.Remove(x)),
                    TypeSwitch.Case<HomeCastle>(x => mapEntity.RegisteredToTile.HomeCastles.Remove(x)),
                    TypeSwitch.Case<Castle>(x => mapEntity.RegisteredToTile.Castles.Remove(x)),
                    TypeSwitch.Case<Battle>(x => mapEntity.RegisteredToTile.Battles.Remove(x)),
                    TypeSwitch.Case<TileClaimInProgress>(x => mapEntity.RegisteredToTile.TileClaimsInProgress.Remove(x))
                );
                // The old tile's mesh is rebuilt after removal and before the reference is
                // cleared.
                mapEntity.RegisteredToTile.CreateMapEntityMesh();
                mapEntity.RegisteredToTile = null;
            }
        }

        #endregion

        /// <summary>
        /// Explicit interface members expose the base map's Board and Source.
        /// </summary>
        TerrainHexMap<TileDto> IEpicHexagonMap<TileDto>.Board => Board;

        TileDto[] IEpicHexagonMap<TileDto>.Source => Source;
    }
}
