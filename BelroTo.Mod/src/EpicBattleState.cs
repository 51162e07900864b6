namespace BelroTo.Mod
{
    /// <summary>
    /// Phase of an epic battle, synced to clients by EpicBattleStateSyncNetworkMessages.
    /// </summary>
    public enum EpicBattleState
    {
        NotInitialized,
        Warmup,
        Started,
        Finished
    }
}
