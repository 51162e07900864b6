using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Extensions;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    /// <summary>
    /// Behaviour handler for the action <see cref="CombatAction.Hurt"/>.
    /// </summary>
    internal class BowHurtHandler : AbstractBowCombatActionHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BowHurtHandler"/> class.
        /// </summary>
        /// <param name="combatSystem">The combat system for the handler.</param>
        public BowHurtHandler( AbstractCombatSystem combatSystem ) : base( combatSystem )
        {
        }

        /// <inheritdoc />
        public override bool CanStartNewAction => true;

        /// <inheritdoc />
        public override void Update( float time )
        {
            // Hurt has no follow-up state, so a finished hit reaction always falls back to idle.
            if( Progress >= 1 )
            {
                IdleHandler.SetIdle();
            }
        }

        /// <inheritdoc />
        public override void OnActionChangedNetwork()
        {
            // Hurt interrupts any draw, so the nocked arrow's visual is removed when this action
            // arrives over the network.
            Agent.Get<HumanAgentData>().Combat.BowCombat?.RemoveArrowVisual();
        }

        /// <summary>
        /// Starts the hurt handling.
        /// </summary>
        /// <param name="damage">The damage the agent received.</param>
        /// <param name="action">The hurt action to play.</param>
        public void StartHurt( int damage, AgentAction action )
        {
            SetAccelModifier( 0.1f );
            SetSpeedModifier( 0.3f );
            Action = CombatAction.Hurt;
            float totalActionDuration = action.Duration;
            float desiredPostHurtTime = 0.1f;
            // Speeds the animation up by the post-hurt time spread over its length. For example, a
            // 2 s action adds 0.1 / 2 = 0.05 to the stamina-based play rate.
            float agentSpeedMotionBlend = desiredPostHurtTime / totalActionDuration;
            Agent.PlayAction(
                1,
                action,
                AgentActionNetworkMode.Default,
                CombatHelper.CalculateStaminaSpeedMultiplier( Agent.Get<HumanAgentData>(), 0.8f ) + agentSpeedMotionBlend );
            // Stamina and balance drain grow linearly with damage. For example, 50 damage drains
            // 0.025 stamina and 1.0 balance.
            Stamina.DrainStaminaCheck( 0.0005f * damage );
            Stamina.DrainBalance( 0.02f * damage, 0, true );
            SetCollisions();
        }
    }
}
