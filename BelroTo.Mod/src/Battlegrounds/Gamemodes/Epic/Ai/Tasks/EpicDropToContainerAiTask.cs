/*
 * Bot task that moves chosen items and resources from a bot into a container prop. The prop goes
 * over the network as a grid tile id, followed by the resource entries and then the items, and
 * reading restores them in that order. On the server, one update opens the container interaction,
 * transfers everything, synchronizes the bot's contents, closes the interaction and updates the
 * current order. On the client, the bot walks toward the prop until it is near the prop's
 * footprint.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks
{
    using System.Collections.Generic;
    using System.Linq;

    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
    using global::BelroTo.Sdk.Internals.Network;

    internal class EpicDropToContainerAiTask : AbstractEpicAiTask
    {
        /// <summary>
        /// These elements are static and shared by every instance; MessageGet leaves the decoded
        /// value in Value, which FromNetmsg copies out afterwards.
        /// </summary>
        private static readonly GridTileIdNetworkElement _propIdNetworkElement = new GridTileIdNetworkElement(null);

        private static readonly ListNetworkElement<ResourceInputEntry> _resources = new ListNetworkElement<ResourceInputEntry>(6, new GenericTransmissionTypeNetworkElement<ResourceInputEntry>());

        private static readonly ListNetworkElement<EpicItem> _items = new ListNetworkElement<EpicItem>(6, new GenericTransmissionTypeNetworkElement<EpicItem>());

        protected override AiTaskProcessingType ProcessingType => AiTaskProcessingType.Discrete;

        public override EpicAiTaskType Type => EpicAiTaskType.DropToContainer;

        public PropGridCellObject Prop { get; set; }

        public List<EpicItem> Items { get; set; }

        public List<ResourceInputEntry> Resources { get; set; }

        public override void NetmsgPut(Message message)
        {
            _propIdNetworkElement.MessagePut(message, PropObjectMapper.GridTileId(this.Prop));
            _resources.MessagePut(message, this.Resources);
            _items.MessagePut(message, this.Items);
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            _propIdNetworkElement.MessageGet(message, sender);
            _resources.MessageGet(message, sender);
            _items.MessageGet(message, sender);
            // The tile id is resolved back into a prop only after all three fields have been read,
            // in the same order NetmsgPut wrote them.
            this.Prop = GridHelper.GetProp(_propIdNetworkElement.Value);
            this.Resources = _resources.Value;
            this.Items = _items.Value;
        }

        public override void UpdateServer(EpicCharacter bot, float time = 0)
        {
            EpicControllers.Containers.StartInteractionWithContainer(bot, ((EpicContainerProp)this.Prop.Prop).Container, this.Prop);
            this.Items.ForEach(item => this.TransferItem(item, bot));

            // Turns the requested entries into per-type amounts and takes matching resources from
            // what the bot currently holds; both out values are discarded.
            var resources = Converters.ResourcesFromContents(Converters.TypeToAmount(this.Resources), bot.ContainedResources.ToList(), out _, out _);
            resources.ForEach(res => this.TransferResource(res, bot));

            // Passes empty lists alongside the ids of the requested items and the resources chosen
            // above.
            bot.SynchronizeAgentContents(new List<EpicItem>(), this.Items.Select(item => item.Id).ToList(), new List<EpicResource>(), resources);

            EpicControllers.Containers.StopInteractionsForAgent(bot);
            // The bot's current order is updated as soon as the transfer finishes, within the same
            // server update.
            bot.AiSettings.CurrentOrder.Update(bot);
        }

        private void TransferResource(EpicResource res, EpicCharacter bot)
        {
            EpicControllers.Containers.AddResourceToContainer(bot, res);
            bot.RemoveResource(res);
        }

        private void TransferItem(EpicItem item, EpicCharacter bot)
        {
            // Looks up the bot's own item by id instead of using the passed object; if the bot
            // holds no item with that id, nothing is moved.
            var resource = bot.ContainedItems.FirstOrDefault(i => i.Id == item.Id);
            if (resource == null)
            {
                return;
            }

            EpicControllers.Containers.AddItemToContainer(bot, resource);
            bot.RemoveItem(resource);
        }

        public override void UpdateClient(EpicCharacter bot)
        {
            // With no prop, or once the bot's origin is closer than 6 units to the prop's box
            // polygon, the bot stands still; otherwise it faces the prop origin and moves forward.
            if (this.Prop == null || GeomHelper.DistanceFromPointToPolygon2D(bot.PositionOrigin, PropsHelper.GetPropBox(this.Prop.Blueprint, this.Prop.Transform)) < 6f)
            {
                bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.None;
                return;
            }

            bot.EngineAgent.LookDir = Helper.DirectionToLookAt(bot.EngineAgent.Position, this.Prop.Position.GlobalOrigin);
            bot.EngineAgent.Get<HumanAgentData>().ControlFlags = AgentControlFlags.MoveForward;
        }

        public override void InterruptTask(EpicCharacter bot)
        {
            EpicControllers.Containers.StopInteractionsForAgent(bot);
        }

        public override void CancelTaskOnClient(EpicCharacter bot)
        {
        }

        public override string ToString() => nameof(EpicDropToContainerAiTask);
    }
}
