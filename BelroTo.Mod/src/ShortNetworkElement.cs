using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Generic network element of Short type in the custom bit format
	/// </summary>
	internal class ShortNetworkElement : AbstractNetworkElement<short> {
		private readonly byte _size;
		private readonly short _offset;

		/// <summary>
		/// Constructor for generic network element of Short type in the custom bit format
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		/// <param name="size">Size of data in the bit format</param>
		/// <param name="offset">Offset of data in the bit format</param>
		public ShortNetworkElement(AbstractNetmsgAction action, byte size = 16, sbyte offset = 0)
			: base(action) {
			_size = size;
			// The offset parameter is sbyte and is widened to short here, so only offsets from
			// -128 to 127 can be given.
			_offset = offset;
		}

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) => Value = message.TakeShort(_size, _offset);

		/// <inheritdoc />
		public override void MessagePut(Message message, short value) => message.PutShort(value, _size, _offset);

	}
}
