/*
 * Bot order payload naming a craft action by id, together with a count.
 */
namespace BelroTo.Common
{
    public class CraftOrderDto: AbstractOrderDto
    {
        public override EpicAiOrderType Type => EpicAiOrderType.Craft;
        public int ActionId { get; set; }
        public int Count { get; set; }
    }
}
