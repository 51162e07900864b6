/*
 * Edits a production order by picking a waypoint with a prop, then one of the crafting actions
 * that need a production prop, plus a count. Choosing a waypoint narrows the action list to
 * actions whose PropForProduction matches that waypoint's prop type; before any waypoint is
 * picked, every prop-bound action is listed. On Save, validation requires both an action and a
 * waypoint, and SaveInternal writes the action, count and waypoint into the order.
 */
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders
{
    internal class EpicProductionOrderEditPanel : AbstractOrderEditPanel<EpicProductionAiOrder>
    {
        public const string Name = "ProductionOrderEdit";

        #region Elements

        private GuiItemList<CraftingAction> _actionsList;
        private GuiInputElement<int> _countInput;
        private GuiVBoxLayout _destinationWaypointLayout;
        private GuiItemList<EpicWaypoint> _destinationWaypointsList;

        #endregion

        protected override string PanelName => Name;

        public override void Update()
        {
            // Reselects the order's action, or clears the selection when it has none. The order's
            // ProductionWaypoint is not preselected; the waypoint list is only refilled below.
            if (Order.Action != null)
                _actionsList.SetSelectedItem(Order.Action);
            else
                _actionsList.CancelSelection();
            _countInput.Value = Order.Count;
            // Rebuilt on each Update from the player's current waypoints that have a prop.
            _destinationWaypointsList.SetItems(EpicClientController.Self.MyPlayer.Waypoints
                .Where(waypoint => waypoint.HasProp).ToList());
        }

        private void WaypointSelected(EpicWaypoint waypoint)
        {
            // Replaces the whole action list on each waypoint choice. The null check comes first
            // so Matches is only called on actions that have a production prop.
            _actionsList.SetItems(EpicTypesClasses.Self.CraftingActions
                .Where(action => action.PropForProduction != null &&
                                 action.PropForProduction.Matches(waypoint.PropType))
                .ToList());
        }

        #region Creation

        protected override void CreateAndAddBody(GuiVBoxLayout mainLayout)
        {
            var actionsLayout = new GuiHBoxLayout();

            #region DestinationWaypoint

            _destinationWaypointLayout = new GuiVBoxLayout();
            _destinationWaypointLayout.AddChild(GuiDefaultStyle.CreateLabel("Waypoints:"));


            _destinationWaypointsList =
                new GuiItemList<EpicWaypoint>(waypoint => waypoint.Name, 35.0f, 50.0f, true)
                {
                    ElementSize = new GuiSize(30.0f, 5.0f)
                };
            _destinationWaypointsList.TextSize = 2.0f;
            // This handler is what ties the action list to the chosen waypoint.
            _destinationWaypointsList.ItemSelected += waypoint => { WaypointSelected(waypoint); };
            _destinationWaypointLayout.AddChild(_destinationWaypointsList);


            actionsLayout.AddChild(_destinationWaypointLayout);

            #endregion

            actionsLayout.AddSeparator(0.5f);

            #region Actions

            actionsLayout.AddChild(GuiDefaultStyle.CreateLabel("Actions:"));

            _actionsList =
                new GuiItemList<CraftingAction>(action => action.MachineName, 75.0f, 50.0f, true)
                {
                    ElementSize = new GuiSize(70.0f, 5.0f)
                };
            // The initial, unfiltered list: every action that has a production prop.
            _actionsList.SetItems(EpicTypesClasses.Self.CraftingActions.Where(action => action.PropForProduction != null)
                .ToList());
            _actionsList.TextSize = 2.0f;
            actionsLayout.AddChild(_actionsList);

            #endregion

            mainLayout.AddChild(actionsLayout);

            mainLayout.AddSeparator(0.5f);

            #region Count

            _countInput = new GuiInputElement<int>(LayoutDirection.Horizontal, "Count: ", "100");
            mainLayout.AddChild(_countInput);

            #endregion

            mainLayout.AddSeparator(0.5f);
            mainLayout.AddChild(GuiDefaultStyle.CreateButton("Save", Save));
        }

        #endregion

        public override void SaveInternal()
        {
            Order.Action = _actionsList.SelectedItem;
            Order.Count = _countInput.Value;
            // The action and waypoint are stored as selected; their match relies on the action
            // list having been narrowed by the waypoint choice.
            Order.ProductionWaypoint = _destinationWaypointsList.SelectedItem;
        }

        public override bool ValidationSucces()
        {
            // The action is checked first, so with nothing selected the action message is the one
            // shown.
            if (_actionsList.SelectedItem == null)
            {
                Game.Message("Action is null!");
                return false;
            }

            if (_destinationWaypointsList.SelectedItem == null)
            {
                Game.Message("Production Waypoint is null!");
                return false;
            }

            return true;
        }
    }
}
