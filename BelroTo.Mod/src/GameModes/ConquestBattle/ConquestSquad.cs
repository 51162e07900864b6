/*
 * Network form of a squad. NetmsgPut writes the id, team, name, privacy flag, leader, members and
 * an optional waypoint, and FromNetmsg reads them back in the same order, so the two methods must
 * change together. BannedPlayers is not part of the message.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    public class ConquestSquad : INetmsgTransmissionType
    {
        public int Id { get; set; }
        public int TeamId { get; set; }
        public string Name { get; set; }
        public MemberSquadInfo SquadLeader { get; set; }
        public List<MemberSquadInfo> Members { get; set; }
        public bool PrivateSquad { get; set; }
        public List<int> BannedPlayers { get; set; }
        public Vector3 Waypoint { get; set; }

        /// <summary>
        /// These elements are reused across calls. After MessageGet, each element's Value holds the
        /// decoded result.
        /// </summary>
        GenericTransmissionTypeNetworkElement<MemberSquadInfo> _leaderNetworkElement = new GenericTransmissionTypeNetworkElement<MemberSquadInfo>();
        ListNetworkElement<MemberSquadInfo> _membersNetworkElement = new ListNetworkElement<MemberSquadInfo>(6, new GenericTransmissionTypeNetworkElement<MemberSquadInfo>());
        VectorNetworkElement _vectorNetworkElement = new VectorNetworkElement();
        BoolNetworkElement _hasWaypoint = new BoolNetworkElement(null);

        public void NetmsgPut(Message message)
        {
            // The bit widths here (16 for Id, 2 for TeamId) must match the TakeInt calls in
            // FromNetmsg.
            message.PutInt(Id, 16);
            message.PutInt(TeamId, 2);
            message.PutString(Name);
            message.PutBool(PrivateSquad);
            Game.Message($"NetmsgPut SquadLeader {SquadLeader}");
            _leaderNetworkElement.MessagePut(message, SquadLeader);
            _membersNetworkElement.MessagePut(message, Members);
            // A zero vector means "no waypoint", so only a flag is sent. A waypoint exactly at the
            // origin is therefore sent as absent.
            if (Waypoint.Equals(Vector3.Zero))
            {
                _hasWaypoint.MessagePut(message, false);
            }
            else
            {
                _hasWaypoint.MessagePut(message, true);
                _vectorNetworkElement.MessagePut(message, Waypoint);
            }
            Game.Message($"NetmsgPut  Waypoint{Waypoint}");
        }

        public void FromNetmsg(Message message, Player sender)
        {
            Id = message.TakeInt(16);
            TeamId = message.TakeInt(2);
            Name = message.TakeString();
            PrivateSquad = message.TakeBool();
            _leaderNetworkElement.MessageGet(message, sender);
            _membersNetworkElement.MessageGet(message, sender);
            _hasWaypoint.MessageGet(message, sender);
            SquadLeader = _leaderNetworkElement.Value;
            Game.Message($"FromNetmsg SquadLeader {SquadLeader}");
            Members = _membersNetworkElement.Value;
            // The vector is read only when the flag is set. Otherwise Waypoint keeps whatever
            // value this object already had.
            if (_hasWaypoint.Value)
            {
                _vectorNetworkElement.MessageGet(message, sender);
                Waypoint = _vectorNetworkElement.Value;
            }
            Game.Message($"FromNetmsg  Waypoint{Waypoint}");
        }
    }
}
