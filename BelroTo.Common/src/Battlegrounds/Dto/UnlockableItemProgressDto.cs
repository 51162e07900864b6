/*
 * Records one Progress value for a single unlockable item, by its id.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class UnlockableItemProgressDto
    {
        public long Id { get; set; }
        public long UnlockableItemId { get; set; }
        public long Progress { get; set; }
    }
}
