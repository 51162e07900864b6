/*
 * Describes a slot grid: slot length in minutes, the first slot's UTC start, and a set of slot
 * numbers.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class BattleSchedulerSlotsDto
    {
        public Int32 SlotLengthMinutes { get; set; }
        public DateTime StartSlotUTC { get; set; }
        public ISet<Int32> Slots;
    }
}
