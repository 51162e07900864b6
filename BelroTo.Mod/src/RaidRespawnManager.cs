/*
 * Tracks dead raid players and schedules their respawns at capture points. AddDeadPlayer records a
 * death time, and AddRespawn later turns it into a delay, picks a spawn transform facing the
 * nearest point held by another team, tells the client and queues the entry. Update, hooked to
 * every game frame, spawns due entries, keeps them in Respawning until the player is alive, then
 * in RecentlySpawned for the invulnerability window. Spawn positions are built once in the
 * constructor, so the points manager must already hold its points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using static BelroTo.Mod.BelroTo;

namespace BelroTo.Mod
{
	class RaidRespawnManager
	{
		public const string BASE_SPAWN_NAME = "raid_spawn_base_";
		public const string POINT_SPAWN_NAME = "raid_spawn_point_";

		/// <summary>
		/// Delays in seconds used by AddRespawn; INVULNERABLE_TIME is how long an entry stays in
		/// RecentlySpawned.
		/// </summary>
		private const float ATTACKER_RESPAWN = 17f;
		private const float DEFENDER_RESPAWN_BASE = 17f;
		private const float RESPAWN_PER_BASE_CONTESTED = 1f;
		private const float FULL_CONTESTED_RESPAWN_PENALTY = 3f;
		private const float INVULNERABLE_TIME = 1.5f;

		private List<ActivatableCapturablePoint> CapturablePoints { get { return Raid.NewCapturablePointsManager.ActivatableCapturablePoints; } }


		//PlayerData, Time Of Death
		public Dictionary<RaidPlayerData, double> DeadPlayers = new Dictionary<RaidPlayerData, double>();
		//Player, Respawn Time, Point ID, Spawn Transform
		public List<Tuple<RaidPlayerData, double, int, Sdk.Internals.Transform>> Respawns = new List<Tuple<RaidPlayerData, double, int, Sdk.Internals.Transform>>(); 
		public List<RaidPlayerData> Respawning = new List<RaidPlayerData>();
		public Dictionary<RaidPlayerData, double> RecentlySpawned = new Dictionary<RaidPlayerData, double>();


		public RaidRespawnManager()
		{
			BattleEvent.GameFrameStarted(Update);
			InitialiseSpawnPosition();
		}


		/// <summary>
		/// Keyed by point id and filled once by InitialiseSpawnPosition.
		/// </summary>
		public Dictionary<int, SpawnpointPositions> SpawnLocations = new Dictionary<int, SpawnpointPositions>();

		private void InitialiseSpawnPosition()
		{
			for (int i = 0; i < CapturablePoints.Count; i++)
			{
				var point = CapturablePoints[i];
				// Fallback: 5 units above the point's own prop, dropped to ground; a matching
				// spawn prop replaces it.
				var position = GeomHelper.ToGround(point.Prop.Position.Translation + Sdk.Internals.Vector3.Up * 5, false);
				Prop prop = null;
				if (RaidGamemode.IsAttackersBase(point.Id) || RaidGamemode.IsDefendersBase(point.Id))
				{
					prop = World.Props.FirstOrDefault(p => (Helper.Name(p).Contains(BASE_SPAWN_NAME + point.Id)));
				}
				else
				{
					// Non-base points look for names offset by 3, so point 5 searches for
					// "raid_spawn_point_2".
					prop = World.Props.FirstOrDefault(p => (Helper.Name(p).Contains(POINT_SPAWN_NAME + (point.Id - 3))));
				}
				if (prop != null)
				{
					position = GeomHelper.ToGround(prop.Position.Translation + Sdk.Internals.Vector3.Up * 5, false);
				}
				SpawnpointPositions pos = new SpawnpointPositions(position, 5, 3);
				SpawnLocations.Add(point.Id, pos);
			}
		}

		/// <summary>
		/// Queues the player for spawn - WILL NOT SPAWN THEM
		/// </summary>
		public void AddRespawn(RaidPlayerData player, int point_id)
		{
			//CALCULATE DURATION UNTIL RESPAWN
			float respawnTime = 0;
			// Time already spent dead counts against the delay; a player with no recorded death is
			// credited 7 seconds.
			float incTime = 0;
			//Check how Long The Player Has Been Dead
			if (DeadPlayers.ContainsKey(player))
			{
				incTime = ((float)World.Time) - (float)DeadPlayers[player];
				DeadPlayers.Remove(player);
			}
			else
			{
				incTime = 7f;
			}

			// Attackers, and everyone in Field or Forest raids, get the flat delay; defenders add
			// one second per surrounding contested point and 3 more when fully surrounded.
			if (RaidGamemode.IsAttackersTeam(player.Team.Id) || Raid.Server.RaidType == RaidType.Field || Raid.Server.RaidType == RaidType.Forest)
			{
				respawnTime = ATTACKER_RESPAWN;
			}
			else
			{
				respawnTime = DEFENDER_RESPAWN_BASE + Raid.Server.AdjacencyMap.NumberOfSurroundingContestedPoints(point_id);
				if (Raid.Server.AdjacencyMap.FullySurrounded(point_id))
				{
					respawnTime += FULL_CONTESTED_RESPAWN_PENALTY;
				}
			}
			// Example: a defender with 2 contested neighbours, fully surrounded, gets 17 + 2 + 3 =
			// 22, minus 6 s already dead gives 16; after 30 s dead the 2 s floor applies.
			respawnTime = Mathf.Max(respawnTime - incTime, 2f);
			
            Sdk.Internals.Transform position = GetPlayerRespawnLocation(player, point_id);
			var respawn = new Tuple<RaidPlayerData, double, int, Sdk.Internals.Transform>(player, World.Time + respawnTime, point_id, position);
			Respawns.Add(respawn);
			// The client receives the same delay and transform while the entry waits in Respawns.
			RaidNetworkMessages.WaitForRespawn.SendToClient(player.Player, respawnTime, position);
		}


		public void AddDeadPlayer(RaidPlayerData player)
		{
			// Only the first death time is kept until AddRespawn removes it.
			if (!DeadPlayers.ContainsKey(player))
			{
				DeadPlayers.Add(player, World.Time);
			}
		}

		/// <summary>
		/// All three collections are rebuilt and swapped in at the end, so none is modified while
		/// it is being enumerated.
		/// </summary>
		private void Update(float time)
		{
			var respawns = new List<Tuple<RaidPlayerData, double, int, Sdk.Internals.Transform>>();
			var cleared = new List<RaidPlayerData>();
			var spawned = new Dictionary<RaidPlayerData, double>();

			foreach (var recentSpawn in RecentlySpawned)
			{
				// Kept only while within 1.5 s of its spawn stamp.
				if (recentSpawn.Value + INVULNERABLE_TIME > World.Time)
				{
					spawned.Add(recentSpawn.Key, recentSpawn.Value);
				}
			}

			// Players still dead stay in Respawning; once alive they leave it and are stamped into
			// RecentlySpawned.
			foreach (var player in this.Respawning)
			{
				if (player == null)
				{
					continue;
				}
				if (!player.IsAlive())
				{
					cleared.Add(player);
				} else {
					spawned.Add(player, World.Time);
				}
			}

			for (int i = 0; i < Respawns.Count; i++)
			{
				var respawn = Respawns[i];
				// Due entries are spawned and moved to Respawning; the rest carry over to the next
				// frame.
				if (respawn.Item2 < World.Time)
				{
					RespawnPlayerOnPoint(respawn.Item1, respawn.Item4);
					cleared.Add(respawn.Item1);
				}
				else
				{
					respawns.Add(respawn);
				}
			}


			RecentlySpawned = spawned;
			Respawning = cleared;
			Respawns = respawns;
		}


		private Sdk.Internals.Transform GetPlayerRespawnLocation(RaidPlayerData player, int point_id)
		{
			// Uses the point prop's transform, swaps in a position from that point's
			// SpawnpointPositions, then faces the nearest other point whose holder differs from
			// the player's team.
			var position = this.CapturablePoints.FirstOrDefault(p => (p.Id == point_id)).Prop.Position;
			position = position.ReplaceTranslation(this.SpawnLocations[point_id].GetSpawnPosition());
			var contestedPoint = this.CapturablePoints.Where(p => p.Id != point_id && p.TeamHolder != player.Team).OrderBy((p) => (p.Prop.Position.Translation - position.Translation).LengthSqr()).FirstOrDefault();
			position = position.ClearRotation().LookAt(contestedPoint.Prop.Position.Translation, Sdk.Internals.Vector3.Up);
			return position;
		}

		private void RespawnPlayerOnPoint(RaidPlayerData player, Sdk.Internals.Transform position)
		{
			My.Gamemode.PlayerSpawnQueue.Spawn(player, position, null);
		}


	}
}
