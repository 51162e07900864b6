/*
 * Army order payload holding only a settlement id.
 */
namespace BelroTo.Common
{
    public class GarrisonArmyOrderDto: AbstractArmyOrderDto
    {
        public long SettlementId { get; set; }
    }
}
