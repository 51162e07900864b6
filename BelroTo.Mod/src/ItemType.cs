/*
 * Lists the item categories: weapon, armor, shield and projectile pack.
 */
namespace BelroTo.Mod
{
    internal enum ItemType
    {
        Weapon = 0,
        Armor = 1,
        Shield = 2,
        ProjectilePack = 3
    }
}
