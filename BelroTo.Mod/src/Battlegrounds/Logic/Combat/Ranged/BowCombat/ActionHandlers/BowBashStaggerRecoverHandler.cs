using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Extensions;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    /// <summary>
    /// Handler for when the player is bashed and needs to recover from it.
    /// </summary>
    internal class BowBashStaggerRecoverHandler : AbstractBowCombatActionHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BowBashStaggerRecoverHandler"/> class.
        /// </summary>
        /// <param name="combatSystem">The combat system for the handler.</param>
        public BowBashStaggerRecoverHandler( AbstractCombatSystem combatSystem ) : base( combatSystem )
        {
        }

        /// <inheritdoc />
        public override void Update( float time )
        {
            // Returns to idle only once the recover animation has fully played, so the agent stays
            // in this state until then.
            if( Progress >= 1 )
            {
                IdleHandler.SetIdle();
            }
        }

        /// <summary>
        /// Starts the bash stagger recover process.
        /// </summary>
        public void Start()
        {
            // The recover animation plays at default speed, unlike the kick and hurt actions,
            // which scale with stamina.
            Agent.PlayAction( 1, WeaponSystem.BashStaggerRecover, AgentActionNetworkMode.Default );
            Action = CombatAction.BashStaggerRecover;
            SetCollisions();
            // The agent may move at 70% speed while recovering from a bash, which is faster than
            // the 40% allowed after a kick.
            SetSpeedModifier( 0.7f );
        }
    }
}
