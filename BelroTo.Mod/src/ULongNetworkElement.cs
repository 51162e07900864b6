using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Generic network element of ULong type
	/// </summary>
	internal class ULongNetworkElement : AbstractNetworkElement<ulong> {
		private byte _size;
		private ulong _offset;

		/// <summary>
		/// Constructor for generic network element of ULong type
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		/// <param name="size">Size of data in the bit format</param>
		/// <param name="offset">Offset of data in the bit format</param>
		public ULongNetworkElement(AbstractNetmsgAction action, byte size, ulong offset = 0)
			: base(action) {
			// Size has no default here. The reader must be built with the same size and offset, or
			// later fields shift.
			_size = size;
			_offset = offset;
		}

		/// <inheritdoc />
		public override void MessagePut(Message message, ulong value) => message.PutULong(value, _size, _offset);

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) => Value = message.TakeULong(_size, _offset);

	}
}
