/*
 * History record of a peasant moving between two positions on a given server tick.
 */
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew.History
{
    class PeasantMoveDto
    {
        public long Id { get; set; }
        public long ServerTickNumber { get; set; }
        public PeasantDto Peasant { get; set; }
        public DiscretePointDto StartPosition { get; set; }
        public DiscretePointDto EndPosition { get; set; }
    }
}
