/*
 * Grades items in four tiers, 0 to 3; every name after Length is an alias for one tier.
 */
namespace BelroTo.Common
{
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare,
        Royal,
        /// <summary>
        /// Length is a count sentinel, 4, not a rarity.
        /// </summary>
        Length,
        /// <summary>
        /// Each alias copies its target's value, e.g. Gold and Light are Rare, 2; Golden is Common,
        /// 0.
        /// </summary>
        common = Common,
        COMMON = Common,
        Bronze = Common,
        Golden = Common,
        uncommon = Uncommon,
        UNCOMMON = Uncommon,
        Silver = Uncommon,
        Blue = Uncommon,
        rare = Rare,
        RARE = Rare,
        Gold = Rare,
        Light = Rare,
        ROYAL = Royal,
        legendary = Royal,
        Legendary = Royal,
        epic = Royal,
        Epic = Royal,
        Effect = Royal,
        Mythic = Royal,
        Dark = Royal,
    }

}
