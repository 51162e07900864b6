namespace BelroTo.Common
{
    /// <summary>
    /// Raid stats hold only the shared counts.
    /// </summary>
    public class RaidBattleStatsDto : AbstractBattleStatsDto
    {
        public override AbstractBattleStatsDto Copy()
        {
            var copy = new RaidBattleStatsDto();
            CopyTo(copy);
            return copy;
        }
    }
}
