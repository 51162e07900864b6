/*
 * Crossbow kick. StartKick plays the kick, drains balance and stamina, stops movement and clears
 * ActionFinished and IntendedAction. On the server, while Progress is at most 0.45, Update grows
 * the kick's reach in step with progress. It looks for a living agent in a thin distance band at
 * that reach, inside a 30-degree cone ahead, and staggers the first one found. ActionFinished then
 * stops further hits. After the reach phase, another pending action may take over; otherwise the
 * kick returns to idle at completion.
 */
using System;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowKickHandler : AbstractCrossbowCombatActionHandler
    {
        public const float MaxKickRange = 1.5f;

        public const float KickRangeDelta = 0.2f;

        public const float FinalReachProgress = 0.45f;

        public const int KickAngle = 30;

        public CrossbowKickHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            if (Network.IsServer && !ActionFinished && Progress <= FinalReachProgress)
            {
                // Reach grows linearly to MaxKickRange. Example: Progress 0.225 gives 0.75, and
                // 0.45 gives 1.5.
                float reach = Progress / FinalReachProgress * MaxKickRange;
                var pos = Agent.Position.Translation;
                // A radius search of twice the reach, then a box check on X and Y, narrows the
                // candidates before the angle and distance tests.
                var target = TransformHelper.GetAgentInRange(pos, reach * 2)
                    .Where(agent => agent != Agent && agent.Valid && agent.IsAlive &&
                                    Math.Abs(agent.Position.Translation.X - pos.X) < reach &&
                                    Math.Abs(agent.Position.Translation.Y - pos.Y) < reach)
                    .Where(agent =>
                    {
                        float angle = GeomHelper.GetAngleDifferenceInDegrees(Agent.Position.Forward,
                            (agent.Position.Translation - Agent.Position.Translation).Normalize());
                        // Accepting angles below 30 or above 330 covers targets on either side of
                        // the forward direction.
                        return angle < KickAngle || angle > 360 - KickAngle;
                    })
                    .Where(agent =>
                    {
                        float distance = GeomHelper.GetDistance2D(agent.Position.Translation,
                            Agent.Position.Translation);
                        // Only a band 0.2 wide just inside the current reach counts. Example:
                        // reach 1.0 accepts 2D distances between 0.8 and 1.0.
                        return distance < reach && distance > reach - KickRangeDelta;
                    })
                    .FirstOrDefault();

                if (target != null)
                {
                    ActionFinished = true;
                    // The target is pushed along the normalized direction from kicker to target,
                    // with 1 and 5 passed to its stagger start.
                    target.Get<HumanAgentData>().Combat.SpecificCombat
                        .ReceiveStartKickStaggering(1f, 5f,
                            (target.Position.Translation - Agent.Position.Translation).Normalize());
                }
            }

            // IntendedAction is reset to Null on start, so after the reach phase CheckForActions
            // runs each frame. If it starts another action, the idle step is skipped.
            if (IntendedAction != CombatAction.Kick && Progress >= FinalReachProgress && CheckForActions())
                return;

            if (Progress >= 1.0)
                IdleHandler.SetIdle();
        }

        public void StartKick()
        {
            Agent.PlayAction(1, WeaponSystem.Kick, AgentActionNetworkMode.All,
                CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), 0.8f), 1f, 0f);
            Stamina.DrainBalance(0.5f, 0);
            Stamina.DrainStaminaCheck(0.002f);
            Action = CombatAction.Kick;
            ActionFinished = false;
            IntendedAction = CombatAction.Null;
            SetCollisions(false, false);
            // Speed stays at 0 for the whole kick, until idle restores it.
            SetSpeedModifier(0f);
        }
    }
}
