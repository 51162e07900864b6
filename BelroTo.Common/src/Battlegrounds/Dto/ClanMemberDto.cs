/*
 * Describes one clan member: name and id, rank, join message type, highest title text, level,
 * troops, and upkeep paid over a period of days.
 */
using System;

#region

#endregion

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class ClanMemberDto
    {
        public String PlayerName { get; set; }
        public Int32 PlayerId { get; set; }
        public ClanRank Rank { get; set; }
        public ClanMessageType JoinMessage { get; set; }
        public String HighestTitle { get; set; }
        public Int32 Level { get; set; }
        public Int32 Troops { get; set; }

        public Int32 UpkeepPaidPeriodDays { get; set; }
        public Int32 UpkeepPaidAmount { get; set; }
    }
}
