/*
 * Padded body armor fills the BodyPadded slot. It is valid only with both a BodyPaddedMain part
 * and a BodyPaddedSleeveCutout part.
 */
using System;
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
	internal class BodyPaddedBlueprint : AbstractArmorBlueprint
	{
		public override bool IsValid()
		{
			return base.IsValid() && Parts.ContainsKey(ItemPartEnum.BodyPaddedMain) && Parts.ContainsKey(ItemPartEnum.BodyPaddedSleeveCutout);
		}

		public override ArmorSlot Slot { get { return ArmorSlot.BodyPadded; } }

		public override ItemBlueprintType Type { get { return ItemBlueprintType.BodyPadded; } }

	}
}
