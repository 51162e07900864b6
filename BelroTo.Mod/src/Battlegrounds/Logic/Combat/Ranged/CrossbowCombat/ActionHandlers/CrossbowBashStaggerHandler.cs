/*
 * Plays the bashed stagger with collisions off and a large balance drain, then hands over to the
 * bash stagger recovery handler when the animation ends.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowBashStaggerHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowBashStaggerHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        { }

        public override void Update(float time)
        {
            if (Progress >= 1)
            {
                BashStaggerRecoverHandler.Start();
            }
        }

        public void StartStagger(float progressToCancel, float strength, Vector3 direction)
        {
            Agent.PlayAction(1, WeaponSystem.BashStagger, AgentActionNetworkMode.Full, CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), 0.85f));
            Action = CombatAction.BashedStagger;
            SetCollisions(false, false);
            Stamina.DrainBalance(0.8f, 0f, true);
            Stamina.DrainStaminaCheck(0.1f, true, true);
            if (strength > 0f)
            {
                // The push adds direction times strength plus 0.3 upward; a bash of strength 5
                // along the x axis adds (5, 0, 0.3) to velocity. A strength of 0 or below skips
                // the push.
                Agent.Velocity += (direction * strength) + new Vector3(0f, 0f, 0.3f);
            }
            SetSpeedModifier(0.1f);
        }
    }
}
