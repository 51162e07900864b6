/*
 * Lists the weapon attack types: thrust, swing and block.
 */
namespace BelroTo.Mod
{
    public enum WeaponAttackType
    {
        Thrust = 0,
        Swing = 1,
        Block = 2
    }
}
