/*
 * Read-only integer values for the four character stats named in CharacterStat.
 */
namespace BelroTo.Common.Battlegrounds.Interfaces {
	public interface ICharacterStatsReadOnly {
		int Health { get; }
		int Damage { get; }
		int MovementSpeed { get; }
		int AttackSpeed { get; }
	}
}
