using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Network element of type Vector3.
	/// Possible network element for Vector2.
	/// </summary>
	internal class VectorNetworkElement : AbstractNetworkElement<Vector3> {
		/// <summary>
		/// Constructor for network element of type Vector3
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		public VectorNetworkElement(AbstractNetmsgAction action = null)
			: base(action) { }

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) => Value = new Vector3(
			message.TakeFloat(32, 0f, 0.01f), message.TakeFloat(32, 0f, 0.01f), message.TakeFloat(32, 0f, 0.01f));

		/// <inheritdoc />
		public override void MessagePut(Message message, Vector3 value) {
			// Each axis takes 32 bits with offset 0 and a 0.01 step, the same values MessageGet
			// uses, in X, Y, Z order.
			message.PutFloat(value.X, 32, 0f, 0.01f);
			message.PutFloat(value.Y, 32, 0f, 0.01f);
			message.PutFloat(value.Z, 32, 0f, 0.01f);
		}

	}
}
