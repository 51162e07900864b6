/*
 * Sends and receives a single bool, and MessageGet stores the value it reads in Value.
 */
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class BoolNetworkElement : AbstractNetworkElement<bool>
    {
        public BoolNetworkElement(AbstractNetmsgAction action)
            : base(action)
        {
        }
        public override void MessageGet(Message message, Player sender)
        {
            Value = message.TakeBool();
        }

        public override void MessagePut(Message message, bool value)
        {
            // The receiving MessageGet must read at the same point in the message where this
            // writes.
            message.PutBool(value);
        }
    }
}
