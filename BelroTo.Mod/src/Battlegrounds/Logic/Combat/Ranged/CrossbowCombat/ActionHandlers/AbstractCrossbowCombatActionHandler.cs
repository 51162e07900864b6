/*
 * Base for the crossbow's state handlers, each of which serves one CombatAction. Sibling handlers
 * are fetched by action key through GetHandler. A handler moves the agent on by calling another
 * handler's start method, which sets Action, plays the animation and changes speed. ActionFinished
 * and StringPulled live on the shared Combat object, so every handler reads and writes the same
 * values. CheckForActions is the common step that turns the pending IntendedAction into a pull,
 * nock, kick or bash.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class AbstractCrossbowCombatActionHandler :
        AbstractCombatActionHandler<
            CrossbowAgentCombat,
            CrossbowCombatSystem,
            CrossbowWeaponSystem,
            CrossbowHitProcessor,
            RangedHitProcessor>
    {

        public AbstractCrossbowCombatActionHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        { }

        /// <summary>
        /// Passes straight through to Combat, so a flag set by one handler, such as BashHandler
        /// marking its hit as landed, is seen by whichever handler runs next.
        /// </summary>
        public bool ActionFinished
        {
            get { return Combat.ActionFinished; }
            set { Combat.ActionFinished = value; }
        }

        #region [not network] Handlers declared

        /// <summary>
        /// Each accessor returns the handler registered for the given CombatAction; the start
        /// methods called through these accessors are what move the agent between states.
        /// </summary>
        protected CrossbowIdleHandler IdleHandler
        {
            get { return GetHandler<CrossbowIdleHandler>(CombatAction.Idle); }
        }

        protected CrossbowPullingHandler PullingHandler
        {
            get { return GetHandler<CrossbowPullingHandler>(CombatAction.RangedPulling); }
        }

        protected CrossbowAttackNockingHandler NockingHandler
        {
            get { return GetHandler<CrossbowAttackNockingHandler>(CombatAction.RangedNocking); }
        }

        protected CrossbowAttackUnNockingHandler UnNockingHandler
        {
            get { return GetHandler<CrossbowAttackUnNockingHandler>(CombatAction.RangedUnNocking); }
        }

        protected CrossbowAttackNockedHandler NockedHandler
        {
            get { return GetHandler<CrossbowAttackNockedHandler>(CombatAction.RangedNocked); }
        }

        protected CrossbowAttackReadyHandler ReadyHandler
        {
            get { return GetHandler<CrossbowAttackReadyHandler>(CombatAction.AttackReady); }
        }

        protected CrossbowAttackHoldHandler HoldHandler
        {
            get { return GetHandler<CrossbowAttackHoldHandler>(CombatAction.AttackHold); }
        }

        protected CrossbowAttackReleaseHandler AttackReleaseHandler
        {
            get { return GetHandler<CrossbowAttackReleaseHandler>(CombatAction.AttackRelease); }
        }

        protected CrossbowKickHandler KickHandler { get => GetHandler<CrossbowKickHandler>(CombatAction.Kick); }
        protected CrossbowBashHandler BashHandler { get => GetHandler<CrossbowBashHandler>(CombatAction.Bash); }

        protected CrossbowKickStaggerHandler KickStaggerHandler { get => GetHandler<CrossbowKickStaggerHandler>(CombatAction.KickedStagger); }
        protected CrossbowBashStaggerHandler BashStaggerHandler { get => GetHandler<CrossbowBashStaggerHandler>(CombatAction.BashedStagger); }

        protected CrossbowKickStaggerRecoverHandler KickStaggerRecoverHandler { get => GetHandler<CrossbowKickStaggerRecoverHandler>(CombatAction.KickStaggerRecover); }
        protected CrossbowBashStaggerRecoverHandler BashStaggerRecoverHandler { get => GetHandler<CrossbowBashStaggerRecoverHandler>(CombatAction.BashStaggerRecover); }

        #endregion [not network] Handlers declared

        #region STATE HANDLING

        /// <summary>
        /// Empty here; each concrete handler overrides it with its per-frame transition checks.
        /// </summary>
        public override void Update(float time)
        { }
        #endregion STATE HANDLING

        /// <summary>
        /// Returns true when it started a new action, which tells the caller to stop its own Update
        /// for this frame; false leaves the current state running.
        /// </summary>
        protected virtual bool CheckForActions()
        {
            // Sprinting forward blocks every new action here, including kick and bash.
            if (Agent.Get<HumanAgentData>().MovementAction == MovementAction.SprintForward)
            {
                return false;
            }

            // DefendRaise means load: an unpulled string is pulled first, and an already pulled
            // string goes straight to nocking.
            if (IntendedAction == CombatAction.DefendRaise)
            {
                if (!Combat.StringPulled)
                {
                    PullingHandler.PullString();
                }
                else
                {
                    NockingHandler.NockArrow();
                }

                return true;
            }
            // An AttackReady intent never starts anything from here; the other handlers treat it
            // as a cancel or a release.
            if (IntendedAction == CombatAction.AttackReady)
            {
                return false;
            }

            // Kick and bash intents start their handler within 0.5 seconds of being set; after that
            // they are ignored.
            if (IntendedAction == CombatAction.Kick && World.Time < IntendedActionSetTime + 0.5)
            {
                KickHandler.StartKick();
                return true;
            }
            if (IntendedAction == CombatAction.Bash && World.Time < IntendedActionSetTime + 0.5)
            {
                BashHandler.StartBash();
                return true;
            }


            return false;
        }
    }
}
