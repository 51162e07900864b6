/*
 * Says whether a melee impact came from a blade.
 */
namespace BelroTo.Mod
{
    public enum MeleeWeaponImpactType
    {
        Blade = 0,
        NonBlade = 1
    }
}
