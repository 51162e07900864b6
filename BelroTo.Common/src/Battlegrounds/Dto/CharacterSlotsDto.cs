/*
 * Gives a character's slot counts for weapon inventory, upgraded item inventory and stable stalls.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class CharacterSlotsDto
    {
        public Int32 WeaponInventory { get; set; }
        public Int32 UpgradedItemInventory { get; set; }
        public Int32 StableStalls { get; set; }
    }
}
