/*
 * Defines the three actions used when a player interacts with a flag, and stores them in static
 * properties when the outer class is constructed. FlagInteractionRequest carries a 32-bit flag id
 * and is accepted only on the server connection. FlagInteractionResponse and StopFlagInteraction
 * are accepted only on the client. Receiving the response switches the client's PlayerState to
 * FlagInteraction.
 */
using System;
using BelroTo.Mod.GameModes.SequentialBattle.Client;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction
{
	internal class SequentialBattleNetworkFlagInteraction
	{
		public SequentialBattleNetworkFlagInteraction()
		{
			FlagInteractionRequest = new FlagInteractionRequestNetworkAction();
			FlagInteractionResponse = new FlagInteractionResponseNetworkAction();
			StopFlagInteraction = new StopFlagInteractionNetworkAction();
		}

		public static AbstractNetmsgAction FlagInteractionRequest { get; private set; }
		public static AbstractNetmsgAction FlagInteractionResponse { get; private set; }
		public static AbstractNetmsgAction StopFlagInteraction { get; private set; }

		private class FlagInteractionRequestNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _flagId;

			public FlagInteractionRequestNetworkAction()
			{
				// The flag id uses a full 32 bits, wider than the 16-bit point ids used by the
				// capturable-point messages.
				_flagId = new IntNetworkElementBits(this, 32);
			}

			public override string Name
			{
				get { return "FlagInteractionRequestNetworkAction"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Server)
					throw new SystemException("Must be server!");
			}
		}

		private class StopFlagInteractionNetworkAction : AbstractNetmsgAction
		{
			public override string Name
			{
				get { return "StopFlagInteractionNetworkAction"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Client)
					throw new SystemException("Must be client");
			}
		}

		private class FlagInteractionResponseNetworkAction : AbstractNetmsgAction
		{
			public FlagInteractionResponseNetworkAction()
			{
			}

			public override string Name
			{
				get { return "FlagInteractionResponseNetworkAction"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if (connection != NetmsgConnection.Client)
					throw new SystemException("Must be Client!");
				// The response carries no data. Its arrival alone moves the local player into the
				// flag-interaction state, after the client-only check has passed.
				BelroTo.SequentialBattle.Client.PlayerState = PlayerState.FlagInteraction;
			}
		}
	}
}
