using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Extensions;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    /// <summary>
    /// Combat Action Handler for being kicked.
    /// </summary>
    internal class BowKickStaggerHandler : AbstractBowCombatActionHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BowKickStaggerHandler"/> class.
        /// </summary>
        /// <param name="combatSystem">The combat system for the handler.</param>
        public BowKickStaggerHandler( AbstractCombatSystem combatSystem ) : base( combatSystem )
        {
        }

        /// <inheritdoc />
        public override void Update( float time )
        {
            if( Progress >= 1 )
            {
                // A finished stagger always chains into the recover state, never straight to idle.
                KickStaggerRecoverHandler.Start();
            }
        }

        /// <summary>
        /// Starts the stagger handling.
        /// </summary>
        /// <param name="progressToCancel">The current progress to cancel any other action during this stagger.</param>
        /// <param name="strength">The physical strength the attack applies to the agent.</param>
        /// <param name="direction">The movement direction of the agent.</param>
        public void StartStagger( float progressToCancel, float strength, Vector3 direction )
        {
            SetCollisions();
            Agent.PlayAction( 1, WeaponSystem.KickStagger, AgentActionNetworkMode.Default,
                CombatHelper.CalculateStaminaSpeedMultiplier( Agent.Get<HumanAgentData>(), 0.8f ) );
            Stamina.DrainBalance( 1f, 0, true );
            Stamina.DrainStaminaCheck( 0.03f, true, true );
            Action = CombatAction.KickedStagger;
            if( strength > 0 )
            {
                // The push adds a small upward component to the horizontal shove; zero or negative
                // strength applies no push.
                Agent.Velocity += direction * strength + new Vector3( 0, 0, 0.3f );
            }
            // The agent is rooted for the whole stagger.
            SetSpeedModifier( 0f );
        }
    }
}
