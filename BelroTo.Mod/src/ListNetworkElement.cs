using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	/// <summary>
	/// Generic network element of List type
	/// </summary>
	internal class ListNetworkElement<TElementType> : AbstractNetworkElement<List<TElementType>> {
		private byte _listSizeBits;
		private AbstractNetworkElement<TElementType> _nestedElement;

		/// <summary>
		/// Constructor for generic network element of List type
		/// </summary>
		/// <param name="action">Action to prepend element to message</param>
		/// <param name="listSizeBits">Size of the list in bits</param>
		/// <param name="nestedElement">Network element of type of list element</param>
		public ListNetworkElement(AbstractNetmsgAction action, byte listSizeBits, AbstractNetworkElement<TElementType> nestedElement)
			: base(action) {
			// Nested elements must be built with a null action. Passing one that has an action
			// throws here, at construction.
			if (nestedElement.Action != null)
				throw new Exception("Not null network action in nested ActionElement!!!!");
			_listSizeBits = listSizeBits;
			_nestedElement = nestedElement;
		}

		/// <summary>
		/// Nested list with no action of its own (inside an INetmsgTransmissionType): the count
		/// takes as many bits as a count of up to length needs, e.g. 3 bits for length 7.
		/// </summary>
		public ListNetworkElement(int length, AbstractNetworkElement<TElementType> singleElementElement)
			: this(null, (byte) Math.Ceiling(Math.Log(length + 1, 2)), singleElementElement) {
		}

		/// <inheritdoc />
		public override void MessageGet(Message message, Player sender) {
			// The count comes first, then each element in order. The single nested element is
			// reused, and its Value is added to the list after each read.
			int size = message.TakeInt(_listSizeBits);
			Value = new List<TElementType>(size);
			for(int i = 0; i < size; i++) {
				_nestedElement.MessageGet(message, sender);
				Value.Add(_nestedElement.Value);
			}
		}

		/// <inheritdoc />
		public override void MessagePut(Message message, List<TElementType> value) {
			// The count must fit in _listSizeBits bits, e.g. at most 7 for 3 bits. The reader
			// expects exactly that many elements to follow.
			message.PutInt(value.Count, _listSizeBits);
			foreach (var item in value)
				_nestedElement.MessagePut(message, item);
		}
	}
}
