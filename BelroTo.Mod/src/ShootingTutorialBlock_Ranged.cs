/*
 * Teaches releasing an arrow at the stream's first ranged target. When the objective starts, the
 * block picks that target, subscribes to shot events and adds a waypoint indicator. Each status
 * check repositions the indicator above the target, and a shot by the local player on it advances
 * the objective. Completion hides the indicator and removes the handler.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;
using Network = BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
  public class ShootingTutorialBlock_Ranged : TutorialBlock
  {
    /// <summary>
    /// Unlike the harder shooting block, there is no dialogue hook here, so the target is first
    /// assigned in ObjectiveStarted.
    /// </summary>
    public Entity RangedTarget;
    Gui1.Controls.Hud.LocationIndicator _targetDummyIndicator;

    public ShootingTutorialBlock_Ranged()
    {
      Name = "Shooting Basics";

      AddDialoguePhase("You're almost done here.", 5);
      AddDialoguePhase("Keep in mind that you can't hold your bow drawn forever, as you will quickly get tired.", 5);
      AddDialoguePhase("Now all that's left is to release your arrow.", 5);
      AddDialoguePhase("Hit the closest target.", 5);
      Description = "Use "+ GetKeyBindingName(MappedInputKey.Secondary_Action)+" to draw your bow and "+GetKeyBindingName(MappedInputKey.Primary_Action)+" to shoot it.";
      Objective = "Shoot the Target";
    }

    public override void ObjectiveStarted()
    {
      // Index 0 is the first ranged target, the one the dialogue calls the closest.
      RangedTarget = _currentStream.RangedTargets[0].Entity;

      BelroTo.Game.LogicCombat.CombatEvents.AgentShotEntity += AgentShotDummy;

      _targetDummyIndicator = new Gui1.Controls.Hud.LocationIndicator();
      _targetDummyIndicator.Type = Gui1.Controls.Hud.LocationIndicator.IndicatorType.WayPoint;
      BelroTo.Game.NewGui.Add(_targetDummyIndicator);

      base.ObjectiveStarted();
    }

    public override void CheckObjectiveStatus(float time)
    {
      // The indicator is offset by (0, 0, 2) from the target's translation on every check.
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
      // Shots by other agents, or on other entities, do not advance the objective.
      if(agent == Network.Network.MyPlayer.Agent && target_dummy == RangedTarget)
      {
        ProgressObjective(1);
      }
    }
  }
}
