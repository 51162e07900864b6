/*
 * Holds resources for a construction prop. It starts with no items and refuses every item add or
 * remove, while resource adds and removes follow the base container rules.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers
{
    internal class EpicConstructionPropContainer : EpicInternalContainer
    {
        public EpicConstructionPropContainer(List<EpicResource> resources)
            : base(Enumerable.Empty<EpicItem>().ToList(), resources) { }

        public override bool CanAddResource(EpicCharacter character, EpicResource resource)
        {
            return base.CanAddResource(character, resource);
        }

        /// <summary>
        /// Items can never enter, so the empty item list passed to the base stays empty.
        /// </summary>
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
