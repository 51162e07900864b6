/*
 * Counts a character's spendable points, currency, troops and four tiers of chests, with copy and
 * add helpers that build new instances instead of changing their inputs.
 */
namespace BelroTo.Common.Battlegrounds.Dto
{
    public class CharacterPointsDto
    {
        /// <summary>
        /// All eleven counters start at zero, unlike the skill and stat blocks, whose minimums are
        /// above zero.
        /// </summary>
        public static CharacterPointsDto CreateWithMinValues() => new CharacterPointsDto();
        /// <summary>
        /// The properties are virtual, so a derived type can override how any counter is read or
        /// stored.
        /// </summary>
        public virtual int Stat { get; set; }
        public virtual int Skill { get; set; }
        public virtual int Respec { get; set; }
        public virtual int RespecItems { get; set; }
        public virtual int FullRespec { get; set; }
        public virtual int Currency { get; set; }
        public virtual int Troops { get; set; }
        public virtual int CommonChests { get; set; }
        public virtual int UncommonChests { get; set; }
        public virtual int RareChests { get; set; }
        public virtual int RoyalChests { get; set; }


        /// <summary>
        /// Copies each counter into a fresh object; all are ints, so later edits to either instance
        /// leave the other unchanged.
        /// </summary>
        public CharacterPointsDto Clone()
        {
            return new CharacterPointsDto
            {
                Stat = Stat,
                Skill = Skill,
                Respec = Respec,
                RespecItems = RespecItems,
                FullRespec = FullRespec,
                Currency = Currency,
                Troops = Troops,
                CommonChests = CommonChests,
                UncommonChests = UncommonChests,
                RareChests = RareChests,
                RoyalChests = RoyalChests
            };
        }
      

        /// <summary>
        /// Adds each counter pairwise, e.g. Currency 100 plus 50 gives 150. A null operand throws
        /// NullReferenceException, and in an unchecked context a sum past int.MaxValue wraps
        /// negative.
        /// </summary>
        public static CharacterPointsDto operator +(
            CharacterPointsDto a,
                CharacterPointsDto b
                ) =>
        new CharacterPointsDto()
        {
            Currency = a.Currency + b.Currency,
            FullRespec = a.FullRespec + b.FullRespec,
            Respec = a.Respec + b.Respec,
            Skill = a.Skill + b.Skill,
            Stat = a.Stat + b.Stat,
            RespecItems = a.RespecItems + b.RespecItems,
            Troops = a.Troops + b.Troops,
            CommonChests = a.CommonChests + b.CommonChests,
            UncommonChests = a.UncommonChests + b.UncommonChests,
            RareChests = a.RareChests + b.RareChests,
            RoyalChests = a.RoyalChests + b.RoyalChests,
        };
    }
}
