/*
 * Holds the loaded crossbow at aim with a speed modifier of 0 until the intent changes:
 * AttackReady fires through the release handler, and a cleared intent drops back to the nocked
 * pose.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowAttackHoldHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowAttackHoldHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        { }

        public override void Update(float time)
        {
            if (IntendedAction == CombatAction.AttackReady)
            {
                // The camera override is cleared on both exits so the aiming view does not persist
                // after leaving the hold.
                Camera.CameraOverride = null;
                AttackReleaseHandler.StartReleasing();
            }
            if (IntendedAction == CombatAction.Null)
            {
                Camera.CameraOverride = null;
                NockedHandler.ArrowNocked();
            }
        }

        public void StartHolding()
        {
            SetSpeedModifier(0);
            Agent.PlayAction(1, WeaponSystem.AttackHold, AgentActionNetworkMode.Full);
            Action = CombatAction.AttackHold;
        }
    }
}
