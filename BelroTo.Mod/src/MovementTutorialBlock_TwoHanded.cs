/*
 * Runs the opening movement lesson of the two-handed tutorial. Three lines introduce it, with a
 * camera turn toward the nearest dummy before the last line. The objective is to come within 2
 * units of that dummy. A waypoint indicator is added on start, repositioned over the dummy every
 * frame during the check, and hidden on completion.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using BelroTo.Mod.Gui1.Controls.Hud;

namespace BelroTo.Mod
{
    public class MovementTutorialBlock_TwoHanded : TutorialBlock
    {
        public Entity TargetDummy = null;
        private LocationIndicator _targetDummyIndicator;

        /// <summary>
        /// The base has not yet advanced when GetNextDialoguePhase runs, so 2 means the turn
        /// happens as the third and last line is fetched.
        /// </summary>
        private const int TARGET_DUMMY_LOOK_PHASE = 2;

        public MovementTutorialBlock_TwoHanded() : base()
        {
            Name = "Movement";
            AddDialoguePhase("It's time for your training, recruit!", 5);
            AddDialoguePhase("You will be training with a melee weapon, a two-handed one to be precise.", 5);
            AddDialoguePhase("Walk towards the dummy, but watch out for that fence.", 5);

            String move_bindings = GetKeyBindingName(MappedInputKey.Move_Forward) + GetKeyBindingName(MappedInputKey.Move_Left) + GetKeyBindingName(MappedInputKey.Move_Back) + GetKeyBindingName(MappedInputKey.Move_Right);
            Description = "Use " + move_bindings + " to move. Move the Mouse to turn and use " + GetKeyBindingName(MappedInputKey.Jump) + " to jump.";
            Objective = "Navigate to the target dummy.";
        }

        public override DialoguePhase GetNextDialoguePhase()
        {
            // Also sets TargetDummy early so the camera has a target, even though ObjectiveStarted
            // assigns it again.
            if (dialogue_phase == TARGET_DUMMY_LOOK_PHASE)
            {
                TargetDummy = _currentStream.TargetDummies[0].Entity;
                _currentStream.StartLookAt(TargetDummy.Position.Translation);
            }

            return base.GetNextDialoguePhase();
        }

        public override void ObjectiveStarted()
        {
            TargetDummy = _currentStream.TargetDummies[0].Entity;
            _targetDummyIndicator = new LocationIndicator();
            _targetDummyIndicator.Type = LocationIndicator.IndicatorType.WayPoint;
            BelroTo.Game.NewGui.Add(_targetDummyIndicator);
            base.ObjectiveStarted();
        }

        public override void CheckObjectiveStatus(float time)
        {
            // Keeps the indicator at the dummy's position plus the offset (0, 0, 2) every frame,
            // so it follows the dummy if it moves.
            ControlHelper.UpdateControlPos(_targetDummyIndicator, TargetDummy.Position.Translation, new Vector3(0, 0, 2));
            // Compares squared length against 4 to avoid a square root: 2 units or closer to the
            // dummy's origin. ProgressObjective fires each frame in range while the check is
            // registered.
            if ((Network.MyPlayer.Agent.Position.Translation - TargetDummy.Position.Translation).LengthSqr() < 4f)
            {
                ProgressObjective(1);
            }
            base.CheckObjectiveStatus(time);
        }

        public override void ObjectiveCompleted()
        {
            _targetDummyIndicator.Visible = false;
            base.ObjectiveCompleted();
        }
    }
}
