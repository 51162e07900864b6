using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Generic network element of UInt type in the custom bit format
	/// </summary>
	internal class UIntNetworkElementBits : AbstractNetworkElement<uint> {
		private readonly byte _size;
		private readonly uint _offset;

		/// <summary>
		/// Constructor for generic network element of UInt type in the custom bit format
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		/// <param name="size">Size of data in the bit format</param>
		/// <param name="offset">Offset of data in the bit format</param>
		public UIntNetworkElementBits(AbstractNetmsgAction action, byte size, uint offset = 0)
			: base(action) {
			// Size has no default. Reader and writer must be built with the same size and offset,
			// or every later field is misaligned.
			_size = size;
			_offset = offset;
		}

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) => Value = message.TakeUInt(_size, _offset);

		/// <inheritdoc />
		public override void MessagePut(Message message, uint value) => message.PutUInt(value, _size, _offset);

	}
}
