/*
 * Tracks authentication from not started, through in progress, to success or failure.
 */
namespace BelroTo.Mod.Systems.Account
{
    internal enum AuthenticationStatus
    {
        NotAuthenticated = 0,
        InProgress = 1,
        Authenticated = 2,
        AuthenticationFailed = 3
    }
}
