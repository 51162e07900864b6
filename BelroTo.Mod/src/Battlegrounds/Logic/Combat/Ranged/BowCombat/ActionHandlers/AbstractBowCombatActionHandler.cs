using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Extensions;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers
{
    /// <summary>
    /// Base handler class for the Bow Combat <see cref="CombatAction"/> handler.
    /// </summary>
    internal class AbstractBowCombatActionHandler : AbstractCombatActionHandler<BowAgentCombat, BowCombatSystem,
        BowWeaponSystem, BowHitProcessor, RangedHitProcessor>
    {
        /// <inheritdoc />
        public AbstractBowCombatActionHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current action on the agent is finished.
        /// </summary>
        public bool ActionFinished
        {
            // This is backed by the shared combat state, so every handler of the agent sees the
            // same flag.
            get => Combat.ActionFinished;
            set => Combat.ActionFinished = value;
        }

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.Idle"/> state.
        /// </summary>
        protected BowIdleHandler IdleHandler => GetHandler<BowIdleHandler>(CombatAction.Idle);

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.RangedNocking"/> state.
        /// </summary>
        protected BowAttackNockingHandler NockingHandler => GetHandler<BowAttackNockingHandler>(CombatAction.RangedNocking);

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.RangedUnNocking"/> state.
        /// </summary>
        protected BowAttackUnNockingHandler UnNockingHandler => GetHandler<BowAttackUnNockingHandler>( CombatAction.RangedUnNocking );

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.RangedNocked"/> state.
        /// </summary>
        protected BowAttackNockedHandler NockedHandler => GetHandler<BowAttackNockedHandler>(CombatAction.RangedNocked);

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.AttackReady"/> state.
        /// </summary>
        protected BowAttackReadyHandler ReadyHandler => GetHandler<BowAttackReadyHandler>(CombatAction.AttackReady);

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.AttackHold"/> state.
        /// </summary>
        protected BowAttackHoldHandler HoldHandler => GetHandler<BowAttackHoldHandler>(CombatAction.AttackHold);

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.AttackRelease"/> state.
        /// </summary>
        protected BowAttackReleaseHandler AttackReleaseHandler => GetHandler<BowAttackReleaseHandler>(CombatAction.AttackRelease);

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.Kick"/> state.
        /// </summary>
        protected BowKickHandler KickHandler => GetHandler<BowKickHandler>(CombatAction.Kick);

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.Bash"/> state.
        /// </summary>
        protected BowBashHandler BashHandler => GetHandler<BowBashHandler>(CombatAction.Bash);

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.KickedStagger"/> state.
        /// </summary>
        protected BowKickStaggerHandler KickStaggerHandler => GetHandler<BowKickStaggerHandler>(CombatAction.KickedStagger);

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.BashedStagger"/> state.
        /// </summary>
        protected BowBashStaggerHandler BashStaggerHandler => GetHandler<BowBashStaggerHandler>(CombatAction.BashedStagger);

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.KickStaggerRecover"/> state.
        /// </summary>
        protected BowKickStaggerRecoverHandler KickStaggerRecoverHandler => GetHandler<BowKickStaggerRecoverHandler>(CombatAction.KickStaggerRecover);

        /// <summary>
        /// Gets the handler class for the <see cref="CombatAction.BashStaggerRecover"/> state.
        /// </summary>
        protected BowBashStaggerRecoverHandler BashStaggerRecoverHandler => GetHandler<BowBashStaggerRecoverHandler>(CombatAction.BashStaggerRecover);

        /// <inheritdoc />
        public override void Update( float time )
        {
        }

        /// <inheritdoc cref="AbstractCombatSystem.CheckForActions"/>
        protected virtual bool CheckForActions()
        {
            // Sprinting forward blocks all queued combat actions.
            if( Agent.Get<HumanAgentData>().MovementAction == MovementAction.SprintForward )
            {
                return false;
            }
            // A queued DefendRaise starts nocking an arrow, which consumes the intent's turn.
            if( IntendedAction == CombatAction.DefendRaise )
            {
                NockingHandler.NockArrow();
                return true;
            }
            // AttackReady is never started from here; it returns false so the caller proceeds
            // normally.
            if( IntendedAction == CombatAction.AttackReady )
            {
                return false;
            }

            // Kick and bash inputs are honoured for 0.5 s after being queued; older inputs are
            // ignored. Returning true tells the caller to stop its own update.
            if( IntendedAction == CombatAction.Kick && World.Time < IntendedActionSetTime + 0.5 )
            {
                KickHandler.StartKick();
                return true;
            }
            if( IntendedAction == CombatAction.Bash && World.Time < IntendedActionSetTime + 0.5 )
            {
                BashHandler.StartBash();
                return true;
            }

            return false;
        }
    }
}
