/*
 * Looting container that holds only resources: items can neither be added nor removed. Because it
 * derives from EpicLootingContainer, taking its last resource removes its prop.
 */
using System.Collections.Generic;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers
{
    internal class EpicResourceContainer : EpicLootingContainer
    {
        public EpicResourceContainer() { }

        /// <summary>
        /// Resources are set directly on InventoryContent after the base parameterless constructor
        /// has run.
        /// </summary>
        public EpicResourceContainer(List<EpicResource> resources)
        {
            InventoryContent.SetResources(resources);
        }

        public override bool CanAddResource(EpicCharacter character, EpicResource resource)
        {
            return base.CanAddResource(character, resource);
        }

        public override bool CanAddItem(EpicCharacter character, EpicItem item)
        {
            return false;
        }

        public override bool CanRemoveResource(EpicCharacter character, EpicResource resource)
        {
            return base.CanRemoveResource(character, resource);
        }

        public override bool CanRemoveItem(EpicCharacter character, EpicItem item)
        {
            return false;
        }
    }
}
