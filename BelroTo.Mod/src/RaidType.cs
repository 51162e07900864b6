/*
 * Lists the raid location types, numbered 0 to 4.
 */
namespace BelroTo.Mod
{
    public enum RaidType
    {
        Village = 0,
        Castle = 1,
        Stronghold = 2,
        Field = 3,
        Forest = 4
    }
}
