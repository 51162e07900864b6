/*
 * Holds a container prop's items and resources in an EpicInventoryContents and reports each single
 * change. The add and remove methods change the inventory first and then call a virtual On* hook.
 * RemoveItemById calls it only when an item matched, and RemoveResource only when the removal
 * succeeded. On the server a hook posts a transfer DTO naming the character, the item or resource
 * and Prop's object id to the master server; on a client it raises the containers controller's
 * contents-changed callback. Clear and SetContents replace the lists without any hook, and
 * SyncContents pushes the whole current lists to one character's client. The Can* checks are
 * separate: the change methods do not call them, so callers must check first.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers
{
    internal class EpicInternalContainer
    {
        public EpicInternalContainer()
        {
            InventoryContent = new EpicInventoryContents();
        }

        public EpicInternalContainer(EpicInventoryContents inventoryContent)
        {
            InventoryContent = inventoryContent;
        }

        /// <summary>
        /// Builds a fresh inventory and loads both lists through the same setters SetContents uses;
        /// no hook runs, so constructing never posts or raises anything.
        /// </summary>
        public EpicInternalContainer(List<EpicItem> items, List<EpicResource> resources)
        {
            InventoryContent = new EpicInventoryContents();
            InventoryContent.SetItems(items);
            InventoryContent.SetResources(resources);
        }

        /// <summary>
        /// Assigned once in a constructor and never replaced; Clear and SetContents change its
        /// lists, not the instance.
        /// </summary>
        public EpicInventoryContents InventoryContent { get; }

        /// <summary>
        /// Back-reference set by the owning EpicContainerProp; the server-side hooks read
        /// Prop.PropObject.Id, so it must be set before any add or remove runs on the server.
        /// </summary>
        public EpicProp Prop { get; set; }

        /// <summary>
        /// These three properties read through InventoryContent each time they are accessed, so
        /// they follow later changes to it.
        /// </summary>
        public IEnumerable<IInventoryElement> Contents => InventoryContent.Contents;

        public IEnumerable<EpicItem> Items => InventoryContent.ContainedItems;

        public IEnumerable<EpicResource> Resources => InventoryContent.ContainedResources;

        /// <summary>
        /// Empties both lists by handing new empty lists to the setters; no hook runs, so neither
        /// the master server nor a client handler is told.
        /// </summary>
        public void Clear()
        {
            InventoryContent.SetItems(new List<EpicItem>());
            InventoryContent.SetResources(new List<EpicResource>());
        }

        /// <summary>
        /// Mutates first and notifies second, so a client handler reading the container already
        /// sees the new item.
        /// </summary>
        public void AddItem(EpicCharacter character, EpicItem item)
        {
            InventoryContent.AddItem(item);
            OnItemAdded(character, item);
        }

        public void RemoveItem(EpicCharacter character, EpicItem item)
        {
            InventoryContent.RemoveItem(item);
            OnItemRemoved(character, item);
        }

        /// <summary>
        /// Takes the first contained item whose Id matches; when none matches, nothing changes and
        /// no hook runs.
        /// </summary>
        public void RemoveItemById(EpicCharacter character, int id)
        {
            var containedItem = InventoryContent.ContainedItems.FirstOrDefault(item => item.Id == id);
            if (containedItem != null)
            {
                InventoryContent.RemoveItem(containedItem);
                OnItemRemoved(character, containedItem);
            }
        }

        /// <summary>
        /// Sends both full lists, copied with ToList, to the client of the given character's engine
        /// player; this is separate from the per-change hooks.
        /// </summary>
        public void SyncContents(EpicCharacter character)
        {
            EpicNetworkContainers.SetContents.SendToClient(character.Player.EnginePlayer, Items.ToList(), Resources.ToList());
        }

        public void AddResource(EpicCharacter character, EpicResource resource)
        {
            InventoryContent.AddResources(resource);
            OnResourceAdded(character, resource);
        }

        /// <summary>
        /// Returns what InventoryContent.RemoveResources reports and notifies only on true, so a
        /// failed removal posts nothing.
        /// </summary>
        public bool RemoveResource(EpicCharacter character, EpicResource resource)
        {
            var result = InventoryContent.RemoveResources(resource);
            if (result)
            {
                OnResourceRemoved(character, resource);
            }

            return result;
        }

        /// <summary>
        /// Replaces both lists the same way the list-taking constructor does, with no hook and no
        /// sync.
        /// </summary>
        public void SetContents(List<EpicItem> items, List<EpicResource> resources)
        {
            InventoryContent.SetItems(items);
            InventoryContent.SetResources(resources);
        }

        /// <summary>
        /// On the server, posts a TransferResource DTO with ToContainer true and the resource
        /// mapped through ResourceMapper. On a client, it only invokes
        /// OnCurrentContainerContentsChanged, and only when a handler is assigned.
        /// </summary>
        protected virtual void OnResourceAdded(EpicCharacter character, EpicResource resource)
        {
            if (Network.IsServer)
            {
                var dto = new ContainerTransferResourceDto
                {
                    CharacterId = character.Id,
                    PropId = Prop.PropObject.Id,
                    Resource = ResourceMapper.Map(resource),
                    ToContainer = true
                };
                My.Gamemode.MasterServer.SerializeAndPost("api/Containers/TransferResource", dto, null, null);
            }
            else
            {
                if(EpicControllers.Containers.OnCurrentContainerContentsChanged != null)
                    EpicControllers.Containers.OnCurrentContainerContentsChanged();
            }
        }

        /// <summary>
        /// Same as OnResourceAdded, but with ToContainer false.
        /// </summary>
        protected virtual void OnResourceRemoved(EpicCharacter character, EpicResource resource)
        {
            if (Network.IsServer)
            {
                var dto = new ContainerTransferResourceDto
                {
                    CharacterId = character.Id,
                    PropId = Prop.PropObject.Id,
                    Resource = ResourceMapper.Map(resource),
                    ToContainer = false
                };
                My.Gamemode.MasterServer.SerializeAndPost("api/Containers/TransferResource", dto, null, null);
            }
            else
            {
                if (EpicControllers.Containers.OnCurrentContainerContentsChanged != null)
                    EpicControllers.Containers.OnCurrentContainerContentsChanged();
            }
        }

        /// <summary>
        /// Item hooks send only the item's Id, not the item, to the TransferItem endpoint;
        /// ToContainer true marks an addition.
        /// </summary>
        protected virtual void OnItemAdded(EpicCharacter character, EpicItem item)
        {
            if (Network.IsServer)
            {
                var dto = new ContainerTransferItemDto
                {
                    CharacterId = character.Id,
                    ItemId = item.Id,
                    PropId = Prop.PropObject.Id,
                    ToContainer = true
                };
                My.Gamemode.MasterServer.SerializeAndPost("api/Containers/TransferItem", dto, null, null);
            }
            else
            {
                if (EpicControllers.Containers.OnCurrentContainerContentsChanged != null)
                    EpicControllers.Containers.OnCurrentContainerContentsChanged();
            }
        }

        /// <summary>
        /// Same as OnItemAdded, but with ToContainer false.
        /// </summary>
        protected virtual void OnItemRemoved(EpicCharacter character, EpicItem item)
        {
            if (Network.IsServer)
            {
                var dto = new ContainerTransferItemDto
                {
                    CharacterId = character.Id,
                    ItemId = item.Id,
                    PropId = Prop.PropObject.Id,
                    ToContainer = false
                };
                My.Gamemode.MasterServer.SerializeAndPost("api/Containers/TransferItem", dto, null, null);
            }
            else
            {
                if (EpicControllers.Containers.OnCurrentContainerContentsChanged != null)
                    EpicControllers.Containers.OnCurrentContainerContentsChanged();
            }
        }

        /// <summary>
        /// True when the character holds some resource of the same type and quality whose Quantity
        /// is at least the requested one. For example, holding 5 and asking for 3 gives true, and
        /// asking for 7 gives false. A character with no resources gives false.
        /// </summary>
        public virtual bool CanAddResource(EpicCharacter character, EpicResource resource)
        {
            return character.ContainedResources.Any(epicResource => epicResource.SameTypeAndQuality(resource) && !(epicResource.Quantity < resource.Quantity));
        }

        /// <summary>
        /// Uses Contains on the character's items, so the result depends on EpicItem's equality.
        /// </summary>
        public virtual bool CanAddItem(EpicCharacter character, EpicItem item)
        {
            return character.ContainedItems.Contains(item);
        }

        /// <summary>
        /// Applies the same type, quality and quantity rule as CanAddResource, but to this
        /// container's own resources.
        /// </summary>
        public virtual bool CanRemoveResource(EpicCharacter character, EpicResource resource)
        {
            return Resources.Any(epicResource => epicResource.SameTypeAndQuality(resource) && !(epicResource.Quantity < resource.Quantity));
        }

        /// <summary>
        /// True only when this container's items contain the given item, by the same Contains
        /// equality.
        /// </summary>
        public virtual bool CanRemoveItem(EpicCharacter character, EpicItem item)
        {
            return Items.Contains(item);
        }
    }
}
