/*
 * Builds per-weapon-type lookup tables from a JSON object whose property names are weapon types,
 * optionally followed by a colon and a variant name. Each property value goes to a newly created
 * TWeaponSystem, which reads its own animations. The result is stored in Weapons for plain names,
 * or in SpecificWeapons under the type and variant for suffixed names. UnsheathingAction reads
 * only from the plain table.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// The self-referential TCombatSystem parameter lets the agent-combat type name this concrete
    /// system. The new() constraint on TWeaponSystem is what allows one instance to be created per
    /// JSON entry.
    /// </summary>
    abstract class AbstractCombatSystem<TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor, TWeaponSystem, TCombatSystem> : AbstractCombatSystem
        where TAgentCombat : AbstractWeaponSpecificCombat
            <TCombatSystem, TWeaponSystem, TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor> where TMeleeHitProcessor: MeleeHitProcessor where TRangedHitProcessor: RangedHitProcessor where TWeaponSystem : AbstractWeaponSystem, new()
        where
        TCombatSystem : AbstractCombatSystem<TAgentCombat, TMeleeHitProcessor, TRangedHitProcessor, TWeaponSystem, TCombatSystem>
    {
        public Dictionary<WeaponType, TWeaponSystem> Weapons =
            new Dictionary<WeaponType, TWeaponSystem>();

        public Dictionary<WeaponType, Dictionary<string, TWeaponSystem>> SpecificWeapons =
            new Dictionary<WeaponType, Dictionary<string, TWeaponSystem>>();

        public AbstractCombatSystem()
        {
        }

        public AbstractCombatSystem(string filename)
        {
            ReadJson(filename);
        }

        protected override void ReadCustomStuff(JToken root)
        {
            foreach (var child in root)
            {
                var property = (JProperty)child;
                var name = property.Name;

                // A key such as "Sword:Heavy" splits into the type "Sword" and the variant
                // "Heavy". Only the first two pieces are used, and an unknown type name makes
                // Enum.Parse throw instead of being skipped.
                if (name.Contains(":"))
                {
                    var specificName = name.Split(new char[] { ':' });
                    var weaponName = (WeaponType)Enum.Parse(typeof(WeaponType), specificName[0]);

                    var system = new TWeaponSystem();
                    system.ReadJson(property.Value);

                    // The inner variant table is created on first use of a type; a repeated
                    // variant name for the same type makes Add throw.
                    if (!SpecificWeapons.TryGetValue(weaponName, out var specificList))
                    {
                        specificList = new Dictionary<string, TWeaponSystem>();
                        SpecificWeapons.Add(weaponName, specificList);
                    }

                    specificList.Add(specificName[1], system);
                }
                else
                {
                    // Unlike suffixed keys, a plain key that is not a WeaponType name is passed
                    // over silently, so non-weapon properties in the same object are ignored.
                    bool isSuccess = Enum.TryParse(name, out WeaponType enumWeapon);
                    if (!isSuccess) continue;

                    var system = new TWeaponSystem();
                    system.ReadJson(property.Value);

                    // A duplicate weapon type makes Add throw.
                    Weapons.Add(enumWeapon, system);
                }
            }
        }
        
        public override AgentAction UnsheathingAction(WeaponType weaponType)
        {
            // Throws KeyNotFoundException if the type had no plain entry; variants in
            // SpecificWeapons are not consulted.
            return Weapons[weaponType].Unsheathing;
        }
    }
}
