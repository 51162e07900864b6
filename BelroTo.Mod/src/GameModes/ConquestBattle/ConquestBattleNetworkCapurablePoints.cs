/*
 * Receives server messages about capturable points on the client and hands each event to the
 * matching point controller. Every handler rejects any connection other than the client by
 * throwing. It then reads its network element values and switches on the point type to choose
 * `ConquestControllers.ReinforcementPoints` or `ConquestControllers.VictoryPoints`. Handlers that
 * refer to a single point resolve its id through the client's point collection of that same type
 * before calling the controller. The five handler instances live in static properties, and these
 * stay null until the outer class is constructed.
 */
namespace BelroTo.Mod.GameModes.ConquestBattle
{
    #region

    using System;
    using Sdk.Internals;
    using Sdk.Internals.Network;

    #endregion

    internal class ConquestBattleNetworkCapurablePoints
    {
        /// <summary>
        /// Expression-bodied, so each use re-reads the global conquest client. Handlers therefore
        /// always reach the client object current at message time rather than one captured when
        /// this class was built.
        /// </summary>
        private static ConquestBattleClient Client => global::BelroTo.Mod.BelroTo.ConquestBattle.Client;

        /// <summary>
        /// Assigns the static action properties from an instance constructor. They are null before
        /// the first construction, and building another instance replaces every one of them with
        /// fresh objects.
        /// </summary>
        public ConquestBattleNetworkCapurablePoints()
        {
            AddCapturablePoints = new AddCapturablePointsNetworkActon();
            PointCapturingStarted = new PointCapturingStartedNetworkActon();
            PointCaptured = new PointCapturedNetworkActon();
            PointBecameNeutral = new PointBecameNeutralNetworkActon();
            PointCapturingCanceled = new PointCapturingCanceledNetworkActon();
        }

        public static AbstractNetmsgAction AddCapturablePoints { get; private set; }
        public static AbstractNetmsgAction PointCapturingStarted { get; private set; }
        public static AbstractNetmsgAction PointCapturingCanceled { get; private set; }
        public static AbstractNetmsgAction PointCaptured { get; private set; }
        public static AbstractNetmsgAction PointBecameNeutral { get; private set; }

        /// <summary>
        /// A message carries one list together with one point type, so all points in a single
        /// message are treated as the same type. Reinforcement and victory points must be sent as
        /// separate messages.
        /// </summary>
        private class AddCapturablePointsNetworkActon : AbstractNetmsgAction
        {
            private readonly ListNetworkElement<CapturablePointClientInfo> _points;
            private readonly EnumNetworkElement<CapturablePointType> _pointsType;

            public AddCapturablePointsNetworkActon()
            {
                _points = new ListNetworkElement<CapturablePointClientInfo>(this, 12, new GenericTransmissionTypeNetworkElement<CapturablePointClientInfo>());
                _pointsType = new EnumNetworkElement<CapturablePointType>(this);
            }

            public override string Name
            {
                get
                {
                    return "AddCapturablePoints";
                }
            }

            /// <summary>
            /// The whole received list goes to exactly one controller, chosen by the type field.
            /// Nothing is filtered or split per point.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }

                // The list is read before the type is examined, but it is only used after the
                // switch has picked the controller.
                var points = _points.Value;

                switch (_pointsType.Value)
                {
                    case CapturablePointType.ReinforcementPoint:
                        ConquestControllers.ReinforcementPoints.AddCapturablePointsClient(points);
                        break;
                    case CapturablePointType.VictoryPoint:
                        ConquestControllers.VictoryPoints.AddCapturablePointsClient(points);
                        break;
                    default:
                        // A type value outside the two known kinds throws, so the points in that
                        // message are dropped and no controller sees them.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Carries only a point id and its type; the client resolves the id into its own point
        /// object before notifying the controller.
        /// </summary>
        private class PointCapturingStartedNetworkActon : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _pointId;
            private readonly EnumNetworkElement<CapturablePointType> _pointType;

            public PointCapturingStartedNetworkActon()
            {
                _pointId = new IntNetworkElementBits(this, 16);
                _pointType = new EnumNetworkElement<CapturablePointType>(this);
            }

            public override string Name
            {
                get
                {
                    return "PointCapturingStarted";
                }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }

                // The id is an index into a per-type collection on the client. The same number can
                // name one point in the reinforcement list and a different point in the victory
                // list, which is why the type must travel with it.
                var pointId = _pointId.Value;
                var type = _pointType.Value;

                switch (type)
                {
                    case CapturablePointType.ReinforcementPoint:
                        // Indexer lookup on the client's reinforcement points; what happens for an
                        // id that is not present depends on that collection.
                        var reinforcementPoint = Client.ReinforcementPoints[pointId];

                        ConquestControllers.ReinforcementPoints.PointCapturingStartedClient(reinforcementPoint);
                        break;
                    case CapturablePointType.VictoryPoint:
                        var victoryPoint = Client.VictoryPoints[pointId];

                        ConquestControllers.VictoryPoints.PointCapturingStartedClient(victoryPoint);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Same shape as the capturing-started message (point id plus type), but it routes to the
        /// controllers' cancel methods.
        /// </summary>
        private class PointCapturingCanceledNetworkActon : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _pointId;
            private readonly EnumNetworkElement<CapturablePointType> _pointType;

            public PointCapturingCanceledNetworkActon()
            {
                _pointId = new IntNetworkElementBits(this, 16);
                _pointType = new EnumNetworkElement<CapturablePointType>(this);
            }

            public override string Name
            {
                get
                {
                    return "PointCapturingCanceledNetworkActon";
                }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }

                // Both values are read up front, so the type switch below works on local copies.
                var pointId = _pointId.Value;
                var type = _pointType.Value;

                switch (type)
                {
                    case CapturablePointType.ReinforcementPoint:
                        var reinforcementPoint = Client.ReinforcementPoints[pointId];

                        ConquestControllers.ReinforcementPoints.PointCapturingCanceledClient(reinforcementPoint);
                        break;
                    case CapturablePointType.VictoryPoint:
                        var victoryPoint = Client.VictoryPoints[pointId];

                        ConquestControllers.VictoryPoints.PointCapturingCanceledClient(victoryPoint);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Adds a team id to the point id and type, so the controller learns which team now owns
        /// the point.
        /// </summary>
        private class PointCapturedNetworkActon : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _pointId;
            private readonly IntNetworkElementBits _teamId;
            private readonly EnumNetworkElement<CapturablePointType> _pointType;

            public PointCapturedNetworkActon()
            {
                _pointId = new IntNetworkElementBits(this, 16);
                // The team id is declared between the point id and the type, in the same way as
                // the point id.
                _teamId = new IntNetworkElementBits(this, 16);
                _pointType = new EnumNetworkElement<CapturablePointType>(this);
            }

            public override string Name
            {
                get
                {
                    return "PointCapturedNetworkActon";
                }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }

                var pointId = _pointId.Value;
                // Passed through unchanged as the second argument to either controller. It is not
                // checked against any team list here.
                var teamId = _teamId.Value;
                var type = _pointType.Value;

                switch (type)
                {
                    case CapturablePointType.ReinforcementPoint:
                        var reinforcementPoint = Client.ReinforcementPoints[pointId];

                        ConquestControllers.ReinforcementPoints.PointCapturedClient(reinforcementPoint, teamId);
                        break;
                    case CapturablePointType.VictoryPoint:
                        var victoryPoint = Client.VictoryPoints[pointId];

                        ConquestControllers.VictoryPoints.PointCapturedClient(victoryPoint, teamId);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Point id and type only; no team is sent, since the point is reported as belonging to no
        /// side.
        /// </summary>
        private class PointBecameNeutralNetworkActon : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _pointId;
            private readonly EnumNetworkElement<CapturablePointType> _pointType;

            public PointBecameNeutralNetworkActon()
            {
                _pointId = new IntNetworkElementBits(this, 16);
                _pointType = new EnumNetworkElement<CapturablePointType>(this);
            }

            public override string Name
            {
                get
                {
                    return "PointBecameNeutralNetworkActon";
                }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client)
                {
                    throw new SystemException("Must be client");
                }

                var pointId = _pointId.Value;
                var type = _pointType.Value;

                switch (type)
                {
                    case CapturablePointType.ReinforcementPoint:
                        var reinforcementPoint = Client.ReinforcementPoints[pointId];

                        // Resolves the point first and then hands the object, not the id, to the
                        // reinforcement controller, matching the other per-point handlers.
                        ConquestControllers.ReinforcementPoints.PointBecameNeutralClient(reinforcementPoint);
                        break;
                    case CapturablePointType.VictoryPoint:
                        var victoryPoint = Client.VictoryPoints[pointId];

                        ConquestControllers.VictoryPoints.PointBecameNeutralClient(victoryPoint);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
