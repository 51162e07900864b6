using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Extensions;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    /// <summary>
    /// Handler for when the player gets kicked and needs to recover from it.
    /// </summary>
    internal class BowKickStaggerRecoverHandler : AbstractBowCombatActionHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BowKickStaggerRecoverHandler"/> class.
        /// </summary>
        /// <param name="combatSystem">The combat system for the handler.</param>
        public BowKickStaggerRecoverHandler( AbstractCombatSystem combatSystem ) : base( combatSystem )
        {
        }

        /// <inheritdoc />
        public override void Update( float time )
        {
            if( Progress >= 1 )
            {
                IdleHandler.SetIdle();
            }
        }

        /// <summary>
        /// Starts the kick stagger recover process.
        /// </summary>
        public void Start()
        {
            // Entered only from the kick stagger once its animation finishes.
            Agent.PlayAction( 1, WeaponSystem.KickStaggerRecover, AgentActionNetworkMode.Default );
            Action = CombatAction.KickStaggerRecover;
            SetCollisions();
            // Movement is limited to 40% while recovering from a kick.
            SetSpeedModifier( 0.4f );
        }
    }
}
