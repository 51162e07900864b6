/*
 * Runs the first movement lesson of the one-handed-and-shield tutorial. Three dialogue lines are
 * shown, and the camera turns to the nearest dummy just before the third. Then the player must
 * walk up to that dummy. ObjectiveStarted adds a waypoint indicator, CheckObjectiveStatus runs
 * every frame to keep it over the dummy and test the distance, and ObjectiveCompleted hides it.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using BelroTo.Mod.Gui1.Controls.Hud;

namespace BelroTo.Mod
{
    public class MovementTutorialBlock_OneHandedShield : TutorialBlock
    {
        public Entity TargetDummy = null;
        private LocationIndicator _targetDummyIndicator;

        /// <summary>
        /// Zero-based index of the line before which the camera turns: with three lines, this fires
        /// on the third fetch.
        /// </summary>
        private const int TARGET_DUMMY_LOOK_PHASE = 2;

        public MovementTutorialBlock_OneHandedShield() : base()
        {
            Name = "Movement";
            AddDialoguePhase("It's time for your first lesson, recruit!", 5);
            AddDialoguePhase("This armoury is where you'll be training with a weapon and shield.", 5);
            AddDialoguePhase("Walk towards the target dummy, but watch out for that fence!", 5);

            String move_bindings = GetKeyBindingName(MappedInputKey.Move_Forward) + GetKeyBindingName(MappedInputKey.Move_Left) + GetKeyBindingName(MappedInputKey.Move_Back) + GetKeyBindingName(MappedInputKey.Move_Right);
            Description = "Use "+ move_bindings +" to move. Move the mouse to spin left and right and use " + GetKeyBindingName(MappedInputKey.Jump) + " to jump.";
            Objective = "Navigate to the target dummy.";
        }

        public override DialoguePhase GetNextDialoguePhase()
        {
            // Checked before the base increments the counter, so dialogue_phase is the index of
            // the line about to be returned.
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
            ControlHelper.UpdateControlPos(_targetDummyIndicator, TargetDummy.Position.Translation, new Vector3(0,0,2));
            // A squared distance under 4 means within 2 units; for example, 1.5 units away gives
            // 2.25, which counts. Progress is raised on every frame the player stays in range,
            // until ObjectiveCompleted stops the per-frame check.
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
