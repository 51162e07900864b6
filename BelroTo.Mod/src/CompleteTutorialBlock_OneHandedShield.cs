/*
 * A closing tutorial step that only plays two farewell lines. It sets ObjectiveCompleteCount to -1
 * and subscribes to no events.
 */
using BelroTo.Common;

namespace BelroTo.Mod
{
    public class CompleteTutorialBlock_OneHandedShield : TutorialBlock
    {
        public CompleteTutorialBlock_OneHandedShield()
        {
            Name = "Tutorial Complete";
            AddDialoguePhase("That was a fine battle, recruit!", 5f);
            AddDialoguePhase("Go and fight now, enemies are not going wait!", 5f);
            ObjectiveCompleteCount = -1;
        }
    }
}
