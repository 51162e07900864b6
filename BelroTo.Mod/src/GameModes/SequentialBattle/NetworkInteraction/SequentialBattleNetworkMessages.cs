/*
 * Builds every sequential battle network message group from one place. Its constructor
 * instantiates each group class, and each of those constructors fills its own static action
 * properties. It then creates the two actions defined here: victory point synchronisation and
 * respawn success. Other code uses the static properties rather than the instance fields.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.GameModes.SequentialBattle.Client;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction
{
	internal class SequentialBattleNetworkMessages
	{
		private SequentialBattleNetworkTimers _battleNetworkTimers;
		private SequentialBattleNetworkCapurablePoints _conquestBattleNetworkCapurable;
		
		private SequentialBattleNetworkAiSync _networkAiSync;
		private SequentialBattleNetworkFlagInteraction _networkFlagInteraction;
		private SequentialBattleNetworkPlayerInitialization _networkPlayerInitialization;
		private SequentialBattleNetworkPlayerSync _networkPlayerSync;
		public static AbstractNetmsgAction SynchronizeVictoryPointsCount { get; private set; }
		public static AbstractNetmsgAction RespawnSuccess { get; private set; }

		/// <summary>
		/// Constructing this object is what fills the static actions. Creating a second instance
		/// replaces every static action with a new one.
		/// </summary>
		public SequentialBattleNetworkMessages()
		{
			_networkPlayerInitialization = new SequentialBattleNetworkPlayerInitialization();
			_networkPlayerSync = new SequentialBattleNetworkPlayerSync();
			_networkAiSync = new SequentialBattleNetworkAiSync();
			_conquestBattleNetworkCapurable = new SequentialBattleNetworkCapurablePoints();
			_networkFlagInteraction = new SequentialBattleNetworkFlagInteraction();
			_battleNetworkTimers = new SequentialBattleNetworkTimers();
			SynchronizeVictoryPointsCount = new SynchronizeVictoryPointsCountNetworkAction();
			RespawnSuccess = new RespawnSuccessNetworkActon();
		}
		/// <summary>
		/// Carries both teams' victory point totals in 14 bits each, plus a text message. All three
		/// values are passed to the client's SynchronizeVictoryPointsCount.
		/// </summary>
		private class SynchronizeVictoryPointsCountNetworkAction : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _team1points;
			private readonly IntNetworkElementBits _team2points;
			private readonly StringNetworkElement _message;

			public SynchronizeVictoryPointsCountNetworkAction()
			{
				_team1points = new IntNetworkElementBits(this, 14);
				_team2points = new IntNetworkElementBits(this, 14);
				_message = new StringNetworkElement(this);
			}

			public override string Name
			{
				get { return "SynchronizeVictoryPointsCountNetworkAction"; }
			}

			/// <summary>
			/// No connection check is made here, so this handler runs on whichever side receives
			/// the message, unlike the respawn handler below.
			/// </summary>
			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				BelroTo.SequentialBattle.Client.SynchronizeVictoryPointsCount(_team1points.Value, _team2points.Value,_message.Value);
			}
		}

		private class RespawnSuccessNetworkActon : AbstractNetmsgAction
		{
			public override string Name
			{
				get { return "RespawnSuccessNetworkActon"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new SystemException("Should be Client!");

				// The message carries no data; once the client-only check passes, the battle
				// client switches into spawned mode.
				BelroTo.SequentialBattle.Client.SwitchToSpawnedMode();
			}

			public RespawnSuccessNetworkActon()
			{
			}
		}
	}
}
