/*
 * Tracks a raid server's phase: preparing, in progress or ended.
 */
namespace BelroTo.Mod
{
    public enum RaidServerState
    {
        Preparing = 0,
        InProgress = 1,
        Ended = 2
    }
}
