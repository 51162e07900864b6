/*
 * Drives a character through repeated runs of a HarvestingAction. It counts down Count runs and,
 * when a destination waypoint is set, carries the haul to that waypoint's container once more than
 * HarvestLimit runs have been gathered. Each Update call inspects the character's CurrentAiTask
 * and either keeps it, swaps in a move, harvest, gather or drop task, or hands control to the next
 * order through AiSettings.ExecuteNextOrder. Actions with no prop are gathered at the harvesting
 * waypoint, while actions with a prop search the big-prop grid around that waypoint.
 * StartWorkingOn must run first, since it loads the run counter that IsFinished checks.
 */
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.OutputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders
{
    internal class EpicHarvestingAiOrder : AbstractEpicAiOrder
    {
        public HarvestingAction Action { get; set; }
        public int Count { get; set; }
        public int HarvestLimit { get; set; }
        public EpicWaypoint HarvestingWaypoint { get; set; }
        public EpicWaypoint DestinationWaypoint { get; set; }
        public int Radius { get; set; }

        public bool HasDestinationWaypoint { get; set; }
        public bool MovingToContainer { get; set; }

        /// <summary>
        /// Distance below which the character counts as arrived, used for the container waypoint,
        /// the harvesting waypoint and the targeted prop.
        /// </summary>
        public const float InteractionDistance = 3f;

        public override EpicAiOrderType Type
        {
            get { return EpicAiOrderType.Harvesting; }
        }


        /// <summary>
        /// Field order and bit widths here must match FromNetmsg exactly, and each value must fit
        /// its width: 16 bits, or 10 for Radius.
        /// </summary>
        public override void NetmsgPut(Message message)
        {
            message.PutInt(Action.Id, 16);
            message.PutInt(Count, 16);
            message.PutInt(HarvestLimit, 16);
            message.PutInt(HarvestingWaypoint.Id, 16);
            message.PutInt(Radius, 10);

            // The flag is refreshed from DestinationWaypoint before writing, and the destination
            // id is written only when the flag is true.
            HasDestinationWaypoint = DestinationWaypoint != null;
            message.PutBool(HasDestinationWaypoint);
            if (HasDestinationWaypoint) message.PutInt(DestinationWaypoint.Id, 16);
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            // The action is looked up by its transmitted id in the shared HarvestingActions table.
            Action = EpicTypesClasses.Self.HarvestingActions[message.TakeInt(16)];
            Count = message.TakeInt(16);
            HarvestLimit = message.TakeInt(16);

            // Waypoint ids are resolved in the sending player's own waypoint list; First throws if
            // no waypoint has that id.
            var player = EpicPlayer.ForEnginePlayer(sender);
            var harvestingWaypointId = message.TakeInt(16);
            HarvestingWaypoint = player.Waypoints.First(wp => wp.Id == harvestingWaypointId);
            Radius = message.TakeInt(10);

            HasDestinationWaypoint = message.TakeBool();
            // Without a destination, DestinationWaypoint is left as it was and no further bits are
            // read.
            if (!HasDestinationWaypoint) return;
            var destinationWaypointId = message.TakeInt(16);
            DestinationWaypoint = player.Waypoints.First(wp => wp.Id == destinationWaypointId);
        }

        public override AbstractOrderDto MapDto()
        {
            // A missing destination is encoded as -1 in the DTO.
            return new HarvestOrderDto
            {
                ActionId = Action.Id,
                HarvestingWaypointId = HarvestingWaypoint.Id,
                DestinationWaypointId = DestinationWaypoint?.Id ?? -1,
                Count = Count,
                Radius = Radius
            };
        }

        /// <summary>
        /// Action and waypoints are compared by reference; HarvestLimit is not part of the
        /// comparison.
        /// </summary>
        public override bool IsSame(AbstractEpicAiOrder order)
        {
            var o = order as EpicHarvestingAiOrder;
            return o != null &&
                   o.Action == Action &&
                   o.Count == Count &&
                   o.Radius == Radius &&
                   o.HarvestingWaypoint == HarvestingWaypoint &&
                   o.DestinationWaypoint == DestinationWaypoint;
        }

        /// <summary>
        /// _left counts runs still to start, _gathered counts runs since the last drop, and _prop
        /// is the prop currently targeted.
        /// </summary>
        private int _left;
        private int _gathered;
        private PropGridCellObject _prop;

        public override void StartWorkingOn(EpicCharacter character)
        {
            _left = Count;
            Update(character);
        }

        public override void Update(EpicCharacter character)
        {
            // The drop phase takes priority over harvesting. Because _gathered rises as each run
            // starts, with HarvestLimit 5 it begins on the update after the sixth run was started.
            if (_gathered > HarvestLimit && DestinationWaypoint != null)
            {
                if (GeomHelper.GetDistance(character.PositionOrigin, DestinationWaypoint.Position) < InteractionDistance)
                {
                    // The drop task asks for HarvestLimit units of each resource the action
                    // outputs and no items; resetting _gathered lets harvesting resume on later
                    // updates.
                    character.CurrentAiTask = new EpicDropToContainerAiTask
                    {
                        Prop = GridHelper.GetProp(DestinationWaypoint.PropId),
                        Resources = Action.ResourcesOutput
                                .Select(res => new ResourceInputEntry { Type = res.Type, Quantity = HarvestLimit }).ToList(),
                        Items = new System.Collections.Generic.List<EpicItem>()
                    };
                    character.CurrentAiTask.UpdateServer(character, 0);
                    MovingToContainer = false;
                    _gathered = 0;
                }
                else
                {
                    // The move task is replaced only when the character isn't already heading to
                    // the container by a move task, so each update doesn't restart the walk.
                    if (!MovingToContainer || character.CurrentAiTask == null ||
                        character.CurrentAiTask.Type != EpicAiTaskType.MoveToPoint)
                    {
                        MovingToContainer = true;
                        character.CurrentAiTask = new EpicMoveToPointAiTask { Destination = DestinationWaypoint.Position, };
                    }
                    return;
                }
            }


            // Prop-less actions are gathered in place at the harvesting waypoint.
            if (Action.Prop == null)
            {
                // A running move task means the character is still walking; gathering starts once
                // it is within InteractionDistance of the waypoint, and the update ends either
                // way.
                if (character.CurrentAiTask != null &&
                    character.CurrentAiTask.Type == EpicAiTaskType.MoveToPoint)
                {
                    if (GeomHelper.GetDistance(character.PositionOrigin, HarvestingWaypoint.Position) < InteractionDistance)
                    {
                        StartGatheringAction(character);
                    }
                    return;
                }
                // A finished order hands over to the next one without starting another run.
                if (IsFinished(character))
                {
                    character.AiSettings.ExecuteNextOrder(character);
                    return;
                }

                // Each started run decrements _left and increments _gathered, so Count 3 finishes
                // after three runs have been started.
                StartGatheringAction(character);
                _left--;
                _gathered++;
            }
            else
            {

                // Same walking check as above, measured against the targeted prop's global
                // position.
                if (character.CurrentAiTask != null &&
                    character.CurrentAiTask.Type == EpicAiTaskType.MoveToPoint)
                {
                    if (GeomHelper.GetDistance(character.PositionOrigin, _prop.GetGlobalPosition().Translation) < InteractionDistance)
                    {
                        StartHarvestingAction(character);
                    }
                    return;
                }
                if (IsFinished(character))
                {
                    character.AiSettings.ExecuteNextOrder(character);
                    return;
                }
            
                // StartNewHarvesting either picks a prop and harvests it or walks to it, or moves
                // on to the next order.
                StartNewHarvesting(character);
                _left--;
                _gathered++;
            }

        }

        /// <summary>
        /// When the nearest matching prop is already within InteractionDistance it is harvested at
        /// once; otherwise a move task is set, which the next Update recognizes and turns into
        /// harvesting on arrival.
        /// </summary>
        private void StartNewHarvesting(EpicCharacter character)
        {
            _prop = FindClosestProp();
            if (_prop == null)
            {
                Game.Message("Couldnt find appropriate prop in radius");
                character.AiSettings.ExecuteNextOrder(character);
                return;
            }

            if (GeomHelper.GetDistance(character.PositionOrigin, _prop.GetGlobalPosition().Translation) < InteractionDistance)
            {
                StartHarvestingAction(character);
                return;
            }
            character.CurrentAiTask = new EpicMoveToPointAiTask { Destination = _prop.Position.GlobalOrigin };
        }

        /// <summary>
        /// Harvesting targets _prop, so StartNewHarvesting must have set it first.
        /// </summary>
        private void StartHarvestingAction(EpicCharacter character)
        {
            character.CurrentAiTask = new EpicHarvestingAiTask
            {
                Action = Action,
                Prop = _prop
            };
            character.CurrentAiTask.UpdateServer(character, 0);
        }

        private void StartGatheringAction(EpicCharacter character)
        {
            character.CurrentAiTask = new EpicGatheringAiTask
            {
                Action = Action
            };
            character.CurrentAiTask.UpdateServer(character, 0);
        }

        /// <summary>
        /// Takes used props in the big-prop grid within Radius of the harvesting waypoint that
        /// match the action's prop, and folds them to the one nearest that waypoint. The strict
        /// comparison keeps the earlier prop on ties, and the result is null when none qualify.
        /// </summary>
        private PropGridCellObject FindClosestProp()
        {
            return GridHelper.PropGrids[(int)PropGridType.BigProps].GetElementsInRadius(HarvestingWaypoint.Position, Radius)
                        .Where(o => o.IsUsed && Action.Prop.Matches(o))
                        .Aggregate<PropGridCellObject, PropGridCellObject>(null, (o, cellObject) => o == null || HarvestingWaypoint.DistanceToProp(o) > HarvestingWaypoint.DistanceToProp(cellObject)
                            ? cellObject
                            : o);
        }

        /// <summary>
        /// Ends once the run counter reaches zero or the action can no longer be started by this
        /// character.
        /// </summary>
        public override bool IsFinished(EpicCharacter character)
        {
            return _left == 0 || !Action.CanBeStartedByAgent(character);
        }

        public override string ToString()
        {
            return Action.MachineName;
        }
    }
}
