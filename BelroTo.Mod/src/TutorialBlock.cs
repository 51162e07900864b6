/*
 * Base class for one tutorial lesson. Subclasses set the dialogue lines and objective texts in
 * their constructors. TutorialStream pulls the lines one at a time until DialogueComplete, then
 * calls ObjectiveStarted and listens to OnObjectiveProgressed, and later calls ObjectiveCompleted.
 * Between those two calls, CheckObjectiveStatus is registered for every battle frame, which is
 * where subclasses put per-frame checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using BelroTo.Mod.Systems.MainMenu;
using static BelroTo.Mod.BelroTo;

namespace BelroTo.Mod
{
    public class TutorialBlock
    {
        /// <summary>
        /// Looked up through the client controller on each access rather than stored.
        /// </summary>
        protected TutorialStream _currentStream { get { return Tutorial.TutorialClientController.CurrentStream; } }

        protected List<DialoguePhase> Dialogue = new List<DialoguePhase>();
        protected int dialogue_phase;

        public string Name;
        public string Description;
        public string Objective;
        public int ObjectiveCompleteCount;

        public event EventHandler<int> OnObjectiveProgressed;

        protected virtual void StartBlock()
        {
            dialogue_phase = 0;
        }

        public virtual void ObjectiveStarted()
        {
            // true here pairs with false in ObjectiveCompleted, so overrides must call the base in
            // both to keep the per-frame check balanced.
            BattleEvent.BattleFrameStarted(CheckObjectiveStatus, true);
        }

        public virtual void ObjectiveCompleted()
        {
            BattleEvent.BattleFrameStarted(CheckObjectiveStatus, false);
        }

        public virtual void CheckObjectiveStatus(float time)
        {

        }

        public bool DialogueComplete()
        {
            return (dialogue_phase >= Dialogue.Count);
        }

        public virtual DialoguePhase GetNextDialoguePhase()
        {
            // StartBlock runs only on the first fetch. Fetching past the last line indexes beyond
            // Dialogue and throws, so callers check DialogueComplete first.
            if (dialogue_phase == 0)
            {
                StartBlock();
            }

            DialoguePhase next = Dialogue[dialogue_phase];
            dialogue_phase++;

            return next;
        }

        protected void AddDialoguePhase(String line, float time, String sound_ref="")
        {
            DialoguePhase phase = new DialoguePhase();
            phase.Line = line;
            phase.Time = time;
            phase.SoundReference = sound_ref;
            Dialogue.Add(phase);
        }

        protected void ProgressObjective(int increment = 1)
        {
            // Raised without a null check, so it works only while a listener is attached, which
            // TutorialStream does between ObjectiveStarted and ObjectiveCompleted.
            OnObjectiveProgressed(this, increment);
        }

        public String GetKeyBindingName(MappedInputKey key)
        {
            return KeyBindingsScreen.GetKeyCodeString(key);
        }
    }

    public class DialoguePhase
    {
        public String Line;
        public String SoundReference;
        public float Time;
    }
}
