/*
 * Epic event payload naming, by long id, the faction a player left.
 */
namespace BelroTo.Common
{
    public class PlayerLeftFactionEventDto : AbstractEpicEventDto
    {
        public long FactionId { get; set; }
        public int PlayerId { get; set; }
        public override EpicEventType Type => EpicEventType.PlayerLeftFaction;
    }
}
