/*
 * Keeps the arena stocked with chests on the server and announces chest openings. Each Update
 * compares the live arena chests with ArenaServerController.DesiredChestCount. When the respawn
 * timer has passed, it spawns one chest at a prop drawn at random from a pool that is emptied
 * before it refills, so each spawn prop is used once per cycle. Spawn props are looked up by name
 * lazily, the first time a chest is due. RemoveChestServer drops removed chests from ArenaChests,
 * so the next Update sees the shortfall.
 */
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    public class ArenaChestManager : ChestManager
    {
        private const string CHEST_COLLISION = "/mod/props/village_props/chest";
        private const string ARENA_CHEST_NAMES = "duel_arena_chest_spawn";

        private Random _random = new Random();
        private List<Prop> _arenaChests = new List<Prop>();
        /// <summary>
        /// This is the draw pool for AddArenaChest, a copy of _arenaChests, so removing entries
        /// from it leaves the full list intact.
        /// </summary>
        private List<Prop> _remainingArenaSpawns = new List<Prop>();

        public List<ArenaChest> ArenaChests = new List<ArenaChest>();
        public List<Chest> WorldChests = new List<Chest>();

        /// <summary>
        /// This is set only on the server and only when at least one spawn prop was found, so
        /// Update retries PopulateChestProps on each due tick until matching props exist.
        /// </summary>
        private bool populatedChests = false;
        private Vector3 lastWorldChestSpawn = Vector3.Zero;
        public const int DESIRED_WORLD_CHESTS = 1;
        public float AverageChestDistance;

        private double nextArenaRespawn;
        private double nextWorldRespawn;
        private const float CHEST_AVERAGE_RESPAWN = 20f;

        public float VARIANCE = 4;

        public void PopulateChestProps()
        {
            _arenaChests = World.Props.Where(prop => prop.Name() == ARENA_CHEST_NAMES).ToList();
            _remainingArenaSpawns = _arenaChests.ToList();
            if (Network.IsServer)
            {
                if (_arenaChests.Count > 0)
                {
                    populatedChests = true;
                }
            }
        }

        public void SpawnChestCollision()
        {
        }

        public override void RemoveChestServer(Chest c)
        {
            if (c is ArenaChest)
            {
                int prop_id = c.Prop.Id;
                _arenaChests.Where(a => a.Id == prop_id).FirstOrDefault();
                // Removing the chest here is what lets Update see the shortfall and schedule a
                // replacement.
                ArenaChests.Remove((ArenaChest)c);
            }
            base.RemoveChestServer(c);
        }

        public void AddArenaChest()
        {
            if (_remainingArenaSpawns.Count == 0)
            {
                _remainingArenaSpawns = _arenaChests.ToList();
            }
            // Random.Next(n) returns 0 to n-1, so any pool entry can be drawn. Removing the entry
            // afterwards stops that prop being picked again before the pool refills.
            Prop spawnProp = _remainingArenaSpawns[_random.Next(_remainingArenaSpawns.Count)];
            _remainingArenaSpawns.Remove(spawnProp);
            ArenaChest chest = new ArenaChest();
            ArenaChests.Add(chest);
            AddNewChestServer(chest, spawnProp);
        }

        protected override void Update(float time)
        {
            if (Network.IsServer)
            {
                // If we are short arena chests, try and spawn more arena chests up to max frequency
                int desiredChestCount = BelroTo.Arena.ArenaServerController.DesiredChestCount;
                // The count is clamped at zero, so a surplus of chests counts as no shortfall.
                int arena_chests_toSpawn = Mathf.Max(desiredChestCount - ArenaChests.Count, 0);
                if (arena_chests_toSpawn > 0)
                {
                    if (World.Time > nextArenaRespawn)
                    {
                        // Populate props initially
                        if (!populatedChests)
                        {
                            PopulateChestProps();
                            SpawnChestCollision();
                        }

                        AddArenaChest();
                        // The interval shrinks with the shortfall, so several missing chests
                        // return faster. With 3 missing and an offset of +2, the next spawn is
                        // (20+2)/3, about 7.3 seconds away.
                        nextArenaRespawn = World.Time + (CHEST_AVERAGE_RESPAWN + _random.NextFloat(-VARIANCE, VARIANCE)) / arena_chests_toSpawn;
                    }
                }
                else
                {
                    // While no chest is missing, the timer keeps being pushed 16 to 24 seconds
                    // ahead. The first chest after a removal therefore appears that long after the
                    // shortfall begins, not at once.
                    nextArenaRespawn = World.Time + CHEST_AVERAGE_RESPAWN + _random.NextFloat(-VARIANCE, VARIANCE);
                }
            }
            base.Update(time);
        }

        public override void OnChestOpened(Chest chest, Agent a)
        {
            if (chest is ArenaChest)
            {
                // Event on taken arena chest
                if (chest.SelectedReward is Rarity.rare)
                {
                    ChestNetworkMessages.ChestOpenedMessage.SendToInitializedClients(chest.SelectedReward, a.GetPlayerData<PlayerData>().GetName(Color.White), true);
                }
                else
                {
                    foreach (Player player in BelroTo.Arena.ArenaServerController.PlayersInMode)
                    {
                        ChestNetworkMessages.ChestOpenedMessage.SendToClient(player, chest.SelectedReward, a.GetPlayerData<PlayerData>().GetName(Color.White), true);
                    }
                }
            }
            else
            {
                // Event on taken normal chest
                if (chest.SelectedReward is Rarity.rare)
                {
                    ChestNetworkMessages.ChestOpenedMessage.SendToInitializedClients(chest.SelectedReward, a.GetPlayerData<PlayerData>().GetName(Color.White), false);
                }
            }
            base.OnChestOpened(chest, a);
        }
    }
}
