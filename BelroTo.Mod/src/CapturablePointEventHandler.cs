namespace BelroTo.Mod
{
    /// <summary>
    /// Called with the id of a capturable point.
    /// </summary>
    public delegate void CapturablePointEventHandler(int pointId);

    /// <summary>
    /// Called with the id of a capturable point and the id of the player acting on it.
    /// </summary>
    public delegate void CapturablePointPlayerEventHandler(int pointId, int playerId);

    /// <summary>
    /// Called with the id of a capturable point and the id of the team that took it.
    /// </summary>
    public delegate void CapturablePointTeamEventHandler(int pointId, int teamId);
}
