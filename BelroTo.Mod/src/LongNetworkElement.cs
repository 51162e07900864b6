using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Generic network element of Long type
	/// </summary>
	internal class LongNetworkElement : AbstractNetworkElement<long> {
		private byte _size;
		private long _offset;

		/// <summary>
		/// Constructor for generic network element of Long type
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		/// <param name="size">Size of data in the bit format</param>
		/// <param name="offset">Offset of data in the bit format</param>
		public LongNetworkElement(AbstractNetmsgAction action, byte size = 64, long offset = 0)
			: base(action) {
			// The defaults send all 64 bits with no offset. The reader must use the same size and
			// offset, or later fields shift.
			_size = size;
			_offset = offset;
		}

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) => Value = message.TakeLong(_size, _offset);

		/// <inheritdoc />
		public override void MessagePut(Message message, long value) => message.PutLong(value, _size, _offset);

	}
}
