/*
 * Sorts the item catalogue into per-slot pools once, in the static constructor, and hands out
 * random blueprints from a chosen slice of a pool ranked by each item's key. Every pool holds
 * (key, blueprint) pairs. The public getters pick a pool and pass a strength window to
 * GetRandomItem, which sorts that pool by key, cuts out the window and picks one entry with the
 * shared Random. Weapons can be requested by type, and a one-hand-and-shield request returns two
 * independent picks.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    static class OrderedItems
    {
        /// <summary>
        /// One Random instance serves every pick, so all getters draw from the same sequence.
        /// </summary>
        public static Random _rnd = new Random();
        /// <summary>
        /// Each pool keeps catalogue order; ranking by key happens on every call in GetRandomItem.
        /// </summary>
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailableHeadArmor = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailableBodyClothing = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailableBodyPadded = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailableBodyMail = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailableBodyTop = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailableLegArmor = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailableGloves = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailableWeapons = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailableRanged = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailableOneHand = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailableTwoHand = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailablePolearm = new List<KeyValuePair<int, AbstractItemBlueprint>>();
        public static List<KeyValuePair<int, AbstractItemBlueprint>> AvailableShield = new List<KeyValuePair<int, AbstractItemBlueprint>>();

        static OrderedItems()
        {
            // Runs once, before any member is first used, so the pools reflect whatever
            // Items.BlueprintListByThreshold holds at that moment.
            foreach (var item in Items.BlueprintListByThreshold)
            {
                // Entries with a key of -2 or lower are left out of every pool; -1 and above are
                // kept.
                if (item.Key > -2)
                {
                    // Blueprint types without a case here are not added to any pool.
                    switch (item.Value.Type)
                    {
                        case ItemBlueprintType.HeadArmor:
                            AvailableHeadArmor.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                            break;
                        case ItemBlueprintType.BodyClothing:
                            AvailableBodyClothing.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                            break;
                        case ItemBlueprintType.BodyPadded:
                            AvailableBodyPadded.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                            break;
                        case ItemBlueprintType.BodyMail:
                            AvailableBodyMail.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                            break;
                        case ItemBlueprintType.BodyTop:
                            AvailableBodyTop.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                            break;
                        case ItemBlueprintType.HandArmor:
                            AvailableGloves.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                            break;
                        case ItemBlueprintType.LegArmor:
                            AvailableLegArmor.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                            break;
                        case ItemBlueprintType.Weapon:
                            // Any blueprint of type Weapon is cast to AbstractWeaponBlueprint, and
                            // the cast throws if it is not one. Spears share the one-hand pool,
                            // and weapon types not listed here reach only AvailableWeapons.
                            switch (((AbstractWeaponBlueprint)item.Value).WeaponType)
                            {
                                case WeaponType.OneHand:
                                    AvailableOneHand.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                                    break;
                                case WeaponType.Spear:
                                    AvailableOneHand.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                                    break;
                                case WeaponType.TwoHand:
                                    AvailableTwoHand.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                                    break;
                                case WeaponType.Polearm:
                                    AvailablePolearm.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                                    break;
                            }
                            // Every melee weapon also lands in AvailableWeapons, whatever its
                            // sub-pool.
                            AvailableWeapons.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                            break;
                        case ItemBlueprintType.RangedWeapon:
                            // Ranged weapons also join the general weapon pool, so the default
                            // weapon pick mixes melee and ranged.
                            AvailableRanged.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                            AvailableWeapons.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                            break;
                        case ItemBlueprintType.Shield:
                            AvailableShield.Add(new KeyValuePair<int, AbstractItemBlueprint>(item.Key, item.Value));
                            break;
                    }
                }
            }
            
        }


        /// <summary>
        /// min_strength and max_strength are fractions of the pool sorted by key, from weakest to
        /// strongest. For example, with 10 items, min 0.3 and max 0.8 give startIndex 3 and endIndex
        /// 8, so one of indices 3 to 7 is picked.
        /// </summary>
        private static AbstractItemBlueprint GetRandomItem(List<KeyValuePair<int, AbstractItemBlueprint>> pool, float min_strength=0, float max_strength=1)
        {
            // A fresh sorted copy is built on every call. OrderBy is stable, so items with equal
            // keys keep catalogue order.
            var sorted = pool.OrderBy((arg) => arg.Key).ToList();
            
            // Floor keeps startIndex at or below the exact fraction; with min_strength 0 it is 0.
            int startIndex = (int)Math.Floor(sorted.Count * min_strength);
            // Math.Round rounds to even by default, so 2.5 becomes 2. endIndex is then raised to at
            // least 1 so a small max_strength still leaves one item.
            int endIndex = (int)Math.Round(sorted.Count * max_strength);
            // Example with 3 items and max_strength 0.1: 0.3 rounds to 0 and is raised to 1,
            // leaving only index 0. An empty pool keeps endIndex 0 and gives an empty range, as do
            // 3 items with min 0.5 and max 0.1 (both indices 1). If endIndex falls below
            // startIndex, or a strength outside 0 to 1 pushes an index past the list, GetRange
            // throws.
            endIndex = endIndex < 1 && sorted.Count > 0 ? 1 : endIndex;


            // The second argument is a length, not an end index, so the slice runs from startIndex
            // up to endIndex - 1.
            var sortedRange = sorted.GetRange(startIndex, endIndex - startIndex);


            // Next(0) returns 0, so this line does not throw on an empty range; the check below
            // then returns null.
            int idx = _rnd.Next(sortedRange.Count);

            // Null means no item fell inside the window, and callers receive it unchanged.
            if (sortedRange.Count > 0) return sortedRange[idx].Value;
            else return null;
        }

        /// <summary>
        /// Each getter only selects a pool and forwards the strength window unchanged.
        /// </summary>
        public static AbstractItemBlueprint GetRandomHeadArmor(float min_strength=0, float max_strength=1) => GetRandomItem(AvailableHeadArmor, min_strength, max_strength);
        public static AbstractItemBlueprint GetRandomBodyClothing(float min_strength = 0, float max_strength = 1) => GetRandomItem(AvailableBodyClothing, min_strength, max_strength);
        public static AbstractItemBlueprint GetRandomBodyPadded(float min_strength = 0, float max_strength = 1) => GetRandomItem(AvailableBodyPadded, min_strength, max_strength);
        public static AbstractItemBlueprint GetRandomBodyMail(float min_strength = 0, float max_strength = 1) => GetRandomItem(AvailableBodyMail, min_strength, max_strength);
        public static AbstractItemBlueprint GetRandomBodyTop(float min_strength = 0, float max_strength = 1) => GetRandomItem(AvailableBodyTop, min_strength, max_strength);
        public static AbstractItemBlueprint GetRandomLegArmor(float min_strength = 0, float max_strength = 1) => GetRandomItem(AvailableLegArmor, min_strength, max_strength);
        public static AbstractItemBlueprint GetRandomGloves(float min_strength = 0, float max_strength = 1) => GetRandomItem(AvailableGloves, min_strength, max_strength);      
        /// <summary>
        /// Returns one pick for most types and two for OneHandShield: the weapon first, then a
        /// shield, each drawn separately with the same window. Any element can be null when its
        /// pool slice is empty.
        /// </summary>
        public static AbstractItemBlueprint[] GetRandomSpecificWeapons(WeaponType type, float min_strength = 0, float max_strength = 1)
        {
            AbstractItemBlueprint[] blueprints = null;
            switch (type)
            {
                // Bow reads from the ranged pool, which holds every RangedWeapon blueprint
                // whatever its kind.
                case WeaponType.Bow:
                    blueprints = new AbstractItemBlueprint[] { GetRandomItem(AvailableRanged, min_strength, max_strength) }; break;
                case WeaponType.OneHand:
                    blueprints = new AbstractItemBlueprint[] { GetRandomItem(AvailableOneHand, min_strength, max_strength) }; break;
                case WeaponType.OneHandShield:
                    blueprints = new AbstractItemBlueprint[2] { GetRandomItem(AvailableOneHand, min_strength, max_strength) , GetRandomItem(AvailableShield, min_strength, max_strength) };break;
                case WeaponType.TwoHand:
                    blueprints = new AbstractItemBlueprint[] { GetRandomItem(AvailableTwoHand, min_strength, max_strength) }; break;
                case WeaponType.Polearm:
                    blueprints = new AbstractItemBlueprint[] { GetRandomItem(AvailablePolearm, min_strength, max_strength) }; break;
                // Any type without its own case, Spear included, draws from the general pool of
                // melee and ranged weapons.
                default:
                    blueprints = new AbstractItemBlueprint[] { GetRandomItem(AvailableWeapons, min_strength, max_strength) }; break;
            }

            return blueprints;
        }
    }
}
