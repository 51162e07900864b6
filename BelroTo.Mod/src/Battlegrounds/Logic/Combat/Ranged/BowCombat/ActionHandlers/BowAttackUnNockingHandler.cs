using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Extensions;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    /// <summary>
    /// Behavior Handler for the un-nocking stance, e.g. when the arrow will be returned to the arrow stack.
    /// </summary>
    internal class BowAttackUnNockingHandler : AbstractBowCombatActionHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BowAttackUnNockingHandler"/> class.
        /// </summary>
        /// <param name="combatSystem">The combat system for the handler.</param>
        public BowAttackUnNockingHandler( AbstractCombatSystem combatSystem ) : base( combatSystem )
        {
        }

        /// <inheritdoc />
        public override bool CanStartNewAction => true;

        /// <inheritdoc />
        public override void Update( float time )
        {
            // This is a client-side visual only. It plays the bow mesh animation without a
            // progress argument while un-nocking.
            if( !Sdk.Internals.Game.IsDedicatedServer )
            {
                Agent.Get<HumanAgentData>().Combat.BowCombat?.ProcessBowVertexAnimation();
            }
        }
        /// <inheritdoc />
        public override void OnActionChangedNetwork() =>
            Agent.Get<HumanAgentData>().Combat.BowCombat?.RemoveArrowVisual();
    }
}
