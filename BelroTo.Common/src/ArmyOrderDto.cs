/*
 * Tagged container pairing an army order tag with its payload; ArmyOrderConverter reads this type.
 */
using Newtonsoft.Json;

namespace BelroTo.Common
{
    public class ArmyOrderDto : AbstractGenericDtoContainer<ArmyOrderType, AbstractArmyOrderDto>
    {
    }
}
