/*
 * Server init result: a tile id and a map from int keys to server strings.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class EpicServerInitResultDto
    {
        public int TileId { get; set; }
        public Dictionary<int, string> Servers { get; set; }
    }
}
