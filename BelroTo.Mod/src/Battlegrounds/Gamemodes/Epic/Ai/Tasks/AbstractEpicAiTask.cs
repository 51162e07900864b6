/*
 * Base for a task a character performs. Each task has a server update that changes game state, a
 * client update that steers the agent, and network serialization. A task declares whether it is
 * processed continuously or discretely, and the static table maps task types to classes.
 */
using System; 
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks
{
    internal abstract class AbstractEpicAiTask : INetmsgTransmissionType
    {
        /// <summary>
        /// Lookup from a task type to the class to use for it; it has only two entries, so other
        /// task types are not found here.
        /// </summary>
        public static Dictionary<EpicAiTaskType, Type> TasksByTypes=new Dictionary<EpicAiTaskType, Type>
        {
            {EpicAiTaskType.MoveToPoint, typeof(EpicMoveToPointAiTask) },
            {EpicAiTaskType.Craft, typeof(EpicCraftAiOrder)}
        };
        
        protected abstract AiTaskProcessingType ProcessingType { get; }
        public abstract EpicAiTaskType Type { get; }

        public abstract void NetmsgPut(Message message);
        public abstract void FromNetmsg(Message message, Player sender);

        /// <summary>
        /// time is the elapsed time for this tick. Continuous tasks add it to their own timer, and
        /// discrete ones ignore it.
        /// </summary>
        public abstract void UpdateServer(EpicCharacter bot, float time = 0);
        public abstract void UpdateClient(EpicCharacter bot);
        public abstract void InterruptTask(EpicCharacter bot);

        public abstract void CancelTaskOnClient(EpicCharacter bot);

        public bool IsContinuous
        {
            get
            {
                return ProcessingType == AiTaskProcessingType.Continuous;
            }
        }

        public bool IsDiscrete
        {
            get
            {
                return ProcessingType == AiTaskProcessingType.Discrete;
            }
        }
    }
}
