/*
 * Settlement as shown on the global map: owner id, name, origin point and a nested army record.
 */
namespace BelroTo.Common
{
    public class GlobalMapSettlementDto
    {
        public long Id { get; set; }
        public long Owner { get; set; }
        public string Name { get; set; }
        public PointDto SettlementOrigin { get; set; }
        public DeprecatedArmyDto DeprecatedArmy { get; set; }
    }
}
