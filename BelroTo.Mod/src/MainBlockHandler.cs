/*
 * Handles the agent's own weapon block being hit. StartBlock picks the block and attack stances
 * from the mirrored hit angle, rates the block good or bad from its quality, plays the impact and
 * drains balance and stamina. Update lets a good block be followed up from 70% progress instead of
 * 100%, then readies a counter-attack, starts another intended action or returns to idle.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
    internal class MainBlockHandler : AbstractMainCombatActionHandler {
        public bool good_block;
        public MainBlockHandler(AbstractCombatSystem combatSystem) : base(combatSystem) {
        }

        public override void Update(float time) {
            // Threshold for follow-ups: 0.7 after a good block, 1 after a bad one.
            var progress = good_block ? 0.7f : 1f;
            if(Progress >= progress && CheckForActions()) {
                // Possible new Actions.
            }
            else if (IntendedAction == CombatAction.Idle && Progress >= progress) {
                // With no other intent, the block leads straight into readying a counter-attack
                // from the stance set in StartBlock.
                AttackReadyHandler.StartReadying();
            }else if (Progress >= 1 && !CheckForActions()) {
                // End of Block
                IdleHandler.SetIdle();
            }
        }

        public void StartBlock(int angle, float quality) {
            // The hit angle is mirrored before lookup: a hit at 90 selects the attack and block
            // for 270.
            var action = CombatHelper.GetMoveByAngle<MainCombatAttackStance>(WeaponSystem.Attacks, (360 - angle));
            var parry = CombatHelper.GetMoveByAngle<MainCombatBlock>(WeaponSystem.Blocks, (360 - angle));

            // Quality of 10 or more counts as good: the impact plays at 0.9 speed instead of 0.5,
            // so the agent recovers sooner.
            good_block = quality >= 10;
            if (!good_block) {
                Agent.PlayAction(1, parry.Impact, AgentActionNetworkMode.Always, 0.5f);
                Combat.SetBlockState(MainAgentCombat.BlockState.Bad);
            }
            else {
                Agent.PlayAction(1, parry.Impact, AgentActionNetworkMode.Always, 0.9f);
                Combat.SetBlockState(MainAgentCombat.BlockState.Good);
            }
            
            Action = CombatAction.Block;

            // Balance drain shrinks as quality rises: quality 10 drains 0.2, quality 4 drains 0.8.
            Stamina.DrainBalance(((12f - quality) * 0.1f), 0.0f, true);
            Stamina.DrainStaminaCheck(0.01f, true, true);
            SetCollisions(true, false);
            // The mirrored attack becomes the stance, so a counter-attack readied after the block
            // uses it.
            Stance = action;
            NextStance = null;
        }

    }
}
