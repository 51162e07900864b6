/*
 * Groups a character's item records under that character's id.
 */
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class ItemCollectionDto
    {
        public long CharacterId { get; set; }

        public List<ItemDto> Items { get; set; }
    }
}
