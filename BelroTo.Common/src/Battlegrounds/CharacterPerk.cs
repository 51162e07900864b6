/*
 * Character perks with explicit numbers, melee from 0 to 10 and ranged from 11 to 19, so
 * reordering the members leaves each perk's value unchanged.
 */
namespace BelroTo.Common.Battlegrounds {
	public enum CharacterPerk {
		//Melee
		BashWithMeleeWeapon = 0,
		Buckler = 1,
		FasterMeleeWeaponSwitch = 2,
		KickWithMeleeWeapon = 3,
		Parry = 4,
		ShieldSlot = 5,
		KnockdownOnHeadHit = 6,
		PoleShove = 7,
		ShieldSlam = 8,
		KnockdownOnLowerLegHit = 9,
		ReducedKnockdownThreshold = 10,
		//Ranged
		FasterRangedWeaponSwitch = 11,
		BashWithThrowingWeapon = 12,
		IncreasedRateOfFire = 13,
		AccessLowTierOneHandedSword = 14,
		ReducedRandomThrowing = 15,
		AccessThrustingSwords = 16,
		BashWithBowWeapon = 17,
		KickWithCrossbow = 18,
		MoreAmmo = 19
	}
}
