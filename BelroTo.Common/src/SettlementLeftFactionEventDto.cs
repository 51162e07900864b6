/*
 * Epic event payload pairing a settlement id with the int id of the faction it left.
 */
namespace BelroTo.Common
{
    public class SettlementLeftFactionEventDto : AbstractEpicEventDto
    {
        public long SettlementId { get; set; }
        public int FactionId { get; set; }
        public override EpicEventType Type => EpicEventType.SettlementLeftFaction;
    }
}
