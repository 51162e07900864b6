/*
 * Runs the sprint lesson of the two-handed tutorial. Two dialogue lines are shown, and the camera
 * turns to the second-nearest dummy before the second one. The player must then reach that dummy,
 * guided by a waypoint indicator that is moved over it on every frame and hidden when the
 * objective completes.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using BelroTo.Mod.Gui1.Controls.Hud;

namespace BelroTo.Mod
{
    public class SprintTutorialBlock_TwoHanded : TutorialBlock
    {
        /// <summary>
        /// Assigned only in GetNextDialoguePhase. The stream starts the objective only after every
        /// line has been fetched, so this is set before CheckObjectiveStatus reads it.
        /// </summary>
        public Entity TargetDummy = null;
        private LocationIndicator _targetDummyIndicator;

        /// <summary>
        /// Index 1 is the second and last of the two lines.
        /// </summary>
        private const int TARGET_DUMMY_LOOK_PHASE = 1;

        public SprintTutorialBlock_TwoHanded() : base()
        {
            Name = "Sprinting";
            AddDialoguePhase("Good.", 5);
            AddDialoguePhase("Run towards the next dummy, recruit. And be fast!", 5);

            Description = "Hold " + GetKeyBindingName(MappedInputKey.Sprint) + " to sprint.";
            Objective = "Sprint to the target dummy.";
        }

        public override DialoguePhase GetNextDialoguePhase()
        {
            if (dialogue_phase == TARGET_DUMMY_LOOK_PHASE)
            {
                TargetDummy = _currentStream.TargetDummies[1].Entity;
                _currentStream.StartLookAt(TargetDummy.Position.Translation);
            }

            return base.GetNextDialoguePhase();
        }

        public override void ObjectiveStarted()
        {
            _targetDummyIndicator = new LocationIndicator();
            _targetDummyIndicator.Type = LocationIndicator.IndicatorType.WayPoint;
            BelroTo.Game.NewGui.Add(_targetDummyIndicator);
            base.ObjectiveStarted();
        }

        public override void CheckObjectiveStatus(float time)
        {
            ControlHelper.UpdateControlPos(_targetDummyIndicator, TargetDummy.Position.Translation, new Vector3(0, 0, 2));
            // Within 2 units of the dummy, since a squared distance under 4 is required; it counts
            // on each frame the player is in range.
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
