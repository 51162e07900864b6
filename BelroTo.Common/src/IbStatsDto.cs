/*
 * Four integer counters: kills, deaths, wins and losses.
 */
namespace BelroTo.Common
{
    public class IbStatsDto
    {
        public int Kills { get; set; }
        public int Deaths { get; set; }
        public int Wins { get; set; }
        public int Loses { get; set; }
    }
}
