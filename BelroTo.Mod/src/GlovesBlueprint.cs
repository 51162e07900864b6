/*
 * Defines the gloves armour blueprint, valid when every part slot is allowed and a gloves part is
 * present, and worn in the gloves slot.
 */
using System;
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
	internal class GlovesBlueprint : AbstractArmorBlueprint
	{
		public override bool IsValid()
		{
			// Only the gloves part is required.
			return base.IsValid() && Parts.ContainsKey(ItemPartEnum.Gloves);
		}

		/// <summary>
		/// The base IsValid checks each part slot against this type's IsValidPart.
		/// </summary>
		public override ItemBlueprintType Type { get { return ItemBlueprintType.Gloves; } }

		public override ArmorSlot Slot { get { return ArmorSlot.Gloves; } }
	}
}
