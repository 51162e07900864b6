using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Extensions;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    /// <summary>
    /// Behavior Handler for the <see cref="CombatAction.AttackReady"/> action.
    /// </summary>
    internal class BowAttackReadyHandler : AbstractBowCombatActionHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BowAttackReadyHandler"/> class.
        /// </summary>
        /// <param name="combatSystem">The combat system for the handler.</param>
        public BowAttackReadyHandler( AbstractCombatSystem combatSystem ) : base( combatSystem )
        {
        }

        /// <inheritdoc />
        public override void Update( float time )
        {
            if( !Sdk.Internals.Game.IsDedicatedServer )
            {
                // The draw maps to the first half of the bow bend. For example, progress 0.6 bends
                // the bow 0.3.
                Agent.Get<HumanAgentData>().Combat.BowCombat?.
                    ProcessBowVertexAnimation( Progress / 2 );
            }
            // Letting go mid-draw goes straight to holding without the drawn-bow event. That event
            // fires only on a full draw.
            if( IntendedAction == CombatAction.Null )
            {
                HoldHandler.StartHolding();
            }
            else if( Progress >= 1f )
            {
                BelroTo.Game.LogicCombat.CombatEvents.InvokeAgentDrawnBow( Agent );
                HoldHandler.StartHolding();
            }
        }

        /// <summary>
        /// Starts the readying handling.
        /// </summary>
        public void StartReadying()
        {
            SetSpeedModifier( 0.54f );
            Agent.PlayAction( 1, WeaponSystem.AttackReady, AgentActionNetworkMode.Default,
                CombatHelper.CalcBowAttackSpeed( Agent.Get<HumanAgentData>() ) * 1.333f );
            Action = CombatAction.AttackReady;
        }
    }
}
