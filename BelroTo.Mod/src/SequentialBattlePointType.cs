/*
 * Distinguishes ordinary sequential-battle points from a main base.
 */
namespace BelroTo.Mod
{
    public enum SequentialBattlePointType
    {
        Ordinary = 0,
        MainBase = 1,
    }
}
