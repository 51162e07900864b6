/*
 * Snapshot of world timing, with counts of elapsed ticks and turns, the times of the last tick and
 * turn, and any pause.
 */
using System;
using BelroTo.Common.Master.Dto.EpicNew.Events;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    class EpicTickInfoDto
    {
        public int ElapsedTicks { get; set; }
        public int ElapsedTurns { get; set; }
        public DateTime LastTick { get; set; }
        public DateTime LastTurn { get; set; }
        public PauseEventDto PauseEvent { get; set; }
    }
}
