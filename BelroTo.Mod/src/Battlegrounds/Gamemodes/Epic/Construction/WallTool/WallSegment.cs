using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool
{
    /// <summary>
    /// One wall between two corner ids. It is serialized as the two ids followed by the prop
    /// list.
    /// </summary>
    class WallSegment : INetmsgTransmissionType
    {
        public int CornerA { get; set; }
        public int CornerB { get; set; }
        public bool IsGateSegment { get; set; }
        public List<PropDraft> Props { get; set; }

        /// <summary>
        /// Ignores direction, so segment (a, b) also matches (b, a).
        /// </summary>
        public bool HasCorners(int a, int b)
        {
            return ((CornerA == a) && (CornerB == b)) ||
                   ((CornerA == b) && (CornerB == a));
        }

        /// <summary>
        /// Shared static element. Each read also stores its value on this element, so reads must
        /// not overlap.
        /// </summary>
        static readonly ListNetworkElement<PropDraft> PropsElement =
            new ListNetworkElement<PropDraft>(null, 8, new GenericTransmissionTypeNetworkElement<PropDraft>(null));

        public void NetmsgPut(Message message)
        {
            // Corner ids are written whole, as the draft's ids only ever go up.
            message.PutInt(CornerA);
            message.PutInt(CornerB);
            PropsElement.MessagePut(message, Props);
        }

        public void FromNetmsg(Message message, Player sender)
        {
            CornerA = message.TakeInt();
            CornerB = message.TakeInt();
            PropsElement.MessageGet(message, sender);
            // The list is taken from the shared element right after the read, before another
            // message replaces it.
            Props = PropsElement.Value;
        }
    }
}
