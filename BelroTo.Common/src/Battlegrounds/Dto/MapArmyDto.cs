/*
 * Describes a map army with troops, our clan's regiments, order and commander, plus flags for what
 * the viewing player may do; ArmyOrderDto holds the order's type, progress, locations, times and
 * opposing army, and ArmyLocationDto a grid position, objective id and location type.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class MapArmyDto
    {
        public Int32 Id { get; set; }
        public Int32 TroopTotal { get; set; }
        public List<RegimentDto> OurClanRegiments { get; set; }
        public Int32 RegimentCount { get; set; }
        public ArmyOrderDto Order { get; set; }
        public Int32 InitiatingClanID { get; set; }
        public Boolean PlayerHasRegiment { get; set; }
        public String CommanderName { get; set; }
        public Boolean FiefDefenders { get; set; }
        public Boolean PlayerCanSchedule { get; set; }
        /// <summary>
        /// A StringDto rather than a Boolean, so it carries a string id with parameters instead of
        /// a plain yes or no.
        /// </summary>
        public StringDto PlayerCanAmbush { get; set; }

        // in-event status
        public Boolean PlayerInEvent { get; set; }
        public Int64 EventID { get; set; }
    }

    public class ArmyOrderDto
    {
        public ArmyOrderState Type { get; set; }
        public Single Progress { get; set; }
        public ArmyLocationDto StartLocation { get; set; }
        public ArmyLocationDto TargetLocation { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public Int32 OpposingArmyID { get; set; }
    }

    public class ArmyLocationDto
    {
        public Int32 X { get; set; }
        public Int32 Y { get; set; }
        public Int64 ObjectiveID { get; set; }
        public MapLocationType Type { get; set; }
    }
}
