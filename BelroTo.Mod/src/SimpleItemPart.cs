/*
 * Item part with no extra data whose instances are SimplePartInstance objects.
 */
namespace BelroTo.Mod
{
    internal class SimpleItemPart : AbstractItemPart<ItemStyle, QualityVariation>
    {
        public override AbstractPartInstance CreateInstance(int styleIndex)
        {
            return new SimplePartInstance(this, styleIndex);
        }
    }
}
