/*
 * Lists the projectile kinds: arrows, bolts and throwing.
 */
namespace BelroTo.Mod
{
    internal enum ProjectileType
    {
        Arrows = 0,
        Bolts = 1,
        Throwing = 2
    }
}
