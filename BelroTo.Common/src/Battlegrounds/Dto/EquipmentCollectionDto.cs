/*
 * Pairs a character id with that character's list of equipment entries.
 */
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class EquipmentCollectionDto
    {
        public long CharacterId { get; set; }
        public List<EquipmentDto> Equipment { get; set; }
    }

}
