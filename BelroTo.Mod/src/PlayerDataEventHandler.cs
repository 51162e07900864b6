/*
 * Declares a callback that receives a PlayerData.
 */
namespace BelroTo.Mod
{
    public delegate void PlayerDataEventHandler(PlayerData player);
}
