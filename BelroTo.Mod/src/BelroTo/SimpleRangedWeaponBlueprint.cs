/*
 * Blueprint for a ranged weapon. After the base stat calculation, it copies Power and Accuracy
 * from the item in its Bow part. It reports the Ranged blueprint type and creates
 * RangedWeaponInstance objects from itself.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using BelroTo.Mod;

namespace BelroTo
{
	internal class SimpleRangedWeaponBlueprint: SimpleWeaponBlueprint
	{
		public int Power { [UsedImplicitly] get; [UsedImplicitly] set; }
		public int Accuracy { [UsedImplicitly] get; [UsedImplicitly] set; }
		public Dictionary<WeaponAttackType, WeaponDamage> DamageByAttackType;
		
		#region Overrides of SimpleWeaponBlueprint

		public override void CalculateItemStats()
		{
			base.CalculateItemStats();
			// The cast throws InvalidCastException if the Bow part holds an item that is not a
			// RangedWeaponItem; Item1 is the item half of the part tuple.
			RangedWeaponItem item = (RangedWeaponItem)Parts[ItemPartEnum.Bow].Item1;
			Power = item.Power;
			Accuracy = item.Accuracy;
		}

		#endregion

		#region Overrides of ScriptBlueprint

		public override AbstractItemInstance CreateInstance()
		{
			return new RangedWeaponInstance(this);
		}

		public override ItemBlueprintType Type => ItemBlueprintType.Ranged;

		#endregion
	}
}
