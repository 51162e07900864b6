/*
 * Clan privacy modes; RequiresInvite is an alias with the same value as InviteOnly.
 */
namespace BelroTo.Common.Battlegrounds {
	public enum ClanPrivacy {
		Open,
		InviteOnly,
		Disbanded,
		RequiresInvite = InviteOnly,
	}
}
