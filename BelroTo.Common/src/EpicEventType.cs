/*
 * Lists settlement and player events: capture, destruction, faction changes and departures.
 */
namespace BelroTo.Common
{
    public enum EpicEventType
    {
        SettlementCaptured,
        SettlementDestroyed,
        SettlementChangedFaction,
        PlayerChangedFaction,
        PlayerLeftFaction,
        SettlementLeftFaction,
    }
}
