/*
 * A practice duel. The bot's weapon is switched during the dialogue. When the objective starts,
 * the bot begins fighting and is made mortal, and the objective advances when the bot's agent
 * dies. No ObjectiveCompleteCount is set in this class, so whatever TutorialBlock starts with
 * applies.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class DuelingTutorialBlock_OneHandedShield : TutorialBlock
    {
        private const int SWITCH_WEAPON_PHASE = 1;

        public DuelingTutorialBlock_OneHandedShield()
        {
            Name = "Dueling";

            AddDialoguePhase("That's pretty much everything you need to know to be a soldier!", 5f);
            AddDialoguePhase("Some practice won't hurt though.", 5f);
            AddDialoguePhase("Win a fight, and you're free to go.", 5f);
            Description = "Block and Attack to defeat the recruit!";
            Objective = "Defeat the recruit in a duel.";
        }

        public override DialoguePhase GetNextDialoguePhase()
        {
            // The check runs before base.GetNextDialoguePhase, so it sees the phase counter as it
            // stands when this request arrives.
            if (dialogue_phase == SWITCH_WEAPON_PHASE)
                BelroTo.Tutorial.SwitchBotsWeapon();
            return base.GetNextDialoguePhase();
        }

        public override void ObjectiveStarted()
        {
            BelroTo.Tutorial.SetBotState(ETutorialBotState.Fighting);
            BelroTo.Tutorial.SetBotMortal(300);

            BelroTo.Tutorial.OpponentBot.Agent.Died += AgentKilledBot;

            base.ObjectiveStarted();
        }

        /// <summary>
        /// Any death of the bot's agent counts, whatever caused it; the parameter is not read.
        /// </summary>
        private void AgentKilledBot(Agent blocker)
        {
            ProgressObjective();
        }
    }
}
