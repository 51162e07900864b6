/*
 * Read-only view of a character's point, currency and chest counts; it exposes only getters, so
 * callers cannot change the counts through it.
 */
namespace BelroTo.Common.Battlegrounds.Interfaces {
	public interface ICharacterPointsReadOnly {
		int Stat { get; }
		int Skill { get; }
		int Respec { get; }
		int RespecItem { get; }
		int FullRespec { get; }
		int Currency { get; }
		int CommonChest { get; }
		int UncommonChest { get; }
		int RareChest { get; }
		int RoyalChest { get; }
	}
}
