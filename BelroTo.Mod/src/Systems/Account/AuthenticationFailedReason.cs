/*
 * Gives the reason authentication failed, with Unknown at 0.
 */
namespace BelroTo.Mod.Systems.Account
{
    public enum AuthenticationFailedReason
    {
        Unknown = 0,
        CouldNotGetSteamSessionTicket = 1,
        RequestTimeout = 2,
        RequestFailed = 3,
        RequestBlocked = 4
    }
}
