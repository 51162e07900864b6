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
        Length
    }

}
