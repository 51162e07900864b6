/*
 * Sends an enum value as an integer, using just enough bits for the number of defined values; the
 * width is computed once in the constructor.
 */
using System;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class EnumNetworkElement<TEnum> : AbstractNetworkElement<TEnum>
    {
        private Byte _size;

        public EnumNetworkElement(AbstractNetmsgAction action)
            : base(action)
        {
            // floor(log2(count)+1) bits, e.g. 5 defined values give log2 5 ≈ 2.32, plus 1 is 3.32,
            // so 3 bits, which hold the integers 0 to 7.
            _size = (byte)Math.Floor(Math.Log(Enum.GetValues(typeof(TEnum)).Length, 2) + 1);
        }

        public override void MessageGet(Message message, Player sender)
        {
            Value = (TEnum)((object)message.TakeInt(_size));
        }

        public override void MessagePut(Message message, TEnum value)
        {
            if (!typeof(TEnum).IsEnum)
                throw new Exception("Type is not enum!!!!");

            // The value is boxed and unboxed to int, so the enum's numeric value is what is sent.
            message.PutInt((int)((object)value), _size);
        }
    }
}
