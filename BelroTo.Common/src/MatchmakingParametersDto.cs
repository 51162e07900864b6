using System.Collections.Generic;

namespace BelroTo.Common
{
    /// <summary>
    /// A request to be queued for a server type; PingToLocations maps data center ids to pings in
    /// milliseconds, and EventID is -1 when no scheduled event is meant.
    /// </summary>
    public class MatchmakingParametersDto
    {
        public ServerType ServerTypeEnabled { get; set; }
        public Dictionary<int, int> PingToLocations { get; set; }
        public long EventID { get; set; }
        public bool BypassMatchmaking { get; set; }
    }
}
