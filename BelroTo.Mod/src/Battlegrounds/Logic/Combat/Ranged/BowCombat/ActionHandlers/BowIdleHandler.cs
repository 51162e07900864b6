/*
 * Holds a bow-using agent in the idle combat state, which can always start a new action. Each
 * update checks for new actions. In barracks mode with a bow, it also drives the bow's vertex
 * animation from the action's progress. SetIdle plays the idle animation, clears the loaded arrow
 * and bow holding, and restores all movement modifiers to 1. It also undoes the half speed that
 * the release handler applies.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Mod.GameModes.Barracks;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Ranged.BowCombat.ActionHandlers {
    internal class BowIdleHandler : AbstractBowCombatActionHandler, IIdleActionHandler {
        public override bool CanStartNewAction => true;

        public BowIdleHandler(AbstractCombatSystem combatSystem) : base(combatSystem) {
        }

        public override void Update(float time) {
            if(Gamemode.SupressAnimationsForBarracks() && Agent.Get<HumanAgentData>().Combat.CombatType == WeaponType.Bow) {
                float returnSpeed = 1f;
                float attackEnd = 0.8f;
                float idleEndTotal = 0.85f;
                float timeToStartReturn = 0.425f;
                float timeToEndReturn = 0.625f;

                // The value is 1 outside the windows, falls linearly to 0 between 0.425 and 0.625,
                // stays 0 until 0.8, and rises back between 0.8 and 0.85. Halving and clamping
                // keeps it in 0 to 0.5. For example, Progress 0.525 gives 1 - 0.1/0.2 = 0.5, then
                // 0.25, and Progress 0.3 gives 0.5.
                if (Progress > timeToStartReturn && Progress < timeToEndReturn)
                    returnSpeed = 1 - (Progress - timeToStartReturn) / (timeToEndReturn - timeToStartReturn);
                else if (Progress >= timeToEndReturn && Progress <= attackEnd)
                    returnSpeed = 0;
                else if (Progress > attackEnd && Progress < idleEndTotal)
                    returnSpeed = (Progress - attackEnd) / (idleEndTotal - attackEnd);

                returnSpeed = Mathf.Clamp(returnSpeed/2, 0, 0.5f);
                Agent.Get<HumanAgentData>().Combat.BowCombat.ProcessBowVertexAnimation(returnSpeed);
            }
            
            CheckForActions();
        }

        public void SetIdle() {

            // The vertex animation reset goes through CrosssbowCombat, not BowCombat, and is
            // skipped on dedicated servers and in barracks mode.
            if (!Game.IsDedicatedServer && !(My.Gamemode is BarracksGameMode)) {
                Agent.Get<HumanAgentData>().Combat.CrosssbowCombat?.ProcessBowVertexAnimation(0);
            }
            SetCollisions(false, false);
            // In barracks the agent plays the barracks idle and is also moved back to the game
            // mode's spawn position.
            if (Gamemode.SupressAnimationsForBarracks()) {
                Agent.PlayAction(1, WeaponSystem.BarracksIdle,
                    AgentActionNetworkMode.NetworkSpreadToClients, 1f,
                    1f);
                Agent.Position = ((BarracksGameMode) BelroTo.Game).GetSpawnPosition();
            }
            else {
                Agent.PlayAction(1, WeaponSystem.Idle,
                    AgentActionNetworkMode.NetworkSpreadToClients, 1f,
                    1f);
            }

            Action = CombatAction.Idle; 
            Agent.Get<HumanAgentData>().Combat.BowCombat?.RemoveArrowVisual();
            Agent.Get<HumanAgentData>().Combat.BowCombat?.StopBowHolding();
            Combat.ArrowLoaded = false;
            SetSpeedModifier(1);
            SetRotationModifier(1);
            SetAccelModifier(1);
            SetJumpModifier(1);

        }

        /// <summary>
        /// When idle arrives over the network, only the arrow visual and the movement modifiers are
        /// reset. The animation and the arrow-loaded flag are left unchanged.
        /// </summary>
        public override void OnActionChangedNetwork() {
            Agent.Get<HumanAgentData>().Combat.BowCombat?.RemoveArrowVisual();
            SetSpeedModifier(1f);
            SetRotationModifier(1f);
            SetAccelModifier(1f);
            SetJumpModifier(1f);
        }
    }
}
