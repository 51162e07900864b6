/*
 * Four skill categories, numbered 0 to 3 in declared order.
 */
namespace BelroTo.Common.Battlegrounds {
	public enum CharacterSkill {
		Melee, 
		Ranged, 
		Armor,
		Cavalry
	}
}
