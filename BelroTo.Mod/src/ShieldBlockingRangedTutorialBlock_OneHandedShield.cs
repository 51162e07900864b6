/*
 * A tutorial step in which the bot shoots arrows and the local player must stop three of them with
 * a shield. At the weapon-switch phase of the dialogue, the bot is spawned if there is none, or
 * else its weapon is switched. The bot is then forced to ranged and sent back to its spawn
 * position. ObjectiveStarted makes the bot fight on Hard and listens for arrows blocked by a
 * shield. ObjectiveCompleted idles the bot, sets it back to Very_Easy, unsubscribes and resets the
 * player's combat action.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class ShieldBlockingRangedTutorialBlock_OneHandedShield : TutorialBlock
    {
        private const int SWITCH_WEAPON_PHASE = 2;

        public ShieldBlockingRangedTutorialBlock_OneHandedShield()
        {
            Name = "Shield Blocking Ranged";

            AddDialoguePhase("Ok, that's good enough.", 5f);
            AddDialoguePhase("Blocking arrows is what your shield does best.", 5f);
            AddDialoguePhase("Try it now, as the recruit is shooting.", 5f);

            Description = "Hold " + GetKeyBindingName(MappedInputKey.Secondary_Action) + " and drag to block with your shield.";
            Objective = "Block the recruit's shots.";

            ObjectiveCompleteCount = 3;
        }

        public override DialoguePhase GetNextDialoguePhase()
        {
            if (dialogue_phase == SWITCH_WEAPON_PHASE)
            {
                // The lines after this branch dereference OpponentBot, so they rely on
                // SpawnDuelBot having set it.
                if (BelroTo.Tutorial.OpponentBot == null)
                    BelroTo.Tutorial.SpawnDuelBot(true);
                else
                    BelroTo.Tutorial.SwitchBotsWeapon();

                BelroTo.Tutorial.OpponentBot.ForcedToRanged = true;

                BelroTo.Tutorial.SetBotState(ETutorialBotState.Moving);
                // The Moving state with the spawn position as target walks the bot back there
                // before it starts shooting.
                BelroTo.Tutorial.OpponentBot.TargetLocation = BelroTo.Tutorial.GetBotSpawnPosition();
            }

            return base.GetNextDialoguePhase();
        }

        public override void ObjectiveStarted()
        {
            BelroTo.Tutorial.SetBotState(ETutorialBotState.Fighting);
            // The difficulty is raised only for this objective and is lowered again in
            // ObjectiveCompleted.
            BelroTo.Tutorial.OpponentBot.SelectedDifficulty = Bot.Difficulty.Hard;

            BelroTo.Game.LogicCombat.CombatEvents.AgentShieldBlockedArrow += AgentBlocked;

            base.ObjectiveStarted();
        }

        public override void ObjectiveCompleted()
        {
            BelroTo.Tutorial.SetBotState(ETutorialBotState.Idle);
            BelroTo.Tutorial.OpponentBot.SelectedDifficulty = Bot.Difficulty.Very_Easy;

            BelroTo.Game.LogicCombat.CombatEvents.AgentShieldBlockedArrow -= AgentBlocked;

            // Returns the local player's combat to an idle action once the objective ends.
            Network.MyPlayer.Agent.Get<HumanAgentData>().Combat.SpecificCombat.SetIdleAction(0, true);

            base.ObjectiveCompleted();
        }

        private void AgentBlocked(Agent blocker)
        {
            // Only arrows stopped by the local player's shield count toward the objective.
            if (blocker == Network.MyPlayer.Agent)
                ProgressObjective();
        }
    }
}
