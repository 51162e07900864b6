/*
 * Keeps the shield held while the intended action stays DefendRaise, and otherwise hands over to
 * another action or goes idle.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MainShieldBlockHoldHandler : AbstractMainCombatActionHandler
    {
        public MainShieldBlockHoldHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            if (IntendedAction != CombatAction.DefendRaise && !CheckForActions())
            {
                IdleHandler.SetIdle();
            }
        }

        public void StartHolding()
        {
            SetCollisions(false, false);
            // Assumes the first right-mouse action is a MainShieldBlockMove. Otherwise the cast
            // throws.
            var weaponData = (MainShieldBlockMove) WeaponSystem.RightMouseActions[0];
            Agent.PlayAction(1, weaponData.Holding);
            Action = CombatAction.ShieldBlockHold;
        }
    }
}
