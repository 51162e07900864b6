/*
 * Bundles, for one character, the unlockable items, the progress records against them and a
 * SelectedId.
 */
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class UnlockableItemSummaryDto
    {
        public long CharacterId { get; set; }
        public List<UnlockableItemDto> UnlockableItems { get; set; }
        public List<UnlockableItemProgressDto> UnlockableProgress { get; set; }
        public long SelectedId { get; set; }
    }

}
