/*
 * Crossbow bash. StartBash spends stamina and balance, slows the agent and plays the animation,
 * and Update checks on the server for one enemy to stagger during a short progress window. After
 * progress 0.8 a different intent can cut the bash short, and at the end the agent goes idle.
 */
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowBashHandler : AbstractCrossbowCombatActionHandler
    {
        /// <summary>
        /// The range limits both the per-axis offset and the 2D distance. The progress values bound
        /// the hit window (0.35 to 0.45) and the point after which other actions may interrupt
        /// (0.8).
        /// </summary>
        public const float BashRange = 1.05f;
        public const float BashAngle = 25;
        public const float BashStartProgress = 0.35f;
        public const float BashEndProgress = 0.45f;
        public const float BashCancelProgress = 0.8f;

        public CrossbowBashHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        { }

        public override void Update(float time)
        {
            // ActionFinished, which StartBash resets, stops the same bash from hitting a second
            // target.
            if (Network.IsServer && !ActionFinished && Progress <= BashEndProgress && Progress >= BashStartProgress)
            {
                var myPos = Agent.Position.Translation;
                var enemy = TransformHelper.GetAgentInRange(myPos, 2.1f, false)
                    .Where(agent => agent != Agent
                    && agent.Valid
                    && agent.IsAlive
                    && System.Math.Abs(agent.Position.Translation.X - myPos.X) < BashRange
                    && System.Math.Abs(agent.Position.Translation.Y - myPos.Y) < BashRange)
                    .Where(agent =>
                    {
                        var angle = GeomHelper.GetAngleDifferenceInDegrees(Agent.Position.Forward, (agent.Position.Translation - Agent.Position.Translation).Normalize());
                        // A target is accepted within 25 degrees on either side of facing: 10
                        // passes the first test, and 340, which is 20 degrees the other way,
                        // passes the second.
                        return angle < BashAngle || angle > 335;
                    })
                    .Where(agent => GeomHelper.GetDistance2D(agent.Position.Translation, Agent.Position.Translation) < BashRange)
                    .FirstOrDefault();

                if (enemy != null)
                {
                    ActionFinished = true;
                    // A stagger of strength 5 is applied along the direction from attacker to
                    // victim, pushing the victim away.
                    enemy.Get<HumanAgentData>().Combat.SpecificCombat.ReceiveStartBashStaggering(0.64f, 5f, (enemy.Position.Translation - Agent.Position.Translation).Normalize());
                }
            }

            if (IntendedAction != CombatAction.Bash && Progress >= BashCancelProgress && CheckForActions()) return;

            if (Progress >= 1d)
            {
                IdleHandler.SetIdle();
            }
        }

        public void StartBash()
        {
            Agent.PlayAction(1, WeaponSystem.Bash, AgentActionNetworkMode.Full, CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), BashCancelProgress));
            Stamina.DrainStaminaCheck(0.003f, true, false);
            Stamina.DrainBalance(0.2f, 0f, true);
            SetCollisions(false, false);
            Action = CombatAction.Bash;
            ActionFinished = false;
            SetSpeedModifier(0.9f);
            IntendedAction = CombatAction.Null;
        }
    }
}
