/*
 * Base for epic event payloads: each one carries a long id and reports a fixed event tag.
 */
namespace BelroTo.Common
{
    public abstract class AbstractEpicEventDto
    {
        public long Id { get; set; }
        public abstract EpicEventType Type { get; }
    }
}
