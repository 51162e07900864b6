/*
 * Lists equipment slots, numbered 0 to 9 without gaps: five armor pieces, two weapons, a shield
 * and two projectile slots.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities
{
    internal enum WieldingSlots
    {
        HeadArmor = 0,
        BodyArmor = 1,
        LegArmor = 2,
        Boots = 3,
        HandArmor = 4,
        PrimaryWeapon = 5,
        SecondaryWeapon = 6,
        Shield = 7,
        Projectiles = 8,
        AdditionalProjectiles = 9,
    }
}
