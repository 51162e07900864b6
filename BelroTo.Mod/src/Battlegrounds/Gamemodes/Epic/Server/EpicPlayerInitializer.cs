/*
 * Declares a handler for a connecting player and Steam ID that takes no action.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server
{
    class EpicPlayerInitializer
    {
        public void OnPlayerConnected(Player player, long steamId)
        {
        }
    }
}
