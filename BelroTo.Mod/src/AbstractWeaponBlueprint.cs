/*
 * Weapon blueprints add a speed and a weapon type, which subclasses fill in.
 */
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
	internal abstract class AbstractWeaponBlueprint : AbstractItemBlueprint
	{
		public float Speed;
		public WeaponType WeaponType;
	}
}
