/*
 * Scheduling slot for one battle, with registration, warmup, battle and end times, a resolve turn,
 * a 16-bit server number, and flags for fixed time, pre-primetime and deletion.
 */
using System;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    class EpicBattleSlotDto
    {
        public long BattleId { get; set; }
        public bool TimeIsFixed { get; set; }
        public bool PrePrimetime { get; set; }
        public long ResolveTurn { get; set; }
        public DateTime RegisterDate { get; set; }
        public DateTime WarmupDate { get; set; }
        public DateTime BattleDate { get; set; }
        public DateTime EndDate { get; set; }
        public Int16 ServerNumber { get; set; }
        public bool Deleted { get; set; }
    }
}
