/*
 * Holds the items and resources of one container and exposes them either directly or recursively
 * through items that hold contents of their own. Both backing lists stay null while empty. Adds
 * create a list on demand, and removals and setters drop it again once it holds nothing. Resources
 * of the same type and quality merge into one stack by quantity. Items stay separate, and an item
 * already present is not added twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
    class EpicInventoryContents //Поместье/рюкзак/и т.д.
    {
        /// <summary>
        /// Items come before resources, and both are read through their getters, so null backing
        /// lists contribute nothing.
        /// </summary>
        public IEnumerable<IInventoryElement> Contents => ContainedItems.Concat<IInventoryElement>(ContainedResources);
        /// <summary>
        /// Direct items and resources come first, followed by everything inside each direct item,
        /// gathered through that item's own ContentsNested.
        /// </summary>
        public IEnumerable<IInventoryElement> ContentsNested => Contents.Concat(ContainedItems.SelectMany(item => item.ContentsNested));

        public void Add(IInventoryElement element)
        {
            // Resources take the merging path and items the duplicate-checking path; any other
            // IInventoryElement throws ArgumentException.
            switch (element)
            {
                case EpicResource resource:
                    AddResources(resource);
                    return;
                case EpicItem item:
                    AddItem(item);
                    return;
                default:
                    throw new ArgumentException("Wrong element type: " + element.GetType());
            }
        }

        public List<EpicResource> ContainedResources
        {
            // With no resources held, the getter returns a new empty list on each read, so
            // anything added to that list is not kept by this object.
            get => _resources ?? new List<EpicResource>();
            set
            {
                // A null or empty assignment sets the backing field to null, keeping the
                // null-when-empty rule.
                if (value is { Count: > 0 })
                    _resources = value;
                else
                    _resources = null;
            }
        }

        List<EpicItem> _items;
        List<EpicResource> _resources;

        internal void AddItem(EpicItem ia)
        {
            if (_items == null)
            {
                _items = new List<EpicItem>();
            }

            // An item that Contains already finds in the list is not added a second time.
            if (!_items.Contains(ia))
            {
                _items.Add(ia);
            }
        }

        internal void RemoveItem(EpicItem item)
        {
            if (_items == null) return;
            _items.Remove(item);
            if (_items.Count == 0) _items = null;
        }

        internal void AddResources(EpicResource resourcesToAdd)
        {
            if (_resources == null)
            {
                _resources = new List<EpicResource>();
            }
            // Stacks merge by SameTypeAndQuality. Adding 5 to a matching stack of 3 leaves one
            // stack of 8, and the passed object is not stored.
            var targetResource = _resources.FirstOrDefault(resource => resource.SameTypeAndQuality(resourcesToAdd));
            if (targetResource != null)
            {
                targetResource.Quantity += resourcesToAdd.Quantity;
                return;
            }
            // With no matching stack, the passed object itself is stored, so later merges change
            // its Quantity.
            _resources.Add(resourcesToAdd);
        }

        internal bool RemoveResources(EpicResource resourcesToRemove)
        {
            if (_resources == null) return false;

            // A single matching stack must hold at least the requested quantity; amounts are never
            // taken from several stacks. On failure nothing changes and false is returned.
            var targetResource = _resources.FirstOrDefault(resource => resource.SameTypeAndQuality(resourcesToRemove) && resource.Quantity >= resourcesToRemove.Quantity);
            if (targetResource == null)
                return false;

            targetResource.Quantity -= resourcesToRemove.Quantity;
            // Removing 3 from a stack of 3 drops the stack, while removing 3 from a stack of 5
            // leaves 2.
            if (targetResource.Quantity == 0)
                _resources.Remove(targetResource);
            if (_resources.Count == 0)
                _resources = null;
            return true;

        }

        public virtual IEnumerable<EpicItem> ContainedItems => _items ?? Enumerable.Empty<EpicItem>();

        /// <summary>
        /// Yields each direct item, then recursively everything inside it, before moving on to the
        /// next item (depth-first).
        /// </summary>
        public virtual IEnumerable<EpicItem> ContainedItemsNested
        {
            get
            {
                if (_items == null)
                    yield break;
                foreach (var item in _items)
                {
                    yield return item;
                    foreach (var nestedItem in item.ContainedItemsNested)
                        yield return nestedItem;
                }
            }
        }

        /// <summary>
        /// Direct resources come first, then each direct item's nested resources in item order.
        /// </summary>
        public IEnumerable<EpicResource> ContainedResourcesNested
        {
            get
            {
                if (_resources is not null)
                    foreach (var resource in ContainedResources)
                        yield return resource;
                if (_items is not null)
                {
                    foreach (var item in ContainedItems)
                    {
                        foreach (var resource in item.ContainedResourcesNested)
                            yield return resource;
                    }
                }
            }
        }

        /// <summary>
        /// The given list is stored without copying, and an empty list is stored as null.
        /// </summary>
        public void SetItems(List<EpicItem> items)
        {
            _items = items.Count == 0 ? null : items;
        }

        public void SetResources(List<EpicResource> resources)
        {
            _resources = resources.Count == 0 ? null : resources;
        }
    }
}
