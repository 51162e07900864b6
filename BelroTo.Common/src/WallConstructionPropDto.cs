/*
 * Construction site payload extended with a settlement id and two corner ids; it overrides the tag
 * to WallConstruction.
 */
namespace BelroTo.Common
{
    public class WallConstructionPropDto : ConstructionSitePropDto
    {
        public long SettlementId { get; set; }
        public int FirstCornerId { get; set; }
        public int SecondCornerId { get; set; }
        public override PropLogicType Type => PropLogicType.WallConstruction;
    }
}
