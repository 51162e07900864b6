/*
 * Runs an AI order that has a character repeat one crafting action a set number of times at the
 * prop referenced by a production waypoint. The order is written to a DTO or a network message as
 * action id, count and waypoint id, and read back in that same sequence, with the waypoint looked
 * up among the sending player's waypoints. StartWorkingOn resets the remaining count, and Update
 * then drives the cycle: while a move task is running it only checks whether the character has
 * arrived, and otherwise it either passes control to the next order or starts another production
 * round.
 */
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders
{
    internal class EpicProductionAiOrder : AbstractEpicAiOrder
    {
        public CraftingAction Action { get; set; }

        public EpicWaypoint ProductionWaypoint { get; set; }

        public int Count { get; set; }

        public override EpicAiOrderType Type => EpicAiOrderType.Production;

        public override AbstractOrderDto MapDto()
        {
            return new ProductionOrderDto
            {
                ActionId = Action.Id,
                Count = Count,
                ProductionWaypointId = ProductionWaypoint.Id,
            };
        }

        public override string ToString()
        {
            return Action.MachineName;
        }

        public override void NetmsgPut(Message message)
        {
            // The write sequence must match the read sequence in FromNetmsg, or the fields will be
            // read into the wrong properties.
            message.PutInt(Action.Id);
            message.PutInt(Count);
            message.PutInt(ProductionWaypoint.Id);
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            Action = EpicTypesClasses.Self.CraftingActions[message.TakeInt()];
            Count = message.TakeInt();
            var player = EpicPlayer.ForEnginePlayer(sender);
            var productionWaypointId = message.TakeInt();
            // First throws if the sender has no waypoint with this id.
            ProductionWaypoint = player.Waypoints.First(wp => wp.Id == productionWaypointId);
        }

        public override bool IsSame(AbstractEpicAiOrder order)
        {
            return order is EpicProductionAiOrder productionOrder &&
                   productionOrder.Action == Action &&
                   productionOrder.Count == Count && 
                   productionOrder.ProductionWaypoint == ProductionWaypoint;
        }

        public override void StartWorkingOn(EpicCharacter character)
        {
            // Resetting here lets the same order instance be started again with its full count.
            _left = Count;

            Update(character);
        }

        public override void Update(EpicCharacter character)
        {
            // While walking, the character switches to production once it is less than 5 units
            // from the prop's footprint polygon; otherwise the walk continues.
            if (character.CurrentAiTask != null && character.CurrentAiTask.Type == EpicAiTaskType.MoveToPoint)
            {
                if (GeomHelper.DistanceFromPointToPolygon2D(character.PositionOrigin, PropsHelper.GetPropBox(GridHelper.GetProp(ProductionWaypoint.PropId).Blueprint, GridHelper.GetProp(ProductionWaypoint.PropId).Transform)) < 5f)
                {
                    StartProductionAction(character);
                }

                // Returning here leaves _left unchanged, so arriving does not count as a second
                // round.
                return;
            }

            if (IsFinished(character))
            {
                character.AiSettings.ExecuteNextOrder(character);
                return;
            }

            StartNewProduction(character);
            // Each round counts once, whether it began with a walk or directly with production;
            // for example, with Count 3, three rounds run and then _left is 0.
            _left--;
        }

        private void StartNewProduction(EpicCharacter character)
        {
            if (GeomHelper.DistanceFromPointToPolygon2D(character.PositionOrigin, PropsHelper.GetPropBox(GridHelper.GetProp(ProductionWaypoint.PropId).Blueprint, GridHelper.GetProp(ProductionWaypoint.PropId).Transform)) < 5f)
            {
                StartProductionAction(character);
                return;
            }

            character.CurrentAiTask = new EpicMoveToPointAiTask
            {
                Destination = GridHelper.GetProp(ProductionWaypoint.PropId).Transform.Translation,
            };
        }

        private void StartProductionAction(EpicCharacter character)
        {
            character.CurrentAiTask = new EpicProductionAiTask
            {
                Action = Action,
                Prop = GridHelper.GetProp(ProductionWaypoint.PropId),
            };
            // Calling UpdateServer with 0 starts the production task at once instead of waiting
            // for the next tick.
            character.CurrentAiTask.UpdateServer(character, 0);
        }

        public override bool IsFinished(EpicCharacter character)
        {
            // The order also ends early when the character can no longer start the action.
            return _left == 0 || !Action.CanBeStartedByAgent(character);
        }

        private int _left;
    }
}
