/*
 * Empty base shared by the army order payloads, with no tag property of its own.
 */
namespace BelroTo.Common
{
    public abstract class AbstractArmyOrderDto
    {
    }
}
