/*
 * Tracks a rider's mount state, including the mounting and unmounting transitions.
 */
namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Horses
{
    internal enum MountedState
    {
        None,
        Mounting,
        Mounted,
        Unmounting,
    }
}
