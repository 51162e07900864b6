/*
 * Plays the last three dialogue lines of the ranged tutorial. It sets no Description or Objective
 * and sets ObjectiveCompleteCount to -1 rather than a positive count.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Logic.Combat;
using BelroTo.Sdk;

namespace BelroTo.Mod
{
  public class CompleteTutorialBlock_Ranged : TutorialBlock
  {
    public CompleteTutorialBlock_Ranged()
    {
      Name = "Tutorial Complete";
      AddDialoguePhase("Your training is complete now, so good luck on the battlefield.", 5);
      AddDialoguePhase("Melee training is very useful though, even for archers and crossbowmen.", 5);
      AddDialoguePhase("I strongly advise you to finish it if you haven't done so yet.", 5);
      ObjectiveCompleteCount = -1;
    }
  }
}
