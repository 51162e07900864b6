/*
 * Returns an event's player roster with attack and defend head counts, both in total and for
 * approved players only, plus the event's messages.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class BattleSchedulerEventPlayersDto
    {
        public List<BattleSchedulerPlayerDto> Players { get; set; }
        public Int32 AttackPlayerCountApprovedOnly { get; set; }
        public Int32 DefendPlayerCountApprovedOnly { get; set; }
        public Int32 AttackPlayerCount { get; set; }
        public Int32 DefendPlayerCount { get; set; }
        public List<BattleSchedulerEventMessageDto> Messages { get; set; }
    }
}
