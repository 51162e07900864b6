/*
 * Simple weapons require a Blade part and copy its speed and weapon type.
 */
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
	internal abstract class SimpleWeaponBlueprint : AbstractWeaponBlueprint
	{
		public override bool IsValid()
		{
			return base.IsValid() && Parts.ContainsKey(ItemPartEnum.Blade);
		}

		public override void CalculateItemStats()
		{
			base.CalculateItemStats();

			// Throws KeyNotFoundException when there is no Blade part.
			var item = (AbstractWeaponItem)Parts[ItemPartEnum.Blade].Item1;
			Speed = item.Speed;
			WeaponType = item.WeaponType;
		}
	}
}
