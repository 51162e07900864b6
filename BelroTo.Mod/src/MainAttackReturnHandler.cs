/*
 * Runs the return phase, when the weapon comes back after a swing. StartReturning turns collisions
 * off and plays the stance's return animation at the weapon's attack speed. Update follows the
 * intended action: past the stance's SkipPoint it chains into another attack or starts an intended
 * action, otherwise it goes idle when the animation ends. While sprinting forward, chaining waits
 * until the return has fully played.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
    internal class MainAttackReturnHandler : AbstractMainCombatActionHandler {

        public MainAttackReturnHandler(AbstractCombatSystem combatSystem) : base(combatSystem) {
        }

        public override void Update(float time) {
            if (IntendedAction == CombatAction.AttackReady) {
                InActiveAttack = true;
            }
            else if (IntendedAction == CombatAction.DefendRaise) {
                InActiveAttack = false;
            }

            var stance = ((MainCombatAttackStance)Stance);

            // Past SkipPoint with an attack queued, ready the next one at once, unless sprinting
            // forward, when this waits for progress 1.
            if (Progress > stance.SkipPoint && InActiveAttack && (Progress >= 1 || Agent.Get<HumanAgentData>().MovementAction != MovementAction.SprintForward)) {
                AttackReadyHandler.StartReadying(CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, IntendedAngle));
            }
            else if (Progress > stance.SkipPoint && (Progress >= 1 || Agent.Get<HumanAgentData>().MovementAction != MovementAction.SprintForward) && CheckForActions()) {
                // CheckForActions() basically does the job.
            }
            else if (Progress >= 1f) {
                IdleHandler.SetIdle();
            }
        }

        public void StartReturning() {
            InActiveAttack = false;
            SetCollisions(false, false);

            // The return plays at the same attack speed as the release, while the LB animation
            // below plays at speed 1.
            var actionSpeed = CombatHelper.CalcMeleeAttackSpeed(Agent.Get<HumanAgentData>());

            var currentStance = (MainCombatAttackStance)Stance;

            Agent.PlayAction(1, currentStance.ReturnAction, AgentActionNetworkMode.Always, actionSpeed);

            Agent.Get<HumanAgentData>().MovementVisual.TryToPlayLbAnimation(Agent, currentStance.ReturnLBAnimation, 1);

            Action = CombatAction.AttackReturn;
            SetSpeedModifier(1f);
        }

        public override void OnActionChangedNetwork() {
            InActiveAttack = false;
            var currentStance = (MainCombatAttackStance)Stance;
            Agent.Get<HumanAgentData>().MovementVisual.TryToPlayLbAnimation(Agent, currentStance.ReturnLBAnimation, Agent.GetActionSpeed(1));
        }

        public override void UpdateVisualCombat() {
            if (Agent.GetActionProgress(1) >= 1) {
                IdleHandler.SetIdle();
            }
        }

        /// <summary>
        /// A two-handed stab that hit may be followed up from 65% progress; every other return uses
        /// the stance's SkipPoint.
        /// </summary>
        public override bool CanStartNewAction => Progress >= (AngleIsStabbing(Stance.InputAngle)&& WeaponType==WeaponType.TwoHand&& Agent.Get<HumanAgentData>().Combat.HitDetected
         ? 0.65f :((MainCombatAttackStance)Stance).SkipPoint);

        /// <summary>
        /// Tests the current stance's InputAngle against a range that starts at 135: a value of 150
        /// gives an offset of 15 and counts as a stab, while 170 gives 35 and does not.
        /// </summary>
        public bool AngleIsStabbing(float input_angle) {
            return (Stance.InputAngle - 135) < 30.1f && (Stance.InputAngle - 135) > -0.1f;
        }
    }
}
