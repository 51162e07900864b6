/*
 * Describes one award made to a character, with an unlockable item id, Cp, level, generation, a
 * respec item count and the AwardReason behind it.
 */
using System;
using Newtonsoft.Json;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class AwardedItemDto
    {
        public Int64 UnlockableItemId { get; set; }
        public Int32 Cp { get; set; }
        public AwardReason Reason { get; set; }
        public Int32 Level { get; set; }
        public Int32 Generation { get; set; }
        public Int64 CharacterId { get; set; }
        public Int32 RespecItems { get; set; }
    }
}
