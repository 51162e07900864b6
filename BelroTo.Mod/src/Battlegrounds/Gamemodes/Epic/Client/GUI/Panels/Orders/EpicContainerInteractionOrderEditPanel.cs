/*
 * Edits an order that moves inventory elements from a character into a container at a chosen
 * waypoint. It extends AbstractContainerInteractionPanel rather than the generic order base, so it
 * has its own InitialFill, Save, validation and Close, which take the same steps as
 * AbstractOrderEditPanel. The character's contents fill the agent side and an empty contents
 * object fills the container side. Selecting an element on either side hands it to a transfer
 * panel, whose ElementTransfered event moves it across. Saving copies whatever ended up on the
 * container side, and the chosen waypoint, into the order.
 */
using System;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders
{
    internal class EpicContainerInteractionOrderEditPanel : AbstractContainerInteractionPanel
    {
        /// <summary>
        /// Shortcut to the game's GUI manager, used by Close to hide and show panels by name.
        /// </summary>
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        public const string Name = "ContainerInteractionOrderEdit";
        /// <summary>
        /// Created in the constructor before CreateElement, because CreateAndAddBody places it in
        /// ActionsLayout. Its ElementTransfered event drives Transfer.
        /// </summary>
        private readonly InventoryElementTransferPanel _transferPanel;

        #region Elements

        private GuiItemList<EpicWaypoint> _destinationWaypointsList;

        #endregion

        #region Setting fields

        /// <summary>
        /// Set by InitialFill; Save appends the order to this character's AiSettings.Orders in
        /// create mode.
        /// </summary>
        public EpicCharacter Character;
        private bool CreateMode;
        public EpicContainerInteractionAiOrder Order;

        #endregion

        public EpicContainerInteractionOrderEditPanel()
        {
            // The order matters here: the transfer panel must exist and be wired before
            // CreateElement adds it to the layout.
            _transferPanel = new InventoryElementTransferPanel();
            _transferPanel.ElementTransfered += Transfer;
            CreateElement();
        }

        private string PanelName => Name;

        /// <summary>
        /// Runs the base handling first, then tells the transfer panel which element a transfer
        /// would move.
        /// </summary>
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

        private void Transfer(IInventoryElement element)
        {
            // ItemOwner says which side the selected element is on. Agent moves it from the
            // character side to the container side, and Container moves it back. None leaves both
            // sides unchanged.
            if (element is EpicItem item)
                switch (ItemOwner)
                {
                    case SelectedItemOwner.None:
                        break;
                    case SelectedItemOwner.Agent:
                        ContainersContentPanel.Contents.AddItem(item);
                        AgentsContentPanel.Contents.RemoveItem(item);
                        break;
                    case SelectedItemOwner.Container:
                        ContainersContentPanel.Contents.RemoveItem(item);
                        AgentsContentPanel.Contents.AddItem(item);
                        break;
                    default:
                        // An ItemOwner value outside the three handled ones throws.
                        throw new ArgumentOutOfRangeException();
                }

            // Resources use the resource methods of the contents rather than the item ones. An
            // element that is neither an item nor a resource moves nothing and only refreshes both
            // sides.
            if (element is EpicResource resource)
                switch (ItemOwner)
                {
                    case SelectedItemOwner.None:
                        break;
                    case SelectedItemOwner.Agent:
                        ContainersContentPanel.Contents.AddResources(resource);
                        AgentsContentPanel.Contents.RemoveResources(resource);
                        break;
                    case SelectedItemOwner.Container:
                        ContainersContentPanel.Contents.RemoveResources(resource);
                        AgentsContentPanel.Contents.AddResources(resource);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

            // Both sides are redrawn after every transfer so the display matches the changed
            // contents.
            UpdateContents();
        }

        private void UpdateContents()
        {
            AgentsContentPanel.UpdateEntity();
            ContainersContentPanel.UpdateEntity();
        }

        #region Interaction

        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;

            var mainLayout = new GuiVBoxLayout();

            mainLayout.AddChild(new PanelHeader(Close, 60, 10));

            var bodyLayout = new GuiHBoxLayout();
            mainLayout.AddChild(bodyLayout);
            // The base body goes in first. CreateAndAddBody then adds the transfer panel to
            // ActionsLayout and appends the waypoint list and a trailing separator to its right.
            bodyLayout.AddSeparator(0.5f);
            bodyLayout.AddChild(CreateBodyLayout());
            CreateAndAddBody(bodyLayout);

            mainLayout.AddChild(GuiDefaultStyle.CreateButton("Save", Save));
            Layout = mainLayout;
        }

        public void InitialFill(EpicCharacter character, EpicContainerInteractionAiOrder order, bool createMode = true)
        {
            Character = character;
            Order = order;
            Update();

            // Set after Update, in the same order as the generic base InitialFill.
            CreateMode = createMode;

            AgentsContentPanel.SetContents(Character.Contents, Character.Name);

            // The container side always starts from a fresh, empty EpicInventoryContents, so
            // reopening an existing order does not load its saved items or resources.
            ContainersContentPanel.SetContents(new EpicInventoryContents(), "");
        }

        #endregion

        #region Updating

        private void Update()
        {
            // Only waypoints with a prop are offered. The order's ContainerWaypoint is not
            // preselected, so editing needs a waypoint to be picked again.
            _destinationWaypointsList.SetItems(EpicClientController.Self.MyPlayer.Waypoints
                .Where(waypoint => waypoint.HasProp).ToList());
        }

        #endregion

        #region Saving

        private void SaveInternal()
        {
            // Items are copied into a new list with ToList; resources are assigned as
            // ContainedResources returns them.
            Order.Resources = ContainersContentPanel.Contents.ContainedResources;
            Order.Items = ContainersContentPanel.Contents.ContainedItems.ToList();
            // This panel only builds deposit orders, so ToContainer is always true.
            Order.ToContainer = true;
            Order.ContainerWaypoint = _destinationWaypointsList.SelectedItem;
        }

        private bool ValidationSuccess()
        {
            // Save needs both a destination waypoint and at least one element on the container
            // side.
            if (_destinationWaypointsList.SelectedItem == null)
            {
                Game.Message("ContainerWaypoint is null!");
                return false;
            }

            if (!ContainersContentPanel.Contents.Contents.Any())
            {
                Game.Message("No items selected!");
                return false;
            }

            return true;
        }

        private void Save()
        {
            if (!ValidationSuccess()) return;
            SaveInternal();

            // In create mode each successful save appends the order once; in edit mode the
            // existing order is changed in place.
            if (CreateMode) Character.AiSettings.Orders.Add(Order);
            Close();
        }

        #endregion

        #region Creation

        private void CreateAndAddBody(GuiHBoxLayout mainLayout)
        {
            // ActionsLayout belongs to the base class; the transfer panel sits there between the
            // two content views.
            ActionsLayout.AddChild(_transferPanel);

            #region DestinationWaypoint

            var destinationWaypointLayout = new GuiVBoxLayout();
            destinationWaypointLayout.AddChild(GuiDefaultStyle.CreateLabel("Waypoints:"));


            _destinationWaypointsList =
                new GuiItemList<EpicWaypoint>(waypoint => waypoint.Name, 20.0f, 30.0f, true)
                {
                    ElementSize = new GuiSize(20.0f, 5.0f)
                };
            _destinationWaypointsList.TextSize = 2.0f;
            destinationWaypointLayout.AddChild(_destinationWaypointsList);

            mainLayout.AddChild(destinationWaypointLayout);

            #endregion

            mainLayout.AddSeparator(0.5f);
        }

        #endregion

        private void Close()
        {
            // Same three steps as the generic base Close: hide this panel, refresh the character's
            // order list, show character management.
            GuiManager.HideControl(PanelName);
            GuiManager.GetControl<EpicCharacterManagementPanel>("CharacterManagement").UpdateOrders();
            GuiManager.ShowControl("CharacterManagement");
        }
    }
}
