/*
 * Runs the sprint lesson of the one-handed-and-shield tutorial. Three dialogue lines are shown,
 * and the camera turns to the second-nearest dummy before the middle line. The player must then
 * reach that dummy. A waypoint indicator is added when the objective starts, kept over the dummy
 * by the per-frame check, and hidden on completion.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using BelroTo.Mod.Gui1.Controls.Hud;

namespace BelroTo.Mod
{
    public class SprintingTutorialBlock_OneHandedShield : TutorialBlock
    {
        public Entity TargetDummy = null;
        private LocationIndicator _targetDummyIndicator;

        /// <summary>
        /// With three lines, the turn fires on the second fetch, so the last line is shown while
        /// the player already faces the dummy.
        /// </summary>
        private const int TARGET_DUMMY_LOOK_PHASE = 1;

        public SprintingTutorialBlock_OneHandedShield() : base()
        {
            Name = "Sprinting";
            AddDialoguePhase("Good.", 5);
            AddDialoguePhase("Run as if you are being chased, recruit!", 5);
            AddDialoguePhase("Sprint towards the next dummy!", 5);

            Description = "Hold "+ GetKeyBindingName(MappedInputKey.Sprint) + " to sprint.";
            Objective = "Sprint towards the target dummy.";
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
            // Index 1, the dummy second nearest the spawn: the same one the camera turned to.
            TargetDummy = _currentStream.TargetDummies[1].Entity;
            _targetDummyIndicator = new LocationIndicator();
            _targetDummyIndicator.Type = LocationIndicator.IndicatorType.WayPoint;
            BelroTo.Game.NewGui.Add(_targetDummyIndicator);
            base.ObjectiveStarted();
        }

        public override void CheckObjectiveStatus(float time)
        {
            ControlHelper.UpdateControlPos(_targetDummyIndicator, TargetDummy.Position.Translation, new Vector3(0, 0, 2));
            // Distance test on squared length: under 4 means within 2 units. It is repeated every
            // frame until ObjectiveCompleted unregisters the check.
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
