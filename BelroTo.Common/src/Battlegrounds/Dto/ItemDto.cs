/*
 * Describes one item: id, blueprint type, an optional UnlockedItemId that is null when unset,
 * name, part ids and an int per projectile key.
 */
using BelroTo.Mod;
using System;
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class ItemDto
    {
        public long Id { get; set; }
        public ItemBlueprintType Type { get; set; }
        public long? UnlockedItemId { get; set; }
        public string Name { get; set; }
        public List<long> PartIds { get; set; }
        public Dictionary<string,int> Projectiles { get; set; }
    }
}
