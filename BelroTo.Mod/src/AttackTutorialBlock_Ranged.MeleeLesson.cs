/*
 * Runs a melee practice step. When the objective starts it takes the stream's first target dummy
 * and listens for dummy hits. Each hit the local player lands on that dummy advances the
 * objective. On completion it breaks the dummy and stops listening.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Game;
using BelroTo.Sdk;

namespace BelroTo.Mod
{
  public class AttackTutorialBlock_Ranged : TutorialBlock
  {
    public Entity TargetDummy;

    public AttackTutorialBlock_Ranged()
    {
      Name = "Melee Attacking";
      Description = "Press and release " + GetKeyBindingName(MappedInputKey.Primary_Action) + " to attack.";
      Objective = "Hit the target dummy 5 times.";
      ObjectiveCompleteCount = 5;
    }

    public override void ObjectiveStarted()
    {
      // The dummy is looked up each time the objective starts, so the field is set before the hit
      // handler can compare against it.
      TargetDummy = _currentStream.TargetDummies[0].Entity;
      Game.LogicCombat.CombatEvents.AgentHitTargetDummy += AgentHitDummy;
      base.ObjectiveStarted();
    }

    public override void ObjectiveCompleted()
    {
      _currentStream.BreakTargetDummy(TargetDummy);
      Game.LogicCombat.CombatEvents.AgentHitTargetDummy -= AgentHitDummy;
      base.ObjectiveCompleted();
    }

    void AgentHitDummy(Agent agent, Entity target_dummy)
    {
      // Hits from other agents, or on any other dummy, are ignored.
      if(agent == Network.Network.MyPlayer.Agent && target_dummy == TargetDummy)
      {
        ProgressObjective(1);
      }
    }
  }
}
