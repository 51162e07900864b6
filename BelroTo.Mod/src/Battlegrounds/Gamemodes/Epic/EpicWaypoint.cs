/*
 * Represents a world point with an id, an optional name and an optional prop on a grid tile, and
 * writes itself to and reads itself from network messages. NetmsgPut and FromNetmsg must keep the
 * same field order and bit widths: an 8-bit id, the name, the position, a prop flag and, only when
 * the flag is set, 3-, 16- and 8-bit grid, tile and local ids followed by the prop type's machine
 * name. The reader turns that machine name back into a PropType.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
	internal class EpicWaypoint : INetmsgTransmissionType
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public Vector3 Position { get; set; }

		public bool HasProp { get; set; }
		public PropType PropType { get; set; }
		public GridTileIdDto PropId { get; set; }


		public bool IsAnonymous
		{
			get { return string.IsNullOrWhiteSpace(Name); }
		}

		/// <summary>
		/// Shared by every waypoint; FromNetmsg reads into it and then copies Value, so those two
		/// steps must stay together.
		/// </summary>
		private static VectorNetworkElement _vectorNetworkElement = new VectorNetworkElement();


		public void NetmsgPut(Message message)
		{
			message.PutInt(Id, 8);
			message.PutString(Name);
			_vectorNetworkElement.MessagePut(message, Position);

			// HasProp is recomputed from PropType on write, so whatever value was set before is
			// overwritten; PropId must be set whenever PropType is.
			HasProp = PropType != null;
			message.PutBool(HasProp);
			if (!HasProp) return;

			// These bit widths must match the TakeInt calls in FromNetmsg, and each id must fit in
			// its width.
			message.PutInt(PropId.GridId, 3);
			message.PutInt(PropId.TileId, 16);
			message.PutInt(PropId.LocalId, 8);
			message.PutString(PropType.MachineName);
		}

		public void FromNetmsg(Message message, Player sender)
		{
			Id = message.TakeInt(8);
			Name = message.TakeString();
			_vectorNetworkElement.MessageGet(message, sender);
			Position = _vectorNetworkElement.Value;

			HasProp = message.TakeBool();
			// When the flag is false, PropId and PropType keep whatever values they had before.
			if (!HasProp) return;

			var gridId = message.TakeInt(3);
			var tileId = message.TakeInt(16);
			var localId = message.TakeInt(8);
			PropId = new GridTileIdDto(gridId, tileId, localId);

			var machineName = message.TakeString();
			PropType = EpicTypesClasses.TypeByName<PropType>(machineName);
		}


		public float DistanceToVector(Vector3 vector)
		{
			// All three distance helpers measure from Position with the same GetDistance call and
			// flag.
			return GeomHelper.GetDistance(Position, vector, false);
		}
		public float DistanceToTransform(Transform transform)
		{
			return GeomHelper.GetDistance(Position, transform.Translation, false);
		}
		public float DistanceToProp(PropGridCellObject prop)
		{
			return GeomHelper.GetDistance(Position, prop.GetGlobalPosition().Translation, false);
		}


		/// <summary>
		/// Returns Name as is, which is null or blank for anonymous waypoints.
		/// </summary>
		public override string ToString()
		{ return Name; }
	}
}
