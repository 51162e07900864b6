/*
 * Runs the impact phase of an attack, when the swing has struck something. StartImpact turns
 * weapon collisions off, plays the stance's impact animation, drains balance and slows movement.
 * Update then waits for 90% progress and either chains into the next attack, starts another
 * intended action or returns to idle at the end.
 */
using BelroTo.Mod.GameModes;
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod {
    internal class MainAttackImpactHandler : AbstractMainCombatActionHandler {
        public MainAttackImpactHandler(AbstractCombatSystem combatSystem) : base(combatSystem) {

        }

        public override void Update(float time) {
            // The intent flips InActiveAttack, which decides below whether the agent chains
            // straight into another attack.
            if (IntendedAction == CombatAction.DefendRaise) {
                InActiveAttack = false;
            }
            else if (IntendedAction == CombatAction.AttackReady) {
                InActiveAttack = true;
            }

            // At 90% with an attack still queued and no new intent, start readying the attack for
            // the current angle without waiting for the animation to end.
            if (Progress >= 0.90f && InActiveAttack && IntendedAction == CombatAction.Idle) { // start the attackReady early if we want to.
                AttackReadyHandler.StartReadying(CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, IntendedAngle));
            }
            else if (Progress >= 0.9f && CheckForActions()) {
            }
            else if (Progress >= 1f) {
                IdleHandler.SetIdle();
            }
        }

        public void StartImpact() {
            // Collisions go off first so the weapon cannot register a second hit during the
            // recoil.
            SetCollisions(false, false);
            InActiveAttack = false;

            Agent.PlayAction(1, ((MainCombatAttackStance)Stance).ImpactAction);
            Stamina.DrainBalance(MainCombatSystem.AttackImpactBalanceDrain, 0f, true);

            Action = CombatAction.AttackImpact;

            // Movement is slowed to 90% for the impact; SetIdle restores it to 1.
            SetSpeedModifier(0.9f);
        }

        /// <summary>
        /// Matches the 90% threshold used in Update, so new actions may start in the last tenth of
        /// the impact.
        /// </summary>
        public override bool CanStartNewAction => Progress >= 0.9f;

        public override void OnActionChangedNetwork() {
            InActiveAttack = false;
        }
    }
}
