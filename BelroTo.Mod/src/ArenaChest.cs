/*
 * Defines the arena's legendary-tier chest, which takes four units to open. On the server it picks
 * its reward when constructed, and on clients it loads the lid-opening animation. Only arena
 * participants or arena bots may interact with it.
 */
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class ArenaChest : Chest
    {
        public ArenaChest()
            : base(Rarity.legendary)
        {
            OpeningTime = 4;
            if (Network.IsServer)
            {
                int count = BelroTo.Arena.ArenaServerController.PlayersInMode.Count;
                // With one player or fewer there is no roll, and the reward is fixed at common.
                if (count <= 1)
                {
                    SelectedReward = BelroTo.Game.RewardsManager.GenerateRarity(Rarity.common, 0);
                }
                else
                {
                    // The bonus grows with the square of the player count and raises the lowest
                    // reward roll: 5 players give round(0.7)=1, 10 give round(2.8)=3, and 20 give
                    // round(11.2)=11.
                    int rarity_roll_bonus = (int)Mathf.Round(0.028f * Mathf.Pow(count, 2));
                    SelectedReward = BelroTo.Game.RewardsManager.GenerateRarity(Rarity.legendary, rarity_roll_bonus);
                }
            }
            else
            {
                OpeningAnimation = Assets.Get<AgentAction>("/mod/props/Chests/chest_open_lid/open_chest");
            }
        }

        public override bool CanInteract(Agent a)
        {
            ArenaPlayerData apd = a.GetPlayerData<PlayerData>() as ArenaPlayerData;
            return apd != null && (apd.Bot is ArenaBot || apd.Team.Id == (int)ArenaGamemode.TeamType.arena_participants);
        }
    }
}
