/*
 * Leg armor fills the LegArmor slot and is valid only when a LegArmor part is present.
 */
using System;
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
	internal class LegArmorBlueprint : AbstractArmorBlueprint
	{
		public override bool IsValid()
		{
			return base.IsValid() && Parts.ContainsKey(ItemPartEnum.LegArmor);
		}

		public override ArmorSlot Slot { get { return ArmorSlot.LegArmor; } }

		public override ItemBlueprintType Type { get { return ItemBlueprintType.LegArmor; } }

	}
}
