/*
 * Moves a character to a container waypoint, then drops the listed items and resources into it or
 * takes them out, depending on ToContainer. Update walks the character toward the container's
 * prop. Within 5 units of its box, it creates the drop or get task, sends it to the server and
 * marks the order finished. The next update then moves on to the next order. Over the network the
 * order is written as resources, items, waypoint id, then the direction flag, and it is read back
 * in that same order.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders
{
    internal class EpicContainerInteractionAiOrder : AbstractEpicAiOrder
    {
        public List<EpicItem> Items { get; set; }

        public List<EpicResource> Resources { get; set; }

        public EpicWaypoint ContainerWaypoint { get; set; }

        public bool ToContainer { get; set; }

        public override EpicAiOrderType Type => EpicAiOrderType.ContainerInteraction;

        public override AbstractOrderDto MapDto()
        {
            return new ContainerInteractionOrderDto
            {
                ContainerWaypointId = ContainerWaypoint.Id,
                Items = Items.Select(item => item.Map()).ToList(),
                Resources = Resources.Select(res => res.Map()).ToList(),
                ToContainer = ToContainer,
            };
        }

        public override void NetmsgPut(Message message)
        {
            // This write order must match the read order in FromNetmsg.
            _resources.MessagePut(message, Resources);
            _items.MessagePut(message, Items);
            message.PutInt(ContainerWaypoint.Id);
            message.PutBool(ToContainer);
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            // _resources and _items are static and shared by all instances, so their Value is
            // copied into the properties at the end of this method, straight after reading.
            _resources.MessageGet(message, sender);
            _items.MessageGet(message, sender);
            var containernWaypointId = message.TakeInt();
            ToContainer = message.TakeBool();
            var player = EpicPlayer.ForEnginePlayer(sender);
            // First throws if none of the sender's waypoints has this id.
            ContainerWaypoint = player.Waypoints.First(wp => wp.Id == containernWaypointId);

            Resources = _resources.Value;
            Items = _items.Value;
        }

        public override bool IsSame(AbstractEpicAiOrder order)
        {
            // List<T>.Equals compares references, so two orders match only when they hold the same
            // list instances.
            return order is EpicContainerInteractionAiOrder otherOrder &&
                   ToContainer == otherOrder.ToContainer &&
                   Items.Equals(otherOrder.Items) &&
                   Resources.Equals(otherOrder.Resources);
        }

        public override void StartWorkingOn(EpicCharacter character)
        {
            Update(character);
        }

        public override void Update(EpicCharacter character)
        {
            // While the walk is running, each update only checks the distance, and the return
            // keeps the walk from being issued again.
            if (character.CurrentAiTask != null && character.CurrentAiTask.Type == EpicAiTaskType.MoveToPoint)
            {
                if (GeomHelper.DistanceFromPointToPolygon2D(character.PositionOrigin, PropsHelper.GetPropBox(GridHelper.GetProp(ContainerWaypoint.PropId).Blueprint, GridHelper.GetProp(ContainerWaypoint.PropId).Transform)) < 5f)
                {
                    StartInteraction(character);
                }

                return;
            }

            // This is true only after StartInteraction, so the order finishes on the update after
            // its task was created.
            if (IsFinished(character))
            {
                character.AiSettings.ExecuteNextOrder(character);
                return;
            }

            GetToContainer(character);
        }

        private void StartInteraction(EpicCharacter character)
        {
            if (ToContainer)
            {
                character.CurrentAiTask = new EpicDropToContainerAiTask
                {
                    Prop = GridHelper.GetProp(ContainerWaypoint.PropId),
                    Items = Items,
                    Resources = Resources.Select(res => res.ToResourceEntry()).ToList(),
                };
            }
            else
            {
                character.CurrentAiTask = new EpicGetFromContainerAiTask
                {
                    Prop = GridHelper.GetProp(ContainerWaypoint.PropId),
                    Items = Items.Select(item => new ItemInputEntry { Type = item.Type }).ToList(),
                    Resources = Resources.Select(res => res.ToResourceEntry()).ToList(),
                };
            }
            // The task has been handed to the character, so the order itself counts as done.
            _isFinished = true;
            character.CurrentAiTask.UpdateServer(character, 0);
        }

        private void GetToContainer(EpicCharacter character)
        {
            if (GeomHelper.DistanceFromPointToPolygon2D(character.PositionOrigin, PropsHelper.GetPropBox(GridHelper.GetProp(ContainerWaypoint.PropId).Blueprint, GridHelper.GetProp(ContainerWaypoint.PropId).Transform)) < 5f)
            {
                StartInteraction(character);
                return;
            }

            character.CurrentAiTask = new EpicMoveToPointAiTask
            {
                Destination = GridHelper.GetProp(ContainerWaypoint.PropId).Transform.Translation,
            };
        }

        private bool _isFinished;

        public override bool IsFinished(EpicCharacter character)
        {
            return _isFinished;
        }

        /// <summary>
        /// Static and shared by all instances; FromNetmsg reads into these and then copies their
        /// values out.
        /// </summary>
        private static ListNetworkElement<EpicResource> _resources = new ListNetworkElement<EpicResource>(null,
            6, new EpicResourceNetworkElement(null, 16));

        private static ListNetworkElement<EpicItem> _items = new ListNetworkElement<EpicItem>(null,
            6, new GenericTransmissionTypeNetworkElement<EpicItem>(null));
    }
}
