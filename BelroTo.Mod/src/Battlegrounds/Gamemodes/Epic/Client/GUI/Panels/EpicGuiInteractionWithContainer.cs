/*
 * Runs the client dialog for moving items and resources between the player and a looting, resource
 * or other container. InitialFill picks the container class from the prop type, registers Update
 * for container change notifications and loads both inventory panels. A selection on either side
 * is passed to the transfer panel, whose transfer event sends the element to the controller with a
 * direction taken from which side owns the selection. Close detaches the container and callback,
 * returns the client to the spawned state and ends the interaction with the server.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    class EpicGuiInteractionWithContainer : AbstractContainerInteractionPanel
    {
        public const string Name = "InteractionWithContainer";

        private readonly InventoryElementTransferPanel _transferPanel;

        public EpicGuiInteractionWithContainer()
        {
            _transferPanel = new InventoryElementTransferPanel();
            _transferPanel.ElementTransfered += Transfer;
        }

        /// <summary>
        /// Any prop type other than looting or resource containers gets an internal container.
        /// </summary>
        public virtual void InitialFill(PropGridCellObject container)
        {
            if (container.PropType == PropType.LootingContainer)
                EpicControllers.Containers.CurrentContainer = new EpicLootingContainer();
            else if (container.PropType == PropType.ResourceContainer)
                EpicControllers.Containers.CurrentContainer = new EpicResourceContainer();
            else
                EpicControllers.Containers.CurrentContainer = new EpicInternalContainer();

            EpicControllers.Containers.OnCurrentContainerContentsChanged = Update;

            AgentsContentPanel.SetContents(BelroTo.EpicMode.ClientController.MyCharacter.Contents, BelroTo.EpicMode.ClientController.MyCharacter.Name);
            ContainersContentPanel.SetContents(EpicControllers.Containers.CurrentContainer.InventoryContent, container.PropType.Name);

            RefreshActionsLayout();
        }

        protected override GuiVBoxLayout RefreshActionsLayout()
        {
            ActionsLayout.Clear();

            ActionsLayout.AddChild(_transferPanel);
            // Re-applies the current selection so a rebuilt layout keeps showing the selected
            // element.
            _transferPanel.SetSelectedElement(SelectedElement);

            return ActionsLayout;
        }

        protected override void PlayerElementSelected(IInventoryElement element)
        {
            base.PlayerElementSelected(element);
            _transferPanel.SetSelectedElement(element);
        }

        protected override void ContainersElementSelected(IInventoryElement element)
        {
            base.ContainersElementSelected(element);
            _transferPanel.SetSelectedElement(element);
        }

        /// <summary>
        /// Redraws only the two inventories; the actions column keeps its transfer panel as it is.
        /// </summary>
        private void Update()
        {
            AgentsContentPanel.UpdateEntity();
            ContainersContentPanel.UpdateEntity();
        }

        /// <summary>
        /// The element is checked as item and as resource in turn, so only the matching transfer
        /// runs; the flag is true when the selection belongs to the agent.
        /// </summary>
        private void Transfer(IInventoryElement element)
        {
            var item = element as EpicItem;
            if (item != null)
            {
                EpicControllers.Containers.TransferItemClient(item,
                    ItemOwner == SelectedItemOwner.Agent);
            }

            var resource = element as EpicResource;
            if (resource != null)
            {
                EpicControllers.Containers.TransferResourceClient(resource,
                    ItemOwner == SelectedItemOwner.Agent);
            }

            Update();
        }

        /// <summary>
        /// Clears the shared container and callback first, so no change notification reaches this
        /// panel once it is hidden.
        /// </summary>
        public override void Close()
        {
            EpicControllers.Containers.CurrentContainer = null;
            EpicControllers.Containers.OnCurrentContainerContentsChanged = null;

            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;

            BelroTo.Game.GuiManager.HideControl(Name);
            EpicNetworkContainers.StopInteraction.SendToServer();
        }
    }
}
