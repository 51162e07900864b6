/*
 * Marks a prop as non-interactable; its MapDto throws NotImplementedException.
 */
using BelroTo.Common;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props
{
    internal class EpicNonInteractableProp : EpicProp
    {
        public override PropLogicType Type => PropLogicType.NonInteractable;

        public override AbstractPropDto MapDto()
        {
            throw new System.NotImplementedException();
        }
    }
}
