/*
 * Bot order payload naming two waypoints by id, one for the construction site and one for a
 * container.
 */
namespace BelroTo.Common
{
    public class ConstructionSiteUpdateOrderDto : AbstractOrderDto
    {
        public override EpicAiOrderType Type => EpicAiOrderType.ConstructionSiteUpdate;
        public int ConstructionWaypointId { get; set; }
        public int ContainerWaypointId { get; set; }
    }
}
