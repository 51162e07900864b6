/*
 * Vote record with a reason, the target's and player's Steam ids, and a timestamp.
 */
using System;
using BelroTo.Common.Common;

namespace BelroTo.Common.Master.Dto.Statistics
{
    public class VotingStatisticsDto
    {
        public VotingReason Reason { get; set; }
        public long TargetSteamId { get; set; }
        public long PlayerSteamId { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
