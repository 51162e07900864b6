namespace BelroTo.Common
{
    /// <summary>
    /// What a game server reports of itself when it joins the servers list.
    /// </summary>
    public class ServerHostParamsDto
    {
        public ServerType ServerType { get; set; }
        public string Map { get; set; }
        public string LastMap { get; set; }
        public int MaxPlayers { get; set; }
        public string GameVersion { get; set; }
    }
}
