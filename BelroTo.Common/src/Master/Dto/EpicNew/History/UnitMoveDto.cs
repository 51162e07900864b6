/*
 * History record of a unit move; it refers to the unit by id, with the tick and both end
 * positions.
 */
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew.History
{
    class UnitMoveDto
    {
        public long Id { get; set; }
        public long ServerTickNumber { get; set; }
        public long UnitId { get; set; }
        public DiscretePointDto StartPosition { get; set; }
        public DiscretePointDto EndPosition { get; set; }
    }
}
