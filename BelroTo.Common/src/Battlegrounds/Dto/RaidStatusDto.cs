/*
 * Bundles a player's full raid view in one object: the player's troops, clan, title and data
 * center, flags for inner and outer objectives, lists of clans, objective statuses, objectives and
 * armies, hours until a stronghold, a client version flag, and chest, currency and upkeep state.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common.Common;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class RaidStatusDto
    {
        // Current player info
        public String DataCenterName { get; set; }
        public Int32 PlayerAvailableTroops { get; set; }
        public Int32 PlayerCommittedTroops { get; set; }
        public String ClanDataCenterName { get; set; }
        public Int32 ClanDataCenterID { get; set; }
        public Int64 ClanStrongholdID { get; set; }
        public Int32 ClanMemberCount { get; set; }
        public Int32 ClanID { get; set; }
        public String ClanTag { get; set; }
        public Int32 PlayerID { get; set; }
        public TitleDto HighestTitle { get; set; }
        public Int32 MaxShareArmies { get; set; }

        public Boolean AllInnerCaptured { get; set; }
        public Boolean AllOuterCapturedAtLeastOnce { get; set; }

        // Clan, Objective, and Army info
        public List<ClanMapStatusDto> Clans { get; set; }
        /// <summary>
        /// Statuses and Objectives are separate lists, and each MapObjectiveDto also has its own
        /// Status property; nothing in this type links entries across the two lists.
        /// </summary>
        public List<MapObjectiveStatusDto> Statuses { get; set; }
        public List<MapObjectiveDto> Objectives { get; set; }
        public List<MapArmyDto> Armies { get; set; }

        public Int32 HoursUntilStronghold { get; set; }

        public Boolean OutOfDateClient { get; set; }

        // state of the chest bank & upkeep and lockout status
        public Int32 ClanChestCurrency { get; set; }
        public Int32 PlayerCurrency { get; set; }
        public Int32 ClanUpkeep { get; set; }
        /// <summary>
        /// Same name and type as ClanMembershipStatusDto.UpkeepLockoutUntil, giving the time when
        /// an upkeep lockout ends.
        /// </summary>
        public DateTime UpkeepLockoutUntil { get; set; }
    }
}
