/*
 * Runs server-side spawning of arena chests and world chests on props named as spawn points, and
 * tells clients when one is opened. Update compares the live counts in ArenaChests and WorldChests
 * with the desired counts each frame. It lazily finds spawn props through PopulateChestProps and
 * adds at most one chest of each kind per frame after a randomised delay. Free spawn points live
 * in the remaining lists. A chosen point is removed; arena points are refilled all at once when
 * used up, and a world point returns when its chest goes through RemoveChestServer.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Common;

namespace BelroTo.Mod
{
    public class DuelChestManager : ChestManager
    {
        const string CHEST_COLLISION = "/mod/props/village_props/chest";
        const string ARENA_CHEST_NAMES = "duel_arena_chest_spawn",
                     WORLD_CHEST_NAMES = "duel_world_chest_spawn";

        private Random _random = new Random();
        /// <summary>
        /// Set only on the server and only when arena spawn props were found; until then Update
        /// calls PopulateChestProps again each time a chest is due.
        /// </summary>
        private bool populatedChests = false;
        private List<Prop> _arenaChests = new List<Prop>();
        /// <summary>
        /// Arena spawn points not yet used in the current cycle; refilled from _arenaChests once
        /// empty.
        /// </summary>
        private List<Prop> _remainingArenaSpawns = new List<Prop>();

        private List<Prop> _worldChests = new List<Prop>();
        /// <summary>
        /// World spawn points without a live chest: a point leaves on spawn and is added back in
        /// RemoveChestServer.
        /// </summary>
        private List<Prop> _remainingWorldSpawns = new List<Prop>();

        public const int DESIRED_WORLD_CHESTS = 1;
        public List<Chest> WorldChests = new List<Chest>();
        /// <summary>
        /// Mean distance over ordered pairs of world spawn points; AddWorldChest uses half of it as
        /// the minimum gap from the previous world spawn.
        /// </summary>
        public float AverageChestDistance;
        /// <summary>
        /// Starts at the origin, so the first world chest's distance check is against Vector3.Zero.
        /// </summary>
        Vector3 lastWorldChestSpawn = Vector3.Zero;


        public List<DuelArenaChest> ArenaChests = new List<DuelArenaChest>();

        public float VARIANCE = 4.0f;
        private const float CHEST_AVERAGE_RESPAWN = 10.0f;

        /// <summary>
        /// World.Time after which the next arena chest may spawn; Update keeps moving it forward.
        /// </summary>
        private double nextArenaRespawn;
        private double nextWorldRespawn;

        public void PopulateChestProps()
        {
            // Spawn points are picked out by comparing each prop's name with the constants above,
            // on the server and on clients alike.
            _arenaChests = World.Props.Where(prop => Helper.Name(prop) == ARENA_CHEST_NAMES).ToList();
            _worldChests = World.Props.Where(prop => Helper.Name(prop) == WORLD_CHEST_NAMES).ToList();

            _remainingArenaSpawns = new List<Prop>(_arenaChests);
            _remainingWorldSpawns = new List<Prop>(_worldChests);

            if (Network.IsServer)
            {
                // Sums distance over all n*n ordered pairs, self-pairs at distance 0 included,
                // then divides by n*n; three points with pair distances 10, 20 and 30 give
                // 2*(10+20+30) = 120 over 9, about 13.3.
                for (int i = 0; i < _remainingWorldSpawns.Count; i++)
                {
                    Vector3 a = _remainingWorldSpawns[i].Position.Translation;
                    for (int j = 0; j < _remainingWorldSpawns.Count; j++)
                    {
                        Vector3 b = _remainingWorldSpawns[j].Position.Translation;
                        AverageChestDistance += GeomHelper.GetDistance(a, b);
                    }
                }

                AverageChestDistance /= _remainingWorldSpawns.Count * _remainingWorldSpawns.Count;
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
            // Arena chests only leave ArenaChests. World chests also give their spawn prop back,
            // found by the chest's prop id, so it can be picked again. Both lists feed the counts
            // Update uses to decide spawns.
            if (c is DuelArenaChest)
            {
                ArenaChests.Remove((DuelArenaChest)c);
            }
            else
            {
                int prop_id = c.Prop.Id;

                Prop found_prop = _worldChests.Where(a => a.Id == prop_id).FirstOrDefault();
                _remainingWorldSpawns.Add(found_prop);
                WorldChests.Remove(c);
            }

            base.RemoveChestServer(c);
        }

        public void AddArenaChest()
        {
            // Once every arena spawn has been used, the full set is restored, so points are cycled
            // through before any repeats.
            if (_remainingArenaSpawns.Count == 0)
            {
                _remainingArenaSpawns = new List<Prop>(_arenaChests);
            }

            var piontTube = _remainingArenaSpawns[_random.Next(_remainingArenaSpawns.Count)];
            _remainingArenaSpawns.Remove(piontTube);

            var chest = new DuelArenaChest();
            ArenaChests.Add(chest);

            AddNewChestServer(chest, piontTube);
        }

        public void AddWorldChest()
        {
            // Prefers remaining points more than half the average spacing from the last world
            // spawn; with an average of 40, only points more than 20 away qualify. If none do, any
            // remaining point is used, and with none left no chest is made.
            var availableChests = _remainingWorldSpawns.Where(a => GeomHelper.GetDistance(a.Position.Translation, lastWorldChestSpawn) > AverageChestDistance / 2.0f).ToList();
            if (availableChests.Count == 0)
                availableChests = _remainingWorldSpawns;
            if (availableChests.Count == 0)
                return;

            // The chosen point is taken out of the free list, as arena spawns are.
            var piontTube = availableChests[_random.Next(availableChests.Count)];
            _remainingWorldSpawns.Remove(piontTube);
            lastWorldChestSpawn = piontTube.Position.Translation;

            // World chests are always created as common.
            var chest = new WorldChest(Rarity.common);
            WorldChests.Add(chest);
            
            AddNewChestServer(chest, piontTube);
        }

        protected override void Update(float time)
        {
            if (Network.IsServer)
            {
                // Arena Chests
                int arenaChestsToSpawn = Mathf.Max(BelroTo.Duel.DuelArenaServerController.DesiredChestCount - ArenaChests.Count, 0);
                // The shortfall against the arena controller's desired count, floored at zero,
                // decides whether an arena chest may spawn.
                if (arenaChestsToSpawn > 0)
                {
                    if (World.Time > nextArenaRespawn)
                    {
                        if (!populatedChests)
                        {
                            PopulateChestProps();
                            SpawnChestCollision();
                        }
                        AddArenaChest();
                        // The delay is divided by the shortfall, so a larger gap refills faster; a
                        // shortfall of 2 with a random offset of +3 gives (10 + 3) / 2 = 6.5 of
                        // World.Time.
                        nextArenaRespawn = World.Time + (CHEST_AVERAGE_RESPAWN + _random.NextFloat(-VARIANCE, VARIANCE)) / arenaChestsToSpawn;
                    }
                }
                else
                {
                    // With nothing missing, the timer keeps being pushed a full interval ahead, so
                    // the first replacement after a chest goes waits about 10 plus or minus
                    // VARIANCE instead of spawning at once.
                    nextArenaRespawn = World.Time + CHEST_AVERAGE_RESPAWN + _random.NextFloat(-VARIANCE, VARIANCE);
                }

                // World Chests
                int worldChestsToSpawn = Mathf.Max(DESIRED_WORLD_CHESTS - WorldChests.Count, 0);
                // World chests follow the same scheme against DESIRED_WORLD_CHESTS, which makes
                // the shortfall here at most 1.
                if (worldChestsToSpawn > 0)
                {
                    if (World.Time > nextWorldRespawn)
                    {
                        if (!populatedChests)
                        {
                            PopulateChestProps();
                            SpawnChestCollision();
                        }
                        AddWorldChest();
                        nextWorldRespawn = World.Time + (CHEST_AVERAGE_RESPAWN + _random.NextFloat(-VARIANCE, VARIANCE)) / worldChestsToSpawn;
                    }
                }
                else
                {
                    nextWorldRespawn = World.Time + CHEST_AVERAGE_RESPAWN + _random.NextFloat(-VARIANCE, VARIANCE);
                }
            }

            // The base update runs after the spawn logic, on clients as well as the server.
            base.Update(time);
        }

        public override void OnChestOpened(Chest chest, Agent a)
        {
            // Arena openings go to every initialized client when legendary, otherwise only to the
            // arena controller's PlayersInMode. World openings are broadcast only when legendary.
            // The last value tells ChestOpenedMessage whether the chest was an arena chest.
            if (chest is DuelArenaChest)
            {
                if (chest.SelectedReward == Rarity.legendary)
                {
                    ChestNetworkMessages.ChestOpenedMessage.SendToInitializedClients(new object[]
                    {
                        chest.SelectedReward, a.GetPlayerData<PlayerData>().GetName(Sdk.Color.White), true
                    });
                }
                else
                {
                    foreach (var p in BelroTo.Duel.DuelArenaServerController.PlayersInMode)
                    {
                        ChestNetworkMessages.ChestOpenedMessage.SendToClient(p, new object[]
                        {
                            chest.SelectedReward, a.GetPlayerData<PlayerData>().GetName(Sdk.Color.White), true
                        });
                    }
                }
            }
            else
            {
                if (chest.SelectedReward == Rarity.legendary)
                {
                    ChestNetworkMessages.ChestOpenedMessage.SendToInitializedClients(new object[]
                    {
                        chest.SelectedReward, a.GetPlayerData<PlayerData>().GetName(Sdk.Color.White), false
                    });
                }
            }

            // The base handler runs after the announcement has been sent.
            base.OnChestOpened(chest, a);
        }
    }
}
