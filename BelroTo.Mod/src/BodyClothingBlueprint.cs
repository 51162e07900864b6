/*
 * Body clothing fills the BodyClothing armor slot and needs no part beyond what its blueprint type
 * accepts.
 */
using System;
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
	internal class BodyClothingBlueprint : AbstractArmorBlueprint
	{
		public override bool IsValid()
		{
			return base.IsValid();
		}

		public override ArmorSlot Slot { get { return ArmorSlot.BodyClothing; } }

		public override ItemBlueprintType Type { get { return ItemBlueprintType.BodyClothing; } }

	}
}
