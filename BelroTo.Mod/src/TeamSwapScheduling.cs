namespace BelroTo.Mod
{
    /// <summary>
    /// Values of PlayerData.TeamSwapScheduled, which holds the id of the team a player is due to
    /// move to (-1: none): Requested is a move to the attackers (team 1), Denied a move to the
    /// defenders (team 2), as BattlegroundsTeamBalancer counts them.
    /// </summary>
    public enum TeamSwapScheduling
    {
        Requested = 1,
        Denied = 2
    }
}
