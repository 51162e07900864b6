/*
 * Handles every squad network message in both directions, with the connection value deciding
 * whether a handler runs its server or client side. Server-side handlers (create, join, kick, ban,
 * respawn on leader) check that the sender is allowed to act, then call
 * `ConquestControllers.Squads`. Failed checks go back to the sender through `ConquestBattleError`
 * instead. Client-side handlers apply the server's state to the shared
 * `ConquestControllers.Squads.Squads` list and to `Client.PlayerSquad`, and most refresh the squad
 * menu afterwards. `SetWaypoint` and `PlayerLeftSquad` accept both directions. Each action
 * instance lives in a static property set when this class is constructed.
 */
namespace BelroTo.Mod.GameModes.ConquestBattle
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Sdk.Internals;
    using Sdk.Internals.Network;

    #endregion

    internal class ConquestBattleNetworkSquads
    {
        /// <summary>
        /// Re-evaluated on each access, so handlers read the conquest client that exists when the
        /// message arrives.
        /// </summary>
        private static ConquestBattleClient Client => global::BelroTo.Mod.BelroTo.ConquestBattle.Client;

        #region Constructors and Destructors

        /// <summary>
        /// All thirteen static action properties are created here. Handlers that send other
        /// actions, such as the respawn request sending `RespawnOnLeaderSuccess`, depend on this
        /// constructor having run first.
        /// </summary>
        public ConquestBattleNetworkSquads()
        {
            CreateSquadRequest = new CreateSquadRequestNetworkActon();
            SquadCreated = new SquadCreatedNetworkActon();
            AllSquadsInfo = new AllSquadsInfoNetworkActon();
            JoinSquadRequest = new JoinSquadRequestNetworkActon();
            PlayerJoinSquad = new PlayerJoinSquadNetworkActon();
            PlayerLeftSquad = new PlayerLeftSquadNetworkActon();
            RespawnOnLeaderRequest = new RespawnOnLeaderRequestNetworkActon();
            SquadChangedLeader = new SquadChangedLeaderNetworkActon();
            SquadDestroyed = new SquadDestroyedNetworkActon();
            RespawnOnLeaderSuccess = new RespawnOnLeaderSuccessNetworkActon();
            KickPlayer = new KickPlayerNetworkActon();
            BanPlayer = new BanPlayerNetworkActon();
            SetWaypoint = new SetWaypointNetworkActon();
        }

        #endregion

        #region Public Properties

        public static AbstractNetmsgAction CreateSquadRequest { get; private set; }
        public static AbstractNetmsgAction SquadCreated { get; private set; }
        public static AbstractNetmsgAction AllSquadsInfo { get; private set; }
        public static AbstractNetmsgAction JoinSquadRequest { get; private set; }
        public static AbstractNetmsgAction PlayerJoinSquad { get; private set; }
        public static AbstractNetmsgAction PlayerLeftSquad { get; private set; }
        public static AbstractNetmsgAction RespawnOnLeaderRequest { get; private set; }
        public static AbstractNetmsgAction RespawnOnLeaderSuccess { get; private set; }
        public static AbstractNetmsgAction SquadChangedLeader { get; private set; }
        public static AbstractNetmsgAction SquadDestroyed { get; private set; }
        public static AbstractNetmsgAction SetWaypoint { get; private set; }
        public static AbstractNetmsgAction KickPlayer { get; private set; }
        public static AbstractNetmsgAction BanPlayer { get; private set; }

        #endregion

        #region

        /// <summary>
        /// Runs on both sides. On the server it updates the squad's waypoint for a leader's
        /// request; on the client it applies the waypoint the server sent.
        /// </summary>
        private class SetWaypointNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly IntNetworkElementBits
                _squadId;

            private readonly VectorNetworkElement _waypoint;



            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "SetWaypointNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public SetWaypointNetworkActon()
            {
                _squadId = new IntNetworkElementBits(this, 16);
                _waypoint = new VectorNetworkElement(this);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Squad lookup by id through `FirstOrDefault`, which yields null when no squad
                // matches. The server branch below checks for that null before acting.
                var squad = ConquestControllers.Squads.Squads.FirstOrDefault(s => s.Id == _squadId.Value);
                var waypoint = _waypoint.Value;

                // The waypoint is accepted only from the squad's current leader. With
                // `SquadLeader` null the `?.` comparison evaluates to false, so a leaderless squad
                // rejects every waypoint request.
                if (connection == NetmsgConnection.Server && squad != null && squad.SquadLeader?.PlayerId == sender.Id)
                {
                    ConquestControllers.Squads.SetSquadWaypoint(squad, waypoint);
                }

                // The client branch has no sender or leader check and forwards the looked-up squad
                // and vector as they are.
                if (connection == NetmsgConnection.Client)
                {
                    ConquestControllers.Squads.SetSquadWaypointClient(squad, waypoint);
                }
            }

            #endregion
        }

        /// <summary>
        /// Server-only request from a squad leader to remove another member. The removal reuses the
        /// normal leave path with the kicked player's id.
        /// </summary>
        private class KickPlayerNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly IntNetworkElementBits _squadId;

            private readonly IntNetworkElementBits _playerId;

            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "KickPlayerNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public KickPlayerNetworkActon()
            {
                _squadId = new IntNetworkElementBits(this, 16);
                _playerId = new IntNetworkElementBits(this, 16);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new SystemException("Should be Server!");
                }

                var squad = ConquestControllers.Squads.Squads.FirstOrDefault(s => s.Id == _squadId.Value);
                var playerId = _playerId.Value;

                // Only the leader of the named squad may kick. A request from anyone else, or for
                // an unknown squad id, is ignored without sending an error back.
                if (squad != null && squad.SquadLeader?.PlayerId == sender.Id)
                {
                    ConquestControllers.Squads.PlayerLeftSquad(playerId, squad);
                }
            }

            #endregion
        }

        /// <summary>
        /// Server-only request from a squad leader that bans a player and then removes them from
        /// the squad.
        /// </summary>
        private class BanPlayerNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly IntNetworkElementBits _squadId;

            private readonly IntNetworkElementBits _playerId;

            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "BanPlayerNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public BanPlayerNetworkActon()
            {
                _squadId = new IntNetworkElementBits(this, 16);
                _playerId = new IntNetworkElementBits(this, 16);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new SystemException("Should be Server!");
                }

                var squad = ConquestControllers.Squads.Squads.FirstOrDefault(s => s.Id == _squadId.Value);
                var playerId = _playerId.Value;

                if (squad != null && squad.SquadLeader?.PlayerId == sender.Id)
                {
                    // The ban is recorded before the removal. A later join request from this
                    // player then fails on the `BannedPlayers` check in the join handler, with the
                    // banned error.
                    squad.BannedPlayers.Add(playerId);

                    ConquestControllers.Squads.PlayerLeftSquad(playerId, squad);
                }
            }

            #endregion
        }

        /// <summary>
        /// Client-only notice that a squad no longer exists.
        /// </summary>
        private class SquadDestroyedNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly IntNetworkElementBits
                _squadId;

            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "SquadDestroyedNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public SquadDestroyedNetworkActon()
            {
                _squadId = new IntNetworkElementBits(this, 16);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Should be client!");
                }

                var squad = ConquestControllers.Squads.Squads.FirstOrDefault(s => s.Id == _squadId.Value);

                // An unknown id is tolerated and nothing is removed. The menu is still refreshed
                // either way.
                if (squad != null)
                {
                    ConquestControllers.Squads.Squads.Remove(squad);
                }

                Client.Menu.RefreshSquadScreen();
            }

            #endregion
        }

        /// <summary>
        /// Client-only notice that a squad has a new leader. The player id names that leader and
        /// the squad id selects the squad.
        /// </summary>
        private class SquadChangedLeaderNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly IntNetworkElementBits _playerId;

            private readonly IntNetworkElementBits
                _squadId;

            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "SquadChangedLeaderNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public SquadChangedLeaderNetworkActon()
            {
                _playerId = new IntNetworkElementBits(this, 16);
                _squadId = new IntNetworkElementBits(this, 16);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Should be client!");
                }

                var memberId = _playerId.Value;
                // Looked up with `FirstOrDefault`, so the controller receives null when the client
                // does not know this squad id.
                var newLeaderSquad = ConquestControllers.Squads.Squads.FirstOrDefault(s => s.Id == _squadId.Value);

                ConquestControllers.Squads.SquadChangedLeader(memberId, newLeaderSquad);
            }

            #endregion
        }

        /// <summary>
        /// Runs on both sides. A client asks the server to remove itself, and the server tells
        /// clients which member left.
        /// </summary>
        private class PlayerLeftSquadNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly IntNetworkElementBits _playerId;

            private readonly IntNetworkElementBits
                _squadId;


            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "PlayerLeftSquadNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public PlayerLeftSquadNetworkActon()
            {
                _playerId = new IntNetworkElementBits(this, 16);
                _squadId = new IntNetworkElementBits(this, 16);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Posts a game message each time this action is received, on either side.
                Game.Message("PlayerLeftSquadNetworkActon");

                var memberId = _playerId.Value;

                var squad = ConquestControllers.Squads.Squads.FirstOrDefault(s => s.Id == _squadId.Value);

                if (connection == NetmsgConnection.Server)
                {
                    // On the server the player removed is always the sender; the member id field
                    // is not used. A client can therefore only take itself out of a squad through
                    // this message.
                    ConquestControllers.Squads.PlayerLeftSquad(sender.Id, squad);
                }

                if (connection == NetmsgConnection.Client)
                {
                    // On the client the member id from the message decides who is removed, since
                    // the sender here is the server.
                    ConquestControllers.Squads.PlayerLeftSquadClient(memberId, squad);
                }
            }

            #endregion
        }

        /// <summary>
        /// Has no fields: the message itself is the confirmation that the server respawned this
        /// player on their leader.
        /// </summary>
        private class RespawnOnLeaderSuccessNetworkActon : AbstractNetmsgAction
        {
            #region Public Properties

            public override string Name
            {
                get
                {
                    return "RespawnOnLeaderSuccessNetworkActon";
                }
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Should be Client!");
                }

                // Moves the client's strategic map into its spawned mode once the server confirms
                // the respawn.
                Client.StrategicMap.SwitchToSpawnedMode();
            }
            #endregion
        }

        /// <summary>
        /// Server-only request to respawn the sender at the position of their squad leader, who is
        /// given by player id.
        /// </summary>
        private class RespawnOnLeaderRequestNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly IntNetworkElementBits
                _leaderId;

            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "RespawnOnLeaderRequestNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public RespawnOnLeaderRequestNetworkActon()
            {
                _leaderId = new IntNetworkElementBits(this, 16);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new SystemException("Should be server!");
                }

                var squadLeaderId = _leaderId.Value;

                var squadLeader = Network.Players.FirstOrDefault(p => p.Id == squadLeaderId);

                string error = null;

                // Passes only when some squad has this leader and also lists the sender among its
                // members, so a player cannot respawn on another squad's leader.
                if (!ConquestControllers.Squads.Squads.Any(s => s.SquadLeader != null && s.SquadLeader.PlayerId == squadLeaderId && s.Members.Any(m => m.PlayerId == sender.Id)))
                {
                    error = "not your squad leader!";
                }

                // This check runs after the membership check and overwrites its message. A request
                // that fails both (not in the squad and leader dead) reports "leader is dead!".
                // The null test also guards the `Get` call when the leader id matches no connected
                // player.
                if (squadLeader == null || !squadLeader.Get<ConquestBattlePlayerData>().IsAlive())
                {
                    error = "leader is dead!";
                }

                if (error != null)
                {
                    ConquestBattleNetworkMessages.ConquestBattleError.SendToClient(sender, error);
                    return;
                }

                // The respawn happens before the success message is sent, so the client switches
                // to spawned mode only after the server has placed the player at the leader
                // agent's current position.
                BelroTo.ConquestBattle.Server.RespawnManager.RespawnPlayerOnSquadLeader(sender.Get<ConquestBattlePlayerData>(), squadLeader.Agent.Position);
                RespawnOnLeaderSuccess.SendToClient(sender);
            }

            #endregion
        }

        /// <summary>
        /// Client-only notice that a player joined a squad. The payload is the member's full info
        /// plus the squad id.
        /// </summary>
        private class PlayerJoinSquadNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly GenericTransmissionTypeNetworkElement<MemberSquadInfo> _player;

            private readonly IntNetworkElementBits
                _squadId;

            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "PlayerJoinSquadNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public PlayerJoinSquadNetworkActon()
            {
                _player = new GenericTransmissionTypeNetworkElement<MemberSquadInfo>(this);
                _squadId = new IntNetworkElementBits(this, 16);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Should be client!");
                }

                var newPlayerInfo = _player.Value;
                var squad = ConquestControllers.Squads.Squads.FirstOrDefault(s => s.Id == _squadId.Value);


                // If the joining player is the local one, the client's own squad reference is
                // updated. This happens even when the lookup above returned null.
                if (Network.MyPlayer.Id == newPlayerInfo.PlayerId)
                {
                    Client.PlayerSquad = squad;
                }

                // The member is added only if the squad is known locally, while the menu refresh
                // below runs in both cases.
                squad?.Members.Add(newPlayerInfo);

                Client.Menu.RefreshSquadScreen();
            }

            #endregion
        }

        /// <summary>
        /// Server-only request from a player to join a squad, given by id.
        /// </summary>
        private class JoinSquadRequestNetworkActon : AbstractNetmsgAction
        {
            #region Fields
            private readonly IntNetworkElementBits _squadId;
            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "JoinSquadRequestNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public JoinSquadRequestNetworkActon()
            {
                _squadId = new IntNetworkElementBits(this, 16);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new SystemException("Should be server!");
                }

                var squadId = _squadId.Value;
                var squad = ConquestControllers.Squads.Squads.FirstOrDefault(s => s.Id == squadId);

                // The checks run in order and each failure overwrites `error`, so the last failing
                // check decides the message. For example, a banned player who is already in
                // another squad gets "Player is already in squad!".
                string error = null;

                if (squad == null)
                {
                    error = "ConquestSquad dont exist!";
                }

                // The null guards on this check and the ban check keep them from dereferencing a
                // missing squad. The missing-squad message then stands unless the membership check
                // overrides it.
                if (squad != null && squad.PrivateSquad)
                {
                    error = "Private squad!";
                }

                if (squad != null && squad.BannedPlayers.Contains(sender.Id))
                {
                    error = "You was banned in this squad!";
                }

                // Covers membership in any squad, including the one requested. A player must leave
                // their current squad before joining another.
                if (ConquestControllers.Squads.Squads.Any(s => s.Members.Any(member => member.PlayerId == sender.Id)))
                {
                    error = "Player is already in squad!";
                }


                if (error != null)
                {
                    ConquestBattleNetworkMessages.ConquestBattleError.SendToClient(sender, error);
                    return;
                }

                // Reached only when every check passed, so `squad` is non-null here.
                ConquestControllers.Squads.PlayerJoinSquad(sender, squad);
            }

            #endregion
        }

        /// <summary>
        /// Server-only request to create a squad with a name and a private flag.
        /// </summary>
        private class CreateSquadRequestNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly StringNetworkElement _squadName;
            private readonly BoolNetworkElement _privateSquad;

            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "CreateSquadRequestNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public CreateSquadRequestNetworkActon()
            {
                _squadName = new StringNetworkElement(this);
                _privateSquad = new BoolNetworkElement(this);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new SystemException("Should be server!");
                }

                var squadName = _squadName.Value;
                var isPrivate = _privateSquad.Value;

                // Name and flag are forwarded as received. This handler performs no validation of
                // its own.
                ConquestControllers.Squads.AddNewSquad(sender, squadName, isPrivate);
            }

            #endregion
        }

        /// <summary>
        /// Client-only notice of one newly created squad, carried as a full `ConquestSquad` object.
        /// </summary>
        private class SquadCreatedNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly GenericTransmissionTypeNetworkElement<ConquestSquad> _squad;

            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "SquadCreatedNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public SquadCreatedNetworkActon()
            {
                _squad = new GenericTransmissionTypeNetworkElement<ConquestSquad>(this);
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Should be client!");
                }

                var squad = _squad.Value;

                // Expects the received squad to have a leader, since `SquadLeader` is dereferenced
                // without a null check. When that leader is the local player, this squad becomes
                // the client's own.
                if (Network.MyPlayer.Id == squad.SquadLeader.PlayerId)
                {
                    Client.PlayerSquad = squad;
                }

                // Wraps the single squad in a one-element list so that it goes through the same
                // add path as the bulk squad list.
                ConquestControllers.Squads.AddSquadsClient(new List<ConquestSquad> { squad });

                Client.Menu.RefreshSquadScreen();
            }

            #endregion
        }

        /// <summary>
        /// Client-only message carrying a list of squads, all of which are added to the local squad
        /// list.
        /// </summary>
        private class AllSquadsInfoNetworkActon : AbstractNetmsgAction
        {
            #region Fields

            private readonly ListNetworkElement<ConquestSquad>
                _squads;

            #endregion

            #region Public Properties

            public override string Name
            {
                get
                {
                    return "AllSquadsInfoNetworkActon";
                }
            }

            #endregion

            #region Constructors and Destructors

            public AllSquadsInfoNetworkActon()
            {
                _squads = new ListNetworkElement<ConquestSquad>(this, 8, new GenericTransmissionTypeNetworkElement<ConquestSquad>());
            }

            #endregion

            #region Public Methods and Operators

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Should be client!");
                }

                var squads = _squads.Value;

                // The received list is handed over whole. Merging and handling of duplicates are
                // left to `AddSquadsClient`.
                ConquestControllers.Squads.AddSquadsClient(squads);

                Client.Menu.RefreshSquadScreen();
            }

            #endregion
        }

        #endregion
    }
}
