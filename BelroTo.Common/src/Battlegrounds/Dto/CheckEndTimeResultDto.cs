/*
 * Pairs a UTC end time with a PostBattleAction value.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class CheckEndTimeResultDto
    {
        public DateTime EndTimeUTC { get; set; }
        public PostBattleAction PostBattleAction { get; set; }
    }
}
