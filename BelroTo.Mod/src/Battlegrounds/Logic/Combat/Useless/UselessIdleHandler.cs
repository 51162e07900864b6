/*
 * Idle handler for the weapon-less combat system; it allows new actions at any time and, on
 * SetIdle, plays the idle action and resets movement modifiers.
 */
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Useless
{
    class UselessIdleHandler : AbstractCombatActionHandler<UselessAgentCombat, UselessCombatSystem, UselessWeaponSystem, UnarmedHitProcessor, RangedHitProcessor>, IIdleActionHandler
    {
        /// <summary>
        /// New actions may always interrupt idle.
        /// </summary>
        public override bool CanStartNewAction => true;

        public override void Update(float time)
        {
        }

        public void SetIdle()
        {
            Action = CombatAction.Idle;

            // Plays on channel 1, the same channel the stagger handler uses.
            Agent.PlayAction(
                1,
                WeaponSystem.Idle,
                AgentActionNetworkMode.StartAndStop,
                1,
                1f,
                0);
            // All four modifiers go back to 1, undoing the speed limits a kick or bash sets.
            SetRotationModifier(1f);
            SetSpeedModifier(1f);
            SetAccelModifier(1f);
            SetJumpModifier(1f);
        }

        public UselessIdleHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }
    }
}
