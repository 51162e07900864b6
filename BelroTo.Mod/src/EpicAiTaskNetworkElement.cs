/*
 * Sends a polymorphic AI task as a 4-bit type tag followed by the task's own payload. On read, the
 * tag selects a concrete task class, and a fresh instance then reads its payload from the message
 * with FromNetmsg. On write, the task's Type becomes the tag and NetmsgPut writes the payload.
 * Each task class's read and write must handle the same fields in the same order, or every value
 * that follows in the message is misread.
 */
using System;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class EpicAiTaskNetworkElement : AbstractNetworkElement<AbstractEpicAiTask>
    {
        public EpicAiTaskNetworkElement(AbstractNetmsgAction action) : base(action)
        {
        }

        public override void MessageGet(Message message, Player sender)
        {
            // Reset before decoding, so a failed read leaves Value null instead of the previous
            // task.
            Value = null;

            // The tag is 4 bits wide, so it can only hold the values 0 to 15.
            switch ((EpicAiTaskType)message.TakeInt(4))
            {
                case EpicAiTaskType.Idle:
                    Value = new EpicIdleAiTask();
                    break;
                case EpicAiTaskType.MoveToPoint:
                    Value = new EpicMoveToPointAiTask();
                    break;
                case EpicAiTaskType.Craft:
                    Value = new EpicCraftAiTask();
                    break;
                case EpicAiTaskType.Harvesting:
                    Value = new EpicHarvestingAiTask();
                    break;
                case EpicAiTaskType.Gathering:
                    Value = new EpicGatheringAiTask();
                    break;
                case EpicAiTaskType.Production:
                    Value = new EpicProductionAiTask();
                    break;
                case EpicAiTaskType.ConstructionSiteUpdate:
                    Value = new EpicConstructionSiteUpdateAiTask();
                    break;
                case EpicAiTaskType.DropToContainer:
                    Value = new EpicDropToContainerAiTask();
                    break;
                case EpicAiTaskType.GetFromContainer:
                    Value = new EpicGetFromContainerAiTask();
                    break;
                default:
                    // Any tag without a case throws, and the rest of the message is not read.
                    throw new ArgumentOutOfRangeException();
            }

            // The payload is read only after the concrete type is known, because its layout
            // depends on the class.
            Value.FromNetmsg(message, sender);
        }

        public override void MessagePut(Message message, AbstractEpicAiTask value)
        {
            // The written tag is the task's Type value, which MessageGet maps back to the same
            // class.
            message.PutInt((int)value.Type, 4);

            value.NetmsgPut(message);
        }
    }
}
