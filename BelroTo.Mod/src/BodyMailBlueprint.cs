/*
 * Mail blueprints fill the BodyMail slot. They are valid only with both a BodyMail part and a
 * BodyMailSleeveCutout part.
 */
using System;
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
	internal class BodyMailBlueprint : AbstractArmorBlueprint
	{
		public override bool IsValid()
		{
			return base.IsValid() && Parts.ContainsKey(ItemPartEnum.BodyMail) && Parts.ContainsKey(ItemPartEnum.BodyMailSleeveCutout);
		}

		public override ArmorSlot Slot { get { return ArmorSlot.BodyMail; } }

		public override ItemBlueprintType Type { get { return ItemBlueprintType.BodyMail; } }

	}
}
