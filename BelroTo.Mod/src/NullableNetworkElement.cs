using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Generic network element that can possibly be null
	/// </summary>
	internal class NullableNetworkElement<TType> : AbstractNetworkElement<TType> where TType : class {
		private AbstractNetworkElement<TType> _nestedElement;

		/// <summary>
		/// Constructor for generic network element that can possibly be null
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		/// <param name="nestedElement">Network element of type of element inside</param>
		public NullableNetworkElement(AbstractNetmsgAction action, AbstractNetworkElement<TType> nestedElement)
			: base(action) {
			_nestedElement = nestedElement;
		}

		/// <inheritdoc />
		public override void MessagePut(Message message, TType value) {
			// A flag bit comes first. True means null and nothing follows; false means the nested
			// element's data follows.
			if (value == null) {
				message.PutBool(true);
				return;
			}
			message.PutBool(false);
			_nestedElement.MessagePut(message, value);
		}

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) {
			// The flag is read before any nested data, matching the order MessagePut writes.
			if (message.TakeBool()) {
				Value = default(TType);
				return;
			}
			_nestedElement.MessageGet(message, sender);
			// The nested element is reused, so its Value is taken right after the read.
			Value = _nestedElement.Value;
		}

	}
}
