namespace BelroTo.Common
{
    /// <summary>
    /// A data center the client pings to pick the nearest region.
    /// </summary>
    public class DataCenterDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string HostToPing { get; set; }
        public bool LobbyIsLive { get; set; }
        public int EstimatedPlayerCount { get; set; }
    }
}
