/*
 * Tagged container pairing a bot order tag with its payload; BotOrderConverter reads this type.
 */
namespace BelroTo.Common
{
    public class BotOrderDto : AbstractGenericDtoContainer<EpicAiOrderType, AbstractOrderDto>
    {
    }
}
