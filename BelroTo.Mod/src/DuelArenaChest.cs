/*
 * Defines an epic chest that rolls its reward once on the server, at construction, from the
 * current arena player count. Clients only load the lid-opening animation, and only agents tied to
 * the arena can open it.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;

namespace BelroTo.Mod
{
    public class DuelArenaChest : Chest
    {
        public DuelArenaChest() : base(Rarity.Epic)
        {
            OpeningTime = 4;

            if (Network.IsServer)
            {
                var playerCount = BelroTo.Duel.DuelArenaServerController.PlayersInMode.Count;

                if (playerCount <= 1) SelectedReward = BelroTo.Game.RewardsManager.GenerateRarity(Rarity.Common);
                else
                {
                    // The bonus grows with the square of the player count: 2 players give
                    // round(2.8 × 4) = 11, and 5 players give round(70) = 70.
                    var intensity = (int)Mathf.Round(2.8f * Mathf.Pow(playerCount, 2));
                    SelectedReward = BelroTo.Game.RewardsManager.GenerateRarity(Rarity.Epic, rarity_roll_bonus: intensity);
                }
            }
            else
            {
                OpeningAnimation = Assets.Get<AgentAction>("/mod/props/Chests/chest_open_lid/open_chest");
            }
        }

        public override bool CanInteract(Agent a)
        {
            var playerData = a.GetPlayerData<PlayerData>() as DuelPlayerData;

            // This passes for an arena bot or for a player currently in the arena mini game;
            // agents without duel player data fail.
            return playerData != null && (playerData.Bot is ArenaBot || playerData.CurrentMiniGame == DuelPlayerData.MiniGameType.Arena);
        }
    }
}
