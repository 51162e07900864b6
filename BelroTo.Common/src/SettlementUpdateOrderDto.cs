/*
 * Bot order payload naming a settlement by id and a container waypoint.
 */
namespace BelroTo.Common
{
    public class SettlementUpdateOrderDto : AbstractOrderDto
    {
        public override EpicAiOrderType Type => EpicAiOrderType.SettlementUpdate;
        public long SettlementId { get; set; }
        public int ContainerWaypointId { get; set; }
    }
}
