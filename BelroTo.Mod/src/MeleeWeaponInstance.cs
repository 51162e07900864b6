/*
 * Turns a melee weapon blueprint into an instance whose per-attack damage is scaled by the
 * instance's Coefficient. Other blueprint values stay readable through the instance. The class
 * also sets weapon collision physics on each part, plays a sheathe sound on despawn and formats
 * the damage table for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.Engine;
using Transform = BelroTo.Sdk.Internals.Transform;

namespace BelroTo.Mod
{
    class MeleeWeaponInstance : AbstractWeaponInstance
    {
        private readonly Dictionary<WeaponAttackType, WeaponDamage> _damages;

        public MeleeWeaponInstance(SimpleMeleeWeaponBlueprint baseItem) : base(baseItem)
        {
            // Each damage component is multiplied by Coefficient and truncated toward zero by the
            // int cast. With Coefficient 0.9, Cut 25 becomes 22 and Pierce 30 becomes 27. Balance
            // and Stability are copied unscaled.
            _damages = baseItem.DamageByAttackType.ToDictionary(pair => pair.Key,
                pair => new WeaponDamage
                {
                    Pierce = (int) (pair.Value.Pierce * Coefficient),
                    Blunt = (int) (pair.Value.Blunt * Coefficient),
                    Cut = (int) (pair.Value.Cut * Coefficient),
                });
            Balance = baseItem.Balance;
            Stability = baseItem.Stability;
        }
        public Dictionary<WeaponAttackType, WeaponDamage> DamageByAttackType => _damages;
        public int Balance { get; private set; }
        public int Stability { get; private set; }
        
        /// <summary>
        /// The cast succeeds because the constructor only accepts a SimpleMeleeWeaponBlueprint.
        /// </summary>
        public MeleeWeaponImpactType ImpactType => ((SimpleMeleeWeaponBlueprint) BaseItem).ImpactType;

        public float EffectiveLength => ((SimpleMeleeWeaponBlueprint) BaseItem).EffectiveLength;
        
        public void SetColisionPhysics(bool passive, bool active)
        {
            foreach (AbstractPartInstance part in Parts)
            {
                part.SetPhysics(Agent, passive, PhysicsObjectFlags.Weapon);
            }
        }
        
        public override void Despawn()
        {
            // The sound plays before base.Despawn runs.
            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_sheathe_sword"].GetSound());
            base.Despawn();
        }
        public override string ToString()
        {
            var sb = new StringBuilder(base.ToString());
            sb.Append("Type: ").Append(WeaponType).Append("\n");
            foreach (var dmg in DamageByAttackType)
            {
                var types = new List<string>();
                if (dmg.Value.Cut > 0) types.Add(dmg.Value.Cut + " Cut");
                if (dmg.Value.Pierce > 0) types.Add(dmg.Value.Pierce + " Pierce");
                if (dmg.Value.Blunt > 0) types.Add(dmg.Value.Blunt + " Blunt");
                sb.Append(dmg.Key).Append(": ").Append(string.Join(", ", types)).Append("\n");
            }

            return sb.ToString();
        }
    }
}
