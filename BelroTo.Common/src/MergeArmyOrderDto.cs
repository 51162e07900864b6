/*
 * Army order payload holding only the id of another army.
 */
namespace BelroTo.Common
{
    public class MergeArmyOrderDto: AbstractArmyOrderDto
    {
        public long TargetArmyId { get; set; }
    }
}
