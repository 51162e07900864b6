/*
 * Runs the axe-throw lesson of the ranged tutorial. After three dialogue lines, ObjectiveStarted
 * subscribes to the combat event for dummy hits, and one hit by the local player's agent on the
 * second-nearest dummy meets the goal of one. ObjectiveCompleted then swaps that dummy to its
 * broken model and unsubscribes.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using BelroTo.Mod.Battlegrounds.Logic.Combat;

namespace BelroTo.Mod
{
    public class AttackTutorialBlock_Ranged : TutorialBlock
    {
        public AttackTutorialBlock_Ranged() : base()
        {
            Name = "Attacking";
            AddDialoguePhase("Your axe is just as effective.", 5);
            AddDialoguePhase("But of course, there is no reason to just have one.", 5);
            AddDialoguePhase("Throw your axe now.", 5);

            Description = "Throw your axe at the dummy using " + GetKeyBindingName(MappedInputKey.Secondary_Action) + ". The more distance your throw has the faster it will travel.";
            Objective = "Throw your axe at the target dummy.";
            ObjectiveCompleteCount = 1;
        }

        public override void ObjectiveStarted()
        {
            BelroTo.Game.LogicCombat.CombatEvents.AgentHitTargetDummy += ProjectileHitDummy;
            base.ObjectiveStarted();
        }

        public override void ObjectiveCompleted()
        {
            // Breaks the same dummy that ProjectileHitDummy counts, read again from the stream
            // rather than cached.
            _currentStream.BreakTargetDummy(_currentStream.TargetDummies[1].Entity);
            BelroTo.Game.LogicCombat.CombatEvents.AgentHitTargetDummy -= ProjectileHitDummy;
            base.ObjectiveCompleted();
        }

        private void ProjectileHitDummy(Agent agent, Entity target_dummy)
        {
            // TargetDummies is sorted by distance from the player spawn, so index 1 is the
            // second-nearest dummy. Hits by other agents or on other dummies are ignored.
            if (_currentStream.TargetDummies[1].Entity == target_dummy && agent == Network.MyPlayer.Agent)
            {
                ProgressObjective(1);
            }
        }
    }
}
