/*
 * Epic event payload pairing a settlement id with a faction id; FactionId is an int here, while
 * FactionInfoDto uses a long.
 */
namespace BelroTo.Common
{
    public class SettlementChangedFactionEventDto : AbstractEpicEventDto
    {
        public long SettlementId { get; set; }
        public int FactionId { get; set; }
        public override EpicEventType Type => EpicEventType.SettlementChangedFaction;
    }
}
