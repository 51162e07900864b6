/*
 * A faction's id and name, together with a rank taken from FactionRank.
 */
namespace BelroTo.Common
{
    public class FactionInfoDto
    {
        public long FactionId { get; set; }
        public string FactionName { get; set; }
        public FactionRank Rank { get; set; }
    }
}
