/*
 * Named waypoint with a position and the prop it belongs to.
 */
using Newtonsoft.Json;

namespace BelroTo.Common
{
    public class WaypointDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Vector3Dto Position { get; set; }
        public GridTileIdDto PropId { get; set; }
        public string PropType { get; set; }
        /// <summary>
        /// Json.NET skips ServerId on both write and read, so after a round trip it holds 0.
        /// </summary>
        [JsonIgnore]
        public int ServerId { get; set; }
    }
}
