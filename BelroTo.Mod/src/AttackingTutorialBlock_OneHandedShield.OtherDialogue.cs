/*
 * Runs the first attack step of the sword-and-shield tutorial. It plays two dialogue lines, then
 * takes the stream's first target dummy and subscribes to dummy-hit events. Each hit the local
 * player lands on that dummy advances the objective toward the five set here. On completion the
 * dummy is broken and the handler is removed.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Game;
using BelroTo.Sdk;

namespace BelroTo.Mod
{
  public class AttackingTutorialBlock_OneHandedShield : TutorialBlock
  {
    public Entity TargetDummy;

    public AttackingTutorialBlock_OneHandedShield()
    {
      Name = "Attacking";
      AddDialoguePhase("Try swinging a few times to feel your weapon better.", 5);
      AddDialoguePhase("You will have to consider directions of your hits later, but don't overthink it for now.", 5);
      Description = "Press and release " + GetKeyBindingName(MappedInputKey.Primary_Action) + " to attack.";
      Objective = "Hit the target dummy 5 times.";
      ObjectiveCompleteCount = 5;
    }

    public override void ObjectiveStarted()
    {
      TargetDummy = _currentStream.TargetDummies[0].Entity;
      Game.LogicCombat.CombatEvents.AgentHitTargetDummy += AgentHitDummy;
      base.ObjectiveStarted();
    }

    public override void ObjectiveCompleted()
    {
      _currentStream.BreakTargetDummy(TargetDummy);
      // Removing the handler stops later hits from advancing this block after it has finished.
      Game.LogicCombat.CombatEvents.AgentHitTargetDummy -= AgentHitDummy;
      base.ObjectiveCompleted();
    }

    void AgentHitDummy(Agent agent, Entity target_dummy)
    {
      // Both the attacker and the dummy must match, so hits by anyone else, or on another dummy,
      // do not count.
      if(agent == Network.Network.MyPlayer.Agent && target_dummy == TargetDummy)
      {
        ProgressObjective(1);
      }
    }
  }
}
