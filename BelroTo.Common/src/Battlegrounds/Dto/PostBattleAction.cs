/*
 * Post-battle action choices; Deathmatch has value 0 and so is the default.
 */
namespace BelroTo.Common.Battlegrounds.Dto {
	public enum PostBattleAction {
		Deathmatch,
		End,
		Restart
	}
}
