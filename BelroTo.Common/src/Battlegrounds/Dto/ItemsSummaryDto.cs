/*
 * Bundles one character's equipped entries, inventory items and unlockable-item progress into a
 * single transfer object.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class ItemsSummaryDto
    {
        public long CharacterId { get; set; }
        public List<EquipmentDto> Equipment { get; set; }
        public List<ItemDto> Inventory { get; set; }
        public List<UnlockableItemProgressDto> Progress { get; set; }
    }
}
