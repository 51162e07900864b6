/*
 * Typed container pairing GameEventType with AbstractEventDto through the generic base.
 */
namespace BelroTo.Common.Master.Dto.Epic.Events
{
    public class EventDto : AbstractGenericDtoContainer<GameEventType, AbstractEventDto>
    {
    }
}
