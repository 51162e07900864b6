/*
 * Statistics batch: a common header, plus melee hits and ranged hits kept in two separate lists,
 * since each hit type has its own fields.
 */
using System.Collections.Generic;

namespace BelroTo.Common.Master.Dto.Statistics
{
    public class StatisticsSummaryDto
    {
        public CommonInfoDto CommonInfo { get; set; }
        public List<MeleeHitInfoDto> MeleeHitInfos { get; set; }
        public List<RangedHitInfoDto> RangedHitInfos { get; set; }
    }
}
