/*
 * Hurt reaction for a crossbow wielder. StartHurt slows movement, plays the given hurt action and
 * drains stamina and balance in proportion to damage. Update hands control back to idle when the
 * action completes, and CanStartNewAction lets another action interrupt it.
 */
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowHurtHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowHurtHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            if (Progress >= 1f)
                IdleHandler.SetIdle();
        }

        public override void OnActionChangedNetwork()
        {
            // When the action changes over the network, any bolt shown in hand is removed, if
            // crossbow combat exists.
            Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.RemoveBoltFromHandVisual();
        }

        public void StartHurt(int damage, AgentAction action)
        {
            SetAccelModifier(0.1f);
            SetSpeedModifier(0.3f);
            Action = CombatAction.Hurt;
            float actionDuration = action.Duration;
            // Adds 0.1 divided by the action duration to the play speed. Example: a 0.5 second
            // action plays 0.2 faster; a 2 second action plays 0.05 faster.
            float speedModifierCompensation = 0.1f / actionDuration;
            Agent.PlayAction(1, action, AgentActionNetworkMode.All,
                CombatHelper.CalculateStaminaSpeedMultiplier(Agent.Get<HumanAgentData>(), 0.8f) +
                speedModifierCompensation, 1f, 0f);
            // Both drains scale with damage. Example: damage 50 gives a stamina check of 0.025 and
            // a balance drain of 1.0.
            Stamina.DrainStaminaCheck(0.0005f * damage);
            Stamina.DrainBalance(0.02f * damage, 0f);
            SetCollisions(false, false);
        }

        public override bool CanStartNewAction => true;
    }
}
