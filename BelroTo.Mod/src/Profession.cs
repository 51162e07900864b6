/*
 * Lists professions numbered 0 to 8, with None at 0.
 */
namespace BelroTo.Mod
{
    public enum Profession
    {
        None = 0,
        Armorsmith = 1,
        Weaponsmith = 2,
        Bowyer = 3,
        Villager = 4,
        Guard = 5,
        Beggar = 6,
        Bandit = 7,
        Thief = 8,

        // Other spelling callers use
        Undefined = None
    }
}
