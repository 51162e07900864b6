/*
 * Static lookup tables of per-damage-type coefficients, some also split by armor type, covering
 * Cut, Pierce and Blunt damage and Padded, Mail and Plate armor. The tables are public, mutable
 * static fields, so a change made at runtime is seen by every reader. Indexing a damage or armor
 * type that is not listed throws KeyNotFoundException.
 */
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class DamageSystem
    {
        /// <summary>
        /// Indexed first by damage type, then by armor type. Within each damage type, Cut and Blunt
        /// rise from Padded to Plate, while Pierce is smallest against Plate.
        /// </summary>
        public static Dictionary<WeaponDamageType, Dictionary<ArmorType, float>> ResistanceFactor =
            new Dictionary<WeaponDamageType, Dictionary<ArmorType, float>>
            {
                {
                    WeaponDamageType.Cut, new Dictionary<ArmorType, float>
                    {
                        {ArmorType.Padded, 0.06f},
                        {ArmorType.Mail, 0.12f},
                        {ArmorType.Plate, 0.208f}
                    }
                },
                {
                    WeaponDamageType.Pierce, new Dictionary<ArmorType, float>
                    {
                        {ArmorType.Padded, 0.024f},
                        {ArmorType.Mail, 0.072f},
                        {ArmorType.Plate, 0.012f}
                    }
                },
                {
                    WeaponDamageType.Blunt, new Dictionary<ArmorType, float>
                    {
                        {ArmorType.Padded, 0.04f},
                        {ArmorType.Mail, 0.06f},
                        {ArmorType.Plate, 0.096f}
                    }
                }
            };
        /// <summary>
        /// Same two-level layout as ResistanceFactor. Cut against Plate, at 1.3, is the only entry
        /// above 1.
        /// </summary>
        public static Dictionary<WeaponDamageType, Dictionary<ArmorType, float>> SofteningFactor =
            new Dictionary<WeaponDamageType, Dictionary<ArmorType, float>>
            {
                {
                    WeaponDamageType.Cut, new Dictionary<ArmorType, float>
                    {
                        {ArmorType.Padded, 0.176f},
                        {ArmorType.Mail, 0.72f},
                        {ArmorType.Plate, 1.3f}
                    }
                },
                {
                    WeaponDamageType.Pierce, new Dictionary<ArmorType, float>
                    {
                        {ArmorType.Padded, 0.144f},
                        {ArmorType.Mail, 0.432f},
                        {ArmorType.Plate, 0.86f}
                    }
                },
                {
                    WeaponDamageType.Blunt, new Dictionary<ArmorType, float>
                    {
                        {ArmorType.Padded, 0.55f},
                        {ArmorType.Mail, 0.32f},
                        {ArmorType.Plate, 0.515f}
                    }
                }
            };
        /// <summary>
        /// All three damage types currently share 0.5.
        /// </summary>
        public static Dictionary<WeaponDamageType, float> PercentageToPenetrate = new Dictionary<WeaponDamageType, float>
        {
            {WeaponDamageType.Cut, 0.5f},
            {WeaponDamageType.Pierce, 0.5f},
            {WeaponDamageType.Blunt, 0.5f}
        };
        /// <summary>
        /// Falls from 1 for Cut to 0.5 for Pierce and 0.1 for Blunt.
        /// </summary>
        public static Dictionary<WeaponDamageType, float> DamageAgainstShields = new Dictionary<WeaponDamageType, float>
        {
            {WeaponDamageType.Cut, 1f},
            {WeaponDamageType.Pierce, 0.5f},
            {WeaponDamageType.Blunt, 0.1f}
        };
    }
}
