/*
 * Handles the two messages that bring a joining client into the battle. The welcome message names
 * both teams, moves the camera to the battle position and sets when the battle ends. The other
 * message tells the client that its initial sync is complete. Both are accepted only on the client
 * connection.
 */
using System;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.GameModes.SequentialBattle.Client;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction
{
	internal class SequentialBattleNetworkPlayerInitialization
	{
		public SequentialBattleNetworkPlayerInitialization()
		{
			SynchronizingFinishedMessage = new SynchronizingFinishedNetworkAction();
			WelcomeMessage = new WelcomeMessageNetworkAction();
		}

		public static AbstractNetmsgAction WelcomeMessage { get; private set; }
		public static AbstractNetmsgAction SynchronizingFinishedMessage { get; private set; }

		private class WelcomeMessageNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _battleEnds;
			private readonly TransformNetworkElement _battlePos;
			private readonly StringNetworkElement _team1Name;
			private readonly StringNetworkElement _team2Name;

			public WelcomeMessageNetworkAction()
			{
				// Elements are created with the names first, then the end time, then the position,
				// which differs from the field declaration order.
				_team1Name = new StringNetworkElement(this);
				_team2Name = new StringNetworkElement(this);
				_battleEnds = new IntNetworkElementBits(this, 32);
				_battlePos = new TransformNetworkElement(this);
			}

			public override string Name
			{
				get { return "WelcomeMessage"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");
				var defTeam = BelroTo.SequentialBattle.GetTeam(1);
				var attTeam = BelroTo.SequentialBattle.GetTeam(2);
				// The first received name goes to team 1 and the second to team 2.
				defTeam.Name = _team1Name.Value;
				attTeam.Name = _team2Name.Value;
				// The same transform is used both for the logic camera and as the viewer position,
				// so both start at the battle position.
				BelroTo.Game.LogicCamera.SetCameraPos(_battlePos.Value, 0, 0);
				Camera.ViewerPosition = _battlePos.Value;

				Sdk.Internals.Game.Message("WelcomeMessage");
				// The end time arrives as an offset and is converted to absolute local time.
				// Engine.Time is truncated to int before the offset is added, so Engine.Time 125.7
				// with an offset of 600 gives BattleEnds 725.
				BelroTo.SequentialBattle.State.BattleEnds = (int)Engine.Time + _battleEnds.Value;
			}
		}

		private class SynchronizingFinishedNetworkAction : AbstractNetmsgAction
		{
			public override string Name
			{
				get { return "SynchronizingFinished"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Must be client");

				BelroTo.SequentialBattle.Client.InitialSyncFinished();
			}

			public SynchronizingFinishedNetworkAction()
			{
			}
		}
	}
}
