/*
 * Nocking state, entered from CheckForActions or from the pulling handler once the string is
 * pulled. It puts a bolt in the hand and slows the agent to half speed. When the animation
 * finishes it hands over to the nocked handler, and an AttackReady intent aborts to idle.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowAttackNockingHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowAttackNockingHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        { }

        public override void Update(float time)
        {
            if (IntendedAction == CombatAction.AttackReady)
            {
                IdleHandler.SetIdle();
                IntendedAction = CombatAction.Null;
                return;
            }
            if (Progress >= 1)
            {
                NockedHandler.ArrowNocked();
            }
        }

        public void NockArrow()
        {
            Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.AddBoltToHandVisual();

            SetSpeedModifier(0.5f);
            // Nocking plays at 1.5 times the crossbow attack speed value, which readying and
            // releasing use unscaled.
            Agent.PlayAction(1, WeaponSystem.Nocking, AgentActionNetworkMode.Full, CombatHelper.CalcCrossbowAttackSpeed(Agent.Get<HumanAgentData>()) * 1.5f);
            Action = CombatAction.RangedNocking;
        }

        public override void OnActionChangedNetwork()
        {
            Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.AddBoltToHandVisual();
        }

        public override bool CanStartNewAction
        {
            get { return true; }
        }
    }
}
