/*
 * Bot order payload naming a production action, the waypoint where it runs, and a count.
 */
namespace BelroTo.Common
{
    public class ProductionOrderDto : AbstractOrderDto
    {
        public override EpicAiOrderType Type => EpicAiOrderType.Production;
        public int ActionId { get; set; }
        public int ProductionWaypointId { get; set; }
        public int Count { get; set; }
    }
}
