using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Network element of type Quaternion
	/// </summary>
	internal class QuaternionNetworkElement : AbstractNetworkElement<Quaternion> {
		private readonly byte _size;

		/// <summary>
		/// Constructor for network element of type Quaternion
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		/// <param name="size">Size of each component in bits</param>
		public QuaternionNetworkElement(AbstractNetmsgAction action, byte size = 32)
			: base(action) {
			_size = size;
		}

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) => Value = message.TakeQuaternion(_size);

		/// <inheritdoc />
		public override void MessagePut(Message message, Quaternion value) => message.PutQuaternion(value, _size);
	}
}
