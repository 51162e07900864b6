/*
 * Sends and receives a list of prop grid cells as a bit-packed network message. MessagePut writes
 * a request flag and a count, then for each prop its grid, tile, local id, version and used flag.
 * Used props also carry their type, transform and, if needed, their logic state. MessageGet reads
 * the fields back in exactly the same order and widths and rebuilds cells in their tiles. Cells
 * that arrive for locked tiles outside a request are read and dropped, and their tiles are marked
 * for another request.
 */
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using EpicTypes = BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp.EpicTypesClasses;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction.Elements {
    internal class PropsUpdateNetworkElement : AbstractNetworkElement<List<PropGridCellObject>> {
        /// <summary>
        /// Selects the wider 24-bit count instead of 12 bits; the receiver reads it back from the
        /// message before it reads the count.
        /// </summary>
        public bool OnRequest { get; set; }
        public int GridId { get; set; }

        public PropsUpdateNetworkElement(AbstractNetmsgAction action) : base(action) { }

        public override void MessagePut(Message message, List<PropGridCellObject> value) {
            message.PutBool(OnRequest);
            // A 12-bit count can hold at most 4095 props, and a 24-bit count up to 16,777,215.
            message.PutInt(value.Count, (byte)(OnRequest ? 24 : 12));
            foreach (var prop in value) {
                // 3 bits give grid ids 0–7 and 15 bits give tile ids 0–32767; the local id width
                // comes from the prop's grid.
                message.PutInt(prop.Position.GridId, 3);
                message.PutInt(prop.Position.TileId, 15);
                message.PutInt(prop.LocalId, prop.Position.GetGrid<PropGrid>().BitsTileMaxPropsId);
                message.PutInt(prop.Version, 32);
                message.PutInt(prop.IsUsed ? 1 : 0, 1);
                if (prop.IsUsed) {
                    message.PutInt(prop.PropType.LocalId, EpicTypes.MaxPropTypeBits);
                    GridTransform.PutNetmsg(prop.Position, message, prop.Position.Tile);
                    // The prop's logic is written only when its type says so, and the reader
                    // checks the same flag to know whether these bits follow.
                    if (prop.PropType.LogicTransferredOverNetwork)
                        prop.Prop.PutNetmsg(message);
                }
            }

            // The flag goes back to false after each write, so a later send is not a request reply
            // unless OnRequest is set again.
            OnRequest = false;
        }

        public override void MessageGet(Message message, Player sender) {
            OnRequest = message.TakeBool();
            var size = message.TakeInt((byte)(OnRequest ? 24 : 12));
            Value = new List<PropGridCellObject>();
            for (int i = 0; i < size; i++) {
                var settingAnotherRequest = false;

                var grid = GridHelper.PropGrids[message.TakeInt(3)];

                // GridId records the grid of the first prop only; if the message is empty it keeps
                // its previous value.
                if (i == 0) GridId = grid.Id;

                var tile = grid.Tiles[message.TakeInt(15)];
                // Outside a request reply, a locked tile's data is not applied; the tile id is
                // noted so it can be asked for again.
                if (!OnRequest && grid.LockedTileIds.Contains(tile.TileId)) {
                    grid.AnotherRequestNeededTiles.Add(tile.TileId);
                    settingAnotherRequest = true;
                }

                var id = message.TakeInt(grid.BitsTileMaxPropsId);
                // A throwaway cell still takes in all of this prop's fields so the read position
                // stays aligned for the next prop.
                var cell = settingAnotherRequest
                    ? new PropGridCellObject()
                    : tile.Props.ObtainObject(id, false);

                cell.Version = message.TakeInt(32);
                // The tile's version is raised to the highest cell version received, and only
                // outside request replies.
                if (!OnRequest && tile.Version < cell.Version) {
                    tile.Version = cell.Version;
                }

                cell.IsUsed = (message.TakeInt(1) == 1);
                if (cell.IsUsed) {
                    cell.PropType = EpicTypes.Self.Props[message.TakeInt(EpicTypes.MaxPropTypeBits)];
                    cell.Position = GridTransform.GetFromNetmsg(message, tile);
                    if (cell.PropType.LogicTransferredOverNetwork) {
                        cell.Prop = cell.PropType.CreatePropLogic();
                        cell.Prop.GetFromNetmsg(message);
                        // The new logic object is linked back to its cell; types without network
                        // logic have any old logic cleared.
                        cell.Prop.PropObject = cell;
                    }
                    else {
                        cell.Prop = null;
                    }
                }
                if(!settingAnotherRequest) Value.Add(cell);
            }
        }
    }
}
