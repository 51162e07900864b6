/*
 * Tracks, on the server, which container each character has open in a dictionary keyed by
 * character, and routes that character's item and resource moves to that container. On the client,
 * it holds the container currently shown, checks each transfer locally, sends it to the server,
 * and then applies it to the local copies. An interaction must be started for a character before
 * the server Add/Remove methods are called, because they index the dictionary directly. Closing a
 * container for everyone removes each affected character's entry and sends a stop message to those
 * in game, skipping one given character.
 */
using System.Collections.Generic;
using System.Linq;

using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes;

using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers
{
    internal class EpicContainersController
    {
        public const float InteractionDistance = 5f;
        /// <summary>
        /// A character can appear at most once as a key, so each character has at most one open
        /// container.
        /// </summary>
        private readonly Dictionary<EpicCharacter, InteractionWithContainerProcess> _processes =
            new Dictionary<EpicCharacter, InteractionWithContainerProcess>();

        //Server methods
        public void StartInteractionWithContainer(EpicCharacter character, EpicInternalContainer container, PropGridCellObject prop)
        {
            var process = new InteractionWithContainerProcess
            {
                Character = character,
                Container = container,
                Prop = prop
            };
            // Dictionary.Add throws ArgumentException if the character already has an open
            // interaction, so any earlier one must be stopped first.
            _processes.Add(character, process);
        }
        public EpicInternalContainer GetContainerForAgent(EpicCharacter character)
        {
            // Returns null when the character has no open container.
            if (_processes.TryGetValue(character, out var process))
                return process.Container;
            return null;
        }
        public void StopAllInteractionsWithContainer(EpicInternalContainer container, EpicCharacter exceptCharacter)
        {
            // Loops over a separate list rather than the dictionary, so removing entries inside
            // the loop does not break the enumeration.
            foreach (var agentToCloseContainer in GetAgentsForContainers(container).ToList())
            {
                // The excluded character keeps its interaction and is sent no message.
                if (agentToCloseContainer == exceptCharacter) continue;
                StopInteractionsForAgent(agentToCloseContainer);
                // Characters not in game are only dropped from tracking and get no network
                // message.
                if (agentToCloseContainer.ControlledState == ControlledState.In_Game)
                    EpicNetworkContainers.StopInteraction.SendToClient(agentToCloseContainer.Player.EnginePlayer);
            }
        }
        public List<EpicCharacter> GetAgentsForContainers(EpicInternalContainer container)
        {
            // Scans every open interaction and returns an empty list when no one has this
            // container open.
            return _processes.Where(pair => pair.Value.Container == container)
                .Select(pair => pair.Key).ToList();
        }
        public void StopInteractionsForAgent(EpicCharacter character)
        {
            // Stopping a character with no open interaction does nothing.
            if (_processes.ContainsKey(character))
                _processes.Remove(character);
        }
        public void AddItemToContainer(EpicCharacter character, EpicItem item)
        {
            // Throws KeyNotFoundException when the character has no open interaction. The same
            // holds for the three methods below.
            _processes[character].Container.AddItem(character, item);
        }

        public void RemoveItemFromContainer(EpicCharacter character, EpicItem item)
        {
            _processes[character].Container.RemoveItem(character, item);
        }
        public void AddResourceToContainer(EpicCharacter character, EpicResource epicResource)
        {
            _processes[character].Container.AddResource(character, epicResource);
        }

        public void RemoveResourceFromContainer(EpicCharacter character, EpicResource epicResource)
        {
            _processes[character].Container.RemoveResource(character, epicResource);
        }




        //Client methods
        public EpicInternalContainer CurrentContainer { get; set; }
        public System.Action OnCurrentContainerContentsChanged { get; set; }
        public void SetCurrentContainerClient(EpicInternalContainer container)
        {
            CurrentContainer = container;
        }
        public void StopInteractionClient()
        {
            // Returns when no panel is open. Clearing the name after closing makes a second call
            // return here.
            if (EpicClientGameplay.Gameplay.CurrentPanelName == null) return;
            BelroTo.Game.GuiManager.GetControl(EpicClientGameplay.Gameplay.CurrentPanelName).Close();
            EpicClientGameplay.Gameplay.CurrentPanelName = null;
        }
        public void TransferItemClient(EpicItem item, bool toContainer)
        {

            var self = EpicClientController.Self.MyCharacter;

            // && binds tighter than ||, so this reads as (moving in and cannot add) or (moving out
            // and cannot remove). CurrentContainer must already be set, or this throws.
            if (toContainer && !CurrentContainer.CanAddItem(self, item) || !toContainer && !CurrentContainer.CanRemoveItem(self, item))
            {
                global::BelroTo.Sdk.Internals.Game.Message("Transfer of item is not allowed");
                return;
            }

            // The request goes out before the local change, and the client applies the move at
            // once without waiting for a reply.
            EpicNetworkContainers.TransferItem.SendToServer(item.Id, toContainer);

            // Moving in takes the item from the character first. Moving out reverses the order.
            if (toContainer)
            {
                self.RemoveItem(item);
                CurrentContainer.AddItem(self, item);
            }
            else
            {
                CurrentContainer.RemoveItem(self, item);
                self.AddItem(item);
            }
        }
        public void TransferResourceClient(EpicResource resource, bool toContainer)
        {
            var self = EpicClientController.Self.MyCharacter;

            // Same checks as for items, with the same message text.
            if (toContainer && !CurrentContainer.CanAddResource(self, resource) || !toContainer && !CurrentContainer.CanRemoveResource(self, resource))
            {
                global::BelroTo.Sdk.Internals.Game.Message("Transfer of item is not allowed");
                return;
            }

            // Sends the resource value itself, while items are sent by id.
            EpicNetworkContainers.TransferResource.SendToServer(resource, toContainer);

            if (toContainer)
            {
                self.RemoveResource(resource);
                CurrentContainer.AddResource(self, resource);
            }
            else
            {
                CurrentContainer.RemoveResource(self, resource);
                self.AddResource(resource);
            }
        }
    }
}
