/*
 * Static tables describe wave bots by WavesClass: per-wave enemy counts, a set of special classes,
 * and each class's armor, weapon and off-hand item keys, positional combat stats and skills, and
 * bot difficulty. GetWavesBotCombatStats and GetWavesBotCombatSkills turn the positional int lists
 * into enum-keyed dictionaries, returning a new dictionary on each call. GetWavesBotItems resolves
 * a class's item keys into blueprints through Items.BlueprintByKey, picking one weapon and, for
 * classes that have any, one off-hand at random. The tables are shared, mutable static lists and
 * dictionaries, so callers read them but must not change them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;

namespace BelroTo.Mod
{
    /// <summary>
    /// Static-only holder for the wave tables. WaveContents holds 35 triples in the order its group
    /// markers label 1-5 through 31-35, read per its inline notes as normals, assassins, guards;
    /// e.g. the last entry (5, 5, 5) totals 15 bots, and the 34th, (10, 10, 0), is the largest at
    /// 20.
    /// </summary>
    class WavesBotsData
    {
        //wave contents
        public static List<Tuple<int, int, int>> WaveContents = new List<Tuple<int, int, int>>()
            {
                //1-5
                new Tuple<int, int, int>(2, 0, 0), //2 normals, 0 assassins, 0 guards
                new Tuple<int, int, int>(3, 0, 0), // 3 normals
                new Tuple<int, int, int>(3, 0, 0), // 3 normals
                new Tuple<int, int, int>(4, 0, 0), // 4 normals
                new Tuple<int, int, int>(4, 0, 0), // 4 normals
                //6-10
                new Tuple<int, int, int>(3, 1, 0), // 3 normals, 1 assass
                new Tuple<int, int, int>(3, 1, 0),
                new Tuple<int, int, int>(4, 1, 0),
                new Tuple<int, int, int>(4, 1, 0),
                new Tuple<int, int, int>(4, 0, 1), // 4 normals, 1 guard
                //11-15
                new Tuple<int, int, int>(2, 2, 0),
                new Tuple<int, int, int>(2, 2, 0),
                new Tuple<int, int, int>(3, 2, 0),
                new Tuple<int, int, int>(3, 2, 0),
                new Tuple<int, int, int>(4, 2, 0),
                //16-20
                new Tuple<int, int, int>(4, 2, 0),
                new Tuple<int, int, int>(5, 2, 0), // 5,2,0
                new Tuple<int, int, int>(5, 2, 0), // 5,2,0
                new Tuple<int, int, int>(6, 1, 0), // 6 normals 1 assassin
                new Tuple<int, int, int>(4, 3, 2), // 4 normal 3 assassin 2 guards
                //21-25
                new Tuple<int, int, int>(4, 3, 0),
                new Tuple<int, int, int>(4, 3, 0),
                new Tuple<int, int, int>(5, 3, 0),
                new Tuple<int, int, int>(5, 3, 0),
                new Tuple<int, int, int>(6, 4, 0), // 6 normal 4 assassin
                //26-30
                new Tuple<int, int, int>(5, 4, 0),
                new Tuple<int, int, int>(5, 4, 0),
                new Tuple<int, int, int>(6, 4, 0),
                new Tuple<int, int, int>(6, 4, 0), // 6 normal 4 ass
                new Tuple<int, int, int>(6, 3, 3), // 6 normals, 3 assass, 3 guards
                //31-35
                new Tuple<int, int, int>(6, 5, 0), // 6 normals, 5 assass
                new Tuple<int, int, int>(7, 6, 0), // 7 normals, 6 assass
                new Tuple<int, int, int>(8, 7, 0), // 8 normals, 7 assass
                new Tuple<int, int, int>(10, 10, 0), // 10 normals, 10 assass
                new Tuple<int, int, int>(5, 5, 5), // 5 normals, 5 assass, 5 guards
            };

        /// <summary>
        /// Six of the eight classes keyed in the tables below; Peasant and Boss are left out.
        /// </summary>
        public static List<WavesClass> SpecialClasses = new List<WavesClass>()
            {
                WavesClass.Assassin,
                WavesClass.Warrior,
                WavesClass.Knight,
                WavesClass.Scout,
                WavesClass.Guard,
                WavesClass.Charger
            };

        /// <summary>
        /// Armor item keys per class, each later resolved through Items.BlueprintByKey, so every
        /// string must be a known blueprint key. All eight classes have an entry, which matters
        /// because GetWavesBotItems indexes this dictionary directly and a missing class would
        /// throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<WavesClass, List<string>> WavesBotsGear = new Dictionary<WavesClass, List<string>>()
            {
                {
                    WavesClass.Peasant,
                    new List<string>()
                    {
                        {"tunic"},
                    }
                },
                {
                    WavesClass.Warrior,
                    new List<string>()
                    {
                        "dargen_greathelm",
                        "mail_leather_legs",
                        "baleen_gloves",
                        "tunic",
                        "gambeson_upper",
                        "mail_long_sleeved_body"
                    }
                },
                {
                    WavesClass.Assassin,
                    new List<string>()
                    {
                        "tunic",
                        "gambeson_upper",
                        "short_sleeved_mail_body",
                        "leather_gloves",
                        "gambeson_legs"
                    }
                },
                {
                    WavesClass.Knight,
                    new List<string>()
                    {
                        "helmet_faceplate",
                        "full_scale_body",
                        "tunic",
                        "gambeson_upper",
                        "mail_long_sleeved_body",
                        "mail_hosen_gambeson",
                        "scale_gloves",
                        "large_rus"
                    }
                },
                {
                    WavesClass.Scout,
                    new List<string>()
                    {
                        "tunic",
                        "gambeson_upper",
                        "cuir_bouilli_upper_short_decorated",
                        "mail_gloves",
                        "cuir_schynbalds_padded_pants",
                    }
                },
                {
                    WavesClass.Guard,
                    new List<string>()
                    {
                        "greek_hat",
                        "tunic",
                        "gambeson_upper",
                        "mail_long_sleeved_body",
                        "byzantine_lamellar",
                        "scale_gloves",
                        "cuir_schynbalds_upper_mail",
                    }
                },
                {
                    WavesClass.Charger,
                    new List<string>()
                    {
                        "helmet_padua",
                        "tunic",
                        "gambeson_upper",
                        "mail_long_sleeved_body",
                        "surcoat",
                        "mail_gloves",
                        "cuir_schynbalds_upper_gambeson",
                    }
                },
                {
                    WavesClass.Boss,
                    new List<string>()
                    {
                        "coat_of_plate_long_scale",
                        "helmet_rodenegg",
                        "tunic",
                        "gambeson_upper",
                        "mail_long_sleeved_body",
                        "mail_hosen_gambeson",
                        "scale_gloves"
                    }
                },
            };

        //weapons by class

        public static Dictionary<WavesClass, List<string>> WavesBotsWeapons = new Dictionary<WavesClass, List<string>>()
            {
                {
                    WavesClass.Peasant,
                    new List<string>()
                    {
                        {"long_headed_spear" },
                        {"shortaxe" },
                        {"smallaxe" },
                        {"falchion"},
                    }
                },
                {
                    WavesClass.Warrior,
                    new List<string>()
                    {
                        {"maul" },
                        {"mallet" },
                        {"peasant_morning_star"},
                    }
                },
                {
                    WavesClass.Assassin,
                    new List<string>()
                    {
                        {"rusaxe" },
                        {"lenticular_sword" },
                    }
                },
                {
                    WavesClass.Knight,
                    new List<string>()
                    {
                        {"morning_star"},
                        {"rusmace"},
                    }
                },
                {
                    WavesClass.Scout,
                    new List<string>()
                    {
                        {"bow_flat" },
                        {"bow_long" },
                        {"hunting_crossbow" },
                        {"heavy_crossbow" },
                    }
                },
                {
                    WavesClass.Guard,
                    new List<string>()
                    {
                        {"daneaxe" },
                        {"roundaxe" },
                    }
                },
                {
                    WavesClass.Charger,
                    new List<string>()
                    {
                        {"boar_spear" },
                        {"leaf_spear" },
                        {"short_headed_spear"},
                    }
                },
                {
                    WavesClass.Boss,
                    new List<string>()
                    {
                        {"halberd"},
                    }
                },
            };

        /// <summary>
        /// Only Knight and Charger have off-hand keys; GetWavesBotItems checks ContainsKey first,
        /// so other classes simply get no off-hand instead of an exception. Charger's single entry
        /// means it always receives large_rus.
        /// </summary>
        public static Dictionary<WavesClass, List<string>> WavesBotsOffHands = new Dictionary<WavesClass, List<string>>()
            {
                {
                    WavesClass.Knight,
                    new List<string>()
                    {
                        {"godenakflat" },
                        {"godenakspike" }
                    }
                },
                {
                    WavesClass.Charger,
                    new List<string>()
                    {
                        {"large_rus" }
                    }
                }
            };

        /// <summary>
        /// Four numbers per class in the fixed order Punch, Kick, Dodge, Block, read purely by
        /// position in GetWavesBotCombatStats, so reordering a list silently swaps stats and
        /// shortening it breaks the lookup. For example Assassin has Dodge 30 and Block 34.
        /// </summary>
        public static Dictionary<WavesClass, List<int>> BotCombatStats = new Dictionary<WavesClass, List<int>>()
            {
                { //      Punch Kick Dodge Block
                    WavesClass.Peasant, new List<int>() { 3, 3, 5, 3 }
                },
                {
                    WavesClass.Warrior, new List<int>() { 25, 5, 3, 10}
                },
                {
                    WavesClass.Assassin, new List<int>() { 10, 5, 30, 34}
                },
                {
                    WavesClass.Knight, new List<int>() { 10, 30, 5, 3}
                },
                {
                    WavesClass.Scout, new List<int>() { 10, 5, 15, 30}
                },
                {
                    WavesClass.Guard, new List<int>() { 20  , 20, 10, 10}
                },
                {
                    WavesClass.Charger, new List<int>() { 10, 11, 17, 22}
                },
                {
                    WavesClass.Boss, new List<int>() { 34, 34, 15, 25}
                },
            };

        /// <summary>
        /// Maps the class's positional stats into a new dictionary: index 0 to Punch, 1 to Kick, 2
        /// to Dodge, 3 to Block, so a Knight gets Kick 30. A class absent from BotCombatStats
        /// throws KeyNotFoundException and a list shorter than four throws
        /// ArgumentOutOfRangeException. The returned dictionary can be changed without touching the
        /// table.
        /// </summary>
        public static Dictionary<CombatStats, int> GetWavesBotCombatStats(WavesClass w_class)
        {
            List<int> stats = BotCombatStats[w_class];
            return new Dictionary<CombatStats, int>()
            {
                {CombatStats.Punch,stats[0] },
                {CombatStats.Kick, stats[1] },
                {CombatStats.Dodge,stats[2] },
                {CombatStats.Block, stats[3] },
            };
        }

        /// <summary>
        /// Same pattern for skills: index 0 to Combat, 1 to Archery, 2 to Athletics, so a Scout's
        /// {2, 5, 1} yields Archery 5. BotCombatSkills is declared below this method, which works
        /// because static field initializers run before any static method can read them.
        /// </summary>
        public static Dictionary<Common.Common.CombatSkills, int> GetWavesBotCombatSkills(WavesClass w_class)
        {
            List<int> stats = BotCombatSkills[w_class];
            return new Dictionary<Common.Common.CombatSkills, int>()
            {
                {Common.Common.CombatSkills.Combat, stats[0] },
                {Common.Common.CombatSkills.Archery,stats[1] },
                {Common.Common.CombatSkills.Athletics,stats[2] }
            };
        }

        /// <summary>
        /// Three numbers per class in the order Combat, Archery, Athletics; Boss is the only class
        /// with 5 in all three.
        /// </summary>
        public static Dictionary<WavesClass, List<int>> BotCombatSkills = new Dictionary<WavesClass, List<int>>()
            {
                { //      Combat Archery Athletics
                    WavesClass.Peasant, new List<int>() { 1, 1, 1 }
                },
                {
                    WavesClass.Warrior, new List<int>() { 3, 1, 3}
                },
                {
                    WavesClass.Assassin, new List<int>() { 5, 1, 1}
                },
                {
                    WavesClass.Knight, new List<int>() { 2, 1, 5}
                },
                {
                    WavesClass.Scout, new List<int>() { 2, 5, 1}
                },
                {
                    WavesClass.Guard, new List<int>() { 4, 1, 2}
                },
                {
                    WavesClass.Charger, new List<int>() { 5, 1, 1}
                },
                {
                    WavesClass.Boss, new List<int>() { 5, 5, 5}
                },
            };

        /// <summary>
        /// Peasant maps to Trivial, Boss to Hard, and each of the other six classes to Normal.
        /// </summary>
        public static Dictionary<WavesClass, Bot.Difficulty> BotDifficulty = new Dictionary<WavesClass, Bot.Difficulty>()
            {
                {
                    WavesClass.Peasant, Bot.Difficulty.Trivial
                },
                {
                    WavesClass.Warrior, Bot.Difficulty.Normal
                },
                {
                    WavesClass.Assassin, Bot.Difficulty.Normal
                },
                {
                    WavesClass.Knight, Bot.Difficulty.Normal
                },
                {
                    WavesClass.Scout, Bot.Difficulty.Normal
                },
                {
                    WavesClass.Guard, Bot.Difficulty.Normal
                },
                {
                    WavesClass.Charger, Bot.Difficulty.Normal
                },
                {
                    WavesClass.Boss, Bot.Difficulty.Hard
                }
            };

        /// <summary>
        /// Returns blueprints in the order armor, one weapon, then at most one off-hand, and
        /// reports the chosen weapon's WeaponType through the out parameter. Example: a Knight gets
        /// its 8 armor pieces, one of morning_star or rusmace, and one of godenakflat or
        /// godenakspike, 10 blueprints in all; a Peasant gets from 2 to 4.
        /// </summary>
        public static List<AbstractItemBlueprint> GetWavesBotItems(WavesClass w_class, out WeaponType type)
        {
            // A new Random per call drives the Peasant extras, the weapon pick and the off-hand
            // pick.
            Random r = new Random();
            List<AbstractItemBlueprint> result = new List<AbstractItemBlueprint>();
            // ToList copies the shared table list, so the Peasant extras added below do not pile
            // up in WavesBotsGear across calls.
            List<string> gear = WavesBotsGear[w_class].ToList();
            if (w_class == WavesClass.Peasant)
            {
                // Each extra is added on its own draw exceeding 0.5, so a Peasant can end up with
                // neither, one or both of hosen and straw_hat.
                if (r.NextFloat() > 0.5f) { gear.Add("hosen"); }
                if (r.NextFloat() > 0.5f) { gear.Add("straw_hat"); }
            }
            // Weapons and offhand refer to the shared table lists directly; that is fine only
            // because they are read here and never modified.
            List<string> weapons = WavesBotsWeapons[w_class];
            List<string> offhand = null;
            // For every class except Knight and Charger, offhand stays null and the final add is
            // skipped.
            if (WavesBotsOffHands.ContainsKey(w_class))
            {
                offhand = WavesBotsOffHands[w_class];
            }

            for (int i = 0; i < gear.Count; i++)
            {
                result.Add(Items.BlueprintByKey(gear[i]));
            }
            // Next(Count) yields an index from 0 to Count - 1, so every listed weapon is equally
            // likely. The cast requires each key in WavesBotsWeapons to resolve to a weapon
            // blueprint, otherwise it throws InvalidCastException, and an empty weapon list would
            // throw when indexed.
            var weapon = (AbstractWeaponBlueprint)Items.BlueprintByKey(weapons[r.Next(weapons.Count)]);
            result.Add(weapon);
            // Assigned only after the weapon is resolved, so callers always receive the type of
            // the weapon that is actually in the result.
            type = weapon.WeaponType;
            if (offhand != null)
            {
                result.Add(Items.BlueprintByKey(offhand[r.Next(offhand.Count)]));
            }
            return result;
        }

    }
}
