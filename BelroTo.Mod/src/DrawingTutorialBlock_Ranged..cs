/*
 * Teaches drawing a bow. Four dialogue lines play first. The objective then subscribes to bow-draw
 * events and advances once for each draw by the local player. It unsubscribes when the objective
 * completes.
 */
using BelroTo.Sdk.Internals;
using Network = BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;

namespace BelroTo.Mod
{
  public class DrawingTutorialBlock_Ranged : TutorialBlock
  {
    /// <summary>
    /// ObjectiveCompleteCount is not set here, so the base class default decides how many draws are
    /// needed.
    /// </summary>
    public DrawingTutorialBlock_Ranged()
    {
      Name = "Drawing";

      AddDialoguePhase("Perfect.", 5);
      AddDialoguePhase("Putting a bolt into your crossbow takes more time, but it's very similar.", 5);
      AddDialoguePhase("With an arrow nocked, you can quickly draw your bow and start aiming.", 5);
      AddDialoguePhase("Draw the bow and aim. It doesn't matter where yet.", 5);

      Description = "Use "+GetKeyBindingName(MappedInputKey.Secondary_Action)+ " to Draw your bow.";
      Objective = "Draw Your Bow";
    }

    public override void ObjectiveStarted()
    {
      BelroTo.Game.LogicCombat.CombatEvents.AgentDrawnBow += AgentDrawnBow;
      base.ObjectiveStarted();
    }

    public override void ObjectiveCompleted()
    {
      BelroTo.Game.LogicCombat.CombatEvents.AgentDrawnBow -= AgentDrawnBow;
      base.ObjectiveCompleted();
    }

    void AgentDrawnBow(Agent agent)
    {
      // Draws by any other agent are ignored.
      if(agent==Network.Network.MyPlayer.Agent)
      {
        ProgressObjective(1);
      }
    }

  }
}
