/*
 * Lists the loot kinds: gold, XP, troops, items and Masterwort.
 */
namespace BelroTo.Mod
{
    public enum LootType
    {
        Gold = 0,
        XP = 1,
        Troops = 2,
        Item = 3,
        Masterwort = 4
    }
}
