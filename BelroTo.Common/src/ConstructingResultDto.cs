/*
 * Construction step result: the prop, a last-stage flag, the prop type, a byte quality and tagged
 * prop logic.
 */
namespace BelroTo.Common
{
    public class ConstructingResultDto
    {
        public GridTileIdDto PropId { get; set; }
        public bool IsLastStage { get; set; }
        public int PropTypeId { get; set; }
        public byte Quality { get; set; }
        public PropLogicDto PropLogic { get; set; }
    }
}
