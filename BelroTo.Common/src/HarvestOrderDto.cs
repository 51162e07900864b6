/*
 * Bot order payload for harvesting: an action, harvesting and destination waypoints, a radius, a
 * count and a harvest limit.
 */
namespace BelroTo.Common
{
    public class HarvestOrderDto : AbstractOrderDto
    {
        public override EpicAiOrderType Type => EpicAiOrderType.Harvesting;
        public int ActionId { get; set; }
        public int HarvestingWaypointId { get; set; }
        public int DestinationWaypointId { get; set; }
        public int Radius { get; set; }
        public int Count { get; set; }
        public int HarvestLimit { get; set; }
    }
}
