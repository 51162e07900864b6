/*
 * Handles capturable-point messages in the sequential battle mode. Constructing the outer class
 * creates one instance of each nested action and stores it in a static property. Other code
 * reaches the actions through those properties, and building the class again replaces them. Most
 * handlers throw unless they run on the client connection. They then read their network elements,
 * resolve point ids through the client's CapturablePoints collection, and forward the result to
 * the CapturablePoints controller or the HUD. Handlers that index CapturablePoints by id need that
 * id to be present there already when the message arrives.
 */
using System;
using System.Linq;
using BelroTo.Mod.GameModes.SequentialBattle.Client;
using static BelroTo.Mod.GameModes.SequentialBattle.Controllers.SequentialControllers;
using BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction
{
	/// <summary>
	/// Holds no instance state; every action it builds is stored in a static property.
	/// </summary>
	internal class SequentialBattleNetworkCapurablePoints
	{
		public SequentialBattleNetworkCapurablePoints()
		{
			AddCapturablePoints = new AddCapturablePointsNetworkActon();
			AddAdditionalPoints = new AddAdditionalPointsAction();
			PointsActivated = new PointsActivatedNetworkAction();
			FlagActivatingStarted = new FlagActivatingStartedNetworkActon();
			PointCaptured = new PointCapturedNetworkActon();
			PointReinforced = new PointReinforcedNetworkAction();
			PointWeakened = new PointWeakenedNetworkAction();
			FlagActivatingCanceled = new FlagActivatingCanceledNetworkActon();
			SetPointsNumber = new SetPointsNumberNetworkActon();
			PointBecameNeutral = new PointBecameNeutralNetworkActon();
		}

		/// <summary>
		/// These properties are set only through their private setters in the constructor, so they
		/// read as null until an instance has been created.
		/// </summary>
		public static AbstractNetmsgAction AddAdditionalPoints { get; private set; }
		public static AbstractNetmsgAction PointsActivated { get; private set; }

		public static AbstractNetmsgAction AddCapturablePoints { get; private set; }

		public static AbstractNetmsgAction PointReinforced { get; private set; }

		public static AbstractNetmsgAction PointWeakened { get; private set; }

		public static AbstractNetmsgAction ContestedPointSelected { get; private set; }

		public static AbstractNetmsgAction SetPointsNumber { get; private set; }

		public static AbstractNetmsgAction FlagActivated { get; private set; }

		public static AbstractNetmsgAction FlagActivatingStarted { get; private set; }

		public static AbstractNetmsgAction PointCapturingAvailable { get; private set; }

		public static AbstractNetmsgAction FlagActivatingCanceled { get; private set; }

		public static AbstractNetmsgAction FlagSecured { get; private set; }

		public static AbstractNetmsgAction PointCaptured { get; private set; }

		public static AbstractNetmsgAction PointBecameNeutral { get; private set; }

		public static AbstractNetmsgAction StageTransition { get; private set; }
		

		/// <summary>
		/// Carries four point counts and passes them to the HUD. The elements are created in the
		/// order total, team 1, team 2, neutral rather than in the field order above, and the
		/// handler passes them to SetPoints in that same order.
		/// </summary>
		private class SetPointsNumberNetworkActon : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _team1Points;
			private readonly IntNetworkElementBits _team2Points;
			private readonly IntNetworkElementBits _totalPoints;
			private readonly IntNetworkElementBits _neutralPoints;

			public SetPointsNumberNetworkActon()
			{
				// Every element is created with this action as its owner and a 16-bit width, so no
				// count can exceed what 16 bits hold.
				_totalPoints = new IntNetworkElementBits(this, 16);
				_team1Points = new IntNetworkElementBits(this, 16);
				_team2Points = new IntNetworkElementBits(this, 16);
				_neutralPoints = new IntNetworkElementBits(this, 16);
			}

			public override string Name
			{
				get { return "SetPointsNumberNetworkActon"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				// This is the guard used by most handlers here: the message is accepted only on
				// the client connection, and any other side raises SystemException before client
				// state is touched.
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");

				BelroTo.SequentialBattle.Client.Hud.SetPoints(_totalPoints.Value, _team1Points.Value, _team2Points.Value, _neutralPoints.Value);
			}
		}

		/// <summary>
		/// Carries no elements, so receiving it is enough to trigger AddAdditionalFlags. Unlike
		/// most handlers in this file, it has no connection check and runs on whichever side
		/// receives it.
		/// </summary>
		private class AddAdditionalPointsAction : AbstractNetmsgAction
		{
			public override string Name
			{
				get { return "AddAdditionalPoints"; }
			}


			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				Controllers.SequentialControllers.SequentialBattle.AddAdditionalFlags();
			}
		}

		private class AddCapturablePointsNetworkActon : AbstractNetmsgAction
		{
			private readonly ListNetworkElement<SequentialBattlePointClientInfo> _points;

			public AddCapturablePointsNetworkActon()
			{
				// The list element is created with 12 as its second argument and with a generic
				// per-item element built from null; each item decodes to a
				// SequentialBattlePointClientInfo.
				_points =
					new ListNetworkElement<SequentialBattlePointClientInfo>(this, 12,
						new GenericTransmissionTypeNetworkElement<SequentialBattlePointClientInfo>(null));
			}

			public override string Name
			{
				get { return "AddCapturablePoints"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");

				// The whole decoded list is handed to the controller in a single call instead of
				// point by point.
				var points = _points.Value;
				Controllers.SequentialControllers.CapturablePoints.AddCapturablePointsClient(points);
			}
		}

		/// <summary>
		/// Carries a point id and a team id, each 16 bits wide; the client resolves the point and
		/// reports that this team started capturing it.
		/// </summary>
		private class FlagActivatingStartedNetworkActon : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _pointId;
			private readonly IntNetworkElementBits _teamId;

			public FlagActivatingStartedNetworkActon()
			{
				_pointId = new IntNetworkElementBits(this, 16);
				_teamId = new IntNetworkElementBits(this, 16);
			}

			public override string Name
			{
				get { return "FlagCapturingStartedNetworkActon"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");

				var id = _pointId.Value;
				var team = _teamId.Value;
				// The received id indexes the client's CapturablePoints collection, so the point
				// must already be registered there when this message arrives.
				var point = BelroTo.SequentialBattle.Client.CapturablePoints[id];
				Controllers.SequentialControllers.CapturablePoints.PointCapturingStartedClient(point, team);
			}
		}

		private class FlagActivatingCanceledNetworkActon : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _pointId;

			public FlagActivatingCanceledNetworkActon()
			{
				_pointId = new IntNetworkElementBits(this, 16);
			}

			public override string Name
			{
				get { return "FlagActivatingCanceledNetworkActon"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");

				var id = _pointId.Value;
				var point = BelroTo.SequentialBattle.Client.CapturablePoints[id];
				Controllers.SequentialControllers.CapturablePoints.PointCapturingCanceledClient(point);
				// After the controller call, the contested point's ActivatingInProgress flag is
				// cleared. The null check lets this message arrive when no contested point is set.
				if (BelroTo.SequentialBattle.Client.ContestedPoint != null)
				{
					BelroTo.SequentialBattle.Client.ContestedPoint.ActivatingInProgress = false;
				}
			}
		}

		/// <summary>
		/// Uses the same id-plus-team layout as the capturing-started message and forwards the
		/// result to PointWeakenedClient.
		/// </summary>
		private class PointWeakenedNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _pointId;
			private readonly IntNetworkElementBits _teamId;

			public PointWeakenedNetworkAction()
			{
				_pointId = new IntNetworkElementBits(this, 16);
				_teamId = new IntNetworkElementBits(this, 16);
			}

			public override string Name
			{
				get { return "PointWeakenedNetworkAction"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");

				var id = _pointId.Value;
				var team = _teamId.Value;
				var point = BelroTo.SequentialBattle.Client.CapturablePoints[id];

				Controllers.SequentialControllers.CapturablePoints.PointWeakenedClient(point, team);
			}
		}

		/// <summary>
		/// Adds a bool to the id-plus-team layout; that bool is passed unchanged to
		/// PointReinforcedClient.
		/// </summary>
		private class PointReinforcedNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _pointId;
			private readonly IntNetworkElementBits _teamId;
			private readonly BoolNetworkElement _message;

			public PointReinforcedNetworkAction()
			{
				_pointId = new IntNetworkElementBits(this, 16);
				_teamId = new IntNetworkElementBits(this, 16);
				_message = new BoolNetworkElement(this);
			}

			public override string Name
			{
				get { return "PointReinforcedNetworkAction"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");

				var id = _pointId.Value;
				var team = _teamId.Value;
				var point = BelroTo.SequentialBattle.Client.CapturablePoints[id];

				Controllers.SequentialControllers.CapturablePoints.PointReinforcedClient(point, team, _message.Value);
			}
		}

		/// <summary>
		/// Uses the id-plus-team layout; the team id is passed with the resolved point to
		/// PointCapturedClient.
		/// </summary>
		private class PointCapturedNetworkActon : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _pointId;
			private readonly IntNetworkElementBits _teamId;

			public PointCapturedNetworkActon()
			{
				_pointId = new IntNetworkElementBits(this, 16);
				_teamId = new IntNetworkElementBits(this, 16);
			}

			public override string Name
			{
				get { return "PointCapturedNetworkActon"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");

				var id = _pointId.Value;
				var teamId = _teamId.Value;
				var point = BelroTo.SequentialBattle.Client.CapturablePoints[id];

				Controllers.SequentialControllers.CapturablePoints.PointCapturedClient(point, teamId);
			}
		}

		/// <summary>
		/// Activates points by their shared Index rather than by point id.
		/// </summary>
		private class PointsActivatedNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _pairIndex;
			private readonly BoolNetworkElement _message;

			public PointsActivatedNetworkAction()
			{
				_pairIndex = new IntNetworkElementBits(this, 16);
				_message = new BoolNetworkElement(this);
			}

			public override string Name
			{
				get { return "PointActivatedNetworkAction"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");

				// Every entry whose Index equals the received pair index is set Active. For
				// example, pair index 3 activates each point with Index 3, and nothing changes if
				// no point has it. Entries are changed in place, and none are added or removed.
				foreach (var c in BelroTo.SequentialBattle.Client.CapturablePoints.Where(p => p.Value.Index == _pairIndex.Value))
				{
					c.Value.Active = true;
				}

				// The bool only decides whether players also see the orange expansion notice; the
				// points are activated either way.
				if (_message.Value)
				{
					GeneralClientMessages.AddMessage("The battle is expanding! Two new flags have been added.",
						GuiColor.Orange);
				}
			}
		}

		/// <summary>
		/// Carries only a 16-bit point id; the resolved point is passed to PointBecameNeutral.
		/// </summary>
		private class PointBecameNeutralNetworkActon : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _pointId;

			public PointBecameNeutralNetworkActon()
			{
				_pointId = new IntNetworkElementBits(this, 16);
			}

			public override string Name
			{
				get { return "PointBecameNeutralNetworkActon"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");

				var id = _pointId.Value;
				var point = BelroTo.SequentialBattle.Client.CapturablePoints[id];

				Controllers.SequentialControllers.CapturablePoints.PointBecameNeutral(point);
			}
		}
	}
}
