/*
 * Sends a reference to an existing prop grid tile as its grid id and tile index, not its contents.
 * The receiver resolves the reference against its own GridHelper.PropGrids, so both sides must
 * hold matching grids.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class GridTileNetworkElement : AbstractNetworkElement<PropGridTile>
    {
        public GridTileNetworkElement(AbstractNetmsgAction action)
            : base(action)
        {
        }

        public override void MessageGet(Message message, Player sender)
        {
            var grid = GridHelper.PropGrids[message.TakeInt(3)];
            // The width of the tile index comes from GridHelper.BitsMaxTiles, a value both ends
            // share.
            int tileId = message.TakeInt(GridHelper.BitsMaxTiles);

            // The tile is looked up by index in the grid, not built anew, so Value is the
            // receiver's own tile object.
            Value = grid.Tiles[tileId];
        }

        public override void MessagePut(Message message, PropGridTile value)
        {
            message.PutInt(value.Grid.Id, 3);
            message.PutInt(value.TileId, GridHelper.BitsMaxTiles);
        }
    }
}
