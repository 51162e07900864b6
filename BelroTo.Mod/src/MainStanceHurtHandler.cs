/*
 * Plays a hurt reaction and then returns the agent to idle. StartHurt drops both stances, slows
 * movement, plays the hurt animation and drains stamina and balance in proportion to the damage.
 * Update lets new actions interrupt from 40% progress on and goes idle once the animation ends.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MainStanceHurtHandler : AbstractMainCombatActionHandler
    {
        /// <summary>
        /// Fraction of the hurt animation after which other actions may interrupt it.
        /// </summary>
        const float NEW_ACTION_LIMIT = .4f;

        public MainStanceHurtHandler(AbstractCombatSystem combatSystem) : base(combatSystem) {}
            
        public override void Update(float time)
        {
            if (Progress >= NEW_ACTION_LIMIT && CheckForActions()) return;
            if (Progress >= 1) IdleHandler.SetIdle();
        }
        public void StartHurt(int damage, AgentAction action)
        {
            // Both stances are cleared, so the agent has no stance until a new one is entered.
            Stance = null;
            NextStance = null;
            Action = CombatAction.Hurt;
            SetSpeedModifier(0.5f);

            float duration = action.Duration;
            // Short animations get a bigger speed-up: a duration of 0.5 adds 0.2 to the speed, a
            // duration of 2 adds only 0.05.
            float durationBonus = 0.1f / duration;
            float animSpeed = CombatHelper.CalculateStaminaSpeedMultiplier(AgentExtension.Get<HumanAgentData>(Agent), 0.8f) + durationBonus;
            
            Agent.PlayAction(1, action, AgentActionNetworkMode.All, animSpeed);
            Stamina.DrainStaminaCheck(MainCombatSystem.DamagedStaminaDrain * damage);
            Stamina.DrainBalance(MainCombatSystem.HurtBalanceDrainPerHp * damage, 0f, true);
            SetCollisions(false);
        }

        /// <summary>
        /// A further hit may interrupt at once; anything else must wait until 40% progress.
        /// </summary>
        public override bool CanStartNewAction => IntendedAction == CombatAction.Hurt ||  Progress >= NEW_ACTION_LIMIT;
    }
}
