/*
 * Counts a nock by the local player's agent toward the objective, and listens to the combat event
 * only while the objective runs.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;

namespace BelroTo.Mod
{
  /// <summary>
  /// Lesson block that completes once the local player's agent nocks an arrow
  /// (CombatEvents.AgentNockedArrow); DrawingTutorialBlock_Ranged follows it.
  /// </summary>
  public class NockingTutorialBlock_Ranged : TutorialBlock
  {
    public NockingTutorialBlock_Ranged()
    {
      Name = "Nocking";

      AddDialoguePhase("Before you can shoot, you have to nock an arrow.", 5);

      // The prompt names whatever key is bound to Primary_Action at the time the block is
      // constructed.
      Description = "Use "+GetKeyBindingName(MappedInputKey.Primary_Action)+ " to nock an arrow.";
      Objective = "Nock an Arrow";
    }

    public override void ObjectiveStarted()
    {
      // This subscription is paired with the removal in ObjectiveCompleted, so later nocks no
      // longer reach this block.
      BelroTo.Game.LogicCombat.CombatEvents.AgentNockedArrow += AgentNockedArrow;
      base.ObjectiveStarted();
    }

    public override void ObjectiveCompleted()
    {
      BelroTo.Game.LogicCombat.CombatEvents.AgentNockedArrow -= AgentNockedArrow;
      base.ObjectiveCompleted();
    }

    void AgentNockedArrow(Agent agent)
    {
      // Nocks by any other agent are ignored.
      if(agent==Network.MyPlayer.Agent)
      {
        ProgressObjective(1);
      }
    }

  }
}
