/*
 * Plays a sequence of animation steps for each character. Each step can spawn a prop item and
 * places the character relative to a prop position. It then plays an action on one fixed channel.
 * The constructor hooks Update to the battle frame event, and Update drives the process handler.
 * The handler's CheckFinish advances to the next step once the step's time is used up and restarts
 * the current action whenever it completes. Because CheckFinish never reports completion, the last
 * step loops until StopAnimation cancels it, restores the character's items and removes the
 * process.
 */
using System;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;
using BelroTo.Sdk.Internals;
using FrameEventHandler = BelroTo.Sdk.Internals.FrameEventHandler;

namespace BelroTo.Mod
{
    class AnimationController
    {
        public class ActionProcessesHandler : ProcessesHandler<AnimationProcess>
        {
            public ActionProcessesHandler(float updatesInterval, Action<AnimationProcess> finishProcessAction, Action<AnimationProcess> stopProcessAction) : base(updatesInterval, finishProcessAction, stopProcessAction)
            {
            }

            /// <summary>
            /// Each call adds UpdateInterval (0.2) to the step's elapsed time; a step with Duration
            /// 1 advances on about the fifth call.
            /// </summary>
            protected override bool CheckFinish(AnimationProcess process)
            {
                process.CurrentAnimationDuration += UpdateInterval;
                var oldAnimation = process.CurrentAnimation;
                // The last step is never advanced past, because the index must be below Count − 1.
                if (process.CurrentAnimationDuration >= process.AnimationList[oldAnimation].Duration && oldAnimation < process.AnimationList.Count - 1)
                {
                    process.CurrentAnimation++;
                    SwitchToNextAnimation(process, process.CurrentAnimation);
                }
                // Runs on every call, after any step switch, and restarts the current step's
                // action only once it has finished, so the final step repeats.
                PlayAnimationAgain(process.Character, process.AnimationList[process.CurrentAnimation].Animation);
                // Always false, so the handler never finishes a process here; processes end
                // through StopAnimation calling StopForAgent.
                return false;
            }
        }

        private const float UpdateInterval = .2f;
        private const int AnimationChannel = 1;

        private readonly ProcessesHandler<AnimationProcess> _processes = new ActionProcessesHandler(UpdateInterval, FinishAnimation, StopAnimation);

        public AnimationController()
        {
            BattleEvent.BattleFrameStarted(new FrameEventHandler(Update), true);
        }

        /// <summary>
        /// Cancels the action, removes the prop of the current step and respawns the items the
        /// character had in use before removing the process.
        /// </summary>
        public void StopAnimation(EpicCharacter character)
        {
            // Processes are matched by engine agent Id, and the first match is used.
            var process = _processes.Processes.FirstOrDefault(arg => arg.Character.EngineAgent.Id == character.EngineAgent.Id);

            if (process != null)
            {
                process.Character.EngineAgent.CancelAction(AnimationChannel);

                // Only the current step's prop is held, since earlier props are removed on each
                // switch.
                if (process.AnimationList[process.CurrentAnimation].ItemToUse != null)
                    process.Character.RemoveItemFromCharacter(new EpicItem { Type = process.AnimationList[process.CurrentAnimation].ItemToUse });

                // Iterates a copy of the values, so the loop does not depend on UsedItems staying
                // unchanged while items are spawned.
                foreach (var item in process.Character.UsedItems.Values.ToList())
                {
                    process.Character.SpawnItemOnCharacter(item);
                }
            }

            // Called even when no process matched.
            _processes.StopForAgent(character);
        }

        /// <summary>
        /// Handed to the handler as its stop callback; it does nothing.
        /// </summary>
        private static void StopAnimation(AnimationProcess process)
        {
        }

        private static void FinishAnimation(AnimationProcess process)
        {
        }

        public void StartAnimation(AnimationProcess process)
        {
            _processes.Add(process);
            // Step 0 starts right away, without waiting for the first update tick.
            SwitchToNextAnimation(process, 0);
        }

        private void Update(float time)
        {
            _processes.Update(time);
        }

        private static void SwitchToNextAnimation(AnimationProcess process, int idx)
        {
            // Resets the elapsed time that CheckFinish compares with the new step's Duration.
            process.CurrentAnimationDuration = 0;
            var character = process.Character;

            // The previous step's prop is removed before the new one spawns, so a character holds
            // at most one step prop at a time.
            if (idx != 0 && process.AnimationList[idx - 1].ItemToUse != null)
                character.RemoveItemFromCharacter(new EpicItem { Type = process.AnimationList[idx - 1].ItemToUse});

            if (process.AnimationList[idx].ItemToUse != null)
                character.SpawnItemOnCharacter(new EpicItem { Type = process.AnimationList[idx].ItemToUse, CurrentQuality = 1 });

            var transform = process.AnimationList[idx].PropOffset;
            // The step's PropOffset is applied relative to PropPosition, and the result is turned
            // to face PropPosition's translation before it becomes the character's position.
            var newTransform = process.PropPosition.Parent(transform);
            newTransform = newTransform.LookAt(process.PropPosition.Translation);
            character.Position = newTransform;
            character.EngineAgent.PlayAction(AnimationChannel, process.AnimationList[idx].Animation, AgentActionNetworkMode.Client);
        }

        private static void PlayAnimationAgain(EpicCharacter character, AgentAction animation)
        {
            var progress = character.EngineAgent.GetActionProgress(AnimationChannel);

            // A progress below 1 means the action is still running, so it is left alone; a
            // finished action is cancelled and replayed.
            if (progress < 1.0f)
                return;

            character.EngineAgent.CancelAction(AnimationChannel);
            character.EngineAgent.PlayAction(AnimationChannel, animation, AgentActionNetworkMode.Client);
        }
    }
}
