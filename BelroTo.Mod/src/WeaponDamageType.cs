/*
 * Lists the weapon damage types: cut, pierce and blunt.
 */
namespace BelroTo.Mod
{
    public enum WeaponDamageType
    {
        Cut = 0,
        Pierce = 1,
        Blunt = 2
    }
}
