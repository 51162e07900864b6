/*
 * Epic event payload carrying a player's faction info; PlayerId is an int, while FactionInfo holds
 * a long faction id.
 */
namespace BelroTo.Common
{
    public class PlayerChangedFactionEventDto : AbstractEpicEventDto
    {
        public FactionInfoDto FactionInfo { get; set; }
        public int PlayerId { get; set; }
        public override EpicEventType Type => EpicEventType.PlayerChangedFaction;
    }
}
