/*
 * Head armor fills the Head slot and is valid with a HeadMain part, a HeadBefelenVisor part, or
 * both.
 */
using System;
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
	internal class HeadArmorBlueprint : AbstractArmorBlueprint
	{
		public override bool IsValid()
		{
			return base.IsValid() && (Parts.ContainsKey(ItemPartEnum.HeadMain) || Parts.ContainsKey(ItemPartEnum.HeadBefelenVisor));
		}

		public override ArmorSlot Slot { get { return ArmorSlot.Head; } }

		public override ItemBlueprintType Type { get { return ItemBlueprintType.HeadArmor; } }
	}
}
