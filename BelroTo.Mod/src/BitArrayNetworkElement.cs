/*
 * Serializes a BitArray as its bit count in 16 bits followed by its packed bits, and rebuilds it
 * on receipt from that same layout.
 */
using System;
using System.Collections;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class BitArrayNetworkElement : AbstractNetworkElement<BitArray>
    {
        public BitArrayNetworkElement(AbstractNetmsgAction action)
            : base(action)
        {
        }

        public override void MessagePut(Message message, BitArray value)
        {
            // Count/8+1 bytes always holds every bit for CopyTo, e.g. 20 bits need 3 bytes and get
            // 3, while 16 bits get 3 with one spare.
            var bytes = new byte[value.Count / 8 + 1];
            value.CopyTo(bytes, 0);
            message.PutInt(value.Count, 16);
            message.PutBits(bytes, value.Count);
        }

        public override void MessageGet(Message message, Player sender)
        {
            int bitSize = message.TakeInt(16);
            var bytes = new byte[bitSize / 8 + 1];
            message.TakeBits(bytes, bitSize);
            Value = new BitArray(bytes);
            // The BitArray built from bytes has bytes.Length*8 bits, so Length trims it back to
            // the sent count, e.g. 24 down to 20.
            Value.Length = bitSize;
        }
    }
}
