/*
 * Character record with an id, a name and a nested block of four stat counters.
 */
namespace BelroTo.Common
{
    public class CharacterDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public IbStatsDto IbStats { get; set; }
    }
}
