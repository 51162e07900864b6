/*
 * Drives the client dialog for feeding resources into a construction site and starting a build
 * stage. InitialFill opens the dialog with an empty site container and the player's resources, and
 * FillConstructionSiteContents later loads the current stage, its requirements and what is already
 * placed. Every transfer or container change runs UpdateContents, which redraws both inventories
 * and rebuilds the requirement list, progress text and Build button. Build starts construction
 * only when each required resource amount is placed and each required tool is held. Close resets
 * the client state, notifies the server and detaches the shared container and its change callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    class EpicGuiConstructionProcessPanel : AbstractContainerInteractionPanel
    {
        /// <summary>
        /// Key this panel is hidden under in the GUI manager when it closes.
        /// </summary>
        public const string Name = "Building";

        private readonly InventoryElementTransferPanel _transferPanel;

        /// <summary>
        /// When true, RefreshActionsLayout leaves out the Build button.
        /// </summary>
        private bool _constructionInProgress;
        /// <summary>
        /// Both requirement lists come from the current stage in FillConstructionSiteContents; they
        /// stay empty until then.
        /// </summary>
        private List<ResourceInputEntry> _requiredResources = new List<ResourceInputEntry>();
        private List<ItemInputEntry> _requiredTools = new List<ItemInputEntry>();
        private PropGridCellObject _propObject;
        private BuildingActionStage _stage;
        private float _constructionProgress;

        public EpicGuiConstructionProcessPanel()
        {
            _transferPanel = new InventoryElementTransferPanel();
            // The cast assumes the transferred element is an EpicResource, and a different element
            // type throws here; its Quantity becomes the amount passed to Transfer.
            _transferPanel.ElementTransfered += selected =>
            {
                var selectedResource = (EpicResource)selected;
                Transfer(selectedResource.Quantity);
            };
        }

        /// <summary>
        /// Must run before the site contents arrive; it also makes this panel the target of
        /// container change notifications.
        /// </summary>
        public void InitialFill(PropGridCellObject propObject)
        {
            _propObject = propObject;

            // The agent panel gets a new contents object that holds only the character's
            // resources, so items are not listed for transfer here.
            AgentsContentPanel.SetContents(new EpicInventoryContents { ContainedResources = BelroTo.EpicMode.ClientController.MyCharacter.Contents.ContainedResources }, BelroTo.EpicMode.ClientController.MyCharacter.Name);

            // The site container starts empty; FillConstructionSiteContents fills it from the
            // server data.
            EpicControllers.Containers.CurrentContainer = new EpicConstructionPropContainer(new List<EpicResource>());

            ContainersContentPanel.SetContents(EpicControllers.Containers.CurrentContainer.InventoryContent, "");

            // Any later change to the shared container redraws this panel through UpdateContents.
            EpicControllers.Containers.OnCurrentContainerContentsChanged = UpdateContents;

            RefreshActionsLayout();
        }

        /// <summary>
        /// Picks the stage to show from the reported progress, copies its requirements and redraws
        /// everything against the received container contents.
        /// </summary>
        public void FillConstructionSiteContents(BuildingAction action, int constructionStage,
            List<EpicResource> containedResources, float progress, bool constructionInProgress = false)
        {
            _constructionInProgress = constructionInProgress;
            
            // A finished stage moves on to the next one with progress reset, e.g.
            // constructionStage 0 with progress 1.0 shows Stages[1] at 0; otherwise the same stage
            // and its progress are shown.
            if (progress >= 1.0f)
            {
                _constructionProgress = 0.0f;
                _stage = action.Stages[constructionStage + 1];
            }
            else
            {
                _constructionProgress = progress;
                _stage = action.Stages[constructionStage];
            }
            

            _requiredResources = _stage.Resources;
            _requiredTools = _stage.Tools;

            ContainersContentPanel.Contents.SetResources(containedResources);

            AgentsContentPanel.SetContents(new EpicInventoryContents { ContainedResources = BelroTo.EpicMode.ClientController.MyCharacter.Contents.ContainedResources }, BelroTo.EpicMode.ClientController.MyCharacter.Name);
            // Drops the container-side selection, because the contents it pointed to have just
            // been replaced.
            ContainersContentPanel.RemoveSelection(true);
            ContainersContentPanel.UpdateEntity();
            RefreshActionsLayout();
        }

        /// <summary>
        /// Shows placed versus required amount; a type missing from the dictionary counts as 0,
        /// e.g. 4 placed of 10 gives "(4/10)".
        /// </summary>
        private string GetResourceQuantityLabel(ResourceInputEntry resource,
            Dictionary<int, int> containerContents)
        {
            var containerHasResource = containerContents.TryGetValue(resource.Type.Id, out var quantityInBuilding);
            var quantityRightNow = containerHasResource ? quantityInBuilding : 0;
            return $"({quantityRightNow}/{resource.Quantity})";
        }

        /// <summary>
        /// Same lookup as the label; 4 of 10 is not filled, while 10 or more is, which drives the
        /// red or green background.
        /// </summary>
        private bool IsResourceFilled(ResourceInputEntry resource,
            Dictionary<int, int> containerContents)
        {
            var containerHasResource = containerContents.TryGetValue(resource.Type.Id, out var quantityInBuilding);
            var quantityRightNow = containerHasResource ? quantityInBuilding : 0;
            return quantityRightNow >= resource.Quantity;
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
        /// Rebuilds the whole actions column from scratch on every call, so it can be called after
        /// any change without stacking duplicates.
        /// </summary>
        protected override GuiVBoxLayout RefreshActionsLayout()
        {
            ActionsLayout.Clear();

            var progressLabel =
                new GuiLabel
                {
                    Size = new GuiSize(20, 3),
                    TextSize = 2,
                    Text = $"Progress:{_constructionProgress}"
                };
            ActionsLayout.AddChild(progressLabel);

            var ingridientsLabel =
                new GuiLabel
                {
                    Size = new GuiSize(20, 3),
                    TextSize = 2,
                    Text = $"Ingridients:"
                };
            ActionsLayout.AddChild(ingridientsLabel);

            // This maps each required type id to the total quantity already in
            // the site container, summing all entries of that type regardless of quality.
            // ToDictionary throws if a stage lists the same type twice.
            var containerContents =
                _requiredResources.ToDictionary(
                    entry => entry.Type.Id,
                    entry => ContainersContentPanel.Contents.ContainedResources.Sum(epicResource => epicResource.Type == entry.Type ? epicResource.Quantity : 0));

            // One label per required resource, green when the site already holds enough of it.
            foreach (var requiredResource in _requiredResources)
            {
                var resourceRequirement =
                    new GuiLabel
                    {
                        Size = new GuiSize(20, 3),
                        TextSize = 3,
                        Text = $"{requiredResource.Type.Name}{GetResourceQuantityLabel(requiredResource, containerContents)}",
                        BackColor = IsResourceFilled(requiredResource, containerContents) ? GuiColor.Green : GuiColor.Red,
                        VerticalAlignment = GuiVerticalAlignment.Top
                    };
                ActionsLayout.AddChild(resourceRequirement);
            }

            var toolsLabel =
                new GuiLabel
                {
                    Size = new GuiSize(20, 3),
                    TextSize = 2,
                    Text = $"Tools:"
                };
            ActionsLayout.AddChild(toolsLabel);

            // One label per required tool, green when the character's items include that type.
            foreach (var requiredTool in _requiredTools)
            {
                var toolRequirement =
                    new GuiLabel
                    {
                        Size = new GuiSize(20, 3),
                        TextSize = 3,
                        Text = $"{requiredTool.Type.Name}",
                        BackColor = AgentHasTool(requiredTool) ? GuiColor.Green : GuiColor.Red,
                        VerticalAlignment = GuiVerticalAlignment.Top
                    };
                ActionsLayout.AddChild(toolRequirement);
            }

            ActionsLayout.AddSeparator(0.5f);
            ActionsLayout.AddChild(_transferPanel);

            // While construction runs, resources can still be moved but no new build can be
            // started.
            if (_constructionInProgress)
                return ActionsLayout;

            ActionsLayout.AddSeparator(0.5f);

            var constructionButton = new GuiButton("Build", Build)
            {
                Size = new GuiSize(10, 5),
                TextSize = 3,
                MouseOverColor = GuiDefaultStyle.ButtonMouseOver,
                MouseDownColor = GuiDefaultStyle.ButtonMouseDown
            };
            ActionsLayout.AddChild(constructionButton);

            return ActionsLayout;
        }

        /// <summary>
        /// Matches by item type only, with no check of quality or count.
        /// </summary>
        private bool AgentHasTool(ItemInputEntry tool)
        {
            return BelroTo.EpicMode.ClientController.MyCharacter.Contents.ContainedItems.Any(item => item.Type == tool.Type);
        }

        /// <summary>
        /// Tries the agent's selected resource first, capped by what the stage still needs; if
        /// there is none or it fails validation, falls back to returning the selected container
        /// resource to the agent.
        /// </summary>
        private void Transfer(int amount)
        {
            if (SelectedAgentsResource != null && SelectedAgentsResource.Quantity > 0 &&
                ValidateResource(SelectedAgentsResource, out var resourceToTransfer, amount))
            {
                EpicControllers.Containers.TransferResourceClient(resourceToTransfer, true);
            }
            else if (SelectedContainersResource != null && SelectedContainersResource.Quantity > 0)
            {
                // Builds a new resource with the same type and quality so the selected entry is
                // not changed; the amount is capped at what the container holds, e.g. 5 held and 8
                // asked gives 5.
                var toTransfer = new EpicResource(SelectedContainersResource.Type, SelectedContainersResource.Quality, SelectedContainersResource.Quantity);
                toTransfer.Quantity = Math.Min(amount, SelectedContainersResource.Quantity);

                EpicControllers.Containers.TransferResourceClient(toTransfer, false);
            }

            // Redraws even when nothing was sent, so the panels match the current data.
            UpdateContents();
        }

        private void UpdateContents()
        {
            AgentsContentPanel.UpdateEntity();
            ContainersContentPanel.UpdateEntity();
            RefreshActionsLayout();
        }

        /// <summary>
        /// Decides whether an agent resource may go into the site and how much; types the stage
        /// does not list are refused.
        /// </summary>
        private bool ValidateResource(EpicResource resource, out EpicResource toTransfer, int amount)
        {
            // Starts from the requested amount; the branch below may lower it.
            toTransfer = new EpicResource(resource.Type, resource.Quality, amount);

            // Both dictionaries are keyed by the same required type ids, so any required type
            // appears in both.
            var requiredQuantities =
                _requiredResources.ToDictionary(
                    res => res.Type.Id,
                    res => res.Quantity);

            var containerContents =
                _requiredResources.ToDictionary(
                    entry => entry.Type.Id,
                    entry => ContainersContentPanel.Contents.ContainedResources.Sum(epicResource => epicResource.Type == entry.Type ? epicResource.Quantity : 0));

            if (requiredQuantities.ContainsKey(resource.Type.Id) &&
                !containerContents.ContainsKey(resource.Type.Id))
            {
                return true;
            }
            else if (requiredQuantities.TryGetValue(resource.Type.Id, out var requiredCount) &&
                containerContents.TryGetValue(resource.Type.Id, out var placedCount))
            {
                // Caps the transfer at the shortfall, e.g. 10 required, 4 placed and 8 requested
                // sends 6; with 10 already placed the result is 0 and false is returned.
                toTransfer.Quantity = Math.Min(toTransfer.Quantity, requiredCount - placedCount);
                return requiredCount > placedCount;
            }

            return false;
        }

        /// <summary>
        /// Checks every required resource against the summed amount placed in the site, then that
        /// each required tool is matched by some held item.
        /// </summary>
        private bool CanBeStarted()
        {
            var requiredQuantities =
                _requiredResources.ToDictionary(
                    res => res.Type.Id,
                    res => res.Quantity);

            var containerContents =
                _requiredResources.ToDictionary(
                    entry => entry.Type.Id,
                    entry => ContainersContentPanel.Contents.ContainedResources.Sum(epicResource => epicResource.Type == entry.Type ? epicResource.Quantity : 0));

            var resourcesFilled = true;

            foreach (var required in _requiredResources)
            {
                // Any required type that is missing or short stops the loop at once.
                if (!requiredQuantities.TryGetValue(required.Type.Id, out var requiredQuantity) ||
                    !containerContents.TryGetValue(required.Type.Id, out var placedQuantity) || placedQuantity < requiredQuantity)
                {
                    resourcesFilled = false;
                    break;
                }
            }

            // Tools use the entry's Matches test, while the on-screen tool colour compares only
            // the type.
            var toolsAreHeld =
                _requiredTools.All(entry => BelroTo.EpicMode.ClientController.MyCharacter.Contents.ContainedItems.Any(entry.Matches));

            return resourcesFilled && toolsAreHeld;
        }

        /// <summary>
        /// Click handler of the Build button.
        /// </summary>
        private void Build()
        {
            if (!CanBeStarted())
            {
                global::BelroTo.Sdk.Internals.Game.Message("Not enough resources!", uint.MaxValue);
                return;
            }

            // Closes the dialog first, which also notifies the server and clears the current
            // container, before the construction request for the stored prop and stage is sent.
            Close();

            EpicControllers.Constructing.StartConstructionClient(_propObject, _stage);
        }

        /// <summary>
        /// Shared by Build and the dialog's own close; it undoes what InitialFill set up.
        /// </summary>
        public override void Close()
        {
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;

            BelroTo.Game.GuiManager.HideControl(Name);

            EpicNetworkConstructing.FinishConstructionSiteInteraction.SendToServer();

            EpicControllers.Containers.CurrentContainer = null;
            EpicControllers.Containers.OnCurrentContainerContentsChanged = null;
        }
    }
}
