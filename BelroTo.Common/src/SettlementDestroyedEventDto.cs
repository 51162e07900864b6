/*
 * Epic event payload carrying only the destroyed settlement's id.
 */
namespace BelroTo.Common
{
    public class SettlementDestroyedEventDto : AbstractEpicEventDto
    {
        public long SettlementId { get; set; }
        public override EpicEventType Type => EpicEventType.SettlementDestroyed;
    }
}
