/*
 * Lists the barracks item filters: four body armor kinds, then head, legs, gloves, melee, shield
 * and ranged.
 */
namespace BelroTo.Mod.Systems.Barracks
{
    internal enum FilterOptions
    {
        BodyClothing = 0,
        BodyPadded = 1,
        BodyMail = 2,
        BodyTop = 3,
        HeadArmor = 4,
        LegArmor = 5,
        Gloves = 6,
        MeleeWeapon = 7,
        Shield = 8,
        RangedWeapon = 9
    }
}
