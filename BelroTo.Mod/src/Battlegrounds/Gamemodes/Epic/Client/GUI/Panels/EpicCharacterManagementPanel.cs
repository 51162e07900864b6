/*
 * Shows one character's AI order queue next to its inventory and lets the player reorder, delete,
 * edit or add orders before sending them to the server. InitialFill binds the character and
 * renders it, and UpdateOrders rebuilds the order rows after every local change. SaveOrdersOrder
 * snapshots each order's position so that Save can send, for each current order, the index it had
 * at the snapshot (or -1 if it is new). Edit and Add hand the character to another panel, hide
 * this one and show that panel; Close goes back to the family list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    internal class EpicCharacterManagementPanel : GuiPanel
    {
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        #region Public fields

        public const string Name = "CharacterManagement";

        #endregion
        
        #region Private fields

        /// <summary>
        /// Bound by InitialFill; every other method reads orders and contents from it, so
        /// InitialFill must run before any button is used.
        /// </summary>
        private EpicCharacter               _character;
        private PanelHeader                 _header;
        private EpicEntityContentsGui       _inventoryPanel;
        /// <summary>
        /// Snapshot of order positions taken by SaveOrdersOrder, keyed by the order object;
        /// FormOrderList reads it, so Save needs a snapshot taken first.
        /// </summary>
        private Dictionary<AbstractEpicAiOrder, int> _orders;
        /// <summary>
        /// Content of the scrollable orders area, so clearing it and adding rows changes what the
        /// scroll panel shows.
        /// </summary>
        private GuiVBoxLayout               _ordersList;

        #endregion
        
        #region Constructors

        public EpicCharacterManagementPanel()
        {
            CreateElement();
        }

        #endregion
        
        #region Public methods

        /// <summary>
        /// The character must be stored before Update, which reads it; local data is drawn at once,
        /// then a refresh for this character's id is requested from the server.
        /// </summary>
        public void InitialFill(EpicCharacter character)
        {
            this._header.LabelText = character.FamilyName;
            this._character = character;
            Update();
            EpicNetworkCharacterManagement.RequestCharacterInformation.SendToServer(this._character.Id);
        }

        /// <summary>
        /// Maps each order to its index, e.g. [A, B, C] becomes {A:0, B:1, C:2}; ToDictionary
        /// throws if the same order object appears twice in the list.
        /// </summary>
        public void SaveOrdersOrder()
        {
            this._orders = this._character.AiSettings.Orders.ToDictionary(order => order, order => this._character.AiSettings.Orders.IndexOf(order));
        }
        
        public void Update()
        {
            this._inventoryPanel.SetContents(this._character.Contents, "Inventory");
            UpdateOrders();
        }

        /// <summary>
        /// Discards all rows and rebuilds one per order in list order, so row order always follows
        /// the character's order list.
        /// </summary>
        public void UpdateOrders()
        {
            this._ordersList.Clear();

            foreach (var order in this._character.AiSettings.Orders)
            {
                CreateOrderEntry(order);
            }
        }

        #endregion
        
        #region Private methods

        /// <summary>
        /// Layout: header, then a row with a fixed 40x30 scrolling orders list and its Add button
        /// beside the inventory, then the action buttons.
        /// </summary>
        private void CreateElement()
        {
            this.BackColor = GuiDefaultStyle.TransparentPanelBackground;

            var vbox = new GuiVBoxLayout();

            this._header = new PanelHeader(Close, 60, 10);

            vbox.AddChild(_header);
            vbox.AddSeparator();

            var hbox = new GuiHBoxLayout();

            var leftVbox = new GuiVBoxLayout();

            var ordersScroll = new GuiScrollablePanel { MinSize = new GuiSize(40, 30), MaxSize = new GuiSize(40, 30) };

            this._ordersList = new GuiVBoxLayout();
            ordersScroll.Layout = this._ordersList;
            
            leftVbox.AddChild(ordersScroll);
            leftVbox.AddChild(GuiDefaultStyle.CreateButton("Add new", AddNewOrder));

            hbox.AddChild(leftVbox);
            hbox.AddSeparator();

            // Starts with no contents; Update fills it from the character.
            this._inventoryPanel = new EpicEntityContentsGui(null, "Inventory");
            hbox.AddChild(this._inventoryPanel);

            vbox.AddChild(hbox);
            vbox.AddSeparator();

            var buttonsLayout = new GuiHBoxLayout();

            buttonsLayout.AddChild(GuiDefaultStyle.CreateButton("Activate", ActivateCharacter));
            buttonsLayout.AddChild(GuiDefaultStyle.CreateButton("Restart", Restart));
            buttonsLayout.AddChild(GuiDefaultStyle.CreateButton("Save", Save));
            buttonsLayout.AddChild(GuiDefaultStyle.CreateButton("Show", ShowCharacter));
            buttonsLayout.AddChild(GuiDefaultStyle.CreateButton("Close", Close));

            vbox.AddChild(buttonsLayout);

            this.Layout = vbox;
        }
        
        /// <summary>
        /// Each row's buttons capture this order object, not an index, so they still act on the
        /// right order after the list is reordered.
        /// </summary>
        private void CreateOrderEntry(AbstractEpicAiOrder order)
        {
            var orderEntryLayout = new GuiHBoxLayout();
            
            // The order the AI is currently running, found by comparing with ==, is highlighted
            // light green.
            orderEntryLayout.AddChild(new GuiLabel{Text = order.ToString(), TextSize = 1.5f, Size = new GuiSize(15, 5), BackColor = this._character.AiSettings.CurrentOrder == order ? GuiColor.LightGreen : GuiColor.Transparent});
            orderEntryLayout.AddChild(CreateSmallButton("Up"    , () => MoveOrderUp(order)));
            orderEntryLayout.AddChild(CreateSmallButton("Down"  , () => MoveOrderDown(order)));
            orderEntryLayout.AddChild(CreateSmallButton("Edit"  , () => EditOrder(order)));
            orderEntryLayout.AddChild(CreateSmallButton("Del"   , () => RemoveOrder(order)));
            this._ordersList.AddChild(orderEntryLayout);
        }

        private void ActivateCharacter()
        {
        }

        private void ShowCharacter()
        {
        }

        /// <summary>
        /// Sends the AI settings with an empty index list and true, then restarts the local
        /// settings at the first order and redraws so the highlight moves.
        /// </summary>
        private void Restart()
        {
            global::BelroTo.Sdk.Internals.Game.Message("Restart");
            EpicNetworkCharacterManagement.UpdateCharacterAiSettings.SendToServer(
                this._character.Id,
                this._character.AiSettings,
                new List<int>(), 
                true);
            this._character.AiSettings.StartFromFirstOrder(this._character);
            UpdateOrders();
        }

        /// <summary>
        /// Sends the settings with false and the index mapping built from the snapshot.
        /// </summary>
        private void Save()
        {
            EpicNetworkCharacterManagement.UpdateCharacterAiSettings.SendToServer(
                this._character.Id, 
                this._character.AiSettings, 
                FormOrderList(),
                false);
        }

        /// <summary>
        /// Fills the order type picker with this character before showing it, so the picker knows
        /// which character gets the new order; the cast throws if that control is of another type.
        /// </summary>
        private void AddNewOrder()
        {
            GuiManager.HideControl(Name);
            ((EpicSelectingOrderTypePanel)GuiManager.GetControl("SelectingOrderType")).InitialFill(this._character);
            GuiManager.ShowControl("SelectingOrderType", true);
        }

        /// <summary>
        /// The first order (index 0) stays in place; otherwise the indices of it and the order
        /// above it are passed to Swap.
        /// </summary>
        private void MoveOrderUp(AbstractEpicAiOrder order)
        {
            var currentIndex = this._character.AiSettings.Orders.IndexOf(order);

            if (currentIndex != 0)
            {
                this._character.AiSettings.Orders.Swap(currentIndex - 1, currentIndex);
            }
            
            UpdateOrders();
        }
        
        /// <summary>
        /// The last order stays in place; otherwise the indices of it and the order below it are
        /// passed to Swap.
        /// </summary>
        private void MoveOrderDown(AbstractEpicAiOrder order)
        {
            var currentIndex = this._character.AiSettings.Orders.IndexOf(order);

            if (currentIndex != this._character.AiSettings.Orders.Count - 1)
            {
                this._character.AiSettings.Orders.Swap(currentIndex, currentIndex + 1);
            }
            
            UpdateOrders();
        }

        /// <summary>
        /// Chooses the edit panel from order.Type and casts the order to the matching class, so
        /// Type must agree with the runtime class or the cast throws; each branch fills the panel
        /// before swapping visibility, and unknown types throw ArgumentOutOfRangeException.
        /// </summary>
        private void EditOrder(AbstractEpicAiOrder order)
        {
            switch (order.Type)
            {
                case EpicAiOrderType.MoveToPoint:
                    GuiManager.GetControl<EpicMoveToPointOrderEditPanel>("MoveToPointOrderEdit").InitialFill(this._character, (EpicMoveToPointAiOrder) order, false);
                    GuiManager.HideControl(Name);
                    GuiManager.ShowControl("MoveToPointOrderEdit", true);
                    break;
                case EpicAiOrderType.Craft:
                    GuiManager.GetControl<EpicCraftOrderEditPanel>("CraftOrderEdit").InitialFill(this._character, (EpicCraftAiOrder) order, false);
                    GuiManager.HideControl(Name);
                    GuiManager.ShowControl("CraftOrderEdit", true);
                    break;
                case EpicAiOrderType.Harvesting:
                    GuiManager.GetControl<EpicHarvestingOrderEditPanel>("HarvestingOrderEdit").InitialFill(this._character, (EpicHarvestingAiOrder) order, false);
                    GuiManager.HideControl(Name);
                    GuiManager.ShowControl("HarvestingOrderEdit", true);
                    break;
                case EpicAiOrderType.Production:
                    GuiManager.GetControl<EpicProductionOrderEditPanel>("ProductionOrderEdit").InitialFill(this._character, (EpicProductionAiOrder) order, false);
                    GuiManager.HideControl(Name);
                    GuiManager.ShowControl("ProductionOrderEdit", true);
                    break;
                case EpicAiOrderType.ContainerInteraction:
                    GuiManager.GetControl<EpicContainerInteractionOrderEditPanel>("ContainerInteractionOrderEdit").InitialFill(this._character, (EpicContainerInteractionAiOrder) order, false);
                    GuiManager.HideControl(Name);
                    GuiManager.ShowControl("ContainerInteractionOrderEdit", true);
                    break;
                case EpicAiOrderType.ConstructionSiteUpdate:
                    GuiManager.GetControl<EpicConstructionSiteUpdateOrderEditPanel>("ConstructionSiteUpdateOrderEdit").InitialFill(this._character, (EpicConstructionSiteUpdateAiOrder) order, false);
                    GuiManager.HideControl(Name);
                    GuiManager.ShowControl("ConstructionSiteUpdateOrderEdit", true);
                    break;
                case EpicAiOrderType.SettlementUpdate:
                    GuiManager.GetControl<EpicSettlementUpdateOrderEditPanel>("SettlementUpdateOrderEdit").InitialFill(this._character, (EpicSettlementUpdateAiOrder) order, false);
                    GuiManager.HideControl(Name);
                    GuiManager.ShowControl("SettlementUpdateOrderEdit", true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Removes the order from the local list only; the server learns of it on the next Save.
        /// </summary>
        private void RemoveOrder(AbstractEpicAiOrder order)
        {
            this._character.AiSettings.Orders.Remove(order);
            UpdateOrders();
        }

        /// <summary>
        /// Size and text size are set first and the default style is applied afterwards.
        /// </summary>
        private GuiButton CreateSmallButton(string text, Action action)
        {
            var button = new GuiButton(text, action) { Size = new GuiSize(4, 5), TextSize = 2 };
            GuiDefaultStyle.ApplyDefaultStyleToButton(button);
            return button;
        }

        /// <summary>
        /// Builds one entry per current order: its snapshot index or -1 if it was not in the
        /// snapshot. E.g. snapshot {A:0, B:1, C:2}, current list [A, C, B, D] gives [0, 2, 1, -1].
        /// </summary>
        private List<int> FormOrderList()
        {
            return this._character.AiSettings.Orders.Select(order => this._orders.TryGetValue(order, out var index) ? index : -1).ToList();
        }
        
        /// <summary>
        /// Returns to the family list instead of only hiding this panel.
        /// </summary>
        public override void Close()
        {
            global::BelroTo.Sdk.Internals.Game.Message("Close");
            GuiManager.HideControl(Name);
            GuiManager.ShowControl(EpicFamilyManagementPanel.Name, true);
        }

        #endregion
    }
}
