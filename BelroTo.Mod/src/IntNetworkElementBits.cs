using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Generic network element of Int type in the custom bit format
	/// </summary>
	internal class IntNetworkElementBits : AbstractNetworkElement<int> {
		private readonly byte _size;
		private readonly int _offset;

		/// <summary>
		/// Constructor for generic network element of Int type in the custom bit format
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		/// <param name="size">Size of data in the bit format</param>
		/// <param name="offset">Offset of data in the bit format</param>
		public IntNetworkElementBits(AbstractNetmsgAction action, byte size = 32, int offset = 0)
			: base(action) {
			// MessageGet and MessagePut use the same size and offset. A reader built with a
			// different pair would misread this field and every field after it.
			_size = size;
			_offset = offset;
		}

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) => Value = message.TakeInt(_size, _offset);

		/// <inheritdoc />
		public override void MessagePut(Message message, int value) => message.PutInt(value, _size, _offset);

	}
}
