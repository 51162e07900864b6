/*
 * Raises the nocked crossbow to aim with a speed modifier of 0. On completion it enters the hold
 * state, and if the intent is cleared midway it returns to the nocked pose.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowAttackReadyHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowAttackReadyHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        { }

        public override void Update(float time)
        {
            // This is checked before progress, so clearing the input cancels even on the frame the
            // animation would complete.
            if (IntendedAction == CombatAction.Null)
            {
                NockedHandler.ArrowNocked();
                return;
            }
            if (Progress >= 1)
            {
                HoldHandler.StartHolding();
            }
        }

        public void StartReadying()
        {
            SetSpeedModifier(0);
            Agent.PlayAction(1, WeaponSystem.AttackReady, AgentActionNetworkMode.Full, CombatHelper.CalcCrossbowAttackSpeed(Agent.Get<HumanAgentData>()));
            Action = CombatAction.AttackReady;
        }
    }
}
