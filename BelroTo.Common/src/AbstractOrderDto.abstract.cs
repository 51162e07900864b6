/*
 * Base for bot order payloads; each subclass reports its own fixed order tag.
 */
namespace BelroTo.Common
{
    public abstract class AbstractOrderDto
    {
        public abstract EpicAiOrderType Type { get; }
    }
}
