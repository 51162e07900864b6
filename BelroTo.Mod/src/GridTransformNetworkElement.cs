/*
 * Sends a GridTransform as a 3-bit grid id and a tile id of GridHelper.BitsMaxTiles bits, then its
 * own data, read back against the tile those ids select.
 */
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	internal class GridTransformNetworkElement : AbstractNetworkElement<GridTransform> {

		public GridTransformNetworkElement(AbstractNetmsgAction action)
			: base(action) { }

		public override void MessageGet(Message message, Player sender) {
			AbstractGridTile tile = GridHelper.Grids[message.TakeInt(3)].TileById(message.TakeInt(GridHelper.BitsMaxTiles));
			Value = GridTransform.GetFromNetmsg(message, tile);
		}

		public override void MessagePut(Message message, GridTransform value) {
			// Fields must be written in the same order MessageGet reads them.
			message.PutInt(value.Grid.Id, 3);
			message.PutInt(value.TileId, GridHelper.BitsMaxTiles);
			GridTransform.PutNetmsg(value, message, value.Tile);
		}

	}
}
