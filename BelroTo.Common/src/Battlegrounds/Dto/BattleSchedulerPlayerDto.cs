/*
 * Describes one player on a scheduled event: identity, approval status, team number, approver
 * flag, clan tag, online state, and counts of events signed up for versus attended.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class BattleSchedulerPlayerDto
    {
        public Int32 PlayerId { get; set; }
        public String PlayerName { get; set; }
        public ScheduledEventPlayerStatus ApprovalStatus { get; set; }
        public Int32 Team { get; set; }
        public Boolean IsApprover { get; set; }
        public String ClanTag { get; set; }
        public Boolean Online { get; set; }
        public Int32 NumSignedUp { get; set; }
        public Int32 NumAttended { get; set; }
    }
}
