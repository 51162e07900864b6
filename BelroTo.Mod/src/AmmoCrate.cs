/*
 * Server-side ammo crate that refills a player's equipped projectile pack, then goes on a cooldown
 * that gets shorter as the owning team grows. The constructor ties the crate to its nearest
 * activatable capturable point, registers it with clients through the base class and hooks a
 * per-frame update. Each frame, the crate's owning team follows the point's holder, or drops to 0
 * while the point is being captured. OnInteract runs when the server receives an interaction for
 * this crate's Id, and it refills only once the cooldown has passed.
 */
using static BelroTo.Mod.Battlegrounds.Logic.Projectiles;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Linq;

namespace BelroTo.Mod
{
    public class AmmoCrate : InteractableObjectServer
    {
        private const float BASE_COOLDOWN_TIME = 60f;
        private const int COOLDOWN_REDUCTION_THRESHOLD = 12;

        private ActivatableCapturablePoint point;

        private const string interaction_message = "restock on projectiles!";
        private const string cooldown_message = "Waiting for more projectiles";
        private const string cooldown_blueprint_path = "/mod/props/arrow_crate/ArrowCrate_Closed";
        private const string offcooldown_blueprint_path = "/mod/props/arrow_crate/ArrowCrate_Open";

        public AmmoCrate(Prop prop)
        {
            // Picks the capturable point closest to the prop by straight-line distance. Both the
            // crate's owner and its cooldown length are read from this point afterwards.
            point = BelroTo.Game.NewCapturablePointsManager.ActivatableCapturablePoints
                .OrderBy((ActivatableCapturablePoint p) => (p.Prop.Position.Translation - prop.Position.Translation).Length())
                .FirstOrDefault();

            // A cooldown of 0 makes the crate usable at once. Team -1 is only a starting value,
            // and Update replaces it on the first frame where it differs from the holder.
            SyncInteractableObject(interaction_message, prop, cooldown_message, 0, cooldown_blueprint_path, offcooldown_blueprint_path, -1);

            BattleEvent.BattleFrameStarted(Update, true);
        }

        private void Update(float time)
        {
            // Comparing with OwningTeam first means SetOwningTeam, and the network message it
            // sends, runs only when the value changes, not on every frame.
            if (point.PointStatus != ActivatableCapturablePoint.Status.Capturing && OwningTeam != point.TeamHolder.Id)
            {
                SetOwningTeam(point.TeamHolder.Id);
            } else if (point.PointStatus == ActivatableCapturablePoint.Status.Capturing && OwningTeam != 0)
            {
                SetOwningTeam(0);
            }
        }

        private float GetNextCooldown()
        {
            int playerCount = point.TeamHolder.Players.Count();
            if (playerCount <= COOLDOWN_REDUCTION_THRESHOLD)
            {
                return BASE_COOLDOWN_TIME;
            }
            // Above the threshold, each player takes 0.75 s off. For example, 13 players give 60 -
            // 9.75 = 50.25 s and 20 players give 45 s, while 12 players still get the full 60 s.
            return BASE_COOLDOWN_TIME - playerCount * 0.75f;
        }

        public override void OnInteract(Player player)
        {
            // The comparison is strict, and interactions during the cooldown are ignored without
            // any reply to the player.
            if ((float)World.Time > CooldownTime)
            {
                Agent agent = player.Agent;
                // Without an agent there is nothing to refill, so the method returns and no
                // message is sent.
                if (agent == null)
                {
                    return;
                }
                HumanAgentData humanData = agent.Get<HumanAgentData>();

                if(humanData.Inventory.ProjectilePackEquipped != null)
                {
                    // A full pack is rejected here, so the crate does not go on cooldown for a
                    // refill that would change nothing.
                    if (humanData.Inventory.ProjectilePackEquipped.ProjectilesToRefresh())
                    {
                        humanData.Inventory.ProjectilePackEquipped.RefreshAllProjectiles();
                        if(agent.Player != null)
                        {
                            SynchronizeProjectiles.SendToClient(agent.Player, Helper.ProjectilesIndex(humanData.Inventory.ProjectilePackEquipped, humanData), Helper.ProjectilesAmount(humanData.Inventory.ProjectilePackEquipped), true);
                        }
                        InteractableObjectNetworkMessages.InteractionMessageClient.SendToClient(player, "Projectiles Restocked!");
                        // The cooldown length is taken from the holding team's size at the moment
                        // of the refill.
                        SetObjectCooldown(cooldown_message, GetNextCooldown());
                        base.OnInteract(player);
                    } else
                    {
                        InteractableObjectNetworkMessages.InteractionMessageClient.SendToClient(player, "You can't carry any more projectiles.");
                    }
                } else
                {
                    InteractableObjectNetworkMessages.InteractionMessageClient.SendToClient(player, "You don't use projectiles.");
                }
            }
        }

        /// <summary>
        /// Refreshes all projectiles of the agent, if any, and sends them to the player client
        /// </summary>
        /// <param name="agent"></param>
        public void ResetProjectiles(Agent agent)
        {
            // Unlike OnInteract, this path skips the cooldown and the full-pack check, and it
            // sends no chat message.
            if(agent == null)
            {
                return;
            }
            HumanAgentData humanData = agent.Get<HumanAgentData>();

            if (humanData.Inventory.ProjectilePackEquipped != null)
            {
                humanData.Inventory.ProjectilePackEquipped.RefreshAllProjectiles();
                if (agent.Player != null)
                {
                    SynchronizeProjectiles.SendToClient(agent.Player, Helper.ProjectilesIndex(humanData.Inventory.ProjectilePackEquipped, humanData), Helper.ProjectilesAmount(humanData.Inventory.ProjectilePackEquipped), true);
                }
            }
        }
    }
}
