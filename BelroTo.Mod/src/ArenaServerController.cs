/*
 * Runs the arena lobby on the server. The constructor gathers the named spawn-point props, wires
 * connect and disconnect events, limits hits to non-spectators and runs Update on each battle
 * frame. A joining player first receives the existing bots and arena players, then takes a
 * participant slot while PlayersInMode holds fewer than 50 and becomes a spectator otherwise.
 * Update sizes chests and bots from the player count and drops entries whose Id is -1, and
 * RespawnPlayer hands out spawn points round-robin.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BelroTo.Mod
{
	class ArenaServerController : LobbyPartServerController
	{
		private const string ARENA_SPECTATOR_SPAWN_POINTS_NAMES = "arena_mode_spawn_point_spectators";

		//List of arena spectator spawn points
		private List<Prop> arenaSpawnPointsSpectators = new List<Prop>();
		private List<SpawnpointPositions> arenaSpectatorsSpawnPositions = new List<SpawnpointPositions>();
		/// <summary>
		/// Round-robin cursor into the spectator spawn points, wrapped back below their count by
		/// RespawnPlayer.
		/// </summary>
		private int _arenaSpectatorSpawnCount;

		private const string ARENA_SPAWN_POINTS_NAMES = "arena_mode_spawn_point";
		//List of arena spawn points
		private List<Prop> arenaSpawnPoints = new List<Prop>();
		private List<SpawnpointPositions> arenaSpawnPositions = new List<SpawnpointPositions>();
		/// <summary>
		/// Round-robin cursor into the participant spawn points, wrapped the same way.
		/// </summary>
		private int _arenaSpawnCount;

		public const int ARENA_MAX_PLAYERS = 50;
		public const float RESPAWN_DELAY = 10.0f;
		public const int MIN_BOTS = 5;
		public const int CHARACTERS_PER_CHEST = 7;
		public const int MAX_CHESTS = 7;

		/// <summary>
		/// Arena participants; the count caps joins at ARENA_MAX_PLAYERS and feeds Update and every
		/// population message.
		/// </summary>
		public List<Player> PlayersInMode = new List<Player>();
		public int DesiredChestCount;
		public int DesiredBotCount;

		private double _timeStart;

		public ArenaServerController()
		{
			arenaSpawnPoints = World.Props
				.Where(prop => Helper.Name(prop) == ARENA_SPAWN_POINTS_NAMES)
				.ToList();

			foreach (Prop prop in arenaSpawnPoints)
			{
				arenaSpawnPositions.Add(new SpawnpointPositions(prop.Position.Translation, 2, 3));
			}

			arenaSpawnPointsSpectators = World.Props
				.Where(prop => Helper.Name(prop) == ARENA_SPECTATOR_SPAWN_POINTS_NAMES)
				.ToList();

			foreach (Prop prop in arenaSpawnPointsSpectators)
			{
				arenaSpectatorsSpawnPositions.Add(new SpawnpointPositions(prop.Position.Translation, 5, 3));
			}

			BattleEvent.NetworkPlayerConnected(BelroTo.Game.BattlegroundsServerController.OnPlayerConnected);
			BelroTo.Game.BattlegroundsServerController.PlayerDataObtained += BelroTo.Game.PlayersEventsManager.OnPlayerConnected;

			BelroTo.Game.PlayersEventsManager.PlayerInitialized += OnPlayerConnected;
			BattleEvent.NetworkPlayerDisconnected(OnPlayerDisconnected);
			BelroTo.Game.PlayersEventsManager.PlayerDisconnected += BelroTo.Game.BattlegroundsServerController.OnPlayerDisconnected;

			// A hit lands only when neither victim nor attacker is on the spectators team, so
			// spectators can neither hurt nor be hurt.
			My.Gamemode.LogicCombat.AgentCanBeHitByAgent = (victim, attacker) =>
			{
				return victim.GetPlayerData<PlayerData>().Team.Id != (int)ArenaGamemode.TeamType.spectators
					&& attacker.GetPlayerData<PlayerData>().Team.Id != (int)ArenaGamemode.TeamType.spectators;
			};

			_timeStart = World.Time;

			BattleEvent.BattleFrameStarted(Update);
		}

		private void OnPlayerDisconnected(Player player)
		{
			Agent agent = player.Agent;
			// A live agent left behind is killed before the disconnect is passed on to the shared
			// events manager.
			if (agent != null && agent.Valid && agent.IsAlive)
			{
				agent.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(agent, 100), true);
			}
			BelroTo.Game.PlayersEventsManager.OnPlayerDisconnected(player);
		}

		// Arena mode player connected
		private void OnPlayerConnected(Player player)
		{
			//Send the bot's info to new connected player
			foreach (ArenaBot bot in BelroTo.Arena.ArenaAIManager.ArenaBots)
			{
				SendBotInfoToNewPlayer(player, bot);
			}

			OnNewPlayerJoined(player);

			// With the arena full, the newcomer watches as a spectator and is not added to
			// PlayersInMode.
			if (PlayersInMode.Count >= ARENA_MAX_PLAYERS)
			{
				player.Get<PlayerData>().Team = My.Gamemode.Teams[(int)ArenaGamemode.TeamType.spectators];
			}
			else
			{
				player.Get<PlayerData>().Team = My.Gamemode.Teams[(int)ArenaGamemode.TeamType.arena_participants];
				AddPlayer(player);
			}

			BelroTo.Game.BattlegroundsServerController.CheckPendingLowPlayerNotification(player, true, true);

			// Sent last, after every bot, player and population message for this client.
			ArenaNetworkMessages.ArenaInitFinished.SendToClient(player);
		}

		private void SendBotInfoToNewPlayer(Player player, Bot bot)
		{
			ArenaPlayerData data = bot.PlayerData as ArenaPlayerData;

			ArenaNetworkAiSync.BotAddedMessage.SendToClient(player,
				data.Id,
				data.Name,
				data.Team.Id,
				data.Kills,
				data.Deaths,
				(int)bot.WeaponType,
				(int)bot.SelectedDifficulty
			);

			// The spawn message carries the live agent's Id, so it is sent only for bots that are
			// alive right now.
			if (bot.PlayerData.IsAlive())
			{
				ArenaNetworkAiSync.BotSpawnedMessage.SendToClient(player
					, bot.PlayerData.Id
					, bot.Agent.Id
				);
			}
		}

		//Kill target
		public void TeleportAndKill(Agent target)
		{
			target.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(target, 100), false);
		}

		public bool SpaceForNewPlayer()
		{
			return PlayersInMode.Count() < ARENA_MAX_PLAYERS;
		}

		public void AddPlayer(Player player)
		{
			PlayersInMode.Add(player);
			player.Get<PlayerData>().Team = My.Gamemode.Teams[(int)ArenaGamemode.TeamType.arena_participants];
			ArenaNetworkMessages.PlayerJoinedArena.SendToInitializedClients(player.Id);
			// Population counts desired bots, not spawned ones: 12 players and 5 desired bots are
			// reported as 17.
			ArenaNetworkMessages.ArenaPopulation.SendToInitializedClients(PlayersInMode.Count + DesiredBotCount);
		}

		public void OnNewPlayerJoined(Player player)
		{
			for (int i = 0; i < PlayersInMode.Count; i++)
			{
				// Entries with Id -1 are skipped; CleanPlayersInMode removes them on the next
				// Update.
				if (PlayersInMode[i].Id != -1)
				{
					ArenaNetworkMessages.PlayerJoinedArena.SendToClient(player, PlayersInMode[i].Id);
				}
			}

			ArenaNetworkMessages.ArenaPopulation.SendToClient(player, PlayersInMode.Count + DesiredBotCount);
		}

		public void RemovePlayer(Player player, bool kicked)
		{
			PlayersInMode.Remove(player);
			// A player whose Id is already -1 gets no team change or left message, but the
			// population is still rebroadcast.
			if (player.Id != -1)
			{
				player.Get<PlayerData>().Team = My.Gamemode.Teams[(int)ArenaGamemode.TeamType.spectators];
				ArenaNetworkMessages.PlayerLeftArena.SendToInitializedClients(player.Id, kicked);
			}

			ArenaNetworkMessages.ArenaPopulation.SendToInitializedClients(PlayersInMode.Count + DesiredBotCount);
		}

		private void Update(float time)
		{
			// One chest per 7 players, truncated to a whole number in 1..7; bots fill the rest of
			// those chests' bodies but stay within 5..7. With 20 players: 20/7 = 2.86 gives 2
			// chests and 14 bodies, 14 - 20 becomes 0, raised to 5 bots. With no players: 1 chest
			// and 7 bots.
			DesiredChestCount = (int)Mathf.Clamp(PlayersInMode.Count / (float)CHARACTERS_PER_CHEST, 1, MAX_CHESTS);
			float desiredBodyCount = (int)Mathf.Ceiling((DesiredChestCount * (float)CHARACTERS_PER_CHEST));
			DesiredBotCount = (int)Mathf.Clamp(Mathf.Max(desiredBodyCount - PlayersInMode.Count, 0), MIN_BOTS, MAX_CHESTS);

			CleanPlayersInMode();
		}

		public void RespawnPlayer(ArenaPlayerData data)
		{
			Transform respawnPoint = new Transform();

			Chest nearestArenaChest = null;

			nearestArenaChest = BelroTo.Arena.ChestManager.Chests.FirstOrDefault();

			//Players
			if (data.Team.Id == 1)
			{
				int nextSpawnPoint;

				// Round-robin pick: with 3 spawn points and the cursor at 2, index 2 is used, the
				// cursor becomes 3 and the check below resets it to 0.
				nextSpawnPoint = _arenaSpawnCount++ % arenaSpawnPoints.Count;

				Prop arenaSpawnPoint = arenaSpawnPoints[nextSpawnPoint];
				SpawnpointPositions spawnpointPositions = arenaSpawnPositions[_arenaSpawnCount % arenaSpawnPoints.Count];

				if (_arenaSpawnCount >= arenaSpawnPositions.Count)
				{
					_arenaSpawnCount -= arenaSpawnPositions.Count;
				}

				// Spawn on the next spawn point
				respawnPoint = arenaSpawnPoint.Position;
				// The point keeps its rotation while its position is dropped to the ground, then
				// it is turned toward the first chest in the chest manager if there is one.
				respawnPoint = respawnPoint.ReplaceTranslation(GeomHelper.ToGround(respawnPoint.Translation));
				if (nearestArenaChest != null)
				{
					respawnPoint.LookAt(nearestArenaChest.Prop.Position.Translation);
				}
			}
			//Spectators
			else
			{
				int nextSpawnPoint;
				
				// Same round-robin scheme as the participant branch, using the spectator cursor
				// and points.
				nextSpawnPoint = _arenaSpectatorSpawnCount++ % arenaSpawnPointsSpectators.Count;
				

				Prop arenaSpawnPoint = arenaSpawnPointsSpectators[nextSpawnPoint];
				SpawnpointPositions spawnpointPositions = arenaSpectatorsSpawnPositions[_arenaSpectatorSpawnCount % arenaSpawnPointsSpectators.Count];

				if (_arenaSpectatorSpawnCount >= arenaSpectatorsSpawnPositions.Count)
				{
					_arenaSpectatorSpawnCount -= arenaSpectatorsSpawnPositions.Count;
				}

				// Spawn on the next spawn point
				respawnPoint = arenaSpawnPoint.Position;
				respawnPoint = respawnPoint.ReplaceTranslation(GeomHelper.ToGround(respawnPoint.Translation));
				if (nearestArenaChest != null)
				{
					respawnPoint.LookAt(nearestArenaChest.Prop.Position.Translation);
				}
			}

			My.Gamemode.PlayerSpawnQueue.Spawn(data, respawnPoint);
		}

		/// <summary>
		/// Remove invalid players
		/// </summary>
		private void CleanPlayersInMode()
		{
			// Removals are collected first because RemovePlayer changes PlayersInMode, which would
			// shift the indices of this scan.
			List<Player> removing = new List<Player>();
			for (int i = 0; i < PlayersInMode.Count; i++)
			{
				Player player = PlayersInMode[i];
				if (player == null || player.Id == -1)
					removing.Add(player);
			}
			for (int i = 0; i < removing.Count; i++)
			{
				RemovePlayer(removing[i], false);
			}
		}
	}
}
