/*
 * Plays the shield raising animation and moves into holding once it finishes, unless the player
 * stops intending to raise first.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MainShieldBlockRaiseHandler : AbstractMainCombatActionHandler
    {
        public MainShieldBlockRaiseHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            // Dropping the raise intent lets another queued action take over, or the agent goes
            // idle.
            if (IntendedAction != CombatAction.DefendRaise && !CheckForActions())
            {
                IdleHandler.SetIdle();
            }

            if (Progress >= 1.0f)
            {
                // The hold handler is looked up by its action key each time it is needed.
                GetHandler<MainShieldBlockHoldHandler>(CombatAction.ShieldBlockHold).StartHolding();
            }
        }

        public void StartRaising()
        {
            SetCollisions(false, false);
            var weaponData = (MainShieldBlockMove) WeaponSystem.RightMouseActions[0];
            Agent.PlayAction(1, weaponData.Raising);
            Action = CombatAction.ShieldBlockRaise;
        }
    }
}
