/*
 * Client handlers that register spawn points received from the network. Main and ordinary spawn
 * points share one message layout: a 16-bit id, a 2-bit team id, a transform and a 16-bit time
 * until the next wave. Each handler builds the matching spawn point object and resolves its team
 * through GetTeam. It then appends the spawn point to the Spawnpoints list held by the spawn point
 * controller.
 */
using BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Gamemodes.SequentialBattle.Spawnpoints;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction
{
	internal class SequentialBattleNetworkSpawnpoints
	{
		public SequentialBattleNetworkSpawnpoints()
		{
			AddMainSpawnpoint = new AddMainSpawnpointNetworkActon();
			AddOrdinarySpawnpoint = new AddOrdinarySpawnpointNetworkActon();
		}

		public static AbstractNetmsgAction AddMainSpawnpoint { get; private set; }

		public static AbstractNetmsgAction AddOrdinarySpawnpoint { get; private set; }

		private class AddMainSpawnpointNetworkActon : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _nextWaveTime;
			private readonly TransformNetworkElement _position;
			private readonly IntNetworkElementBits _spawnId;
			private readonly IntNetworkElementBits _teamId;

			public AddMainSpawnpointNetworkActon()
			{
				_spawnId = new IntNetworkElementBits(this, 16);
				// Only two bits are given to the team id, so at most four distinct team values can
				// be sent.
				_teamId = new IntNetworkElementBits(this, 2);
				_position = new TransformNetworkElement(this);
				_nextWaveTime = new IntNetworkElementBits(this, 16);
			}

			public override string Name
			{
				get { return "AddMainSpawnpoint"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new System.SystemException("Must be client");
				var id = _spawnId.Value;
				var teamid = _teamId.Value;
				var pos = _position.Value;
				// The wave time arrives as a relative offset and is turned into local absolute
				// time; for example, 30 received at World.Time 100 gives NextWave 130.
				var spawn = new SequentialBattleMainSpawpoint
				{
					Id = id,
					Team = BelroTo.SequentialBattle.GetTeam(teamid),
					NextWave = _nextWaveTime.Value + World.Time,
					Position = pos
				};
				// Nothing here checks for an existing entry with the same id, so receiving the
				// message twice adds two entries.
				SequentialControllers.Spawnpoints.Spawnpoints.Add(spawn);
			}
		}

		/// <summary>
		/// Uses the same layout and handling as the main spawn point action; only the created type
		/// and the action name differ.
		/// </summary>
		private class AddOrdinarySpawnpointNetworkActon : AbstractNetmsgAction
		{
			private readonly IntNetworkElementBits _nextWaveTime;
			private readonly TransformNetworkElement _position;
			private readonly IntNetworkElementBits _spawnId;
			private readonly IntNetworkElementBits _teamId;

			public AddOrdinarySpawnpointNetworkActon()
			{
				_spawnId = new IntNetworkElementBits(this, 16);
				_teamId = new IntNetworkElementBits(this, 2);
				_position = new TransformNetworkElement(this);
				_nextWaveTime = new IntNetworkElementBits(this, 16);
			}

			public override string Name
			{
				get { return "AddOrdinarySpawnpointNetworkActon"; }
			}

			public override void OnMessageReceived(Player sender, NetmsgConnection connection)
			{
				if ((connection != NetmsgConnection.Client))
					throw new System.SystemException("Must be client");
				var id = _spawnId.Value;
				var teamid = _teamId.Value;
				var pos = _position.Value;
				var spawn = new SequentialBattleOrdinarySpawpoint
				{
					Id = id,
					Team = BelroTo.SequentialBattle.GetTeam(teamid),
					NextWave = _nextWaveTime.Value + World.Time,
					Position = pos
				};
				SequentialControllers.Spawnpoints.Spawnpoints.Add(spawn);
			}
		}
	}
}
