/*
 * Defines the network messages that carry capturable point state between server and clients, each
 * a private AbstractNetmsgAction subclass exposed through a static property. A client asks to
 * interact with PointInteractionRequest, and the server checks the point and answers with
 * PointInteractionResponse or StopPointInteraction. The remaining messages broadcast point
 * creation, removal and lifecycle changes. Each handler first checks which side it runs on and
 * throws on the wrong side, then reads its declared elements and forwards the values to
 * NewCapturablePointsManager or its events.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;

namespace BelroTo.Mod {
   internal class CapturablePointsNetworkMessages {
        public static AbstractNetmsgAction AddActivatablePoint { get; private set; }
        public static AbstractNetmsgAction RemovePoint { get; private set; }
        
        public static AbstractNetmsgAction PointActivated { get; private set; }
        public static AbstractNetmsgAction PointActivatingStarted { get; private set; }
        public static AbstractNetmsgAction PointCapturingAvailable { get; private set; }
        public static AbstractNetmsgAction PointCapturingCanceled { get; private set; }
        public static AbstractNetmsgAction PointCaptured { get; private set; }
        public static AbstractNetmsgAction PointInteractionRequest { get; private set; }
        public static AbstractNetmsgAction PointInteractionResponse { get; private set; }
        public static AbstractNetmsgAction StopPointInteraction { get; private set; }

        /// <summary>
        /// Creating an instance assigns every static message property; before that they are null,
        /// so this must run before any send or receive, and another instance replaces them all.
        /// </summary>
        public CapturablePointsNetworkMessages() {
            PointInteractionRequest = new PointInteractionRequestNetworkAction();
            AddActivatablePoint = new AddActivatablePointNetworkMessage();
            RemovePoint = new RemovePointNetworkAction();
            PointActivated = new PointActivatedNetworkActon();
            PointActivatingStarted = new PointActivatingStartedNetworkActon();
            PointCapturingAvailable = new PointCapturingAvailableNetworkActon();
            PointCaptured = new PointCapturedNetworkActon();
            PointCapturingCanceled = new PointCapturingCanceledNetworkActon();
            PointInteractionResponse = new PointInteractionResponseNetworkAction();
            StopPointInteraction = new StopPointInteractionNetworkAction();
        }

        /// <summary>
        /// The client's request to interact with a point; this is the only handler here that must
        /// run on the server.
        /// </summary>
        private class PointInteractionRequestNetworkAction : AbstractNetmsgAction {
            private readonly IntNetworkElementBits _flagId;
            public override string Name => "PointInteractionRequestNetworkAction";
            public PointInteractionRequestNetworkAction() {
                // The point id is declared with width 32 here, while other messages use 16 or 6,
                // so an id must fit the narrowest message it travels in.
                _flagId =new IntNetworkElementBits(this, 32);
            }
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Server) {
                    throw new SystemException("Must be server!");
                }
               
                // The server alone decides eligibility from the point id and the sender's player
                // id. A granted request raises the activating-started server event before the
                // client is answered, and a refused one tells only the sender to stop.
                if (BelroTo.Game.NewCapturablePointsManager.PointCanBeCaptured(_flagId.Value,sender.Id)) {
                    BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnPointActivatingStartedServer(_flagId.Value,sender.Id);
                    PointInteractionResponse.SendToClient(sender);
                }
                else {
                    StopPointInteraction.SendToClient(sender);
                }

            }
        }

        /// <summary>
        /// Tells the client to end its local interaction; it carries no data and only raises the
        /// client event.
        /// </summary>
        private class StopPointInteractionNetworkAction : AbstractNetmsgAction {
            public override string Name => "StopPointInteractionNetworkAction";
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection!= NetmsgConnection.Client) {
                    throw new SystemException("Must be client");
                }
                BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnStopPointInteractionClient();
            }
        }
        /// <summary>
        /// Sent only to the requesting client, when its request was granted.
        /// </summary>
        private class PointInteractionResponseNetworkAction : AbstractNetmsgAction {
            public override string Name => "PointInteractionResponseNetworkAction";
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Client) {
                    throw new SystemException("Must be Client!");
                }
                BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnPointInteractionResponseClient();
            }
        }
        /// <summary>
        /// Announces that a point can be captured; it carries only the point id.
        /// </summary>
        private class PointCapturingAvailableNetworkActon:AbstractNetmsgAction {
            private readonly IntNetworkElementBits _pointId;
            public PointCapturingAvailableNetworkActon() {
                _pointId = new IntNetworkElementBits(this, 16);
            }
            public override string Name => "PointCapturingAvailableNetworkActon";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Client) {
                    throw new SystemException("Must be client");
                }

                int pointid = _pointId.Value;
                BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnPointCapturingAvailableClient(pointid);
            }
        }
        private class PointActivatedNetworkActon : AbstractNetmsgAction {
            private readonly IntNetworkElementBits _pointId;
            private readonly IntNetworkElementBits _playerId;
            public PointActivatedNetworkActon() {
                _pointId = new IntNetworkElementBits(this, 16);
                _playerId = new IntNetworkElementBits(this, 16);
            }
            public override string Name => "PointActivatedNetworkActon";
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Client) {
                    throw new SystemException("Must be client");
                }

                int pointid = _pointId.Value;
                // The point must already exist on the client, added through AddActivatablePoint.
                // The local copy's ActivatedTeam is set from the player's team before the event
                // fires, so subscribers see the new team.
                var point = BelroTo.Game.NewCapturablePointsManager.Get<ActivatableCapturablePoint>(_pointId.Value, false);
                var player = Network.GetPlayerById(_playerId.Value);
                point.ActivatedTeam = player.Get<PlayerData>().Team;
                int playerid = _playerId.Value;
                BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnPointActivatedClient(pointid, playerid);

                
            }
        }
        /// <summary>
        /// Broadcast when a player starts activating; it forwards the point and player id to the
        /// client event without changing local point state.
        /// </summary>
        private class PointActivatingStartedNetworkActon : AbstractNetmsgAction {
            private readonly IntNetworkElementBits _pointId;
            private readonly IntNetworkElementBits _playerId;
            public PointActivatingStartedNetworkActon() {
                _pointId = new IntNetworkElementBits(this, 16);
                _playerId = new IntNetworkElementBits(this, 16);
            }
            public override string Name => "PointCapturingStartedNetworkActon";
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Client) {
                    throw new SystemException("Must be client");
                }

                int pointid = _pointId.Value;
                int playerid = _playerId.Value;
                BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnPointActivatingStartedClient(pointid,playerid);
            }
        }
        /// <summary>
        /// Broadcast when an interaction is stopped; the sending side excludes the server itself,
        /// and only the point id is carried.
        /// </summary>
        private class PointCapturingCanceledNetworkActon:AbstractNetmsgAction {
            private readonly IntNetworkElementBits _pointId;
            public PointCapturingCanceledNetworkActon() {
                _pointId = new IntNetworkElementBits(this, 16);
            }
            public override string Name => "PointCapturingCanceledNetworkActon";
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Client) {
                    throw new SystemException("Must be client");
                }

                BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnPointCapturingCanceledClient(_pointId.Value);
            }
        }
        /// <summary>
        /// Broadcast when the capture timer completes with the activating team's id; the handler
        /// only raises the client event and leaves the local point's fields unchanged.
        /// </summary>
        private class PointCapturedNetworkActon:AbstractNetmsgAction {
            private readonly IntNetworkElementBits _pointId;
            private readonly IntNetworkElementBits _teamId;
            public PointCapturedNetworkActon() {
                _pointId = new IntNetworkElementBits(this, 16);
                _teamId = new IntNetworkElementBits(this, 16);

            }
            public override string Name => "PointCapturedNetworkActon";
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Client) {
                    throw new SystemException("Must be client");
                }

                int pointid = _pointId.Value;
                int teamid = _teamId.Value;
                BelroTo.Game.NewCapturablePointsManager.CapturablePointsEvents.OnPointCapturedClient(pointid,teamid);
            }
        }

        /// <summary>
        /// A full snapshot of one point, sent by ActivatableCapturablePoint.SendToPlayer to a
        /// single client. The elements are created in the same order as SendToPlayer's arguments:
        /// id, enabled, holder, three durations, stop flag, activated team, both progress values,
        /// prop id, status and inactive mode.
        /// </summary>
        private class AddActivatablePointNetworkMessage : AbstractNetmsgAction {
            private readonly IntNetworkElementBits _id;
            private readonly BoolNetworkElement _enabled;
            private readonly IntNetworkElementBits _teamHolder;
            private readonly IntNetworkElementBits _activatingDuration;
            private readonly IntNetworkElementBits _capturingDuration;
            private readonly IntNetworkElementBits _decayingDuration;
            private readonly BoolNetworkElement _stopProgressWhenActivating;
            private readonly IntNetworkElementBits _activatedTeam;
            private readonly FloatNetworkElement _activatingProgress;
            private readonly FloatNetworkElement _capturingProgress;
            private readonly IntNetworkElementBits _propId;
            private readonly EnumNetworkElement<ActivatableCapturablePoint.Status> _status;
            private readonly EnumNetworkElement<ActivatableCapturablePoint.PointInactiveMode> _inactiveMode;
            public AddActivatablePointNetworkMessage() {
                // The point id has width 6 here and in RemovePoint, narrower than the 16 used by
                // the lifecycle messages.
                _id = new IntNetworkElementBits(this, 6);
                _enabled = new BoolNetworkElement(this);
                // The sender writes -1 for a null team, and the handler below turns -1 back into
                // null; the same holds for the activated team.
                _teamHolder = new IntNetworkElementBits(this, 4, -1);
                // Durations are integers with widths 8, 12 and 12, so activation, capture and
                // decay durations must fit those widths.
                _activatingDuration = new IntNetworkElementBits(this, 8);
                _capturingDuration = new IntNetworkElementBits(this, 12);
                _decayingDuration = new IntNetworkElementBits(this, 12);
                _stopProgressWhenActivating = new BoolNetworkElement(this);
                _activatedTeam = new IntNetworkElementBits(this, 4, -1);
                // Progress travels as a value from 0 to 1 with a 0.01 step, so clients see it at
                // that resolution rather than as the server's exact float.
                _activatingProgress = new FloatNetworkElement(this, 0, 1, 0.01f);
                _capturingProgress = new FloatNetworkElement(this, 0, 1, 0.01f);
                _propId = new IntNetworkElementBits(this, 16);
                _status = new EnumNetworkElement<ActivatableCapturablePoint.Status>(this);
                _inactiveMode = new EnumNetworkElement<ActivatableCapturablePoint.PointInactiveMode>(this);
            }
            public override string Name => "AddActivatablePoint";
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Client) {
                    throw new Exception("Should only be called on client");
                }
                Game.Message("AddActivatablePoint");
                // Builds a fresh client-side point rather than updating an existing one. Team ids
                // index BelroTo.Game.Teams directly, and the prop is looked up by id in World.
                // Fields not in the message, such as TeamCaptureDuration and LastInteractedAgent,
                // keep their defaults on the client.
                var point = new ActivatableCapturablePoint {
                    Id = _id.Value,
                    Enabled = _enabled.Value,
                    TeamHolder = _teamHolder.Value==-1?null: BelroTo.Game.Teams[_teamHolder.Value],
                    ActivatingDuration= _activatingDuration.Value,
                    CapturingDuration = _capturingDuration.Value,
                    DecayingDuration = _decayingDuration.Value,
                    StopProgressWhenActivating = _stopProgressWhenActivating.Value,
                    ActivatedTeam = _activatedTeam.Value==-1?null:BelroTo.Game.Teams[_activatedTeam.Value],
                    ActivatingProgress = _activatingProgress.Value,
                    CapturingProgress = _capturingProgress.Value,
                    Prop = World.GetPropById(_propId.Value),
                    PointStatus = _status.Value,
                    InactiveMode = _inactiveMode.Value
                };
                
                // Once added, the point can be found by later messages such as PointActivated and
                // RemovePoint, which look points up by id.
                BelroTo.Game.NewCapturablePointsManager.Points.Add(point);
                
            }
        }

        private class RemovePointNetworkAction : AbstractNetmsgAction {
            private IntNetworkElementBits _id;
            public RemovePointNetworkAction() {
                _id = new IntNetworkElementBits(this, 6);
            }
            public override string Name => "RemoveCapturablePoint";
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Client) {
                    throw new Exception("Should only be called on client");
                }

                // Takes the first point with a matching id. An id with no point throws instead of
                // being ignored, and a found point removes itself through Remove.
                var item = BelroTo.Game.NewCapturablePointsManager.Points.FirstOrDefault(capturablePoint =>
                    capturablePoint.Id == _id.Value);
                if (item == null) {
                    throw new Exception("Tried to remove non-existing point");
                }
                item.Remove();
                
            }
        }
    }
}
