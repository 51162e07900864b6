/*
 * History record of a peasant placed at a position on a given server tick.
 */
using BelroTo.Common.Master.Dto.Epic;

namespace BelroTo.Common.Master.Dto.EpicNew.History
{
    class PeasantsSpawningDto
    {
        public long Id { get; set; }
        public long ServerTickNumber { get; set; }
        public PeasantDto Peasant { get; set; }
        public DiscretePointDto Position { get; set; }
    }
}
