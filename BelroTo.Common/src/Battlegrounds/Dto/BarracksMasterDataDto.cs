/*
 * Groups the item part, unlockable item and perk lists into one master data payload.
 */
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class BarracksMasterDataDto
    {
        public List<ItemPartDto> Parts {get;set;}
        public List<UnlockableItemDto> Unlockables {get;set;}
        public List<PerkDto> Perks { get; set; }
    }
}
