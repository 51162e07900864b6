/*
 * Internal prop logic payload for a grave; it carries nothing but its tag.
 */
namespace BelroTo.Common
{
    internal class GravePropDto : AbstractPropDto
    {
        public override PropLogicType Type => PropLogicType.Grave;
    }
}
