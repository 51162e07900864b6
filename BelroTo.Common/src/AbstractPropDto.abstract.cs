/*
 * Base for prop logic payloads; each subclass reports its own fixed prop logic tag.
 */
namespace BelroTo.Common
{
    public abstract class AbstractPropDto
    {
        public abstract PropLogicType Type { get; }
    }
}
