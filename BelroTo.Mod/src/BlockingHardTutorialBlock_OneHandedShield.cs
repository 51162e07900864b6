/*
 * A tutorial step in which the bot fights and the local player must block five of its attacks with
 * a weapon. ObjectiveStarted sets the bot to fighting and subscribes to the combat event for
 * blocked attacks. Each block made by the player then advances the objective. ObjectiveCompleted
 * idles the bot, unsubscribes and returns the player's combat to an idle action.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class BlockingHardTutorialBlock_OneHandedShield : TutorialBlock
    {
        public BlockingHardTutorialBlock_OneHandedShield()
        {
            Name = "Weapon Blocking";
            AddDialoguePhase("That was easy enough, wasn't it?", 5f);
            AddDialoguePhase("He won't hold his stances now. Try and predict his moves yourself.", 5f);
            Description = "Hold " + GetKeyBindingName(MappedInputKey.Primary_Action) + " and drag to choose block direction.";
            // The number 5 is written into the text by hand and is kept equal to
            // ObjectiveCompleteCount below.
            Objective = "Block the recruit's attacks " + 5 + " more times.";
            ObjectiveCompleteCount = 5;
        }

        public override void ObjectiveStarted()
        {
            BelroTo.Tutorial.SetBotState(ETutorialBotState.Fighting);
            BelroTo.Game.LogicCombat.CombatEvents.AgentBlockedAgent += AgentBlocked;
            
            base.ObjectiveStarted();
        }

        public override void ObjectiveCompleted()
        {
            BelroTo.Tutorial.SetBotState(ETutorialBotState.Idle);
            // Unsubscribing here stops blocks made during later steps from still advancing this
            // finished objective.
            BelroTo.Game.LogicCombat.CombatEvents.AgentBlockedAgent -= AgentBlocked;

            Network.MyPlayer.Agent.Get<HumanAgentData>().Combat.SpecificCombat.SetIdleAction(0, true);
            
            base.ObjectiveCompleted();
        }

        private void AgentBlocked(Agent blocker, Agent attacker)
        {
            // Only blocks made by the local player count, so blocks the bot makes against the
            // player are ignored.
            if (blocker == Network.MyPlayer.Agent)
                ProgressObjective();
        }
    }
}
