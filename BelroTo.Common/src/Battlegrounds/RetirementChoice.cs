/*
 * Retirement choices: None, a single stat, or a Two variant of each stat.
 */
namespace BelroTo.Common.Battlegrounds {
	public enum RetirementChoice {
		None,
		Health,
		AttackSpeed,
		MovementSpeed,
		Damage,
		TwoAttackSpeed,
		TwoDamage,
		TwoHealth,
		TwoMovementSpeed,
	}
}
