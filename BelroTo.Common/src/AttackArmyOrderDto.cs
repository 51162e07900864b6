/*
 * Army order payload holding only the id of a target army.
 */
namespace BelroTo.Common
{
    public class AttackArmyOrderDto: AbstractArmyOrderDto
    {
        public long TargetArmyId { get; set; }
    }
}
