/*
 * Un-nocking state that makes no transitions of its own in Update. Its only effect is to remove
 * the hand bolt visual when the action arrives from the network, and it reports that new actions
 * may start.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowAttackUnNockingHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowAttackUnNockingHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        { }

        public override void Update(float time)
        {
        }

        public override void OnActionChangedNetwork()
        {
            Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.RemoveBoltFromHandVisual();
        }

        public override bool CanStartNewAction
        {
            get { return true; }
        }
    }
}
