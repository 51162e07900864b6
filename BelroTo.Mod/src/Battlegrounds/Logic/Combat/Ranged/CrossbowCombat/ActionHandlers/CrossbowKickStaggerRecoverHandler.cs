/*
 * Recovery after a kick stagger. Start plays the recovery action with collisions off and speed at
 * 0.4, and Update returns to idle once Progress reaches 1.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowKickStaggerRecoverHandler : AbstractCrossbowCombatActionHandler
    {
        public CrossbowKickStaggerRecoverHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            if (Progress >= 1f)
                IdleHandler.SetIdle();
        }

        public void Start()
        {
            Agent.PlayAction(1, WeaponSystem.KickStaggerRecover, AgentActionNetworkMode.All, 1f, 1f, 0f);
            Action = CombatAction.KickStaggerRecover;
            SetCollisions(false, false);
            // The 0.4 speed lasts until SetIdle restores 1.
            SetSpeedModifier(0.4f);
        }
    }
}
