/*
 * Battle event listing a set of armies and the tick on which it resolves.
 */
using System.Collections.Generic;

namespace BelroTo.Common.Master.Dto.EpicNew.Events
{
    class BattleEventDto
    {
        public long Id { get; set; }
        public long EventResolvingTick { get; set; }
        public IList<ArmyDto> Armies { get; set; }
    }
}
