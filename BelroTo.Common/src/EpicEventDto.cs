/*
 * Tagged container pairing an epic event tag with its payload; EpicEventConverter reads this type.
 */
namespace BelroTo.Common
{
    public class EpicEventDto: AbstractGenericDtoContainer<EpicEventType, AbstractEpicEventDto>
    {
    }
}
