/*
 * Simple melee weapons create a MeleeWeaponInstance. They take damage per attack type, balance,
 * stability, impact type and both lengths from their blade part.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
	internal class SimpleMeleeWeaponBlueprint : SimpleWeaponBlueprint
	{
		public Dictionary<WeaponAttackType, WeaponDamage> DamageByAttackType;
		public int Balance { get; set; }
		public int Stability { get; set; }
		public MeleeWeaponImpactType ImpactType { get; set; }

		/// <summary>
		/// Weapon Length
		/// </summary>
		public float Length { get; set; }
		public float EffectiveLength { get; set; }

		public override AbstractItemInstance CreateInstance()
		{
			return new MeleeWeaponInstance(this);
		}

		public override void CalculateItemStats()
		{
			base.CalculateItemStats();
			// The base call already needs a Blade part, and here that part must also be a
			// MeleeWeaponItem or the cast throws.
			var item = (MeleeWeaponItem)Parts[ItemPartEnum.Blade].Item1;
			DamageByAttackType = item.DamageByAttackType;
			Balance = item.Balance;
			Stability = item.Stability;
			ImpactType = item.ImpactType;
			Length = item.Length;
			EffectiveLength = item.EffectiveLength;
		}

		public override ItemBlueprintType Type { get { return ItemBlueprintType.SimpleMelee; } }
	}
}
