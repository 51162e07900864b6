/*
 * Prop logic payload wrapping a single item record.
 */
namespace BelroTo.Common
{
    public class ItemPropDto : AbstractPropDto
    {
        public override PropLogicType Type => PropLogicType.Item;
        public EpicItemDto Item { get; set; }
    }
}
