/*
 * Recovery after a bash stagger. Start plays the recovery action with collisions off and speed at
 * 0.7, and Update returns to idle once Progress reaches 1.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowBashStaggerRecoverHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowBashStaggerRecoverHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            if (Progress >= 1f)
                IdleHandler.SetIdle();
        }

        public void Start()
        {
            Agent.PlayAction(1, WeaponSystem.BashStaggerRecover, AgentActionNetworkMode.All, 1f, 1f, 0f);
            Action = CombatAction.BashStaggerRecover;
            SetCollisions(false, false);
            // The 0.7 speed stays in effect until SetIdle restores 1.
            SetSpeedModifier(0.7f);
        }
    }
}
