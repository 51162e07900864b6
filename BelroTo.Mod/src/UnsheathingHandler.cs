using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Plays the weapon's unsheathing animation (AbstractCombatSystem.UnsheathingAction) after a
    /// weapon change or a special action, then goes idle. A weapon without one goes idle at once.
    /// </summary>
    class UnsheathingHandler : AbstractCommonActionHandler
    {
        /// <summary>
        /// Used by weapons whose data names no barracks idle or unsheathing animation.
        /// </summary>
        public static AgentAction BarracksIdleActionDefault = WeaponData.GetAgentAction("/mod/characters/newmale/Animations/Unarmed/Locomotions/Idle");
        public static AgentAction UnsheathingActionDefault = null;

        public UnsheathingHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public void StartUnsheathing()
        {
            var action = CombatSystem.UnsheathingAction(WeaponType);
            if (action == null)
            {
                GetHandler<IIdleActionHandler>(CombatAction.Idle).SetIdle();
                return;
            }

            Action = CombatAction.Unsheathing;
            Agent.PlayAction(1, action);
            SetSpeedModifier(1.0f);
            SetRotationModifier(1.0f);
            SetCollisions(false, false);
        }

        public override void Update(float time)
        {
            if (Progress >= 1.0f)
            {
                GetHandler<IIdleActionHandler>(CombatAction.Idle).SetIdle();
            }
        }
    }
}
