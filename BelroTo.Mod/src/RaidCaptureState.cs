/*
 * Lists a raid point's capture states, from assaulted to captured by the attackers.
 */
namespace BelroTo.Mod
{
    public enum RaidCaptureState
    {
        Assaulted,
        DefenderContested,
        AttackerContested,
        AttackerCaptured
    }
}
