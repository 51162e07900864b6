/*
 * Sends a polymorphic AI order as a 4-bit type tag followed by the order's own payload. On read,
 * the tag chooses which concrete order class to create, and that new instance reads its payload
 * through FromNetmsg. On write, the order's Type is sent as the tag and NetmsgPut writes the
 * payload. For the receiver to decode the payload, each order class must read its fields in the
 * same order that it writes them.
 */
using System;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class EpicAiOrderNetworkElement : AbstractNetworkElement<AbstractEpicAiOrder>
    {
        public EpicAiOrderNetworkElement(AbstractNetmsgAction action) : base(action)
        {
        }

        public override void MessageGet(Message message, Player sender)
        {
            // Cleared first, so if the tag is unknown and the read throws, Value holds null rather
            // than the previous order.
            Value = null;

            // With 4 bits, only tag values from 0 to 15 can be sent.
            switch ((EpicAiOrderType)message.TakeInt(4))
            {
                case EpicAiOrderType.MoveToPoint:
                    Value = new EpicMoveToPointAiOrder();
                    break;
                case EpicAiOrderType.Craft:
                    Value = new EpicCraftAiOrder();
                    break;
                case EpicAiOrderType.Harvesting:
                    Value = new EpicHarvestingAiOrder();
                    break;
                case EpicAiOrderType.Production:
                    Value = new EpicProductionAiOrder();
                    break;
                case EpicAiOrderType.NonPlayerUseContainer:
                    Value = new EpicContainerInteractionAiOrder();
                    break;
                case EpicAiOrderType.ConstructionSiteUpdate:
                    Value = new EpicConstructionSiteUpdateAiOrder();
                    break;
                case EpicAiOrderType.SettlementUpdate:
                    Value = new EpicSettlementUpdateAiOrder();
                    break;
                default:
                    // An unknown tag throws, because without a concrete class the length of the
                    // payload that follows cannot be known.
                    throw new ArgumentOutOfRangeException();
            }

            Value.FromNetmsg(message, sender);
        }

        public override void MessagePut(Message message, AbstractEpicAiOrder value)
        {
            // The tag comes from the order's own Type, which must match one of the cases in
            // MessageGet for the receiver to accept it.
            message.PutInt((int)value.Type, 4);

            value.NetmsgPut(message);
        }
    }
}
