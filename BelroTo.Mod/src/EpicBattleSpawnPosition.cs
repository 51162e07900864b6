/*
 * A spawn position is a point on the map, owned by one team, with its companies and an active
 * flag. Setting Team adds the position to that team's SpawnPositions list. Messages carry Id,
 * Active, team id, transform and companies in that order. On receipt, each company is linked back
 * to this position, so company spawning can reach the position's transform and team.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Transform = BelroTo.Sdk.Internals.Transform;

namespace BelroTo.Mod
{
    class EpicBattleSpawnPosition : INetmsgTransmissionType
    {
        private static TransformNetworkElement _positionNetowrkElement = new TransformNetworkElement();
        private static ListNetworkElement<EpicBattleCompany> _companiesNetworkElement =
            new ListNetworkElement<EpicBattleCompany>(length: 3, singleElementElement: new GenericTransmissionTypeNetworkElement<EpicBattleCompany>());

        public int Id;
        public bool Active;
        public List<EpicBattleCompany> Companies;
        public Transform Position;

        EpicBattleTeam _team;
        public EpicBattleTeam Team
        {
            get => _team;
            set
            {
                if (_team == value) return;

                _team = value;
                // The early return on an equal team keeps a repeated assignment from adding this
                // position twice.
                _team?.SpawnPositions.Add(this);
            }
        }

        public void NetmsgPut(Message message)
        {
            // Id fits 8 bits, as a company id does, and team id 2 bits, enough for teams 0 to 2.
            message.PutInt(Id, 8);
            message.PutBool(Active);
            message.PutInt(_team.Id, 2, 0);
            _positionNetowrkElement.MessagePut(message, Position);
            _companiesNetworkElement.MessagePut(message, Companies);
        }

        public void FromNetmsg(Message message, Sdk.Internals.Network.Player sender)
        {
            Id = message.TakeInt( 8);
            Active = message.TakeBool();
            // The team id from the message indexes Teams directly. Only ids 1 and 2 pass the cast,
            // since slot 0 is a plain Team.
            Team = (EpicBattleTeam)BelroTo.EpicBattle.Teams[message.TakeInt(2, 0)];
            _positionNetowrkElement.MessageGet(message, sender);
            Position = _positionNetowrkElement.Value;
            _companiesNetworkElement.MessageGet(message, sender);
            Companies = _companiesNetworkElement.Value;


            // The back-link lets EpicBattleCompany.SpawnPlayers read Position and Team from each
            // received company.
            foreach (var company in Companies)
            {
                company.SpawnPosition = this;
            }
        }
    }
}
