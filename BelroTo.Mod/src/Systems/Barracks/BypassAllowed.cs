/*
 * Holds one settable flag that says whether something is allowed.
 */
namespace BelroTo.Mod.Systems.Barracks
{
    class BypassAllowed
    {
        public bool Allowed { get; set; }
    }
}
