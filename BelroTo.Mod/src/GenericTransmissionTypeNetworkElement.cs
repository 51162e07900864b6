using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Generic network element that represents a specific network element type and can be used to serialize and deserialize
	/// the specific element.
	/// </summary>
	internal class GenericTransmissionTypeNetworkElement<T> : AbstractNetworkElement<T> where T : INetmsgTransmissionType, new() {
		public GenericTransmissionTypeNetworkElement(AbstractNetmsgAction action = null) : base(action) { }

		public override void MessageGet(Message message, Player sender) {
			// A fresh T is built on every read, so a Value handed out earlier is never changed by
			// a later message.
			Value = new T();
			Value.FromNetmsg(message, sender);
		}

		public override void MessagePut(Message message, T value) => value.NetmsgPut(message);

	}
}
