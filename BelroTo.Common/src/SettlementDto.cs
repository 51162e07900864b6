/*
 * Settlement record with an id, a name, an ownership polygon and a faction membership flag.
 */
namespace BelroTo.Common
{
    public class SettlementDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public PolygonDto Ownership { get; set; }
        public bool InFaction { get; set; }
    }
}
