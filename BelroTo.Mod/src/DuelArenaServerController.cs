/*
 * Tracks which players are in the arena on the server, admits up to 50, and recomputes on every
 * battle frame how many chests and bots the arena should hold. Joins and leaves both update the
 * list and broadcast the change along with the new population, which counts players plus desired
 * bots. Each frame also drops entries whose player is null or has id -1.
 */
using BelroTo.Sdk.Internals.Network;
using System.Collections.Generic;
using System.Linq;
using Mathf = BelroTo.Sdk.Internals.Mathf;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{ 
    public class DuelArenaServerController
    {
        public const int ARENA_MAX_PLAYERS = 50;

        public const float RESPAWN_DELAY = 10;

        public const int MIN_BOTS = 5;
        public const int CHARACTERS_PER_CHEST = 7;
        public const int MAX_CHESTS = 7;

        public int DesiredChestCount;
        public int DesiredBotCount;


        public List<Sdk.Internals.Network.Player> PlayersInMode = new List<Sdk.Internals.Network.Player>();

        public DuelArenaServerController()
        {
            BattleEvent.BattleFrameStarted(Update, true);
        }

        public bool SpaceForNewPlayer()
        {
            return PlayersInMode.Count() < ARENA_MAX_PLAYERS;
        }

        public void AddPlayer(Sdk.Internals.Network.Player player)
        {
            PlayersInMode.Add(player);
            ((DuelPlayerData)player.Get<PlayerData>()).OnMiniGameSwitched(DuelPlayerData.MiniGameType.Arena);

            DuelArenaNetworkMessages.PlayerJoinedArena.SendToInitializedClients(player.Id);

            // The bot count comes from the most recent Update, so the population can lag one frame
            // behind this join.
            DuelArenaNetworkMessages.ArenaPopulation.SendToInitializedClients(PlayersInMode.Count + DesiredBotCount);
        }

        public void OnNewPlayerJoined(Sdk.Internals.Network.Player player)
        {
            for (int i = 0; i < PlayersInMode.Count; i++)
            {
                // Entries with id -1 are skipped. The new client gets one join message per
                // remaining arena player, then the head count.
                if (PlayersInMode[i].Id != -1)
                    DuelArenaNetworkMessages.PlayerJoinedArena.SendToClient(player, PlayersInMode[i].Id);
            }

            DuelArenaNetworkMessages.ArenaPopulation.SendToClient(player, PlayersInMode.Count + DesiredBotCount);
        }

        public void RemovePlayer(Sdk.Internals.Network.Player player, bool kicked)
        {
            PlayersInMode.Remove(player);

            // A player with id -1 is only dropped from the list: no respawn and no leave message,
            // though the population is still broadcast.
            if (player.Id != -1)
            {
                ((DuelPlayerData)player.Get<PlayerData>()).OnMiniGameSwitched(DuelPlayerData.MiniGameType.Duel);

                BelroTo.Duel.DuelServerController.RespawnPlayer((DuelPlayerData)player.Get<PlayerData>(), false);
                DuelArenaNetworkMessages.PlayerLeftArena.SendToInitializedClients(player.Id, kicked);
            }

            DuelArenaNetworkMessages.ArenaPopulation.SendToInitializedClients(PlayersInMode.Count + DesiredBotCount);
        }

        private void Update(float time)
        {
            // Worked example for 20 players: 20 / 7 ≈ 2.86, clamped to [1, 7] and truncated to 2
            // chests. That wants 2 × 7 = 14 agents, and 14 − 20 is raised to 0 then clamped to [5,
            // 7], giving 5 bots. With 0 players the result is 1 chest and 7 bots, and the bot
            // count always lands between 5 and 7.
            DesiredChestCount = (int)Mathf.Clamp(PlayersInMode.Count / (float)CHARACTERS_PER_CHEST, 1f, MAX_CHESTS);

            float desiredMinimalTotalAgents = (int)Mathf.Ceiling(DesiredChestCount * (float)CHARACTERS_PER_CHEST);
            DesiredBotCount = (int)Mathf.Clamp(Mathf.Max(desiredMinimalTotalAgents - PlayersInMode.Count, 0f), MIN_BOTS, CHARACTERS_PER_CHEST);

            CleanPlayersInMode();
        }

        private void CleanPlayersInMode()
        {
            // Removals are collected first because RemovePlayer edits PlayersInMode, the list this
            // loop walks.
            List<Sdk.Internals.Network.Player> playersToRemove = new List<Sdk.Internals.Network.Player>();
            for (int i = 0; i < PlayersInMode.Count; i++)
            {
                if (PlayersInMode[i] == null || PlayersInMode[i].Id == -1) playersToRemove.Add(PlayersInMode[i]);
            }

            for (int i = 0; i < playersToRemove.Count; i++)
            {
                RemovePlayer(playersToRemove[i], false);
            }
        }
    }
}
