/*
 * Holds the current squad and raises Updated whenever it changes. Clearing a squad that existed
 * also leaves its Steam lobby.
 */
using BelroTo.Mod.Systems.Account;
using BelroTo.Sdk.Internals;
using BelroTo.Common;
using Steamworks;

namespace BelroTo.Mod
{
    internal class SquadModel
    {
        public SquadDto Squad;

        // Event
        public delegate void SquadModelEventHandler(SquadModel model);
        public event SquadModelEventHandler Updated;

        public void UpdateWithSquadDto(SquadDto update)
        {
            Game.Message($"Receive update for squad: {update?.ToString() ?? "null"}");
            // An equal update returns early without raising Updated; a null update while already
            // null still raises it.
            if (Squad != null && Squad.Equals(update))
            {
                return;
            }

            if (Squad != null && update == null)
            {
                // The lobby id is read from the old squad before it is overwritten below.
                SteamMatchmaking.LeaveLobby(new CSteamID((ulong)Squad.SteamLobbyId));
            }

            Squad = update;

            Updated?.Invoke(this);
        }
    }
}
