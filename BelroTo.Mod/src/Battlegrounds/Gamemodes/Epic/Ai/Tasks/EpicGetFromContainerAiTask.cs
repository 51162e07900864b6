/*
 * Continuous task in which a bot collects a fixed set of resources and items from a container
 * prop. The server checks the container every two seconds. A check succeeds only if the requested
 * resources match exactly and every item entry finds its own matching item. On success everything
 * moves into the bot, the bot's contents are synchronized, and a waiting construction-site or
 * settlement order is marked as supplied and updated. A failed check moves nothing, and the bot
 * keeps waiting. On the client the agent walks to within 6 units of the container.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks
{
    internal class EpicGetFromContainerAiTask : AbstractEpicAiTask
    {
        /// <summary>
        /// Seconds between two container checks.
        /// </summary>
        private const float ContrainerCheckInterval = 2f;

        /// <summary>
        /// Starts at the interval, so the very first UpdateServer call checks at once instead of
        /// after two seconds.
        /// </summary>
        private float _waitingTime = ContrainerCheckInterval;

        protected override AiTaskProcessingType ProcessingType
        {
            get
            {
                return AiTaskProcessingType.Continuous;
            }
        }

        public override EpicAiTaskType Type
        {
            get
            {
                return EpicAiTaskType.GetFromContainer;
            }
        }

        private static readonly GridTileIdNetworkElement _propIdNetworkElement =
            new GridTileIdNetworkElement(null);
        /// <summary>
        /// The prop id, resources and items are written in this order by NetmsgPut and read in the
        /// same order by FromNetmsg.
        /// </summary>
        private static readonly ListNetworkElement<ResourceInputEntry> _resources =
            new ListNetworkElement<ResourceInputEntry>(null, 6,
                new GenericTransmissionTypeNetworkElement<ResourceInputEntry>(null));
        private static readonly ListNetworkElement<ItemInputEntry> _items =
            new ListNetworkElement<ItemInputEntry>(null, 6,
                new GenericTransmissionTypeNetworkElement<ItemInputEntry>(null));

        public PropGridCellObject Prop { get; set; }
        public List<ItemInputEntry> Items { get; set; }
        public List<ResourceInputEntry> Resources { get; set; }

        public override void NetmsgPut(Message message)
        {
            _propIdNetworkElement.MessagePut(message, PropObjectMapper.GridTileId(Prop));

            _resources.MessagePut(message, Resources);
            _items.MessagePut(message, Items);
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            _propIdNetworkElement.MessageGet(message, sender);

            _resources.MessageGet(message, sender);
            _items.MessageGet(message, sender);

            // The values are taken from the shared static serializers only after all three reads
            // have finished.
            Prop = GridHelper.GetProp(_propIdNetworkElement.Value);

            Resources = _resources.Value;
            Items = _items.Value;
        }

        public override void UpdateServer(EpicCharacter bot, float time = 0)
        {
            // With 0.5-second ticks after a check, the timer reads 0.5, 1.0, 1.5 and 2.0, so the
            // fourth tick checks again.
            _waitingTime += time;

            if (_waitingTime < ContrainerCheckInterval) return;

            _waitingTime = 0f;

            // An interaction is opened on every check, failed ones included, and the
            // StopInteractionsForAgent call at the end closes it.
            EpicControllers.Containers.StartInteractionWithContainer(bot, ((EpicContainerProp)Prop.Prop).Container, Prop);
            bool resourcesExact;
            List<ResourceInputEntry> resourcesLeft;

            // Matches the requested Resources against what the container holds. usedResources are
            // the ones moved to the bot if the check succeeds.
            var usedResources = Converters.ResourcesFromContents(Converters.TypeToAmount(Resources),
                ((EpicContainerProp)Prop.Prop).Container.Resources.ToList(),
                out resourcesExact, out resourcesLeft);
            // A working copy of the container's items. Each match is removed from it, so two item
            // entries can't claim the same item. Example: two entries for a kind the container has
            // only once means the second entry finds nothing and the check fails.
            var containerItems = ((EpicContainerProp) Prop.Prop).Container.Items.ToList();
            var selectedItems = new List<EpicItem>();
            // All stops at the first entry without a match, so selectedItems may be partial on
            // failure; it is only used on success. An empty Items list passes.
            var bothIngredientsAndTools = Items.All(entry =>
            {
                var index = containerItems.FindIndex(entry.Matches);
                if (index < 0) return false;
                selectedItems.Add(containerItems[index]);
                containerItems.RemoveAt(index);
                return true;
            });

            if (resourcesExact && bothIngredientsAndTools)
            {
                var items = selectedItems;

                items.ForEach(item => TransferItem(item, bot));
                usedResources.ForEach(res => TransferResource(res, bot));

                // Sends the bot's new contents: the moved items by id and the moved resources,
                // with empty lists in the other two positions.
                bot.SynchronizeAgentContents(new List<EpicItem>(), items.Select(item => item.Id).ToList(),
                    usedResources, new List<EpicResource>());
                
                // Only these two order types are told the fetch succeeded. The flags are set
                // before Update so the order picks its next step from the new state. Any other
                // order gets no update from here.
                var task = bot.AiSettings.CurrentOrder as EpicConstructionSiteUpdateAiOrder;
                if (task != null)
                {
                    task.ResourcesIsEnough = true;
                    task.MovingToContainer = false;
                    bot.AiSettings.CurrentOrder.Update(bot);
                }
                else
                {
                    var settlementOrder = bot.AiSettings.CurrentOrder as EpicSettlementUpdateAiOrder;
                    if (settlementOrder != null)
                    {
                        settlementOrder.ResourcesIsEnough = true;
                        settlementOrder.MovingToContainer = false;
                        bot.AiSettings.CurrentOrder.Update(bot);
                    }
                }
            }

            // Runs whether or not anything was moved, and closes the interaction opened for this
            // check.
            EpicControllers.Containers.StopInteractionsForAgent(bot);
        }

        /// <summary>
        /// The resource is removed from the container before it is added to the bot, and items are
        /// moved the same way.
        /// </summary>
        private void TransferResource(EpicResource res, EpicCharacter bot)
        {
            EpicControllers.Containers.RemoveResourceFromContainer(bot, res);
            bot.AddResource(res);
        }

        private void TransferItem(EpicItem item, EpicCharacter bot)
        {
            EpicControllers.Containers.RemoveItemFromContainer(bot, item);
            bot.AddItem(item);
        }
        
        public override void UpdateClient(EpicCharacter bot)
        {
            if (Prop == null || GeomHelper.DistanceFromPointToPolygon2D(bot.PositionOrigin,
                    PropsHelper.GetPropBox(Prop.Blueprint, Prop.Transform)) < 6)
            {
                bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
            }
            else
            {
                bot.EngineAgent.LookDir = Helper.DirectionToLookAt(bot.EngineAgent.Position,
                    Prop.Position.GlobalOrigin);
                bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.MoveForward;
            }
        }

        /// <summary>
        /// Makes sure the bot has no container interaction left open once the task is cut short.
        /// </summary>
        public override void InterruptTask(EpicCharacter bot)
        {
            EpicControllers.Containers.StopInteractionsForAgent(bot);
        }

        public override void CancelTaskOnClient(EpicCharacter bot)
        { }

        public override string ToString()
        {
            return "EpicGetFromContainerAiTask";
        }
    }
}
