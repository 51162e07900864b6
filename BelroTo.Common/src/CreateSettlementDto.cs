/*
 * Settlement creation record: a grid tile id, the settlement data and its origin point.
 */
namespace BelroTo.Common
{
    public class CreateSettlementDto
    {
        public GridTileIdDto Id { get; set; }
        public SettlementDto Settlement { get; set; }
        public PointDto SettlementOrigin { get; set; }
    }
}
