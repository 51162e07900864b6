using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Generic network element of String type
	/// </summary>
	internal class StringNetworkElement : AbstractNetworkElement<string> {
		/// <summary>
		/// Constructor for generic network element of String type
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		public StringNetworkElement(AbstractNetmsgAction action)
			: base(action) { }

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) => Value = message.TakeString();

		/// <inheritdoc />
		public override void MessagePut(Message message, string value) => message.PutString(value);

	}
}
