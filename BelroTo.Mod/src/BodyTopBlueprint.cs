/*
 * Body tops fill the BodyTop slot and are valid only when a BodyTop part is present.
 */
using System;

namespace BelroTo.Mod
{
	internal class BodyTopBlueprint : AbstractArmorBlueprint
	{
		public override bool IsValid()
		{
			return base.IsValid() && Parts.ContainsKey(ItemPartEnum.BodyTop);
		}

		public override ArmorSlot Slot { get { return ArmorSlot.BodyTop; } }

		public override ItemBlueprintType Type { get { return ItemBlueprintType.BodyTop; } }

	}
}
