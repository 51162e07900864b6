/*
 * Faction summary extended with a flag telling whether the player is subscribed.
 */
namespace BelroTo.Common
{
    public class FactionSubscriptionDto : FactionDto
    {
        public bool PlayerSubscribed { get; set; }
    }
}
