/*
 * Army order payload holding only a destination point.
 */
namespace BelroTo.Common
{
    public class MoveArmyOrderDto: AbstractArmyOrderDto
    {
        public PointDto Destination { get; set; }
    }
}
