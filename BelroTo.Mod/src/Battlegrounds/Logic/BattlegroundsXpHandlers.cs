/*
 * Awards experience whenever one agent hits another, using a handler the constructor hooks onto
 * the game-wide hit event. Each hit looks up both agents' Battlegrounds player data and works out
 * a net total for the hitter. A hit on a friendly other player costs its damage, plus 20 more on a
 * kill. Any other hit earns half the damage, and can also reward nearby living humans who are not
 * on the victim's team. The hitter's total is booked once, at the end.
 */
using System.Linq;
using BelroTo.Mod;

namespace BelroTo.Mod.Battlegrounds.Logic
{
    using Agent = Sdk.Internals.Agent;
    public class BattlegroundsXpHandlers
    {
        private const int AssistRadius = 5;
        private const int RangedHitRadius = 10;
        private const int AssistTreshold = 15;

        public BattlegroundsXpHandlers()
        {
            // The only subscription this class makes; each constructed instance adds its own
            // handler.
            BelroTo.Game.AgentHitAgent += this.AgentHitAgent;
        }

        private void AgentHitAgent(Agent victim, Agent source, int damage, bool death)
        {
            if (victim == null || source == null)
            {
                Sdk.Internals.Game.Message("BattlegroundsXpHandlers agent null!");
                return;
            }

            int exp = 0;
            BattlegroundsPlayerData victimData = victim.Get<HumanAgentData>().PlayerData as BattlegroundsPlayerData;
            BattlegroundsPlayerData sourceData = source.Get<HumanAgentData>().PlayerData as BattlegroundsPlayerData;
            // This checks whether the source carries any ranged weapon, not which weapon made this
            // hit.
            bool isRanged = source?.Get<HumanAgentData>()?.Inventory?.RangedWeapon != null;

            if (victimData == null || sourceData == null)
            {
                Sdk.Internals.Game.Message("BattlegroundsXpHandlers agent data null!");
                return;
            }

            // Handle friendly fire damage or kill
            if (victimData.Team.IsFriendly(sourceData.Team) && victimData != sourceData)
            {
                // Example: a 30-damage friendly kill gives -30 - 20 = -50.
                exp -= damage;
                if (death)
                {
                    exp -= 20;
                }
            }
            else
            {
                // Handle damage
                exp += damage / 2;
                
                // Hit assist
                if (damage >= AssistTreshold)
                {
                    // Searches a radius of 5 around the victim, leaving out the victim's team and
                    // the hitter (compared by agent data). The cast assumes every such player data
                    // is BattlegroundsPlayerData.
                    foreach (Agent agent in victim.Position.Translation.GetAgentInRange(AssistRadius, true).Where(agent => agent.IsAlive && agent.UserData is HumanAgentData && agent.Get<HumanAgentData>().PlayerData.Team.Id != victim.Get<HumanAgentData>().PlayerData.Team.Id && agent.Get<HumanAgentData>() != source.Get<HumanAgentData>()).ToList())
                    {
                        ((BattlegroundsPlayerData)agent.Get<HumanAgentData>().PlayerData).EarnXp(damage/6 + 1, Battlegrounds.XpRewards.Default);
                    }
                }

                // Handle ranged hit assist
                if (isRanged)
                {
                    // This runs separately from the block above. An agent within 5 of a heavy
                    // ranged hit gets both rewards, e.g. 6 + 2.
                    foreach (Agent agent in victim.Position.Translation.GetAgentInRange(RangedHitRadius, true).Where(agent =>
                        agent.IsAlive
                        && agent.UserData is HumanAgentData
                        && agent.Get<HumanAgentData>().PlayerData.Team.Id != victim.Get<HumanAgentData>().PlayerData.Team.Id
                        && agent.Get<HumanAgentData>() != source.Get<HumanAgentData>()).ToList())
                    {
                        ((BattlegroundsPlayerData)agent.Get<HumanAgentData>().PlayerData).EarnXp(2, Battlegrounds.XpRewards.Default);
                    }
                }
            }

            // Negative totals from friendly fire are passed to EarnXp as they are.
            sourceData.EarnXp(exp, Battlegrounds.XpRewards.Default);
        }
    }
}
