/*
 * Result of saving a wall draft: the settlement id, the draft itself and its prop objects.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class SaveWallDraftResultDto
    {
        public long SettlementId { get; set; }
        public List<PropObjectDto> Props { get; set; }
        public WallDraftDto Draft { get; set; }
    }
}
