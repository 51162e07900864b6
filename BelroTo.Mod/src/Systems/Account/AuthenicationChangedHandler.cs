/*
 * Declares a parameterless callback for authentication changes.
 */
namespace BelroTo.Mod.Systems.Account
{
    internal delegate void AuthenticationChangedHandler();
}
