/*
 * Runs the attack lesson of the one-handed-and-shield tutorial. Three dialogue lines come first,
 * then the player must hit the dummy nearest the spawn five times. ObjectiveStarted caches that
 * dummy and hooks the combat hit event, each matching hit adds one through ProgressObjective, and
 * ObjectiveCompleted breaks the dummy and unhooks the handler.
 */
using System.Linq;

using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using BelroTo.Mod.Battlegrounds.Logic.Combat;

namespace BelroTo.Mod
{
    public class AttackingTutorialBlock_OneHandedShield : TutorialBlock
    {
        public Entity TargetDummy = null;

        public AttackingTutorialBlock_OneHandedShield() : base()
        {
            Name = "Attacking";
            AddDialoguePhase("There are many directions for you to hit from.", 5);
            AddDialoguePhase("A good warrior chains his attacks, and makes sure his opponent can't block them, but let's start from the basics.", 5);
            AddDialoguePhase("Swing your sword and hit the training dummy a couple of times.", 5);
            Description = "Swing your axe at the dummy. You start by pulling your axe back with "+ GetKeyBindingName(MappedInputKey.Primary_Action) + " and then release to attack.";
            Objective = "Hit the target dummy 5 times.";
            ObjectiveCompleteCount = 5;
        }

        public override void ObjectiveStarted()
        {
            // Index 0 of TargetDummies is the dummy nearest the player spawn.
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
            // The agent check comes first; hits by anyone but the local player are dropped before
            // the dummy is compared.
            if (agent == Network.MyPlayer.Agent)
            {
                if (target_dummy == TargetDummy)
                {
                    ProgressObjective(1);
                }
            }
        }
    }
}
