/*
 * Spawns and recycles a single common world chest on the server, using props named
 * duel_world_chest_spawn as spawn sites. The sites are gathered on the first server update and
 * drawn at random from a pool of unused sites. A site is returned to the pool when its chest is
 * removed. A timer spaces spawns about ten seconds apart, with up to four seconds of jitter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Common;

namespace BelroTo.Mod
{
	public class LobbyChestManager : ChestManager
	{
		const string WORLD_CHEST_NAMES = "duel_world_chest_spawn";
		public const int DESIRED_WORLD_CHESTS = 1;

		Random _random = new Random();
		List<Prop> _worldChests = new List<Prop>();
		List<Prop> _remainingWorldSpawns = new List<Prop>();

		bool populatedChests = false;
		public void PopulateChestProps()
		{
			_worldChests = World.Props.Where(prop => Helper.Name(prop) == WORLD_CHEST_NAMES).ToList();
			_remainingWorldSpawns = _worldChests.ToList();

			// Calculate the average distance needed for the chests.
			// This makes sure chests spawn a bit more evenly. They'll spawn randomly within this distance.
			if (Network.IsServer)
			{
				for (int i = 0; i < _remainingWorldSpawns.Count; i++)
				{
					var a = _remainingWorldSpawns[i].Position.Translation;
					for (int j = 0; j < _remainingWorldSpawns.Count; j++)
					{
						var b = _remainingWorldSpawns[j].Position.Translation;
						AverageChestDistance += GeomHelper.GetDistance(a, b, false);
					}
				}
				// The mean covers all ordered pairs, including each site paired with itself; three
				// sites, for example, give nine distances, three of them zero, divided by 9.
				AverageChestDistance /= _remainingWorldSpawns.Count * _remainingWorldSpawns.Count;
			}
		}

		public List<Chest> WorldChests = new List<Chest>();
		Vector3 lastWorldChestSpawn = Vector3.Zero;
		public float VARIANCE = 4;
		public float AverageChestDistance = 0;
		public void AddWorldChest()
		{
			// Add world chests with some variance on how long they'll spawn.
			var props = _remainingWorldSpawns.Where(a => GeomHelper.GetDistance(a.Position.Translation, lastWorldChestSpawn, false) > (AverageChestDistance / 2)).ToList();
			// Sites farther than half the average distance from lastWorldChestSpawn are preferred;
			// if none qualify, the whole remaining pool is used.
			if (props.Count == 0)
			{
				props = _remainingWorldSpawns;
			}
			var spawnSpot = props[_random.Next(props.Count)];
			// Taking the site out of the pool stops two chests from sharing it until
			// RemoveChestServer puts it back.
			_remainingWorldSpawns.Remove(spawnSpot);

			var chest = new LobbyChest(Rarity.Common);

			WorldChests.Add(chest);
			AddNewChestServer(chest, spawnSpot);
		}

		public override void RemoveChestServer(Chest c)
		{
			int prop_id = c.Prop.Id;

			// Added prop back to possible re-spawn locations.
			Prop p = _worldChests.Where(a => a.Id == prop_id).FirstOrDefault();
			_remainingWorldSpawns.Add(p);
			WorldChests.Remove(c);

			base.RemoveChestServer(c);
		}

		double nextArenaRespawn = 0;
		double nextWorldRespawn = 0;
		const float CHEST_AVERAGE_RESPAWN = 10f;
		protected override void Update(float time)
		{
			// Spawn props are collected lazily, on the first update rather than at construction.
			if (Network.IsServer && !populatedChests)
			{
				populatedChests = true;
				PopulateChestProps();
			}
			if (Network.IsServer && _worldChests.Count > 0)
			{
				var desiredChests = Math.Max(0, DESIRED_WORLD_CHESTS - WorldChests.Count);
				if (desiredChests > 0)
				{
					if (World.Time > nextWorldRespawn)
					{
						AddWorldChest();
						nextWorldRespawn = (World.Time + CHEST_AVERAGE_RESPAWN + _random.NextFloat(-VARIANCE, VARIANCE)) / desiredChests;
					}
				}
				else
				{
					// While the chest count is at its target the deadline keeps sliding forward,
					// so a replacement appears roughly 6 to 14 seconds after a chest goes away.
					nextWorldRespawn = World.Time + CHEST_AVERAGE_RESPAWN + _random.NextFloat(-VARIANCE, VARIANCE);
				}
			}

			base.Update(time);
		}

		public override void OnChestOpened(Chest chest, Agent a)
		{
			// Only legendary rewards are announced to all clients, together with the opener's name
			// in white.
			if (chest.SelectedReward == Rarity.Legendary)
				ChestNetworkMessages.ChestOpenedMessage.SendToInitializedClients(chest.SelectedReward, a.GetPlayerData<PlayerData>().GetName(Color.White, false), false);
			base.OnChestOpened(chest, a);
		}
	}
}
