/*
 * Epic event payload pairing a settlement, by long id, with a player, by int id.
 */
namespace BelroTo.Common
{
    public class SettlementCapturedEventDto : AbstractEpicEventDto
    {
        public long SettlementId { get; set; }
        public int PlayerId { get; set; }
        public override EpicEventType Type => EpicEventType.SettlementCaptured;
    }
}
