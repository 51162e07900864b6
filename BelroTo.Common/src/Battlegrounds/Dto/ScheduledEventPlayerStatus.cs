/*
 * Player status for a scheduled event; the upper-case members and SignedIn are aliases sharing the
 * values of Approved, Declined and Confirmed.
 */
namespace BelroTo.Common.Battlegrounds.Dto {
	public enum ScheduledEventPlayerStatus {
		None,
		Requested,
		Declined,
		Approved,
		Accepted,
		Committed,
		Confirmed,
		Kicked,
		NotInvolvedYet,
		NotSignedUp,
		Owner,
		RequestingToJoin,
		SignedInObserverOnly,
		Team1,
		Team2,
		UnapprovedSignup,
		Unconfirmed,
		APPROVED = Approved,
		DECLINED = Declined,
		SignedIn = Confirmed,
	}
}
