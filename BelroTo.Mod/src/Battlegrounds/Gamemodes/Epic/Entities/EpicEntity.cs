/*
 * EpicEntity is the base for objects that hold an inventory of items and resources, kept in one
 * EpicInventoryContents that is created lazily. Every mutating method and the Contents getter
 * create that store on first use. The read-only sequences never create it and yield an empty
 * sequence while it is still null. Subclasses supply only a display name through GetName, and may
 * override RemoveItem.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities
{
    internal abstract class EpicEntity
    {
        public void AddContent(IInventoryElement element)
        {
            // Same lazy-create step as every mutator below, so an entity that never held anything
            // costs no inventory object until something is added.
            _contents = _contents ?? new EpicInventoryContents();
            _contents.Add(element);
        }

        public void AddItem(EpicItem item)
        {
            _contents = _contents ?? new EpicInventoryContents();
            _contents.AddItem(item);
        }

        /// <summary>
        /// Virtual, unlike the other mutators, so a subclass can react to removals. It still
        /// creates the store first, even though it is then empty.
        /// </summary>
        public virtual void RemoveItem(EpicItem item)
        {
            _contents = _contents ?? new EpicInventoryContents();
            _contents.RemoveItem(item);
        }

        public void AddResource(EpicResource resource)
        {
            _contents = _contents ?? new EpicInventoryContents();
            _contents.AddResources(resource);
        }

        /// <summary>
        /// Passes through the store's own success flag, so callers can tell whether the removal
        /// went through.
        /// </summary>
        public bool RemoveResource(EpicResource resource)
        {
            _contents = _contents ?? new EpicInventoryContents();
            return _contents.RemoveResources(resource);
        }

        public void SetItems(List<EpicItem> items)
        {
            _contents = _contents ?? new EpicInventoryContents();
            _contents.SetItems(items);
        }

        public void SetResources(List<EpicResource> resources)
        {
            _contents = _contents ?? new EpicInventoryContents();
            _contents.SetResources(resources);
        }
        
        public abstract string GetName();

        private EpicInventoryContents _contents;
        /// <summary>
        /// The setter can store null. The next getter call, or any mutator, then replaces it with a
        /// fresh empty store.
        /// </summary>
        public EpicInventoryContents Contents { get => _contents ?? (_contents = new EpicInventoryContents()); set => _contents = value; }
        /// <summary>
        /// These projections use null-propagation rather than the Contents getter, so reading an
        /// empty entity allocates nothing.
        /// </summary>
        public IEnumerable<IInventoryElement> ContainedElements => _contents?.Contents ?? Enumerable.Empty<IInventoryElement>();
        public IEnumerable<EpicItem> ContainedItems => _contents?.ContainedItems ?? Enumerable.Empty<EpicItem>();
        public IEnumerable<EpicResource> ContainedResources => _contents?.ContainedResources ?? Enumerable.Empty<EpicResource>();
        /// <summary>
        /// The Nested variants forward to the store's nested enumerations. The flat ones above
        /// forward to its top-level ones.
        /// </summary>
        public IEnumerable<IInventoryElement> ContentsNested => _contents?.ContentsNested ?? Enumerable.Empty<IInventoryElement>();
        public IEnumerable<EpicItem> ContainedItemsNested => _contents?.ContainedItemsNested ?? Enumerable.Empty<EpicItem>();
        public IEnumerable<EpicResource> ContainedResourcesNested => _contents?.ContainedResourcesNested ?? Enumerable.Empty<EpicResource>();
    }
}
