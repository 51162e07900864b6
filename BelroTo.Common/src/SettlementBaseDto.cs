/*
 * Prop logic payload linking a prop to a settlement and a player by id.
 */
namespace BelroTo.Common
{
    public class SettlementBaseDto : AbstractPropDto
    {
        public override PropLogicType Type => PropLogicType.SettlementBase;
        public int PlayerId { get; set; }
        public long SettlementId { get; set; }
    }
}
