/*
 * Stats containers: a lobby chest counter, a holder for skirmish and sequential-battle stats, and
 * skirmish stats that add round wins and losses to AbstractBattleStatsDto. SkirmishStatsDto layers
 * its two counters onto each base operation, running the inherited logic before handling its own
 * fields.
 */
namespace BelroTo.Common.Battlegrounds.Stats
{
    class LobbyStatsDto
    {
        public int WorldChestsObtained { get; set; }
    }

    class BattlegroundsStatsDto
    {
        public SkirmishStatsDto SkirmishStats { get; set; }
        public SequentialBattleStatsDto SequentialBattleStats { get; set; }
    }

    public class SkirmishStatsDto : AbstractBattleStatsDto
    {
        public int RoundWins { get; set; }
        public int RoundLoses { get; set; }

        public override void Clear()
        {
            base.Clear();
            RoundWins = 0;
            RoundLoses = 0;
        }
        /// <summary>
        /// Stats count as empty only when the inherited fields and both round counters are all
        /// zero.
        /// </summary>
        public override bool IsEmpty() => base.IsEmpty() && RoundWins == 0 && RoundLoses == 0;

        public override AbstractBattleStatsDto Copy()
        {
            // CopyTo fills the inherited fields first, so the result is a complete
            // SkirmishStatsDto returned as the base type.
            var copy = new SkirmishStatsDto();
            CopyTo(copy);

            copy.RoundWins = RoundWins;
            copy.RoundLoses = RoundLoses;

            return copy;
        }
    }
}
