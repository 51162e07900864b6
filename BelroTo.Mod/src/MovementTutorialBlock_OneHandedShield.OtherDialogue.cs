/*
 * Teaches walking to a target dummy. A dialogue hook turns the camera toward the stream's first
 * dummy. When the objective starts, a waypoint indicator is added to the GUI. Each status check
 * moves the indicator over the dummy and advances the objective once the local player is within 2
 * units of it. The indicator is hidden on completion.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;
using BelroTo.Mod.Gui1.Controls.Hud;

namespace BelroTo.Mod
{
  public class MovementTutorialBlock_OneHandedShield : TutorialBlock
  {
    public Entity TargetDummy;
    /// <summary>
    /// The indicator is created in ObjectiveStarted, so CheckObjectiveStatus and ObjectiveCompleted
    /// expect ObjectiveStarted to have run first.
    /// </summary>
    Gui1.Controls.Hud.LocationIndicator _targetDummyIndicator;

    const int TARGET_DUMMY_LOOK_PHASE = 2;

    public MovementTutorialBlock_OneHandedShield()
    {
      Name = "Movement";

      AddDialoguePhase("It's a sword and shield training, recruit!", 5);
      AddDialoguePhase("Listen carefully and you might learn how to survive on a battlefield.", 5);
      AddDialoguePhase("You have to go to the dummy now to get started.", 5);
      AddDialoguePhase("Don't drop your shield when jumping over the fence.", 5);

      var move_keys =  GetKeyBindingName(MappedInputKey.Move_Forward)+
                      GetKeyBindingName(MappedInputKey.Move_Left)+
                      GetKeyBindingName(MappedInputKey.Move_Back)+
                      GetKeyBindingName(MappedInputKey.Move_Right);

      Description = "Use "+move_keys+ " to move. Move the Mouse to turn and use "+GetKeyBindingName(MappedInputKey.Jump)+" to jump.";
      Objective = "Navigate to the Target Dummy";
    }

    public override DialoguePhase GetNextDialoguePhase()
    {
      // At the look phase TargetDummy is assigned before the objective has begun, so the camera
      // can turn toward the dummy during the dialogue.
      if (dialogue_phase == TARGET_DUMMY_LOOK_PHASE)
      {
        TargetDummy = _currentStream.TargetDummies[0].Entity;
        _currentStream.StartLookAt(TargetDummy.Position.Translation);
      }

      return base.GetNextDialoguePhase();
    }

    public override void ObjectiveStarted()
    {
      // The dummy is assigned again here so the field is set even if the look phase never ran.
      TargetDummy = _currentStream.TargetDummies[0].Entity;

      _targetDummyIndicator = new Gui1.Controls.Hud.LocationIndicator();
      _targetDummyIndicator.Type = Gui1.Controls.Hud.LocationIndicator.IndicatorType.WayPoint;
      Game.NewGui.Add(_targetDummyIndicator);

      base.ObjectiveStarted();
    }

    public override void CheckObjectiveStatus(float time)
    {
      // The marker is moved on each check so it follows the dummy's position, offset by (0, 0, 2).
      ControlHelper.UpdateControlPos(_targetDummyIndicator, TargetDummy.Position.Translation, new Vector3(0, 0, 2));

      // The squared length is compared with 4, giving a 2-unit radius without a square root. At a
      // distance of 1.5, 2.25 < 4 counts. At exactly 2, the value 4 does not count.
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
