/*
 * Four character stats, numbered 0 to 3 in declared order.
 */
namespace BelroTo.Common.Battlegrounds {
	public enum CharacterStat {
		Health,
		Damage,
		MovementSpeed,
		AttackSpeed
	}
}
