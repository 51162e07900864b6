using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Extensions;
using System;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    /// <summary>
    /// Behavior Handler for the "nocked" stance, e.g. when the arrow is nocked & ready for readying.
    /// </summary>
    internal class BowAttackNockedHandler : AbstractBowCombatActionHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BowAttackNockedHandler"/> class.
        /// </summary>
        /// <param name="combatSystem">The combat system for the handler.</param>
        public BowAttackNockedHandler( AbstractCombatSystem combatSystem ) : base( combatSystem )
        {
        }

        /// <inheritdoc />
        public override bool CanStartNewAction => true;

        /// <inheritdoc />
        public override void Update( float time )
        {
            // The bow mesh animation is visual only, so a dedicated server skips it.
            if( !Sdk.Internals.Game.IsDedicatedServer )
            {
                Agent.Get<HumanAgentData>().Combat.BowCombat?
                    .ProcessBowVertexAnimation( Math.Min( 0.5f - Progress, 0 ) );
            }
            // Holding DefendRaise while nocked begins drawing. An AttackReady intent instead drops
            // back to idle and clears the intent so it is not reused.
            if( IntendedAction == CombatAction.DefendRaise )
            {
                ReadyHandler.StartReadying();
            }
            else if( IntendedAction == CombatAction.AttackReady )
            {
                IdleHandler.SetIdle();
                Combat.IntendedAction = CombatAction.Null;
            }
        }

        /// <summary>
        /// Starts the "nocked" handling.
        /// </summary>
        public void ArrowNocked()
        {
            Action = CombatAction.RangedNocked;
            // A nocked archer moves at 80% speed.
            SetSpeedModifier( 0.8f );
            Agent.PlayAction( 1, WeaponSystem.Nocked, AgentActionNetworkMode.Default );
        }
    }
}
