/*
 * PropGrid holds one layer of props over the map, keyed by its Id in GridHelper.PropGrids. On the
 * client, entering a new tile triggers SendPropsRequestToServer. That call takes the sync
 * neighbourhood of the new tile, removes the tiles the old neighbourhood already covered, and asks
 * the server for the rest together with their versions. The tiles asked for are then marked as
 * locked. Every battle frame, UpdateClientPropsVisual turns billboards and reruns prop visibility
 * on the outermost ring of synced tiles. SaveGrid writes a bit-packed file through a temporary
 * file, and LoadGrid reads it back only on clients whose file carries the matching grid version.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid
{
    class PropGrid : AbstractGrid<PropGridCellObject, PropGrid, PropGridTile>
    {
        public IEnumerable<int> TilesToCheckVisibility => _tilesToCheckVisibility;
        public byte NetworkDistance { get; set; }
        public float ViewDistanceMin { get; set; }
        public float ViewDistanceMax { get; set; }
        public byte BitsTileMaxPropsId;

        private const int GridTileCoordinateBitLength = 8;
        private List<int> _tilesToCheckVisibility = new List<int>();
        private GridCoordinate _myLastCoords = new GridCoordinate(-128, -128);

        public string Path;

        public List<int> LockedTileIds = new List<int>();

        public HashSet<int> AnotherRequestNeededTiles = new HashSet<int>();

        public override string ToString()
        {
            return $"G[{Id}] {Tiles.Count()}";
        }

        public byte GridVersion = 1;

        public PropGrid()
        { }

        public PropGrid(string gridName, sbyte id, byte bitsTileMaxPropsId, sbyte bitsTransformPosition = -1, sbyte bitsTransformRotation = -1, byte gridVersion = 1)
        {
            // Sync range defaults to 5; it decides both which tiles a client requests and which
            // ring gets visibility updates.
            NetworkDistance = 5;

            // -1 means keep the base class's default bit width for transforms.
            if (bitsTransformPosition != -1)
                BitsTransformPosition = (byte)bitsTransformPosition;
            if (bitsTransformRotation != -1)
                BitsTransformRotation = (byte)bitsTransformRotation;

            BitsTileMaxPropsId = bitsTileMaxPropsId;
            GridVersion = gridVersion;

            Id = id;
            Path = BelroTo.GetMapPath(SuperKludge.MapName + "/Data/Grid/" + gridName + ".epr");


            Engine.Log(LogType.Debug, "creating grid " + gridName);
        }

        public void Init()
        {
            // ViewDistanceMax and ViewDistanceMin must be set before Init. With max 300 the loop
            // adds 2 and 3 (280/100 to 420/100); a min of 50 then adds 0. The first loop does not
            // check for duplicates, so a second Init repeats entries.
            int minValue = Math.Max((int)((-20f + ViewDistanceMax) / 100f), 0);
            int maxValue = ((int)((120f + ViewDistanceMax) / 100f));

            for (int i = minValue; i < maxValue; i++)
            {
                _tilesToCheckVisibility.Add(i);
            }

            if (ViewDistanceMin > 0)
            {
                minValue = Math.Max((int)((-20f + ViewDistanceMin) / 100f), 0);
                maxValue = ((int)((120f + ViewDistanceMin) / 100f));

                for (int i = minValue; i < maxValue; i++)
                {
                    if (!_tilesToCheckVisibility.Contains(i)) _tilesToCheckVisibility.Add(i);
                }
            }
        }

        internal PropGridCellObject AddProp(PropType type, byte modelIndex, GridTransform transform)
        {
            return transform.GetTile<PropGridTile>().AddNewProp(type, modelIndex, transform);
        }

        internal PropGridCellObject AddProp(PropType type, byte modelIndex, Transform transform)
        {
            // When no tile covers the transform, the call is logged and null is returned instead
            // of adding a prop.
            var tile = GetTile(transform);

            if (tile == null)
            {
                Engine.Log(LogType.Debug, "tile doesn't exist: " + transform + ", grid " + Id);
                return null;
            }

            return tile.AddNewProp(type, modelIndex, GetEpicTransform(transform));
        }

        private bool IsBillboardGrid()
        {
            // A positive minimum view distance is what marks a grid as billboard-style.
            return ViewDistanceMin > 0;
        }

        internal void UpdateClientPropsVisual(float time)
        {
            // The client's current tile for this grid must already be set, which
            // UpdateCurrentTileAndGetTilesToSubscribe does.
            PropGridTile tile = EpicClientController.Self.CurrentTiles[Id];

            foreach (var tileToUpdate in tile.GetTilesToSync())
            {
                if (IsBillboardGrid())
                {
                    tileToUpdate.UpdateBillboard();
                }
                // Only tiles whose tile distance equals NetworkDistance exactly get a visibility
                // pass; with distance 5 and the current tile at (3,3), tile (3,8) qualifies and
                // (3,7) does not.
                if (Math.Max(Math.Abs(tileToUpdate.Coordinate.X - tile.Coordinate.X),
                    Math.Abs(tileToUpdate.Coordinate.Y - tile.Coordinate.Y)) == NetworkDistance)
                {
                    tileToUpdate.UpdatePropsVisibility();
                }
            }
        }

        internal void SendPropsRequestToServer(int newTileId)
        {
            var tiles = UpdateCurrentTileAndGetTilesToSubscribe(newTileId);
            RequestTilesUpdates(tiles);
        }

        internal void RequestTilesUpdates(List<PropGridTile> tiles)
        {
            var tileIds = tiles.Select(tile => tile.TileId).ToList();
            // Tile ids and versions are sent as two lists in the same order, so each version pairs
            // with its id by position.
            NetworkInteraction.EpicNetworkPropsSync.RequestGridUpdate.SendToServer(
                (int)Id, tileIds, tiles.Select(tile => tile.Version).ToList());

            //Lock updates for just requested tiles
            LockedTileIds.AddRange(tileIds.Select(tileId => (int)tileId));
        }

        private List<PropGridTile> UpdateCurrentTileAndGetTilesToSubscribe(int newTileId)
        {
            PropGridTile newTile = Tiles[newTileId];
            PropGridTile currentTile = EpicClientController.Self.CurrentTiles[Id];

            IEnumerable<PropGridTile> neededTiles;
            if (currentTile == null)
            {
                /*
                 * If we don't have current tile info we should request updates to
                 * all nearby tiles
                 **/
                neededTiles = newTile.GetTilesToSync();
            }
            else
            {
                /*
                 * If we somehow already have tile info - we should substract it from
                 * nearby tiles
                 **/
                var newTileNeighbours = newTile.GetTilesToSync().ToList();
                var oldTileNeighbours = currentTile.GetTilesToSync().ToList();

                neededTiles = newTileNeighbours.Except(oldTileNeighbours);
            }

            // The current tile is replaced only after the difference above, which still needs the
            // old neighbourhood.
            EpicClientController.Self.CurrentTiles[Id] = newTile;

            return neededTiles.ToList();
        }

        public void SaveGrid()
        {
            string tempFile = null;
            try
            {
                BitData writer = new BitData();

                // The header is a 12-bit grid version followed by a 15-bit tile count (2 × 8 − 1),
                // so at most 32767 tiles fit.
                writer.WriteUInt(GridVersion, 12);

                writer.WriteUInt(Tiles.Count(), GridTileCoordinateBitLength * 2 - 1);
                foreach (var tile in Tiles)
                {
                    // Each tile stores its 32-bit version, used-prop count, signed 8-bit X and Y
                    // coordinates and centre, followed by its used props.
                    writer.WriteUInt(tile.Version, 32);
                    // BitsTileMaxPropsId sets the width of both the used prop count and each LocalId.
                    // Values that need more bits than that do not fit.
                    writer.WriteUInt(tile.Props.Count(o => o.IsUsed), BitsTileMaxPropsId);

                    writer.WriteInt(tile.Coordinate.X, GridTileCoordinateBitLength);
                    writer.WriteInt(tile.Coordinate.Y, GridTileCoordinateBitLength);
                    writer.WriteVector3(tile.TileCenter);

                    foreach (PropGridCellObject prop in tile.Props.Where(o => o.IsUsed))
                    {
                        writer.WriteUInt(prop.LocalId, BitsTileMaxPropsId);
                        // Each prop stores LocalId, a 16-bit type id, a 32-bit version, a 6-bit
                        // model index (0 to 63) and its grid transform.
                        writer.WriteUInt(prop.PropType.Id, 16);
                        writer.WriteUInt(prop.Version, 32);
                        writer.WriteUInt(prop.ModelId, 6);
                        writer.WriteGridTransform(prop.Position);
                    }
                }

                // The full file is first written to a name made unique by the current tick count,
                // then moved over the old file.
                tempFile = Path + "." + DateTime.UtcNow.Ticks + ".tmp";

                writer.WriteTo(tempFile);
                writer.Close();

                if (File.Exists(Path))
                    File.Delete(Path);

                File.Move(tempFile, Path);
            }
            catch
            {
                // Any exception is swallowed after the temporary file is removed, and the previous
                // grid file is left as it was unless it had already been deleted.
                if (tempFile != null && File.Exists(tempFile))
                    File.Delete(tempFile);
            }
        }

        public void LoadGrid()
        {
            // Servers never load from disk, and a missing file is not an error.
            if (!Network.IsClient || !File.Exists(Path))
            {
                return;
            }

            Engine.Log(LogType.Debug, "starting loading now");
            BitData reader = new BitData(Path);

            // The 12-bit version is cast to byte before comparing; on a mismatch nothing is read
            // and props are left to come from the server.
            var version = (byte)reader.ReadUInt(12);

            if (GridVersion == version)
            {
                LoadGridInternal(reader);
            }
            else
            {
                Game.Message("Uncompatible grid version, will load everything from server");
            }

            Engine.Log(LogType.Debug, "finished loading now");

            reader.Close();
        }

        private void LoadGridInternal(BitData reader)
        {
            throw new Exception("Deprecated");
        }

        internal void StartClientUpdate()
        {
            // Hooks the per-frame visual update into battle frames; it relies on the client's
            // current tile having been set first.
            BattleEvent.BattleFrameStarted(UpdateClientPropsVisual, true);
        }

        protected override PropGridTile CreateTile(GridCoordinate coordinate)
        {
            return new PropGridTile(coordinate, this);
        }


        /// <summary>
        /// The enum value is used directly as the index into GridHelper.PropGrids.
        /// </summary>
        public static PropGrid ByType(PropGridType type) => GridHelper.PropGrids[(int)type];

        public static PropGridCellObject GetProp(int gridId, int tileId, int propId)
        {
            return GridHelper.PropGrids[gridId].Tiles[tileId].GetProp(propId);
        }

        /// <summary>
        /// Unpacks the DTO's grid, tile and local ids into the three-index lookup, which returns
        /// null for unused slots.
        /// </summary>
        public static PropGridCellObject GetProp(Common.GridTileIdDto id)
        {
            return GetProp(id.GridId, id.TileId, id.LocalId);
        }

        internal GridTransform GetEpicTransform(Transform position)
        {
            // The tile is resolved first so the grid transform is built relative to the tile that
            // contains the position.
            var tile = GetTile(position);

            return new GridTransform(position, tile);
        }
    }
}
