/*
 * Plays a shield block impact chosen by mirrored angle and lets an attack intent made during it
 * carry into readying an attack. Update arms or disarms a pending attack from the intended action.
 * From 70% progress it starts readying, lets another action take over, or idles at the end.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MainShieldBlockImpactHandler : AbstractMainCombatActionHandler
    {
        public MainShieldBlockImpactHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            if (IntendedAction == CombatAction.AttackReady)
            {
                InActiveAttack = true;
                // Example: an intended angle of 90 looks up the stance at 270, the same mirroring
                // StartBlock uses.
                Stance = CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, 360 - IntendedAngle);
            }

            if (IntendedAction == CombatAction.DefendRaise)
                InActiveAttack = false;

            // A pending attack fires only when no newer intent is present.
            if (Progress >= 0.7f && InActiveAttack && IntendedAction == CombatAction.None)
            {
                AttackReadyHandler.StartReadying();
                return;
            }

            if (Progress >= 0.7f && CheckForActions())
                return;

            if (Progress >= 1.0f && !CheckForActions())
            {
                IdleHandler.SetIdle();
            }
        }

        public void StartBlock(int angle)
        {
            SetCollisions(false, false);
            InActiveAttack = false;
            
            var block = CombatHelper.GetMoveByAngle<MainCombatBlock>(WeaponSystem.ShieldBlocks, 360 - angle);
                                                     
            Agent.PlayAction(1, block.Impact);
            Action = CombatAction.ShieldBlockImpact;

            Stance = CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, 360 - angle);
        }

        /// <summary>
        /// A network-driven action change drops any pending attack.
        /// </summary>
        public override void OnActionChangedNetwork()
        {
            InActiveAttack = false;
        }
    }
}
