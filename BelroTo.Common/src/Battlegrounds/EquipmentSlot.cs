/*
 * Equipment slots; MainHand, Melee and Item3 all alias Weapon, and OffHand aliases Shield.
 */
namespace BelroTo.Common.Battlegrounds {
	public enum EquipmentSlot {
		Gloves,
		Head,
		BodyClothing,
		BodyPadded,
		BodyMail,
		BodyTop,
		Legs,
		Weapon,
		Shield,
		Projectiles,
		Feet,
		Hands,
		LGrip,
		RGrip,
		Torso,
		MainHand = Weapon,
		Melee = Weapon,
		OffHand = Shield,
		Item3 = Weapon,
	}
}
