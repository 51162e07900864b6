/*
 * Reports a player's clan membership: clan name and id, rank, join message type and message id,
 * preferred data center, strongholds created, upkeep, chest currency, and when an upkeep lockout
 * ends.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class ClanMembershipStatusDto
    {
        public String ClanName { get; set; }
        public Int32 ClanID { get; set; }
        public ClanRank Rank { get; set; }
        public ClanMessageType JoinMessage { get; set; }
        public Int64 MessageID { get; set; }
        public Int32 PreferredDataCenterID { get; set; }
        public Int32 ClanNumStrongsholdsCreated { get; set; }

        public Int32 Upkeep { get; set; }
        public Int32 ChestCurrency { get; set; }

        public DateTime UpkeepLockoutUntil { get; set; }
    }
}
