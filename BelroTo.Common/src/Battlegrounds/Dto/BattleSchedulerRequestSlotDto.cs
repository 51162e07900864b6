/*
 * Models a battle slot request as an abstract base holding the UTC time, with three concrete
 * shapes: ad hoc by data center and server type, map by objective with two messages, and ambush
 * with troops, target army and location.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    /// <summary>
    /// Abstract, so only the subclasses below can be created; code given the base type must check
    /// which one it holds.
    /// </summary>
    public abstract class BattleSchedulerRequestSlotDto
    {
        public DateTime TimeUTC { get; set; }
    }

    public class BattleSchedulerRequestAdhocSlotDto : BattleSchedulerRequestSlotDto
    {
        public Int32 DataCenterID { get; set; }
        public ServerType ServerType { get; set; }
    }

    public class BattleSchedulerRequestMapSlotDto : BattleSchedulerRequestSlotDto
    {
        public Int64 ObjectiveID { get; set; }
        public String SignUpMessage { get; set; }
        public String TeamMessage { get; set; }
    }

    public class BattleSchedulerRequestAmbushSlotDto : BattleSchedulerRequestSlotDto
    {
        public Int32 AmbusherArmyTroops { get; set; }
        public Int32 TargetArmyID { get; set; }
        public String SignUpMessage { get; set; }
        public String TeamMessage { get; set; }
        public ArmyLocationDto Location { get; set; }
    }
}
