/*
 * Sends the ranged trainee running to the stream's first target dummy. A dialogue hook turns the
 * camera toward it at phase 3. When the objective starts, a waypoint indicator is added to the
 * GUI. Each status check keeps the indicator over the dummy and advances the objective once the
 * local player is within 2 units. Completion hides the indicator.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;
using static BelroTo.Mod.BelroTo;
using Network = BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
  public class SprintingTutorialBlock_Ranged : TutorialBlock
  {
    public Entity TargetDummy;
    Gui1.Controls.Hud.LocationIndicator _targetDummyIndicator;
    /// <summary>
    /// At phase 3 the camera turns to the dummy, before the base call moves to the next line.
    /// </summary>
    const int TARGET_DUMMY_LOOK_PHASE = 3;

    public SprintingTutorialBlock_Ranged()
    {
      Name = "Sprinting";
      AddDialoguePhase("He would be dead if arrows weren't blunt.", 5);
      AddDialoguePhase("Good thing to remember is that sometimes enemies get too close.", 5);
      AddDialoguePhase("You always carry a small melee weapon for those situation, so it would be good to try it out", 5);
      AddDialoguePhase("Unsheath it and hit the dummy over there a few times.", 5);
      AddDialoguePhase("Get running, recruit!", 5);
      Description = "Hold " + GetKeyBindingName(MappedInputKey.Sprint) + " to sprint.";
      Objective = "Sprint to the target dummy.";
    }

    public override DialoguePhase GetNextDialoguePhase()
    {
      if (dialogue_phase == TARGET_DUMMY_LOOK_PHASE)
      {
        TargetDummy = _currentStream.TargetDummies[0].Entity;
        _currentStream.StartLookAt(TargetDummy.Position.Translation);
      }

      return base.GetNextDialoguePhase();
    }

    public override void ObjectiveStarted()
    {
      // The dummy is looked up again through the tutorial controller's current stream, so the
      // field is set whether or not the look phase ran.
      TargetDummy = Tutorial.TutorialClientController.CurrentStream.TargetDummies[0].Entity;

      _targetDummyIndicator = new Gui1.Controls.Hud.LocationIndicator();
      _targetDummyIndicator.Type = Gui1.Controls.Hud.LocationIndicator.IndicatorType.WayPoint;
      BelroTo.Game.NewGui.Add(_targetDummyIndicator);

      base.ObjectiveStarted();
    }

    public override void CheckObjectiveStatus(float time)
    {
      ControlHelper.UpdateControlPos(_targetDummyIndicator, TargetDummy.Position.Translation, new Vector3(0, 0, 2));

      // The distance is compared squared against 4. For example, standing 1.9 units away gives
      // 3.61 and counts, while 2.1 units gives 4.41 and does not.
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
