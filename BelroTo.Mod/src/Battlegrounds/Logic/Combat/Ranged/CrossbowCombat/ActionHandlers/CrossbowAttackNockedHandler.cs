/*
 * Nocked state: the bolt sits on the crossbow and the agent moves at 0.8 speed. A DefendRaise
 * intent moves on to readying the shot, and an AttackReady intent drops to idle and clears the
 * intent so it is not acted on again.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowAttackNockedHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowAttackNockedHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        { }

        public override void Update(float time)
        {
            if (IntendedAction == CombatAction.DefendRaise)
            {
                ReadyHandler.StartReadying();
                return;
            }
            if (IntendedAction == CombatAction.AttackReady)
            {
                IdleHandler.SetIdle();
                Combat.IntendedAction = CombatAction.Null;
                return;
            }
        }

        public void ArrowNocked()
        {
            Action = CombatAction.RangedNocked;
            SetSpeedModifier(0.8f);
            Agent.PlayAction(1, WeaponSystem.Nocked, AgentActionNetworkMode.Full);

            // Moves the bolt from the hand onto the crossbow; the null checks skip both calls when
            // the agent has no crossbow combat component.
            Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.RemoveBoltFromHandVisual();
            Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.AddBoltToCrossbowVisual();
        }

        public override bool CanStartNewAction
        {
            get { return true; }
        }
    }
}
