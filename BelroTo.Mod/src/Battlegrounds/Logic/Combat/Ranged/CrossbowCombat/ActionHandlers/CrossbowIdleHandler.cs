/*
 * Idle state for a crossbow wielder. SetIdle turns collisions off, plays the idle action, removes
 * the bolt visual and resets every movement modifier to 1. When barracks suppression is on, it
 * plays the barracks idle instead and moves the agent to the barracks spawn position. Update keeps
 * switching crossbow hands while in barracks and polls CheckForActions to start the next action.
 */
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.CrossbowCombat.ActionHandlers
{
    internal class CrossbowIdleHandler : AbstractCrossbowCombatActionHandler, IIdleActionHandler
    {
        public CrossbowIdleHandler(AbstractCombatSystem combatSystem) : base(combatSystem)
        {
        }

        public override void Update(float time)
        {
            if (Gamemode.SupressAnimationsForBarracks())
            {
                if (Agent.Get<HumanAgentData>().Inventory.RangedWeapon.Spawned)
                    Combat.SwitchCrossbowHands();
            }
            CheckForActions();
        }

        public void SetIdle()
        {
            SetCollisions(false, false);
            SetSpeedModifier(1f);

            if (Gamemode.SupressAnimationsForBarracks())
            {
                Agent.PlayAction(1, WeaponSystem.BarracksIdle, AgentActionNetworkMode.All, 1f, 1f, 0f);
                // The cast requires the running game to be a BarracksGameMode whenever suppression
                // is on.
                Agent.Position = ((BarracksGameMode)BelroTo.Game).GetSpawnPosition();
            }
            else
                Agent.PlayAction(1, WeaponSystem.Idle, AgentActionNetworkMode.All, 1f, 1f, 0f);

            Action = CombatAction.Idle;
            Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.RemoveBoltFromHandVisual();

            // Restoring all modifiers to 1 drops the reduced values that hurt, kick and stagger
            // handlers leave behind (0.3, 0, 0.4 and so on).
            SetSpeedModifier(1f);
            SetRotationModifier(1f);
            SetAccelModifier(1f);
            SetJumpModifier(1f);
        }

        /// <summary>
        /// The network path resets the same modifiers and removes the bolt, but plays no action.
        /// </summary>
        public override void OnActionChangedNetwork()
        {
            Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.RemoveBoltFromHandVisual();
            SetSpeedModifier(1f);
            SetRotationModifier(1f);
            SetAccelModifier(1f);
            SetJumpModifier(1f);
        }

        public override bool CanStartNewAction => true;
    }
}
