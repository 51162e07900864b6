using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Network element of type Transform
	/// </summary>
	internal class TransformNetworkElement : AbstractNetworkElement<Transform> {
		/// <summary>
		/// Both nested elements have a null action, so only this element's action comes before the
		/// data.
		/// </summary>
		private VectorNetworkElement _originElement = new VectorNetworkElement(null);
		private QuaternionNetworkElement _rotationElement = new QuaternionNetworkElement(null, 16);

		/// <summary>
		/// Constructor for network element of type Transform
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		public TransformNetworkElement(AbstractNetmsgAction action = null)
			: base(action) { }

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) {
			// Origin is read before rotation, the same order MessagePut writes. The nested
			// elements are reused, so their values are taken right after reading.
			_originElement.MessageGet(message, sender);
			_rotationElement.MessageGet(message, sender);
			Value = new Transform(_rotationElement.Value, _originElement.Value);
		}

		/// <inheritdoc />
		public override void MessagePut(Message message, Transform value) {
			_originElement.MessagePut(message, value.Translation);
			_rotationElement.MessagePut(message, value.Rotation);
		}
	}
}
