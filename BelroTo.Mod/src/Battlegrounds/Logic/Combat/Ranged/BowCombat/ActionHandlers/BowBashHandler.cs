/*
 * Runs a bow bash on the server. While the bash animation's progress is between 0.35 and 0.45,
 * Update looks for the first living agent in front of the attacker and within reach, then gives
 * that agent a bash stagger through its specific combat. StartBash sets the action up: it plays
 * the animation, drains stamina and balance, turns collisions off and slows movement.
 * ActionFinished stops one bash from hitting more than once. After 0.8 progress a different queued
 * action can cut the bash short, and at full progress the agent returns to idle.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    class BowBashHandler : AbstractBowCombatActionHandler
    {
        /// <summary>
        /// Reach of the bash in world units. It is the half-width of the square pre-filter and also
        /// the final 2D distance limit.
        /// </summary>
        public const float BashRange = 1.05f;
        /// <summary>
        /// Half-width in degrees of the cone in front of the attacker in which a target counts.
        /// </summary>
        public const float BashAngle = 25f;
        public const float BashStartProgress = 0.35f;
        public const float BashEndProgress = 0.45f;
        public const float BashCancelProgress = 0.8f;

        public BowBashHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            if (Network.IsServer && !ActionFinished)
            {
                // The hit window is inclusive at both ends, so progress 0.35 and 0.45 both search
                // for a target.
                if (Progress <= BashEndProgress && Progress >= BashStartProgress)
                {
                    var pos = Agent.Position.Translation;
                    // Filters run from cheap to exact: a range query at twice the reach, a square
                    // test on X and Y, the facing cone, then the true 2D distance. An agent at
                    // offset (0.8, 0.8) passes the square but is about 1.13 away, so the last
                    // filter drops it.
                    var targetAgent = TransformHelper.GetAgentInRange(pos, BashRange * 2)
                        .Where(agent =>
                            agent != Agent && agent.Valid && agent.IsAlive &&
                            Math.Abs(agent.Position.Translation.X - pos.X) < BashRange &&
                            Math.Abs(agent.Position.Translation.Y - pos.Y) < BashRange)
                        .Where(agent =>
                        {
                            var angle = GeomHelper.GetAngleDifferenceInDegrees(
                                Agent.Position.Forward,
                                (agent.Position.Translation - Agent.Position.Translation).Normalize());

                            // 335 is 360 minus BashAngle, so an angle difference read on the far
                            // side of a full turn also counts as in front.
                            return angle < BashAngle || angle > 335f;
                        })
                        .Where(agent =>
                            GeomHelper.GetDistance2D(agent.Position.Translation,
                                Agent.Position.Translation) < BashRange)
                        .FirstOrDefault();

                    if (targetAgent != null)
                    {
                        ActionFinished = true;
                        // The target gets 0.64 as progress to cancel and strength 5, along the
                        // normalized direction from the attacker to the target.
                        targetAgent.Get<HumanAgentData>().Combat.SpecificCombat.ReceiveStartBashStaggering(.6f + 0.04f,
                            5f,
                            (targetAgent.Position.Translation - Agent.Position.Translation).Normalize());
                    }
                }
            }

            // If CheckForActions returns true, another action has taken over, so the idle reset
            // below is skipped.
            if (IntendedAction != CombatAction.Bash && Progress >= BashCancelProgress)
            {
                if (CheckForActions())
                    return;
            }

            if (Progress >= 1.0)
            {
                IdleHandler.SetIdle();
            }
        }

        public void StartBash()
        {
            Agent.PlayAction(1, WeaponSystem.Bash, AgentActionNetworkMode.None, CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), BashCancelProgress));
            Stamina.DrainStaminaCheck(0.003f);
            Stamina.DrainBalance(0.2f);
            SetCollisions(false, false);
            Action = CombatAction.Bash;
            ActionFinished = false;
            SetSpeedModifier(0.9f);
            // The intended action is cleared so that only later input decides what follows the
            // bash.
            IntendedAction = CombatAction.Null;
        }
    }
}
