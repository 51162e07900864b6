/*
 * Serializes a dictionary as an entry count in a configurable number of bits, followed by each key
 * and then its value. Each key and value is written or read through the two nested elements given
 * at construction. On read, those nested elements work as scratch decoders: each pair is decoded
 * into their Value properties and then copied into a new dictionary sized to the count.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class DictionaryNetworkElement<TKeyType, TValueType> : AbstractNetworkElement<Dictionary<TKeyType, TValueType>>
    {
        private byte _listSizeBits;
        private AbstractNetworkElement<TKeyType> _key;
        private AbstractNetworkElement<TValueType> _value;
        public DictionaryNetworkElement(AbstractNetmsgAction action, byte listSizeBits, AbstractNetworkElement<TKeyType> key, AbstractNetworkElement<TValueType> value)
            : base(action)
        {
            // Nested elements must have a null action, because only the outer element carries one;
            // passing an element that has an action throws here.
            if (key.Action != null)
                throw new Exception("Not null network action in nested ActionElement!!!!");
            if (value.Action != null)
                throw new Exception("Not null network action in nested ActionElement!!!!");

            _listSizeBits = listSizeBits;
            _key = key;
            _value = value;
        }

        public override void MessageGet(Message message, Player sender)
        {
            // Both ends must use the same listSizeBits, or the count and every entry after it are
            // misread.
            int count = message.TakeInt(_listSizeBits);
            Value = new Dictionary<TKeyType, TValueType>(count);
            for (int i = 0; i < count; i++)
            {
                _key.MessageGet(message, sender);
                _value.MessageGet(message, sender);
                // Dictionary.Add throws on a duplicate key, so a message that repeats a key aborts
                // the read partway through.
                Value.Add(_key.Value, _value.Value);
            }
        }

        public override void MessagePut(Message message, Dictionary<TKeyType, TValueType> value)
        {
            message.PutInt(value.Count, _listSizeBits);
            foreach (var entry in value)
            {
                // Writes the key and then the value, matching the read order in MessageGet.
                _key.MessagePut(message, entry.Key);
                _value.MessagePut(message, entry.Value);
            }
        }

    }
}
