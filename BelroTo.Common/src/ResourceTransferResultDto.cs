/*
 * Resource transfer result: the prop by tile id, the character id and the resources moved.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class ResourceTransferResultDto
    {
        public GridTileIdDto PropId { get; set; }
        public long CharacterId { get; set; }
        public List<EpicResourceDto> Resources { get; set; }
    }
}
