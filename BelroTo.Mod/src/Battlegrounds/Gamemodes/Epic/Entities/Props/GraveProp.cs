/*
 * A grave prop that only reports its logic type; MapDto throws NotImplementedException, so it must
 * not be mapped.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props
{
    internal class GraveProp : EpicProp
    {
        public override PropLogicType Type => PropLogicType.Grave;

        public override AbstractPropDto MapDto()
        {
            throw new System.NotImplementedException();
        }
    }
}
