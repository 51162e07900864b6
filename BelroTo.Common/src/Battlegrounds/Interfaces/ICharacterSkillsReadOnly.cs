/*
 * Read-only per-skill values, with one integer getter for each of four skills.
 */
namespace BelroTo.Common.Battlegrounds.Interfaces {
	public interface ICharacterSkillsReadOnly {       
		int Melee { get; }
		int Ranged { get; }
		int Cavalry { get; }
		int Armor { get; }
	}
}
