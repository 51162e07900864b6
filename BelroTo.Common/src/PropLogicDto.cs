/*
 * Tagged container pairing a prop logic tag with its payload; PropLogicConverter reads this type.
 */
namespace BelroTo.Common
{
    public class PropLogicDto : AbstractGenericDtoContainer<PropLogicType, AbstractPropDto>
    {
    }
}
