namespace BelroTo.Mod
{
    /// <summary>
    /// State of a DuelInstance. Callers compare with "&lt;", so the order is the order of a duel.
    /// </summary>
    public enum DuelStatus
    {
        Proposed,
        Accepted,
        Declined,
        Started,
        Finished,
        Ended
    }
}
