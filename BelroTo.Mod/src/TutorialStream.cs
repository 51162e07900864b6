/*
 * Drives one tutorial run. It holds the lesson blocks that subclasses add in play order, and the
 * world props sorted by distance from the player spawn. It also has helpers to swap a dummy
 * between its intact and broken models and to turn the player toward a point. NextEvent is called
 * repeatedly: it shows each dialogue line of the current block, then starts the block's objective
 * and relays progress to the client. On completion it moves to the next block, and once the list
 * runs out, OnTutorialComplete quits or resets the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;

using BelroTo.Mod.Gui1;
using BelroTo.Mod.Gui1.Controls;
using BelroTo.Mod.Gui1.Controls.Hud;
using static BelroTo.Mod.BelroTo;

namespace BelroTo.Mod
{
    public class TutorialStream
    {
        protected TutorialClientController _client;

        protected TutorialBlock _currentBlock;
        protected int _currentBlockIndex;

        public Blueprint fixed_dummy = AssetsHelper.Blueprint("/mod/props/target_dummy/target_dummy");
        public Blueprint broken_dummy = AssetsHelper.Blueprint("/mod/props/target_dummy/targetdummy_broken01");

        public List<Prop> TargetDummies = new List<Prop>();
        public List<Prop> RangedTargets = new List<Prop>();
        public List<Prop> CheckPoints = new List<Prop>();

        protected List<TutorialBlock> _blocks = new List<TutorialBlock>();

        public TutorialStream()
        {
            _client = Tutorial.TutorialClientController;
            Vector3 spawn = Tutorial.GetPlayerSpawnPosition();
            // Sorted by squared distance from the spawn, so index 0 is the nearest; blocks depend
            // on these indices. Dummies and targets are matched by exact name, check points by
            // substring.
            TargetDummies = World.Props.Where(e => e.Name() == "target_dummy").OrderBy(e => (e.Position.Translation - spawn).LengthSqr()).ToList();
            RangedTargets = World.Props.Where(e => e.Name() == "ranged_target").OrderBy(e => (e.Position.Translation - spawn).LengthSqr()).ToList();
            CheckPoints = World.Props.Where(e => e.Name().Contains("tutorial_check_point")).OrderBy(e => (e.Position.Translation - spawn).LengthSqr()).ToList();
        }

        #region Dummy Functions
        /// <summary>
        /// Replaces every model instance with those of the broken blueprint, each at its blueprint
        /// transform, then commits the update; FixDummy does the same with the intact blueprint.
        /// </summary>
        public void BreakTargetDummy(Entity dummy)
        {
            dummy.ClearModelInstances();
            Blueprint broken_dummy = this.broken_dummy;
            for (int i = 0; i < broken_dummy.ModelCount; i++)
            {
                dummy.AddModelInstance(broken_dummy.GetModel(i), broken_dummy.GetModelTransform(i));
            }
            dummy.EndUpdate(Sdk.Internals.EntityUpdateFlags.Transform);
        }
        public void FixDummy(Entity dummy)
        {
            dummy.ClearModelInstances();
            Blueprint fixed_dummy = this.fixed_dummy;
            for (int i = 0; i < fixed_dummy.ModelCount; i++)
            {
                dummy.AddModelInstance(fixed_dummy.GetModel(i), fixed_dummy.GetModelTransform(i));
            }
            dummy.EndUpdate(Sdk.Internals.EntityUpdateFlags.Transform);
        }
        #endregion

        #region Tutorial Stream Logic
        public virtual void OnTutorialComplete()
        {
            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_stage_two"].GetSound());
            if (Tutorial.FirstTutorial)
            {
                // On the first tutorial, Exit quits after the timed delay. Otherwise every dummy
                // is restored to its intact model and the client state is reset.
                BattleEvent.TimedEvent(Exit, 5, true);
            }
            else
            {
                for (int i=0; i < TargetDummies.Count; i++)
                {
                    FixDummy(TargetDummies[i].Entity);
                }
                Tutorial.TutorialClientController.ResetTutorialState();
            }
        }

        private void Exit(float time)
        {
            // Calls TimedEvent with false, mirroring the registration, before quitting. IngameMenu
            // must be a BattlegroundsMenu here, or the cast throws.
            BattleEvent.TimedEvent(Exit, 5, false);
            ((BattlegroundsMenu)BelroTo.Game.IngameMenu).QuitGame();
        }

        public virtual void NextEvent(bool objective_complete=false)
        {
            // With no block yet, this is the first call: the opening sound plays and block 0
            // becomes current.
            if (_currentBlock == null)
            {
                if (objective_complete)
                {
                    Sdk.Internals.Game.Message("Tutorial is complete before it's started?", GuiColor.Red.Value);
                }

                SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_stage_one"].GetSound());
                MoveToNextBlock();
            }
            if (objective_complete)
            {
                // lastBlock must be read before MoveToNextBlock advances the index. With 3 blocks,
                // finishing the third leaves the index at 3, so lastBlock is true, MoveToNextBlock
                // runs OnTutorialComplete, and the method returns.
                _currentBlock.ObjectiveCompleted();
                _currentBlock.OnObjectiveProgressed -= OnObjectiveIncremented;
                bool lastBlock = _currentBlockIndex >= _blocks.Count;
                MoveToNextBlock();
                if (lastBlock)
                {
                    return;
                }
            }
            // When MoveToNextBlock has just finished the last block, _currentBlock is still that
            // last block, so that case returns above.
            if (_currentBlock.DialogueComplete())
            {
                // A negative ObjectiveCompleteCount marks a dialogue-only block. The stream moves
                // on without showing anything until the next NextEvent call, or completes the
                // tutorial if this block was the last.
                if (_currentBlock.ObjectiveCompleteCount < 0)
                {
                    MoveToNextBlock();
                    return;
                }
                _currentBlock.ObjectiveStarted();
                _currentBlock.OnObjectiveProgressed += OnObjectiveIncremented;
                _client.ShowObjective(_currentBlock.Name, _currentBlock.Description, _currentBlock.Objective, _currentBlock.ObjectiveCompleteCount, 0);
            }
            else
            {
                DialoguePhase phase = _currentBlock.GetNextDialoguePhase();
                // An empty SoundReference, the AddDialoguePhase default, means no sound; any other
                // value must name a sound rule.
                if (phase.SoundReference != "")
                {
                    SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict[phase.SoundReference].GetSound());
                }
                _client.ShowDialogue(_currentBlock.Name, phase.Line, phase.Time);
            }
        }

        private void OnObjectiveIncremented(object from, int increment)
        {
            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_tut_act_compl"].GetSound());

            _client.IncrementHintCounter(increment);
        }

        private void MoveToNextBlock()
        {
            // Advances in insertion order. Past the end, the completion logic runs, all tutorial
            // UI is hidden and a message is shown; the index itself is not reset here.
            if (_currentBlockIndex < _blocks.Count)
            {
                _currentBlock = _blocks[_currentBlockIndex];
                _currentBlockIndex++;
            }
            else
            {
                OnTutorialComplete();
                _client.HideAllUI();
                Sdk.Internals.Game.Message("TUTORIAL COMPLETE!", uint.MaxValue);
            }
        }
        #endregion

        #region Camera Helpers
        private const float LOOK_AT_TIME = 0.5f;
        private float _timeIntoView;
        private Vector3 _lookTarget;
        private Transform _originalTransform;

        /// <summary>
        /// Saves the agent's current transform as the blend start and locks input. Removing the
        /// handler before adding it keeps a single registration, so a second call restarts the turn
        /// instead of doubling it.
        /// </summary>
        public void StartLookAt(Vector3 target)
        {
            _timeIntoView = 0;
            _lookTarget = target;
            _originalTransform = Network.MyPlayer.Agent.Position;

            InputHandler.InputLocked = true;

            Camera.CustomCamera -= ProcessLookAtCamera;
            Camera.CustomCamera += ProcessLookAtCamera;
        }

        /// <summary>
        /// Only unregisters the handler; unlike StopLookAt, it leaves InputHandler.InputLocked
        /// unchanged.
        /// </summary>
        public void CancelLookAt()
        {
            Camera.CustomCamera -= ProcessLookAtCamera;
        }

        private void StopLookAt()
        {
            InputHandler.InputLocked = false;
            Camera.CustomCamera -= ProcessLookAtCamera;
        }

        /// <summary>
        /// Blends the agent from the saved transform toward one facing the target, weighted by
        /// elapsed time over LOOK_AT_TIME, then returns the viewer camera. After 0.25 of
        /// accumulated frame time, the weight is 0.5.
        /// </summary>
        private Transform? ProcessLookAtCamera(Transform originalCamera, float frameTime)
        {
            _timeIntoView += frameTime;

            // adjust avatar's orientation
            Transform agent_updated_transform = Network.MyPlayer.Agent.Position.LookAt(_lookTarget, Vector3.Up);

            Transform updated_transform = TransformHelper.MergeTransform(_originalTransform, agent_updated_transform, _timeIntoView / LOOK_AT_TIME);
            Network.MyPlayer.Agent.Position = updated_transform;

            // get camera
            Transform customCamera = BelroTo.Game.LogicCamera.UpdateCameraOnViewer(frameTime);

            // The last frame can push the weight past 1, for example 0.52 / 0.5 = 1.04. Afterwards
            // the camera transform function is cleared, input is unlocked and the hook is removed.
            if (_timeIntoView >= LOOK_AT_TIME)
            {
                Camera.CameraTransformFunc = null;
                StopLookAt();
            }

            return customCamera;
        }
        #endregion
    }
}
