/*
 * Ties a grid prop object to the container that holds its items and resources, and maps both lists
 * into a ContainerPropDto. Each constructor points Container.Prop back at this prop, which the
 * container's server-side transfer posts read for the prop id.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props
{
    internal class EpicContainerProp : EpicProp
    {
        public EpicContainerProp(PropGridCellObject propObject)
        {
            PropObject = propObject;
            // Looting-container prop types get an EpicLootingContainer; every other type gets a
            // plain EpicInternalContainer.
            Container = propObject.PropType == PropType.LootingContainer
                ? new EpicLootingContainer()
                : new EpicInternalContainer();
            Container.Prop = this;
        }
        
        /// <summary>
        /// Uses the given container as it is, whatever the prop type.
        /// </summary>
        public EpicContainerProp(PropGridCellObject propObject, EpicInternalContainer container)
        {
            PropObject = propObject;
            Container = container;
            Container.Prop = this;
        }

        public EpicContainerProp(PropGridCellObject propObject, List<EpicItem> items, List<EpicResource> resources)
        {
            PropObject = propObject;
            Container = propObject.PropType == PropType.LootingContainer
                ? new EpicLootingContainer(items, resources)
                : new EpicInternalContainer(items, resources);
            Container.Prop = this; 
        }

        /// <summary>
        /// Has a public setter; assigning a container through it does not set that container's
        /// Prop.
        /// </summary>
        public EpicInternalContainer Container { get; set; }
        public override PropLogicType Type => PropLogicType.Container;

        public override AbstractPropDto MapDto()
        {
            return new ContainerPropDto
            {
                ContainedItems = Container.Items.Select(item => ItemMapper.Map(item)).ToList(),
                ContainedResources = Container.Resources.Select(resource => ResourceMapper.Map(resource)).ToList()
            };
        }
    }
}
