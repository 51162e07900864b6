/*
 * Shared base for the main combat's per-action handlers. It exposes the agent's combat state
 * (stance, parry, weapon transform, attack flag and timings) as properties that read and write
 * Combat, so the stance one handler sets is the one the next handler reads. It also looks up
 * sibling handlers by CombatAction and holds CheckForActions, the common test that turns the
 * player's intended action into a new action. A handler moves the agent on by calling another
 * handler's Start method, which sets Action to that handler's value. Handlers call CheckForActions
 * from their Update once the current action may be interrupted.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
    /// <summary>
    /// Base class of all command implementation which act directly in the game loop.
    /// </summary>
    internal abstract class AbstractMainCombatActionHandler : AbstractCombatActionHandler<MainAgentCombat, MainCombatSystem, MainWeaponSystem, MainHitProcessor, RangedHitProcessor> {

        /// <summary>
        /// The stance whose animations the current attack, block or defensive action plays;
        /// handlers cast it to the concrete stance type they expect.
        /// </summary>
        protected MainCombatStance Stance {
            get => Combat.Stance;
            set => Combat.Stance = value;
        }

        protected MainCombatStance NextStance {
            get => Combat.NextStance;
            set => Combat.NextStance = value;
        }

        protected MainCombatParry Parry {
            get => Combat.Parry;
            set => Combat.Parry = value;
        }

        protected Transform WeaponPosition {
            get => Combat.WeaponPosition;
            set => Combat.WeaponPosition = value;
        }

        /// <summary>
        /// Public so code outside the handlers can see whether the agent is mid-attack; the attack
        /// handlers set it from the intended action to decide whether to chain straight into the
        /// next attack.
        /// </summary>
        public bool InActiveAttack {
            get => Combat.InActiveAttack;
            set => Combat.InActiveAttack = value;
        }

        /// <summary>
        /// Time of the last kick or bash, compared with World.Time in CheckForActions to space
        /// kicks and bashes at least 1.5 seconds apart.
        /// </summary>
        protected double LastKickOrBash {
            get => Combat.LastKickOrBash;
            set => Combat.LastKickOrBash = value;
        }

        protected bool ActionFinished {
            get => Combat.ActionFinished;
            set => Combat.ActionFinished = value;
        }

        protected double StunnedUntil {
            get => Combat.StunnedUntil;
            set => Combat.StunnedUntil = value;
        }

        protected AbstractMainCombatActionHandler(AbstractCombatSystem combatSystem) : base(combatSystem) {

        }

        /// <summary>
        /// Returns true when it started a new action this frame, and false when nothing applied, so
        /// callers can fall back to idling. Order matters: the sprint case is checked first, and
        /// while sprinting forward no other intended action is acted on.
        /// </summary>
        protected virtual bool CheckForActions() {

            // Sprinting forward lets a readied attack start directly, skipping the stance switch
            // used otherwise.
            var movementAction = Agent.Get<HumanAgentData>().MovementAction;
            if (IntendedAction == CombatAction.AttackReady && movementAction == MovementAction.SprintForward) {
                var currentMove = CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, IntendedAngle);
                AttackReadyHandler.StartReadying(currentMove);
                // Clear the intent so the same request is not consumed again next frame.
                this.IntendedAction = CombatAction.Null;
                return true;
            }

            // While sprinting forward, blocks, parries, kicks and bashes are not started.
            if (movementAction == MovementAction.SprintForward)
                return false;

            // An Attack is still not done while another one should already begin or we want a new Attack
            if (IntendedAction == CombatAction.AttackReady){
                // Picks the attack whose angle matches IntendedAngle; the stance switch then moves
                // the weapon into that attack's stance before readying.
                var currentMove = CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, IntendedAngle);

                // With no attack for this angle, control falls through to the final return false.
                if (currentMove != null) {
                    StanceSwitchHandler.StartChangeStance(currentMove);
                    return true;
                }
            }
            // Set Block
            else if (IntendedAction == CombatAction.DefendRaise) {
                // RightMouseMove decides which defensive move the right mouse starts for this
                // weapon: a parry, a defensive stance or a shield block.
                if(WeaponSystem.RightMouseMove == Mod.MainCombatMoveType.Parry) {
                    // Right-mouse actions are looked up by angle like attacks; the cast relies on
                    // the parry weapon's list holding parries.
                    MainCombatParry beginParry = (MainCombatParry)CombatHelper.GetMoveByAngle<CombatMove>(WeaponSystem.RightMouseActions, IntendedAngle);
                    ParryHandler.StartParry(beginParry);
                    return true;
                }
                else if (WeaponSystem.RightMouseMove == MainCombatMoveType.DefensiveStance) {
                    MainCombatDefendStance currentMove = (MainCombatDefendStance)CombatHelper.GetMoveByAngle<CombatMove>(WeaponSystem.RightMouseActions, IntendedAngle);
                    if (currentMove != null) {
                        StanceSwitchHandler.StartChangeStance(currentMove);
                        return true;
                    }
                }
                else if (WeaponSystem.RightMouseMove == MainCombatMoveType.ShieldBlock) {
                    // The shield raise returns true, so callers treat this frame as having
                    // started an action.
                    GetHandler<MainShieldBlockRaiseHandler>(CombatAction.ShieldBlockRaise).StartRaising();
                    return true;
                }
            }
            else if (IntendedAction == CombatAction.Kick && World.Time < IntendedActionSetTime + 0.5 &&
                     World.Time > LastKickOrBash + 1.5) {
                KickHandler.StartKick();
                return true;
            }
            else if (IntendedAction == CombatAction.Bash && World.Time < IntendedActionSetTime + 0.5 &&
                     World.Time > LastKickOrBash + 1.5) {
                BashHandler.StartBash();
                return true;
            }
            return false;

        }

        /// <summary>
        /// Each accessor resolves the handler registered for one CombatAction; transitions go
        /// through these, e.g. AttackReleaseHandler.StartReleasing sets Action to AttackRelease.
        /// </summary>
        protected MainIdleHandler IdleHandler => GetHandler<MainIdleHandler>(CombatAction.Idle);
        protected MainStanceHoldHandler HoldHandler => GetHandler<MainStanceHoldHandler>(CombatAction.StanceHold);
        protected MainStanceHurtHandler HurtHandler => GetHandler<MainStanceHurtHandler>(CombatAction.Hurt);
        protected MainStanceSwitchHandler StanceSwitchHandler => GetHandler<MainStanceSwitchHandler>(CombatAction.StanceSwitch);
        protected MainAttackReadyHandler AttackReadyHandler => GetHandler<MainAttackReadyHandler>(CombatAction.AttackReady);
        protected MainAttackReleaseHandler AttackReleaseHandler => GetHandler<MainAttackReleaseHandler>(CombatAction.AttackRelease);
        protected MainAttackReturnHandler AttackReturnHandler => GetHandler<MainAttackReturnHandler>(CombatAction.AttackReturn);
        protected MainAttackImpactHandler AttackImpactHandler => GetHandler<MainAttackImpactHandler>(CombatAction.AttackImpact);
        protected MainBlockHandler BlockHandler => GetHandler<MainBlockHandler>(CombatAction.Block);
        protected MainKickHandler KickHandler => GetHandler<MainKickHandler>(CombatAction.Kick);
        protected MainKickStaggerHandler KickStaggerHandler => GetHandler<MainKickStaggerHandler>(CombatAction.KickedStagger);
        protected MainBashHandler BashHandler => GetHandler<MainBashHandler>(CombatAction.Bash);
        protected MainBashStaggerHandler BashStaggerHandler => GetHandler<MainBashStaggerHandler>(CombatAction.BashedStagger);
        protected MainParryHandler ParryHandler => GetHandler<MainParryHandler>(CombatAction.Parry);
        protected MainKickStaggerRecoverHandler KickStaggerRecoverHandler => GetHandler<MainKickStaggerRecoverHandler>(CombatAction.KickStaggerRecover);
        protected MainBashStaggerRecoverHandler BashStaggerRecoverHandler => GetHandler<MainBashStaggerRecoverHandler>(CombatAction.BashStaggerRecover);
    }
}
