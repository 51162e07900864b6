/*
 * Builds the item catalogues from three JSON files and exposes static lookups over them.
 * Constructing Items first builds the model catalogue and clears every static map. It then reads
 * projectiles, item parts and finally presets, because each preset's part list is resolved against
 * the parts already loaded. Parts and blueprints are created from their enum type through the
 * ItemsHelper maps, then fill themselves from their own JSON token. Lookups by key log a warning
 * and return null for an unknown key, while lookups by id throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Engine;

namespace BelroTo.Mod
{
    static class ItemsHelper
    {
        /// <summary>
        /// Each blueprint type is created with its parameterless constructor. An enum value missing
        /// from this map makes CreateBlueprint throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<ItemBlueprintType, Type> BlueprintTypes = new Dictionary<ItemBlueprintType, Type>
        {
            {ItemBlueprintType.gloves, typeof(GlovesBlueprint)},
            {ItemBlueprintType.head_armor, typeof(HeadArmorBlueprint)},
            {ItemBlueprintType.leg_armor, typeof(LegArmorBlueprint)},
            {ItemBlueprintType.body_clothing, typeof(BodyClothingBlueprint)},
            {ItemBlueprintType.body_padded, typeof(BodyPaddedBlueprint)},
            {ItemBlueprintType.body_mail, typeof(BodyMailBlueprint)},
            {ItemBlueprintType.body_top, typeof(BodyTopBlueprint)},
            {ItemBlueprintType.melee_weapon, typeof(SimpleMeleeWeaponBlueprint)},
            {ItemBlueprintType.ranged_weapon, typeof(SimpleRangedWeaponBlueprint)},
            {ItemBlueprintType.shield, typeof(ShieldItemBlueprint)},
            {ItemBlueprintType.arrow_pack, typeof(ProjectilePackBlueprint)}
        };

        /// <summary>
        /// weapon has no entry here because ParseItem builds weapons through
        /// AbstractWeaponItem.FromJToken and never consults this map for them.
        /// </summary>
        private static Dictionary<ItemPartEnum, Type> ItemPartsTypes = new Dictionary<ItemPartEnum, Type>
        {
            {ItemPartEnum.arrow_pack, typeof(ProjectilePackItem)},
            {ItemPartEnum.head_cloth, typeof(SimpleArmorItem)},
            {ItemPartEnum.upper_body_cloth, typeof(BodyLowerClothingPart)},
            {ItemPartEnum.upper_body_cloth_sleeves_short, typeof(SimpleArmorItem)},
            {ItemPartEnum.hands_cloth, typeof(SimpleArmorItem)},
            {ItemPartEnum.lower_body_cloth_sleeves_short, typeof(SimpleArmorItem)},
            {ItemPartEnum.upper_body_cloth_sleeves_short_cutout, typeof(ArmorSleevesWithCutoutPart)},
            {ItemPartEnum.lower_body_cloth, typeof(SimpleArmorItem)},
            {ItemPartEnum.leg_cloth, typeof(SimpleArmorItem)},
            {ItemPartEnum.lower_body_leather, typeof(SimpleArmorItem)},
            {ItemPartEnum.chainmail_patch, typeof(SimpleArmorItem)},
            {ItemPartEnum.foot_cloth, typeof(SimpleArmorItem)},
            {ItemPartEnum.head_padded, typeof(SimpleArmorItem)},
            {ItemPartEnum.head_mail, typeof(SimpleArmorItem)},
            {ItemPartEnum.upper_body_padded, typeof(SimpleArmorItem)},
            {ItemPartEnum.upper_body_mail, typeof(SimpleArmorItem)},
            {ItemPartEnum.hands_leather, typeof(SimpleArmorItem)},
            {ItemPartEnum.Gloves, typeof(SimpleArmorItem)},
            {ItemPartEnum.leg_mail, typeof(SimpleArmorItem)},
            {ItemPartEnum.foot_leather, typeof(SimpleArmorItem)},
            {ItemPartEnum.shield, typeof(ShieldItem)}
        };

        /// <summary>
        /// Only two pairings match, arrows with bows and bolts with crossbows. Every other
        /// combination returns false.
        /// </summary>
        public static bool IsAppropriateWeaponType(this ProjectileType projectileType, WeaponType weaponType)
        {
            if (projectileType == ProjectileType.Arrows && weaponType == WeaponType.Bow)
                return true;
            if (projectileType == ProjectileType.Bolts && weaponType == WeaponType.Crossbow)
                return true;
            return false;
        }

        public static AbstractItemBlueprint CreateBlueprint(this ItemBlueprintType type)
        {
            return (AbstractItemBlueprint) Activator.CreateInstance(BlueprintTypes[type]);
        }
        
        public static AbstractItemPart CreateItemPart(this ItemPartEnum type)
        {
            return (AbstractItemPart) Activator.CreateInstance(ItemPartsTypes[type]);
        }
    }

    class Items
    {
        private static Random _random = new Random();
        /// <summary>
        /// Ids in these maps are load order positions, taken from the entry count before each
        /// insert.
        /// </summary>
        public static Dictionary<int, AbstractItemPart> ItemPartsById = new Dictionary<int, AbstractItemPart>();
        public static Dictionary<string, AbstractItemPart> ItemPartsByMachineName = new Dictionary<string, AbstractItemPart>();
        public static Dictionary<int, AbstractProjectile> ProjectilesById = new Dictionary<int, AbstractProjectile>();
        public static Dictionary<string, AbstractProjectile> ProjectilesByMachineName = new Dictionary<string, AbstractProjectile>();
        public static Dictionary<string, AbstractItemBlueprint> BlueprintListByKey = new Dictionary<string, AbstractItemBlueprint>();
        /// <summary>
        /// Cleared with the others, so building Items again starts this list afresh.
        /// </summary>
        public static List<KeyValuePair<int, AbstractItemBlueprint>> BlueprintListByThreshold = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static AbstractItemBlueprint DefaultSecondaryWeapon;

        private readonly ItemModels _models;
        private readonly ItemsSynchronizer _synchronizer;
        
        public Items()
        {
            _models = new ItemModels();
            _synchronizer = new ItemsSynchronizer();
            // The reads below assign ids from the current map counts, so they must follow this
            // clearing for ids to restart at 0.
            ItemPartsById.Clear();
            ItemPartsByMachineName.Clear();
            ProjectilesById.Clear();
            ProjectilesByMachineName.Clear();
            BlueprintListByKey.Clear();
            BlueprintListByThreshold.Clear();
            ReadProjectiles();
            ReadParts();
            // Presets come last because FillParts looks up each listed part through PartByKey, so
            // parts must already be loaded.
            ReadPresets();
        }

        private void ReadParts()
        {
            var jObject = JObject.Parse(File.ReadAllText(BelroTo.GetDataPath("itemParts.json")));
            foreach (var part in jObject)
            {
                try
                {
                    var item = ParseItem(part.Value);
                    // MachineId equals the number of parts already loaded, so the third entry in
                    // the file gets 2. A duplicate key makes the second Add throw after the first
                    // has succeeded.
                    item.MachineId = ItemPartsById.Count;
                    item.Key = part.Key;
                    ItemPartsById.Add(item.MachineId, item);
                    ItemPartsByMachineName.Add(part.Key, item);
                }
                catch
                {
                    // Rethrows unchanged, so one bad part stops the whole load.
                    throw;
                }
            }
        }

        private void ReadPresets()
        {
            var jObject = JObject.Parse(File.ReadAllText(BelroTo.GetDataPath("itemPresets.json")));
            foreach (var token in jObject)
            {
                try
                {
                    var blueprint = ParsePreset(token.Value);
                    // Runs after ParsePreset has calculated the stats. An invalid preset aborts
                    // loading with its key in the message.
                    if (!blueprint.IsValid())
                    {
                        throw new Exception($"Preset {token.Key} is not valid");
                    }
                    blueprint.MachineName = token.Key;
                    BlueprintListByKey.Add(token.Key, blueprint);
                    // Threshold is optional. Entries that have one are appended in file order,
                    // with the value parsed by int.Parse, which throws on a non-integer string.
                    // The list is not sorted here.
                    if (token.Value["Threshold"] != null)
                        BlueprintListByThreshold.Add(new KeyValuePair<int, AbstractItemBlueprint>(int.Parse(token.Value["Threshold"].ToString()), blueprint));
                }
                catch
                {
                    throw;
                }
            }

            // BlueprintByKey logs a warning and yields null when this preset is missing, so
            // DefaultSecondaryWeapon can end up null.
            DefaultSecondaryWeapon = BlueprintByKey("knightly_sword");
        }

        private void ReadProjectiles()
        {
            var jObject = JObject.Parse(File.ReadAllText(BelroTo.GetDataPath("projectiles.json")));
            foreach (var projectileToken in jObject)
            {
                try
                {
                    var projectile = ParseProjectile(projectileToken.Value);
                    // Numbered like parts: the id is the entry count before insertion, and the
                    // dictionary key matches it.
                    projectile.Id = ProjectilesById.Count;
                    ProjectilesById.Add(ProjectilesById.Count, projectile);
                    ProjectilesByMachineName.Add(projectileToken.Key, projectile);
                }
                catch
                {
                    throw;
                }
            }
        }

        private AbstractItemPart ParseItem(JToken itemToken)
        {
            // Parsing ignores case, so "Head_Cloth" and "head_cloth" both resolve. An unknown name
            // throws ArgumentException.
            if (!Enum.TryParse(itemToken["Part"].ToString(), true, out ItemPartEnum type))
            {
                throw new ArgumentException("Couldn't parse item type");
            }
            AbstractItemPart item;
            if (type == ItemPartEnum.weapon)
            {
                item = AbstractWeaponItem.FromJToken(itemToken);
            }
            else
            {
                item = type.CreateItemPart();
            }

            // ParseJson runs before Name is set, so the top-level Name field wins over anything
            // ParseJson assigns. A missing or unrecognised SoundMaterial leaves the field at its
            // enum default, because TryParse writes the default on failure.
            item.ParseJson(itemToken);
            item.Name = itemToken["Name"].ToString();
            Enum.TryParse(itemToken["SoundMaterial"]?.ToString(), true, out item.SoundMaterial);
            return item;
        }
        
        private AbstractItemBlueprint ParsePreset(JToken token)
        {
            if (!Enum.TryParse(token["Type"].ToString(), true, out ItemBlueprintType type))
            {
                throw new ArgumentException("Coudn't parse blueprint type");
            }

            // The order is fixed: parts are attached first, then type-specific fields are read,
            // and stats are calculated last so they see both.
            var bp = type.CreateBlueprint();
            FillParts(bp, token);
            bp.ParseJsonCustom(token);
            bp.CalculateItemStats();

            return bp;
        }

        private AbstractProjectile ParseProjectile(JToken token)
        {
            var proj = new AbstractProjectile();
            // The TryParse result is ignored, so an unknown Type becomes the enum default. Every
            // other field is required: a missing one yields a null token, and the call on it
            // throws.
            Enum.TryParse(token["Type"].ToString(), true, out proj.Type);
            proj.Damage = token["Damage"].ToObject<WeaponDamage>();
            proj.Name = token["Name"].ToString();
            proj.Mass = token["Mass"].ToObject<float>();
            proj.Range = token["Range"].ToObject<float>();
            proj.ModelName = token["ModelName"].ToString();
            proj.BlueprintName = token["BlueprintName"].ToString();
            return proj;
        }
        
        private void FillParts(AbstractItemBlueprint blueprint, JToken token)
        {
            // Parts are stored by their Part value, so of two listed parts of the same kind only
            // the later one is kept. An unknown key makes PartByKey return null, and reading
            // pair.Part then throws.
            foreach (var part in token["Parts"])
            {
                var pair = PartByKey(part.ToString());
                blueprint.Parts[pair.Part] = Tuple.Create(pair, 0);
            }
        }

        public static AbstractItemPart PartByKey(string key)
        {
            if (!ItemPartsByMachineName.ContainsKey(key))
            {
                Log(LogType.Warning, "WARNING: missing item part " + key);
                return null;
            }

            return ItemPartsByMachineName[key];
        }

        /// <summary>
        /// Unlike PartByKey, an unknown id throws KeyNotFoundException instead of returning null.
        /// </summary>
        public static AbstractItemPart PartById(int id)
        {
            return ItemPartsById[id];
        }

        public static AbstractItemBlueprint BlueprintByKey(string key)
        {
            if (!BlueprintListByKey.ContainsKey(key))
            {
                Log(LogType.Warning, "WARNING: missing item preset " + key);
                return null;
            }

            return BlueprintListByKey[key];
        }

        public static AbstractProjectile ProjectileByKey(string key)
        {
            if (!ProjectilesByMachineName.ContainsKey(key))
            {
                Log(LogType.Warning, "WARNING: missing projectile " + key);
                return null;
            }

            return ProjectilesByMachineName[key];
        }

        public static AbstractProjectile ProjectileById(int id)
        {
            return ProjectilesById[id];
        }

        /// <summary>
        /// An unknown key gives null from BlueprintByKey, so the CreateInstance call then throws.
        /// </summary>
        public static AbstractItemInstance GetInstanceFromBlueprint(string itemString, int quality = -1)
        {
            return BlueprintByKey(itemString).CreateInstance();
        }
    }
}
