/*
 * Declares a callback that receives a RangedHitInfo and the source PlayerData.
 */
namespace BelroTo.Mod
{
    public delegate void RangedHitInfoEventHandler(RangedHitInfo info, PlayerData source);
}
