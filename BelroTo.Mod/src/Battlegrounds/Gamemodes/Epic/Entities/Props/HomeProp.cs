/*
 * Container prop for homes. It reports the HomeProp logic type, maps its container's items and
 * resources into a HomePropDto, and moves a character inside by the prop's grid tile id.
 */
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props
{
    class HomeProp : EpicContainerProp
    {
        public HomeProp(PropGridCellObject propObject)
            : base(propObject)
        { }

        public HomeProp(PropGridCellObject propObject, System.Collections.Generic.List<EpicItem> items, System.Collections.Generic.List<EpicResource> resources)
            : base(propObject, items, resources)
        {}

        public override PropLogicType Type => PropLogicType.HomeProp;

        public override AbstractPropDto MapDto()
        {
            // The DTO carries only the contained items and resources, each converted by its
            // mapper.
            return new HomePropDto()
            {
                ContainedItems = Container.Items.Select(item => ItemMapper.Map(item)).ToList(),
                ContainedResources = Container.Resources.Select(resource => ResourceMapper.Map(resource)).ToList(),
            };
        }

        internal void EnterCharacter(EpicCharacter character)
        {
            // The character is bound to the prop through the grid tile id of its PropObject.
            character.SwitchToInsideProp(PropObjectMapper.GridTileId(PropObject));
        }

    }
}
