/*
 * Teaches sprinting to the stream's second target dummy. A dialogue hook turns the camera to that
 * dummy. When the objective starts, a waypoint indicator is added. Each status check moves the
 * indicator and advances the objective once the local player is within 2 units of the dummy. The
 * indicator is hidden on completion.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;

namespace BelroTo.Mod
{
  public class SprintingTutorialBlock_OneHandedShield : TutorialBlock
  {
    public Entity TargetDummy;
    Gui1.Controls.Hud.LocationIndicator _targetDummyIndicator;
    /// <summary>
    /// The camera turns at dialogue phase 1, the line that tells the player to sprint to the other
    /// dummy.
    /// </summary>
    const int TARGET_DUMMY_LOOK_PHASE = 1;

    public SprintingTutorialBlock_OneHandedShield()
    {
      Name = "Sprinting";
      AddDialoguePhase("You're doing alright so far, recruit.", 5);
      AddDialoguePhase("Now hold your equipment tight and sprint to the other dummy.", 5);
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
      // This reads the dummy through the tutorial controller's current stream rather than
      // _currentStream, and sets the field even if the look phase did not run.
      TargetDummy = Tutorial.TutorialClientController.CurrentStream.TargetDummies[1].Entity;

      _targetDummyIndicator = new Gui1.Controls.Hud.LocationIndicator();
      _targetDummyIndicator.Type = Gui1.Controls.Hud.LocationIndicator.IndicatorType.WayPoint;
      Game.NewGui.Add(_targetDummyIndicator);

      base.ObjectiveStarted();
    }

    public override void CheckObjectiveStatus(float time)
    {
      ControlHelper.UpdateControlPos(_targetDummyIndicator, TargetDummy.Position.Translation, new Vector3(0, 0, 2));

      // Only distance is tested (squared length below 4, so closer than 2 units), so arriving at
      // any speed counts.
      if ((Network.Network.MyPlayer.Agent.Position.Translation - TargetDummy.Position.Translation).LengthSqr() < 4)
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
