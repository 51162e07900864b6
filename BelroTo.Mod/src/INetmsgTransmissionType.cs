/*
 * Declares how a type writes itself to a network Message and reads itself back from one.
 */
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public interface INetmsgTransmissionType
    {
        void NetmsgPut(Message message);
        void FromNetmsg(Message message, Player sender);
    }
}
