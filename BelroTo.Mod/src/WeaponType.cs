/*
 * Lists weapon types numbered 1 to 11, with Default at -1 and Undefined at 0 as two separate
 * values.
 */
namespace BelroTo.Mod
{
    public enum WeaponType
    {
        Default = -1,
        Undefined = 0,
        Polearm = 1,
        OneHand = 2,
        TwoHand = 3,
        Spear = 4,
        OneHandShield = 5,
        TwoHandShield = 6,
        SpearShield = 7,
        Bow = 8,
        Crossbow = 9,
        Horse = 10,
        Unarmed = 11
    }
}
