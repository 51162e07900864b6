/*
 * Describes one item part: its id, item key, part type and weapon type.
 */
using BelroTo.Mod;
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class ItemPartDto
    {
        public long Id { get; set; }
        public string ItemKey { get; set; }
        public ItemPartEnum Type { get; set; }
        public ItemWeaponTypeEnum WeaponType { get; set; }
    }
}
