/*
 * Sends a byte using a bit size and offset fixed at construction, which are passed unchanged to
 * both PutByte and TakeByte.
 */
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class ByteNetworkElement : AbstractNetworkElement<byte>
    {
        private byte _size;
        private byte _offset;

        /// <summary>
        /// The sending and receiving elements must be built with the same size and offset, or the
        /// fields read after this one will misalign.
        /// </summary>
        public ByteNetworkElement(AbstractNetmsgAction action, byte size, byte offset = 0)
            : base(action)
        {
            _size = size;
            _offset = offset;
        }
        public override void MessageGet(Message message, Player sender)
        {
            Value = message.TakeByte(_size, _offset);
        }

        public override void MessagePut(Message message, byte value)
        {
            message.PutByte(value, _size, _offset);
        }
    }
}
