/*
 * Faction summary with an id, a name and an integer strength value.
 */
namespace BelroTo.Common
{
    public class FactionDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int Strength { get; set; }
    }
}
