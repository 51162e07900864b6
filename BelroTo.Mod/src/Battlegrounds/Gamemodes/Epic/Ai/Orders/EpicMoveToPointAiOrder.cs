/*
 * Walks a character along an ordered list of waypoints. StartWorkingOn aims a move task at the
 * first one, Update advances to the next when the character is within 1 unit of the current one,
 * and IsFinished reports arrival at the last. An empty list makes the character idle. The list
 * travels over the network as 16-bit waypoint ids.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders
{
    internal class EpicMoveToPointAiOrder : AbstractEpicAiOrder
    {
        /// <summary>
        /// One static element is shared by every instance and keeps the last decoded list in Value,
        /// which FromNetmsg reads right after MessageGet.
        /// </summary>
        private static readonly ListNetworkElement<int> _networkElement
            = new ListNetworkElement<int>(null, 6, new IntNetworkElementBits(null, 16));

        /// <summary>
        /// Creates an order with an empty, non-null list, which the members below dereference
        /// without null checks.
        /// </summary>
        public static EpicMoveToPointAiOrder Create()
        {
            return new EpicMoveToPointAiOrder
            {
                Waypoints = new List<EpicWaypoint>()
            };
        }

        public override AbstractOrderDto MapDto()
        {
            return new MoveToPointOrderDto
            {
                Waypoints = Waypoints.Select(waypoint => waypoint.Id).ToList(),
            };
        }

        public override EpicAiOrderType Type
        {
            get { return EpicAiOrderType.MoveToPoint; }
        }

        public List<EpicWaypoint> Waypoints { get; set; }
        private int _currentWaypointIndex;

        public override void NetmsgPut(Message message)
        {
            _networkElement.MessagePut(message, Waypoints.Select(waypoint => waypoint.Id).ToList());
        }

        public override void FromNetmsg(Message message, Player sender)
        {
            var player = EpicPlayer.ForEnginePlayer(sender);
            _networkElement.MessageGet(message, sender);
            // Each id is resolved in the sender's waypoints; First throws on an unknown id.
            Waypoints = _networkElement.Value.Select(i => player.Waypoints.First(waypoint => waypoint.Id == i)).ToList();
        }

        public override string ToString()
        {
            return Waypoints.Count == 0 ? "Idle" : "Move to " + Waypoints.Last().Name;
        }

        public override bool IsSame(AbstractEpicAiOrder order)
        {
            var o = order as EpicMoveToPointAiOrder;
            // Waypoints must match one-for-one in the same order.
            return o != null && Waypoints.SequenceEqual(o.Waypoints);
        }

        public override void Update(EpicCharacter character)
        {
            if (Waypoints.Count == 0)
            {
                character.CurrentAiTask = new EpicIdleAiTask();
                return;
            }
            // The index never moves past the last waypoint, and only one step is taken per update.
            if (_currentWaypointIndex != Waypoints.Count - 1
                && GeomHelper.GetDistance(Waypoints[_currentWaypointIndex].Position, character.PositionOrigin) < 1f)
            {
                _currentWaypointIndex++;
                character.CurrentAiTask = new EpicMoveToPointAiTask
                {
                    Destination = Waypoints[_currentWaypointIndex].Position
                };
            }
        }

        public override bool IsFinished(EpicCharacter character)
        {
            // && binds tighter than ||, so this reads as empty, or at the last waypoint and within
            // 1 unit of it.
            return Waypoints.Count == 0 ||
                   (_currentWaypointIndex == Waypoints.Count - 1) &&
                   GeomHelper.GetDistance(character.PositionOrigin, Waypoints[_currentWaypointIndex].Position) < 1f;
        }

        public override void StartWorkingOn(EpicCharacter character)
        {
            if (Waypoints.Count == 0)
            {
                character.CurrentAiTask = new EpicIdleAiTask();
                return;
            }
            // Resetting the index lets a reused order start again from the first waypoint.
            _currentWaypointIndex = 0;
            character.CurrentAiTask = new EpicMoveToPointAiTask
            {
                Destination = Waypoints[_currentWaypointIndex].Position
            };
        }
    }
}
