namespace BelroTo.Mod
{
    /// <summary>
    /// State of the local player in DuelClientController.
    /// </summary>
    public enum DuelClientStatus
    {
        NotInitialized,
        AwaitingDuel,
        DuelStarted,
        Spawned,
        Dead,
        WaitingForRespawn
    }
}
