/*
 * Spawns props and loot containers at random across the map on a background loop. Spawning is
 * driven by per-biome rules read from a JSON file and by per-biome bitmaps that set local density.
 * Start loads the rules, grouped under each biome name, then runs Update repeatedly on a worker
 * task until Stop clears the running flag. Each Update samples random pixels per rule, turns them
 * into world positions, and filters them by bounds, grid tile and the rule's own exclusion check.
 * Accepted points go to the rule's Commit, and both rule kinds queue their spawns on the game's
 * delayed action controller rather than spawning directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using Quaternion = BelroTo.Sdk.Internals.Quaternion;
using Transform = BelroTo.Sdk.Internals.Transform;
using Vector2 = BelroTo.Sdk.Internals.Vector2;
using Vector3 = BelroTo.Sdk.Internals.Vector3;
using Vector4 = BelroTo.Sdk.Internals.Vector4;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.RandomPropsSpawner
{
    class RandomResourceSpawnController
    {
        /// <summary>
        /// Read by the worker loop before each pass. Once Stop clears it, the loop ends after the
        /// current Update finishes, including its one-second sleep.
        /// </summary>
        private bool _isRunning = true;
        private const int FrameSpawnLimit = 500;
        /// <summary>
        /// Terrain offset and map size are read from the world scene when the controller is
        /// constructed, so the terrain must exist by then. They map bitmap pixels to world
        /// coordinates.
        /// </summary>
        private Vector2 _offset = World.Scene.Terrain.Offset;
        private readonly float _mapSizeX = World.Scene.Terrain.TileSize * World.Scene.Terrain.NumTiles.X;
        private readonly float _mapSizeY = World.Scene.Terrain.TileSize * World.Scene.Terrain.NumTiles.Y;
        /// <summary>
        /// Rules keyed by biome display name; empty until Start replaces it with the result of
        /// Load.
        /// </summary>
        Dictionary<string, List<AbstractSpawnRule>> _rules = new Dictionary<string, List<AbstractSpawnRule>>();


        /// <summary>
        /// Seeded from a fresh GUID hash so separate controllers draw different sequences; used by
        /// the worker loop.
        /// </summary>
        private readonly System.Random _random = new Random((Guid.NewGuid()).GetHashCode());
        /// <summary>
        /// Biome bitmaps cached by file path, so each one is read from disk once, on the first
        /// Update that needs it.
        /// </summary>
        private readonly Dictionary<string, ImageHelper> _biomeImages = new Dictionary<string, ImageHelper>();
        public void Stop()
        {
            _isRunning = false;
        }

        /// <summary>
        /// Reads the file's prop rules and grave rules into one list. It then groups them by
        /// matching each rule's biome machine name against the known biomes and stores each group
        /// under that biome's display name. Biomes without rules get no entry, so Update skips
        /// them.
        /// </summary>
        private Dictionary<string, List<AbstractSpawnRule>> Load(string filename)
        {
            Dictionary<string, List<AbstractSpawnRule>> rules = new Dictionary<string, List<AbstractSpawnRule>>();
            var root = JObject.Parse(File.ReadAllText(filename));
            var list = root["PropSpawnRules"].Select(PropSpawnRule.CreateFromJToken).Cast<AbstractSpawnRule>().Concat(root["GraveSpawnRules"].Select(GraveSpawnRule.CreateFromJToken).Cast<AbstractSpawnRule>()).ToList();

            foreach (var biome in EpicTypesClasses.GetBiomes)
            {
                var template = list.Where(rule => rule.Biome.MachineName == biome.MachineName).ToList();
                if (template.Count > 0) rules.Add(biome.Name, template);
            }
            return rules;
        }
        public void Start()
        {
            // Only the Epic game mode spawns; otherwise no rules load and no worker starts.
            if (BelroTo.Game.Name != "Epic") return;


            _rules = Load(BelroTo.GetMapPath(SuperKludge.MapName + "/Data/Grid/resources_export.json"));
            // The loop runs on a thread-pool task rather than the caller's thread, and each Update
            // blocks for a second.
            Task.Run(() =>
            {
                while (_isRunning)
                {
                    try
                    {
                        Update();
                    }
                    catch (Exception ex)
                    {
                        // The failure is appended to a log file with a UTC timestamp and then
                        // rethrown, which leaves the loop and ends the task for good.
                        File.AppendAllText("RandomSpawnerLog.txt", "[SpawnProp" + DateTime.UtcNow + "]" + ex);
                        throw;
                    }
                }
            });
        }

        private void Update()
        {
            foreach (var biome in EpicTypesClasses.GetBiomes)
            {
                var path = BelroTo.GetMapPath($"{SuperKludge.MapName}/Data/Grid/biome_maps/{biome.Name}.bmp");
                ImageHelper image;
                if (!_biomeImages.TryGetValue(path, out image))
                {
                    image = new ImageHelper(path);
                    _biomeImages.Add(path, image);
                }

                // Ground area covered by one bitmap pixel. Example: a 1400 by 1400 map and a 700
                // by 700 bitmap give 1960000 / 490000 = 4 per pixel.
                var pixelToSQM = _mapSizeX * _mapSizeY / (image.Height * image.Width);
                if (_rules.TryGetValue(biome.Name, out List<AbstractSpawnRule> rulesTask))
                {
                    foreach (var rule in rulesTask)
                    {
                        // Samples per pass are the rule's area per second divided by one pixel's
                        // area, rounded half to even. With 4 per pixel, SqmPerSecond 20 gives 5
                        // samples, and a ratio of 0.5 or less gives none.
                        var toSpawn = Math.Round(rule.SqmPerSecond / pixelToSQM);
                        for (int i = 0; i < toSpawn; i++)
                        {
                            // Random pixel in the bitmap. Convert.ToInt32 rounds to nearest, so
                            // coordinates span 0 to Width - 1.
                            int pixelPositionX = Convert.ToInt32(_random.NextDouble() * (image.Width - 1));
                            int pixelPositionY = Convert.ToInt32(_random.NextDouble() * (image.Height - 1));
                            // Acceptance chance scales with pixel value, biome strength and the
                            // rule's chance. Example: pixel 175, strength 100 and SpawnChance 40
                            // give 175/350 × 1 × 0.4 = 0.2, so about one sample in five goes on.
                            var dencity = image.GetPixelValue(pixelPositionX, pixelPositionY) / 350f * (biome.Strength / 100f);
                            if (_random.NextDouble() > dencity * rule.SpawnChance / 100f) continue;
                            // The pixel's fraction of the bitmap times the map size, shifted by
                            // the terrain offset; bitmap Y maps to world Y.
                            var worldPosX = _mapSizeX * ((float)pixelPositionX / image.Width) + _offset.X;
                            var worldPosY = _mapSizeY * ((float)pixelPositionY / image.Height) + _offset.Y;


                            // Points outside ±700 on either axis are dropped. The tile centre is
                            // checked against the same range below.
                            if (worldPosX < -700 || worldPosX > 700 || worldPosY < -700 || worldPosY > 700) continue;
                            var position = new Transform(new Vector3(worldPosX, worldPosY));

                            // The big-props grid tile supplies the props and tile id that the
                            // exclusion checks use, so a point with no tile gets no spawn.
                            var tile = GridHelper.PropGrids[(int)PropGridType.BigProps].GetTile(position.Translation);
                            if (tile == null) continue;

                            if (tile.TileCenter.X < -700 || tile.TileCenter.X > 700 || tile.TileCenter.Y < -700 || tile.TileCenter.Y > 700) continue;
                            if (!rule.ShouldBeSpawned(position.Translation, tile)) continue;
                            rule.Commit(position.Translation);
                        }
                    }
                }
            }

            // One full pass over all biomes and rules per second, which is the time base for
            // SqmPerSecond.
            Thread.Sleep(1000);
        }
    }

    /// <summary>
    /// Base for spawn rules. Update asks ShouldBeSpawned about each candidate point and calls
    /// Commit only when it returns true. SpawnChance is a percentage applied to the pixel density,
    /// and SqmPerSecond sets how many samples the rule gets per pass.
    /// </summary>
    internal abstract class AbstractSpawnRule
    {
        public abstract bool ShouldBeSpawned(Vector3 pos, PropGridTile targetTile);
        public abstract void Commit(Vector3 pos);
        public int SpawnChance { get; set; }

        public EpicBiome Biome { get; set; }
        public int SqmPerSecond { get; set; }

        /// <summary>
        /// Fills the shared fields, and subclasses call it after setting their own. Biome is the
        /// first known biome whose machine name matches the token's.
        /// </summary>
        protected void FromJToken(JToken token)
        {
            SpawnChance = token["SpawnChance"].ToObject<int>();
            SqmPerSecond = token["SqmPerSecond"].ToObject<int>();
            Biome = EpicTypesClasses.GetBiomes.FirstOrDefault(biome => biome.MachineName == token["BiomeMachineName"].ToString());
        }
    }

    class PropSpawnRule : AbstractSpawnRule
    {
        private static Random _random = new Random();
        public List<PropSpawnInfo> PropsToSpawn { get; set; }
        public List<ContainerSpawnInfo> ContainersToSpawn { get; set; }
        public List<ExcludeGroupRule> ExcludeRules { get; set; }
        public bool SpawnedTogether { get; set; }
        public int Distance { get; set; }

        public static PropSpawnRule CreateFromJToken(JToken token)
        {
            var rule = new PropSpawnRule()
            {
                SpawnedTogether = token["SpawnedTogether"].ToObject<bool>(),
                Distance = token["Distance"].ToObject<int>(),
                ExcludeRules = token["ExcludeRules"].Select(ExcludeGroupRule.FromJToken).ToList(),
                PropsToSpawn = token["PropsToSpawn"].Select(PropSpawnInfo.FromJToken).ToList(),
                ContainersToSpawn = new List<ContainerSpawnInfo>(),
            };
            rule.FromJToken(token);
            return rule;
        }

        /// <summary>
        /// Any exclusion rule can veto the point. Rule distances are in hundredths, so Distance 500
        /// means 5 world units.
        /// </summary>
        public override bool ShouldBeSpawned(Vector3 pos, PropGridTile targetTile)
        {
            foreach (var excludeRule in ExcludeRules)
            {
                switch (excludeRule.ExcludeType)
                {
                    // Player rule: rejects the point when any agent in the active-agent grid tile
                    // with the same tile id was last within range.
                    case ExcludeType.Player:
                        if (GridHelper.ActiveAgentGrid.Tiles[targetTile.TileId]
                            .Elements.Any(agent => agent.LastPositionOrigin().GetDistance(pos, false) < excludeRule.Distance / 100.0f))
                            return false;
                        break;
                    case ExcludeType.Group:
                        // Counts props of the group within range in the target tile only, and
                        // rejects only when the count exceeds Weight. With Weight 2, two such
                        // props are tolerated and three block the spawn.
                        if (targetTile.Props.Count(prop => prop.PropType.HasGroup(excludeRule.Type) && prop.Position.GlobalOrigin.GetDistance(pos,false) < excludeRule.Distance / 100.0f) > excludeRule.Weight) return false;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return true;
        }

        public override void Commit(Vector3 pos)
        {

            // Together mode spawns every entry Weight times, each at its own random offset within
            // the entry's Distance, so Weight 3 gives three props of that entry.
            if (SpawnedTogether)
            {
                foreach (var toSpawn in PropsToSpawn)
                {
                    for (int i = 0; i < toSpawn.Weight; i++)
                    {
                        // Each spawn is queued with a 0.1 delay instead of being done here. The
                        // closure captures the entry and the point.
                        BelroTo.Game.DelayedActionController.AddTask(() =>
                        {
                            Server.EpicServerController.Self.WorldController.SpawnProp(toSpawn.Type, 50,
                                RandomSpawnerHelper.RandomizePropTransform(pos, toSpawn.Type, toSpawn.Distance).GetAlignedToGround(), null, false);
                        }, 0.1f);
                    }
                }
            }
            else
            {
                // Weighted pick. Example: weights 3 and 5 give a score from 0 to 7; a score below
                // 3 picks the first entry, and higher picks the second.
                var score = _random.Next(PropsToSpawn.Sum(entrance => entrance.Weight));
                var sum = 0;
                // SkipWhile drops entries while the running total stays at or below the score. The
                // first entry kept is the pick, and IndexOf finds its position.
                var index = (byte)PropsToSpawn.IndexOf(PropsToSpawn.SkipWhile((entrance, i) =>
                {
                    sum += entrance.Weight;
                    return sum <= score;
                }).First());
                var toSpawn = PropsToSpawn[index];
                BelroTo.Game.DelayedActionController.AddTask(() =>
                {
                    Server.EpicServerController.Self.WorldController.SpawnProp(toSpawn.Type, 50,
                        RandomSpawnerHelper.RandomizePropTransform(pos, toSpawn.Type, toSpawn.Distance).GetAlignedToGround(), null, false);
                }, 0.1f);
            }
        }
    }

    /// <summary>
    /// Places a looting container holding one randomly chosen resource. It has no exclusion checks,
    /// so every point that passes density, bounds and tile checks is committed.
    /// </summary>
    internal class GraveSpawnRule : AbstractSpawnRule
    {
        private static Random _random = new Random();
        public PropType Prop { get; set; }
        public List<BlueprintSpawnEntry> Blueprints { get; set; }

        public override bool ShouldBeSpawned(Vector3 pos, PropGridTile targetTile)
        {
            return true;
        }

        public override void Commit(Vector3 pos)
        {
            // Weighted pick as in PropSpawnRule. Example: weights 1, 1, 2 give a score from 0 to
            // 3. A score of 2 passes totals 1 and 2, stops at 4, and picks the third entry.
            var score = _random.Next(Blueprints.Sum(entrance => entrance.Weight));
            var sum = 0;
            var index = (byte)Blueprints.IndexOf(Blueprints.SkipWhile((entrance, i) =>
            {
                sum += entrance.Weight;
                return sum <= score;
            }).First());
            var toSpawn = Blueprints[index];
            // Random.Next excludes its upper bound, so MinQuality 1 and MaxQuality 5 give 1 to 4,
            // and quantity works the same way. Both are drawn here and captured by the queued
            // task.
            var quality = (byte)_random.Next(toSpawn.MinQuality, toSpawn.MaxQuality);
            var quantity = _random.Next(toSpawn.MinQuantity, toSpawn.MaxQuantity);
            BelroTo.Game.DelayedActionController.AddTask(() =>
            {
                // Adds the prop to its grid at a random spot within 50 of the point. It then turns
                // the cell into a container prop holding the one resource and posts the mapped
                // cell to the master server.
                var cell = Prop.Grid.AddProp(Prop, Prop.RandomModelIndex, RandomSpawnerHelper.RandomizePropTransform(pos, Prop, 50).GetAlignedToGround());
                cell.UpdateProp();
                var contents = new List<EpicResource> { new EpicResource(toSpawn.Type, quality, quantity) };
                cell.Prop = new EpicContainerProp(cell, new EpicResourceContainer(contents));
                My.Gamemode.MasterServer.SerializeAndPost("api/Containers/CreateLootingContainer/-1", PropObjectMapper.Map(cell));
            }, 0.1f);
        }

        public static GraveSpawnRule CreateFromJToken(JToken token)
        {
            var rule = new GraveSpawnRule()
            {
                Blueprints = token["Blueprints"].Select(BlueprintSpawnEntry.FromJToken).ToList(),
                Prop = EpicTypesClasses.TypeByName<PropType>(token["Prop"].ToString())
            };
            rule.FromJToken(token);
            return rule;
        }
    }

    /// <summary>
    /// One weighted prop option, where Distance bounds the random offset from the sampled point.
    /// Rotation is not read from JSON.
    /// </summary>
    internal class PropSpawnInfo
    {
        public PropType Type { get; set; }
        public int Weight { get; set; }
        public Vector3 Rotation { get; set; }
        public int Distance { get; set; }
        public static PropSpawnInfo FromJToken(JToken token)
        {
            return new PropSpawnInfo()
            {
                Type = EpicTypesClasses.TypeByName<PropType>(token["PropMachineName"].ToString()),
                Distance = token["Distance"].ToObject<int>(),
                Weight = token["Weight"].ToObject<int>(),
            };
        }
    }

    /// <summary>
    /// One weighted loot option. GraveSpawnRule draws quality and quantity from these bounds with
    /// the minimum included and the maximum excluded.
    /// </summary>
    internal class BlueprintSpawnEntry
    {
        public EpicResourceType Type { get; set; }
        public int Weight { get; set; }
        public int MinQuality { get; set; }
        public int MaxQuality { get; set; }
        public int MinQuantity { get; set; }
        public int MaxQuantity { get; set; }

        public static BlueprintSpawnEntry FromJToken(JToken token)
        {
            return new BlueprintSpawnEntry()
            {
                Type = EpicTypesClasses.TypeByName<EpicResourceType>(token["Blueprint"].ToString()),
                MinQuality = token["MinQuality"].Value<int>(),
                MaxQuality = token["MaxQuality"].Value<int>(),
                MinQuantity = token["MinQuantity"].Value<int>(),
                MaxQuantity = token["MaxQuantity"].Value<int>(),
                Weight = token["Weight"].Value<int>()
            };
        }
    }

    internal class ContainerSpawnInfo : PropSpawnInfo
    {
        public List<EpicResource> Contents { get; set; }

        /// <summary>
        /// Hides the base factory with new, so the call site's static type decides which one runs.
        /// This one also reads Contents.
        /// </summary>
        public static new ContainerSpawnInfo FromJToken(JToken token)
        {
            return new ContainerSpawnInfo()
            {
                Type = EpicTypesClasses.TypeByName<PropType>(token["PropMachineName"].ToString()),
                Distance = token["Distance"].ToObject<int>(),
                Weight = token["Weight"].ToObject<int>(),
                Contents = token["Contents"].Select(EpicResource.FromJToken).ToList()
            };
        }
    }

    /// <summary>
    /// A null GroupMachineName makes a Player exclusion with no group type, and any other value
    /// makes a Group exclusion for that type. Only Group exclusions use Weight.
    /// </summary>
    internal class ExcludeGroupRule
    {
        public GroupType Type { get; set; }
        public int Weight { get; set; }
        public ExcludeType ExcludeType { get; set; }
        public int Distance { get; set; }

        public static ExcludeGroupRule FromJToken(JToken token)
        {
            return new ExcludeGroupRule()
            {
                Type = token["GroupMachineName"].Type == JTokenType.Null ? null : EpicTypesClasses.TypeByName<GroupType>(token["GroupMachineName"].ToString()),
                Weight = token["Weight"].ToObject<int>(),
                Distance = token["Distance"].ToObject<int>(),
                ExcludeType = token["GroupMachineName"].Type == JTokenType.Null ? ExcludeType.Player : ExcludeType.Group
            };
        }
    }

    /// <summary>
    /// Plain data holder for a prop type, a transform and a quality.
    /// </summary>
    internal class PropSpawnTask
    {
        public PropType Type { get; set; }
        public Transform Position { get; set; }
        public byte Quality { get; set; }
    }

    internal class ContainerSpawnTask : PropSpawnTask
    {
        public List<EpicResource> Contents { get; set; }
    }
}
