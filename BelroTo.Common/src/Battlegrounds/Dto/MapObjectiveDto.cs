/*
 * Describes a map objective with team size, troop limits, loot level, position, live status and
 * battle map; the Calc methods derive troop figures from these fields.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class MapObjectiveDto
    {
        public Int64 Id { get; set; }
        public String Name { get; set; }
        public MapObjectiveType Type { get; set; }
        public Int32 MaxTeamSize { get; set; }
        public Int32 MinimumTroops { get; set; }
        public Int32 MaximumTroops { get; set; }
        public Int32 LootLevel { get; set; }
        public Int32 TroopsGeneratedPerDay { get; set; }
        public Int32 LocationX { get; set; }
        public Int32 LocationY { get; set; }
        public MapObjectiveStatusDto Status { get; set; }
        public Int64 StrongholdID { get; set; }
        public String BattleMap { get; set; }

        /// <summary>
        /// With Status.OccupyingClan set, the minimum is multiplied by 1.8 and truncated toward
        /// zero, e.g. 11 gives 19 (19.8 cut). Status itself must not be null, or this throws.
        /// </summary>
        public Int32 CalcMinimumTroopsIncludingOccupancy()
        {
            if ( Status.OccupyingClan != null )
            {
                return (Int32)(MinimumTroops * 1.8f);
            }
            else
            {
                return MinimumTroops;
            }
        }

        /// <summary>
        /// Same rule for the maximum: 12 with an occupying clan gives 21, from 21.6 truncated.
        /// </summary>
        public Int32 CalcMaximumTroopsIncludingOccupancy()
        {
            if ( Status.OccupyingClan != null )
            {
                return (Int32)(MaximumTroops * 1.8f);
            }
            else
            {
                return MaximumTroops;
            }
        }

        /// <summary>
        /// Depends only on MaxTeamSize, not on occupancy: a team size of 8 gives 40.
        /// </summary>
        public Int32 CalcMinimumCreateArmyTroops()
        {
            return MaxTeamSize * 5;
        }
    }
}
