namespace BelroTo.Common
{
    /// <summary>
    /// Players online for one server type in one data center.
    /// </summary>
    public class ServerTypePlayerStatsDto
    {
        public ServerType ServerType { get; set; }
        public int DataCenterID { get; set; }
        public int AssignedPlayers { get; set; }
        public int MaxPlayers { get; set; }
    }
}
