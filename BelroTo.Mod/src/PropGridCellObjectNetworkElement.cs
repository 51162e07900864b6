/*
 * Sends one prop slot of a prop grid tile. It writes the grid index (3 bits), the tile index (15
 * bits), the slot id and a 32-bit version, then a used flag. A used slot also carries its prop
 * type, its grid transform and, when the type asks for it, the prop's logic data. MessagePut
 * writes fields in exactly the order MessageGet reads them, so both must change together.
 */
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	internal class PropGridCellObjectNetworkElement : AbstractNetworkElement<Battlegrounds.Gamemodes.Epic.Grid.PropGridCellObject> {
		public PropGridCellObjectNetworkElement(AbstractNetmsgAction action)
			: base(action) { }

		public override void MessageGet(Message message, Player sender) {
			var propGrid = Battlegrounds.Gamemodes.Epic.Grid.GridHelper.PropGrids[message.TakeInt(3)];
			var tile = propGrid.Tiles[message.TakeInt(15)];
			var localId = message.TakeInt(propGrid.BitsTileMaxPropsId);
			Value = tile.Props.ObtainObject(localId, false);
			Value.Version = message.TakeInt(32);
			// The tile's version only rises, to the highest version among its received props.
			if (tile.Version < Value.Version)
				tile.Version = Value.Version;
			Value.IsUsed = message.TakeInt(1) == 1;
			if (Value.IsUsed) {

				Value.PropType = Battlegrounds.Gamemodes.Epic.Types.SettingUp.EpicTypesClasses.Self.
					Props[message.TakeInt(Battlegrounds.Gamemodes.Epic.Types.SettingUp.EpicTypesClasses.
						MaxPropTypeBits)];
				Value.Position = Battlegrounds.Gamemodes.Epic.Grid.GridTransform.GetFromNetmsg(message, tile);
				// Logic data is sent only for types with LogicTransferredOverNetwork, so otherwise
				// the slot ends after its position.
				if (Value.PropType.LogicTransferredOverNetwork) {
					Value.Prop = Value.PropType.CreatePropLogic();
					Value.Prop.GetFromNetmsg(message);
				}
			}
		}

		public override void MessagePut(Message message, Battlegrounds.Gamemodes.Epic.Grid.PropGridCellObject value) {
			message.PutInt(value.Position.GridId, 3);
			message.PutInt(value.Position.TileId, 15);
			message.PutInt(value.LocalId, value.Position.GetGrid<Battlegrounds.Gamemodes.Epic.Grid.PropGrid>().
				BitsTileMaxPropsId);
			message.PutInt(value.Version, 32);
			message.PutInt(value.IsUsed ? 1 : 0, 1);
			if (value.IsUsed) {
				message.PutInt(value.PropType.LocalId, Battlegrounds.Gamemodes.Epic.Types.SettingUp.EpicTypesClasses.
					MaxPropTypeBits);
				Battlegrounds.Gamemodes.Epic.Grid.GridTransform.PutNetmsg(value.Position, message, value.Position.Tile);
				if (value.PropType.LogicTransferredOverNetwork) {
					value.Prop.PutNetmsg(message);
				}
			}
		}
	}
}
