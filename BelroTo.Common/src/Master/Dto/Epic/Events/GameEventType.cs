/*
 * Game event kinds; the upper-case members alias the squad, mute and ban values.
 */
namespace BelroTo.Common.Master.Dto.Epic.Events {
	public enum GameEventType {
		PlayerLevelUp,
		ItemUnlocked,
		PlayerSquadChanged,
		PlayerMuted,
		PlayerBanned,
		SQUAD_CHANGED = PlayerSquadChanged,
		PLAYER_MUTED = PlayerMuted,
		PLAYER_BANNED = PlayerBanned,
	}
}
