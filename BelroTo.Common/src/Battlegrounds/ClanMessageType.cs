/*
 * Clan message kinds numbered from None at 0 in declared order; inserting a member shifts the
 * value of every member after it.
 */
namespace BelroTo.Common.Battlegrounds {
	public enum ClanMessageType {
		None,
		ClanChat,
		InviteToJoinClan,
		InviteToJoinClanAccepted,
		RequestToJoinClan,
		RequestToJoinClanAccepted,
		RequestToJoinClanRejected,
		EvictedFromClan,
		ApprovedForClan,
		Disbanded,
		InClan,
		InviteSent,
		MemberToLeader,
		NewApplicant,
		RemovedFromClan,
		Request,
		RequestSent,
		RequestToMember,
	}
}
