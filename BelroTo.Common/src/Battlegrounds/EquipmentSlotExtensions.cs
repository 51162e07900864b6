/*
 * Links each EquipmentSlot to the item blueprint types it accepts and to a singular or plural
 * display label. A static dictionary answers the type lookup and a switch answers the label
 * lookup. Both cover the same ten slots, so adding a slot means extending both, or one lookup
 * throws while the other succeeds.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod;

namespace BelroTo.Common.Battlegrounds
{
    public static class EquipmentSlotExtensions
    {
        /// <summary>
        /// Every slot maps to exactly one blueprint type except Weapon, which accepts both
        /// MeleeWeapon and RangedWeapon. Head and Legs map to HeadArmor and LegArmor rather than to
        /// same-named types. GetTypes hands out these same list objects, so a caller that adds to
        /// or removes from a returned list changes the answer for every later call.
        /// </summary>
        private static Dictionary<EquipmentSlot, List<ItemBlueprintType>> _slotToTypes =
            new Dictionary<EquipmentSlot, List<ItemBlueprintType>>()
            {
                {
                    EquipmentSlot.BodyClothing,
                    new List<ItemBlueprintType>() {ItemBlueprintType.BodyClothing}
                },
                {
                    EquipmentSlot.Gloves,
                    new List<ItemBlueprintType>() {ItemBlueprintType.Gloves}
                },
                {
                    EquipmentSlot.BodyMail,
                    new List<ItemBlueprintType>() {ItemBlueprintType.BodyMail}
                },
                {
                    EquipmentSlot.BodyPadded,
                    new List<ItemBlueprintType>() {ItemBlueprintType.BodyPadded}
                },
                {
                    EquipmentSlot.BodyTop,
                    new List<ItemBlueprintType>() {ItemBlueprintType.BodyTop}
                },
                {
                    EquipmentSlot.Head,
                    new List<ItemBlueprintType>() {ItemBlueprintType.HeadArmor}
                },
                {
                    EquipmentSlot.Legs,
                    new List<ItemBlueprintType>() {ItemBlueprintType.LegArmor}
                },
                {
                    EquipmentSlot.Weapon,
                    new List<ItemBlueprintType>() {ItemBlueprintType.MeleeWeapon, ItemBlueprintType.RangedWeapon}
                },
                {
                    EquipmentSlot.Shield,
                    new List<ItemBlueprintType>() {ItemBlueprintType.Shield}
                },
                {
                    EquipmentSlot.Projectiles,
                    new List<ItemBlueprintType>() {ItemBlueprintType.Projectiles}
                }
            };

        /// <summary>
        /// Indexing the dictionary throws KeyNotFoundException for a slot that has no entry.
        /// </summary>
        public static List<ItemBlueprintType> GetTypes(this EquipmentSlot slot) => _slotToTypes[slot];

        /// <summary>
        /// The plural flag only matters for Head, Legs, Shield, Weapon and Projectiles; the four
        /// body labels and Gloves come back unchanged. Example: GetName(EquipmentSlot.Head, true)
        /// gives "Headpieces", while GetName(EquipmentSlot.Gloves, true) still gives "Gloves".
        /// </summary>
        public static string GetName(this EquipmentSlot slot, bool plural = false)
        {
            switch (slot)
            {
                case EquipmentSlot.BodyClothing:
                    return "Clothing";
                case EquipmentSlot.BodyMail:
                    return "Mail";
                case EquipmentSlot.BodyPadded:
                    return "Padded";
                case EquipmentSlot.BodyTop:
                    return "Top";
                case EquipmentSlot.Gloves:
                    return "Gloves";
                case EquipmentSlot.Head:
                    return plural ? "Headpieces" : "Headpiece";
                case EquipmentSlot.Legs:
                    return plural ? "Lower Armors" : "Lower Armor";
                case EquipmentSlot.Shield:
                    return plural ? "Shields" : "Shield";
                case EquipmentSlot.Weapon:
                    return plural ? "Weapons" : "Weapon";
                case EquipmentSlot.Projectiles:
                    return plural ? "Projectiles" : "Projectile";
            }

            // Reached only when no case returned, that is for an undefined slot value; this helper
            // throws InvalidOperationException, not the ArgumentOutOfRangeException the skill and
            // stat helpers use.
            throw new InvalidOperationException($"Unknown item type {slot}.");
        }
    }
}
