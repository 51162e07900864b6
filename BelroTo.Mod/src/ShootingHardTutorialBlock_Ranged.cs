/*
 * Teaches long-range shooting at the stream's second ranged target. The dialogue hook turns the
 * camera to that target. When the objective starts, the block subscribes to shot events and adds a
 * waypoint indicator. Each status check keeps the indicator on the target, and three shots by the
 * local player on it complete the count. On completion the indicator is hidden and the handler
 * removed.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;
using Network = BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
  public class ShootingHardTutorialBlock_Ranged : TutorialBlock
  {
    public Entity RangedTarget;
    Gui1.Controls.Hud.LocationIndicator _targetDummyIndicator;

    /// <summary>
    /// The camera turns to the target at dialogue phase 2, before the base call advances the phase.
    /// </summary>
    const int TARGET_DUMMY_LOOK_PHASE = 2;

    public ShootingHardTutorialBlock_Ranged()
    {
      Name = "Shooting";

      AddDialoguePhase("I bet you'll be able to split arrows in half in no time with such talent.", 5);
      AddDialoguePhase("Enemies usually don't stand at such close distance though.", 5);
      AddDialoguePhase("Try hitting the second target. Let's say three times.", 5);
      Description = "Use " + GetKeyBindingName(MappedInputKey.Secondary_Action) + " to draw your bow and " + GetKeyBindingName(MappedInputKey.Primary_Action) + " to shoot it.";
      Objective = "Shoot the Second Target 3 times";
      ObjectiveCompleteCount = 3;
    }

    public override DialoguePhase GetNextDialoguePhase()
    {
      if (dialogue_phase == TARGET_DUMMY_LOOK_PHASE)
      {
        // Index 1 selects the second ranged target, the one the objective text names; the stream
        // must hold at least two targets.
        RangedTarget = _currentStream.RangedTargets[1].Entity;
        _currentStream.StartLookAt(RangedTarget.Position.Translation);
      }

      return base.GetNextDialoguePhase();
    }

    public override void ObjectiveStarted()
    {
      // The target is assigned again here so the handler and the indicator both have it even if
      // the look phase did not run.
      RangedTarget = _currentStream.RangedTargets[1].Entity;

      BelroTo.Game.LogicCombat.CombatEvents.AgentShotEntity += AgentShotDummy;

      _targetDummyIndicator = new Gui1.Controls.Hud.LocationIndicator();
      _targetDummyIndicator.Type = Gui1.Controls.Hud.LocationIndicator.IndicatorType.WayPoint;
      BelroTo.Game.NewGui.Add(_targetDummyIndicator);

      base.ObjectiveStarted();
    }

    public override void CheckObjectiveStatus(float time)
    {
      // No distance or hit test happens here; progress comes only from the shot event handler.
      ControlHelper.UpdateControlPos(_targetDummyIndicator, RangedTarget.Position.Translation, new Vector3(0, 0, 2));

      base.CheckObjectiveStatus(time);
    }

    public override void ObjectiveCompleted()
    {
      _targetDummyIndicator.Visible = false;
      BelroTo.Game.LogicCombat.CombatEvents.AgentShotEntity -= AgentShotDummy;
      base.ObjectiveCompleted();
    }

    void AgentShotDummy(Agent agent, Entity target_dummy)
    {
      // Only shots by the local player on this exact target count; hits on the first target are
      // ignored.
      if (agent == Network.Network.MyPlayer.Agent && target_dummy == RangedTarget)
      {
        ProgressObjective(1);
      }
    }
  }
}
