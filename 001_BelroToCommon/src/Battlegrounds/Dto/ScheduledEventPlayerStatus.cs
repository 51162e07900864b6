namespace BelroTo.Common.Battlegrounds.Dto {
	public enum ScheduledEventPlayerStatus {
		/// <summary>
		/// None is 0 and means the player has not requested.
		/// </summary>
		None,
		Requested,
		Declined,
		Approved
	}
}
