/*
 * A chest that, when opened, grants a world chest reward to the last interacting agent's player,
 * if there is one, then stops the opening and marks itself open.
 */
using BelroTo.Common;

namespace BelroTo.Mod
{
    public class WorldChest : Chest
    {
        public WorldChest(Rarity r) : base(r)
        {
        }

        protected override void ChestOpened()
        {
            if (LastInteractedAgent.Player != null)
                BelroTo.Game.RewardsManager.GrantWorldChestToPlayer(LastInteractedAgent.Player);

            StopAgentOpening(true);

            CurrentStatus = Status.Open;
        }
    }
}
