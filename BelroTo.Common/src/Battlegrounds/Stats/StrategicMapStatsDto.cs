namespace BelroTo.Common.Battlegrounds.Stats
{
    /// <summary>
    /// Strategic map results of a character.
    /// </summary>
    public class StrategicMapStatsDto
    {
        public int AttacksWon { get; set; }
        public int DefensesWon { get; set; }
    }
}
