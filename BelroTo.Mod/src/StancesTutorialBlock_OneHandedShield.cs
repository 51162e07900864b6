/*
 * Requires hits from five distinct combat stances. When the objective starts, the block picks the
 * stream's second target dummy and subscribes to dummy-hit events. Each hit by the local player
 * records the current stance, and only a stance not seen before advances the objective. On
 * completion the dummy is broken and the handler removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;
using static BelroTo.Mod.BelroTo;
using Network = BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
  public class StancesTutorialBlock_OneHandedShield : TutorialBlock
  {
    public Entity TargetDummy;
    /// <summary>
    /// The list holds the stances already credited, so each stance advances the objective at most
    /// once.
    /// </summary>
    List<MainCombatStance> _stances = new List<MainCombatStance>();

    public StancesTutorialBlock_OneHandedShield()
    {
      Name = "Stances";
      AddDialoguePhase("You should always think of a way to get around your opponent's block.", 5);
      AddDialoguePhase("If you swing from the same direction, he will predict your hit and easily counter it.", 5);
      AddDialoguePhase("That's why you have to change stances before attacking.", 5);
      AddDialoguePhase("Do it now. Hit the dummy from five different stances.", 5);
      var attack_key = GetKeyBindingName(MappedInputKey.Primary_Action);
      Description = "Press "+attack_key+" and drag to choose attack direction then release "+attack_key+" to attack.";
      Objective = "Hit the target dummy from 5 different stances.";
      ObjectiveCompleteCount = 5;
    }

    public override void ObjectiveStarted()
    {
      // The dummy is assigned here and used when breaking it on completion. The hit handler does
      // not compare against it.
      TargetDummy = Tutorial.TutorialClientController.CurrentStream.TargetDummies[1].Entity;
      BelroTo.Game.LogicCombat.CombatEvents.AgentHitTargetDummy += AgentHitDummy;
      
      base.ObjectiveStarted();
    }

    public override void ObjectiveCompleted()
    {
      _currentStream.BreakTargetDummy(TargetDummy);
      BelroTo.Game.LogicCombat.CombatEvents.AgentHitTargetDummy -= AgentHitDummy;
      base.ObjectiveCompleted();
    }

    void AgentHitDummy(Agent agent, Entity target_dummy)
    {
      // The dummy argument is not checked, so a hit on any dummy counts as long as the stance is
      // new.
      if(agent == Network.Network.MyPlayer.Agent)
      {
        // The cast throws InvalidCastException if the player's SpecificCombat is not a
        // MainAgentCombat.
        var combat_control = (MainAgentCombat)agent.Get<HumanAgentData>().Combat.SpecificCombat;
        var stance = combat_control.Stance;
        // Hits in stances A, A, B give progress 2, because the repeated A is skipped.
        if (!_stances.Contains(stance))
        {
          _stances.Add(stance);
          ProgressObjective(1);
        }
      }
    }
  }
}
