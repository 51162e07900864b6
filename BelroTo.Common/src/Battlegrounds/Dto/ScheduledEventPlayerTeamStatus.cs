/*
 * Team status values for a scheduled event player, numbered from None at 0, with no aliases.
 */
namespace BelroTo.Common.Battlegrounds.Dto {
	public enum ScheduledEventPlayerTeamStatus {
		None,
		Requested,
		Declined,
		CannotOpposeClan,
		Approved,
		Approver,
		Active,
		ADMIN,
		Approving,
		Invited,
		Kicked,
		Leaner,
		NotSignedIn,
		PendingApproval,
		RequestingToJoin,
		RequestingToJoinTransferring,
	}
}
