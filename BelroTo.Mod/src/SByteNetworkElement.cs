using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Generic network element of SByte type in the custom bit format
	/// </summary>
	internal class SByteNetworkElement : AbstractNetworkElement<sbyte> {
		private readonly byte _size;
		private readonly sbyte _offset;

		/// <summary>
		/// Constructor for generic network element of SByte type in the custom bit format
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		/// <param name="size">Size of data in the bit format</param>
		/// <param name="offset">Offset of data in the bit format</param>
		public SByteNetworkElement(AbstractNetmsgAction action, byte size, sbyte offset = 0)
			: base(action) {
			// Size has no default, so each caller picks the bit width. Reader and writer must use
			// the same size and offset to stay aligned.
			_size = size;
			_offset = offset;
		}

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) => Value = message.TakeSByte(_size, _offset);

		/// <inheritdoc />
		public override void MessagePut(Message message, sbyte value) => message.PutSByte(value, _size, _offset);

	}
}
