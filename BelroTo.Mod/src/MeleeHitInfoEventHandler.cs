/*
 * Declares a callback that receives a MeleeHitInfo and the source PlayerData.
 */
namespace BelroTo.Mod
{
    public delegate void MeleeHitInfoEventHandler(MeleeHitInfo info, PlayerData source);
}
