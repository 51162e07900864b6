/*
 * Describes an item that can be unlocked: its key, name, blueprint type, projectiles, part ids,
 * the ids listed in RequireIds and a Threshold value.
 */
using BelroTo.Mod;
using System;
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class UnlockableItemDto
    {
        public long Id { get; set; }
        public string ItemKey { get; set; }
        public string Name { get; set; }
        public ItemBlueprintType Type { get; set; }
        public Dictionary<string,int> Projectiles { get; set; }
        public List<long> PartIds { get; set; }
        public List<long> RequireIds { get; set; }
        public long Threshold { get; set; }
    }
}
