/*
 * A tutorial step in which the local player holds up a shield and must block five of the bot's
 * melee attacks. ObjectiveStarted sets the bot to fighting and subscribes to the event for
 * shield-blocked attacks. Each block made by the player advances the objective. ObjectiveCompleted
 * idles the bot, removes the handler and returns the player's combat to an idle action.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class ShieldBlockingTutorialBlock_OneHandedShield : TutorialBlock
    {
        public ShieldBlockingTutorialBlock_OneHandedShield()
        {
            Name = "Shield Blocking";

            AddDialoguePhase("Alright, looks like we can continue!", 5f);
            AddDialoguePhase("Blocking with your shield is also sometimes a viable tactic.", 5f);
            AddDialoguePhase("You should be careful though, hits can stun you!", 5f);
            AddDialoguePhase("Hold it up and block some of the attacks.", 5f);
            Description = "Hold " + GetKeyBindingName(MappedInputKey.Secondary_Action) + " and drag to block with your shield.";
            // The count of 5 in this text is kept equal to ObjectiveCompleteCount by hand.
            Objective = "Block the recruit's attacks " + 5 + " more times.";

            ObjectiveCompleteCount = 5;
        }

        public override void ObjectiveStarted()
        {
            BelroTo.Tutorial.SetBotState(ETutorialBotState.Fighting);
            BelroTo.Game.LogicCombat.CombatEvents.AgentShieldBlockedAgent += AgentBlocked;

            base.ObjectiveStarted();
        }

        public override void ObjectiveCompleted()
        {
            BelroTo.Tutorial.SetBotState(ETutorialBotState.Idle);
            // Removing the handler keeps shield blocks made in later steps from counting toward
            // this finished objective.
            BelroTo.Game.LogicCombat.CombatEvents.AgentShieldBlockedAgent -= AgentBlocked;

            Network.MyPlayer.Agent.Get<HumanAgentData>().Combat.SpecificCombat.SetIdleAction(0, true);

            base.ObjectiveCompleted();
        }

        private void AgentBlocked(Agent blocker, Agent attacker)
        {
            // The attacker is not checked; any shield block made by the local player counts.
            if (blocker == Network.MyPlayer.Agent)
                ProgressObjective();
        }
    }
}
