/*
 * Runs the melee attack lesson of the two-handed tutorial: after three dialogue lines, the player
 * must land five hits on the dummy nearest the spawn. ObjectiveStarted caches that dummy and
 * subscribes to the hit event. Each qualifying hit adds one, and ObjectiveCompleted breaks the
 * cached dummy and unsubscribes.
 */
using System.Linq;

using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using BelroTo.Mod.Battlegrounds.Logic.Combat;

namespace BelroTo.Mod
{
    public class AttackTutorialBlock_TwoHanded : TutorialBlock
    {
        public Entity TargetDummy = null;

        public AttackTutorialBlock_TwoHanded() : base()
        {
            Name = "Attacking";
            AddDialoguePhase("There are many directions for you to hit from.", 5);
            AddDialoguePhase("A good warrior chains his attacks, and makes sure his opponent can't block them, but let's start from the basics.", 5);
            AddDialoguePhase("Swing your sword and hit the dummy a couple of times.", 5);
            Description = "Press and release " + GetKeyBindingName(MappedInputKey.Primary_Action) + " to attack.";
            Objective = "Hit the target dummy 5 times.";
            ObjectiveCompleteCount = 5;
        }

        public override void ObjectiveStarted()
        {
            // Index 0 is the dummy nearest the player spawn; caching it lets ObjectiveCompleted
            // break exactly the dummy that was being counted.
            TargetDummy = _currentStream.TargetDummies[0].Entity;
            BelroTo.Game.LogicCombat.CombatEvents.AgentHitTargetDummy += AgentHitDummy;
            base.ObjectiveStarted();
        }

        public override void ObjectiveCompleted()
        {
            _currentStream.BreakTargetDummy(TargetDummy);
            BelroTo.Game.LogicCombat.CombatEvents.AgentHitTargetDummy -= AgentHitDummy;
            base.ObjectiveCompleted();
        }

        private void AgentHitDummy(Agent agent, Entity target_dummy)
        {
            // A hit counts only when both the agent and the dummy match, so five hits means five
            // separate events from the local player on this dummy.
            if (agent == Network.MyPlayer.Agent && target_dummy == TargetDummy)
            {
                ProgressObjective(1);
            }
        }
    }
}
