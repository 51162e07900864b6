/*
 * Edits a harvesting AI order. Three lists choose the action, the waypoint to harvest around and
 * the waypoint to drop resources at, and three integer inputs set the count, radius and harvest
 * limit. Update copies the values of Order into the widgets, and SaveInternal copies the widget
 * values back into Order. ValidationSucces requires an action and a harvesting waypoint; the
 * destination may stay empty. The action list is filled once when the body is built, while both
 * waypoint lists are refilled on each Update from the current player's waypoints.
 */
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using IGame = BelroTo.Sdk.Internals.Game;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders
{
    internal class EpicHarvestingOrderEditPanel : AbstractOrderEditPanel<EpicHarvestingAiOrder>
    {
        #region ELEMENTS

        public const string Name = "HarvestingOrderEdit";
        protected override string PanelName => Name;

        #endregion

        #region FIELDS

        private GuiItemList<HarvestingAction> _actionsList;
        private GuiInputElement<int> _countInput;
        /// <summary>
        /// Offers only waypoints whose HasProp is true, unlike the harvesting list, which offers
        /// all of them.
        /// </summary>
        private GuiItemList<EpicWaypoint> _destinationWaypointsList;

        private GuiItemList<EpicWaypoint> _harvestingWaypointsList;
        private GuiInputElement<int> _harvestLimit;
        private GuiInputElement<int> _radiusInput;

        #endregion

        public override void Update()
        {
            // Both waypoint lists are refilled from the player's current waypoints before any
            // selection is applied, so the selections refer to items that are present in the
            // lists.
            _harvestingWaypointsList.SetItems(EpicClientController.Self.MyPlayer.Waypoints);
            _destinationWaypointsList.SetItems(EpicClientController.Self.MyPlayer.Waypoints.Where(waypoint => waypoint.HasProp).ToList());
            // A null field in the order clears the matching list's selection, so a selection left
            // over from a previous order is not shown.
            if (Order.Action != null)
            {
                _actionsList.SetSelectedItem(Order.Action);
            }
            else
            {
                _actionsList.CancelSelection();
            }

            if (Order.HarvestingWaypoint != null)
            {
                _harvestingWaypointsList.SetSelectedItem(Order.HarvestingWaypoint);
            }
            else
            {
                _harvestingWaypointsList.CancelSelection();
            }

            if (Order.DestinationWaypoint != null)
            {
                _destinationWaypointsList.SetSelectedItem(Order.DestinationWaypoint);
            }
            else
            {
                _destinationWaypointsList.CancelSelection();
            }

            // These overwrite the default texts given at construction, so the defaults 100, 200
            // and 10 show only until the first Update.
            _countInput.Value = Order.Count;
            _radiusInput.Value = Order.Radius;
            _harvestLimit.Value = Order.HarvestLimit;
        }

        #region SETUP

        public override void SaveInternal()
        {
            // DestinationWaypoint can be stored as null, because ValidationSucces does not check
            // it.
            Order.Action = _actionsList.SelectedItem;
            Order.HarvestingWaypoint = _harvestingWaypointsList.SelectedItem;
            Order.DestinationWaypoint = _destinationWaypointsList.SelectedItem;
            Order.Count = _countInput.Value;
            Order.Radius = _radiusInput.Value;
            Order.HarvestLimit = _harvestLimit.Value;
        }

        protected override void CreateAndAddBody(GuiVBoxLayout mainLayout)
        {
            GuiHBoxLayout firstHorizontalLayout = new GuiHBoxLayout();
            GuiVBoxLayout actionsLayout = new GuiVBoxLayout();
            actionsLayout.AddChild(GuiDefaultStyle.CreateLabel("Actions:", 15, 5, 1.5f));
            _actionsList = new GuiItemList<HarvestingAction>(action => action.MachineName, 35, 50, true)
            {
                ElementSize = new GuiSize(30, 5)
            };
            _actionsList.TextSize = 2;
            actionsLayout.AddChild(_actionsList);
            // Filled once here and never refreshed in Update.
            _actionsList.SetItems(EpicTypesClasses.Self.HarvestingActions);
            firstHorizontalLayout.AddChild(actionsLayout);
            GuiVBoxLayout harvestingWaypointsLayout = new GuiVBoxLayout();
            harvestingWaypointsLayout.AddChild(GuiDefaultStyle.CreateLabel("Harvest around:", 15, 5, 1.5f));
            _harvestingWaypointsList = new GuiItemList<EpicWaypoint>(waypoint => waypoint.Name, 35, 50, true)
            {
                ElementSize = new GuiSize(30, 5),
            };
            _harvestingWaypointsList.TextSize = 2;
            harvestingWaypointsLayout.AddChild(_harvestingWaypointsList);
            firstHorizontalLayout.AddChild(harvestingWaypointsLayout);
            GuiVBoxLayout destinationWaypointsLayout = new GuiVBoxLayout();
            destinationWaypointsLayout.AddChild(GuiDefaultStyle.CreateLabel("Drop resources to:", 15, 5, 1.5f));
            _destinationWaypointsList = new GuiItemList<EpicWaypoint>(waypoint => waypoint.Name, 35, 50, true)
            {
                ElementSize = new GuiSize(30, 5),
            };
            _destinationWaypointsList.TextSize = 2;
            destinationWaypointsLayout.AddChild(_destinationWaypointsList);
            firstHorizontalLayout.AddChild(destinationWaypointsLayout);
            mainLayout.AddChild(firstHorizontalLayout);
            GuiHBoxLayout secondHorizontalLayout = new GuiHBoxLayout();
            // Defaults: count 100, radius 200, harvest limit 10, given as text and parsed by the
            // input element.
            _countInput = new GuiInputElement<int>(LayoutDirection.Horizontal, "Count:", "100");
            secondHorizontalLayout.AddChild(_countInput);
            _radiusInput =
                new GuiInputElement<int>(LayoutDirection.Horizontal, "Harvest in radius of:", "200");
            secondHorizontalLayout.AddChild(_radiusInput);
            _harvestLimit = new GuiInputElement<int>(LayoutDirection.Horizontal, "Harvest limit:", "10");
            secondHorizontalLayout.AddChild(_harvestLimit);
            mainLayout.AddChild(secondHorizontalLayout);
            mainLayout.AddSeparator(0.5f);
            mainLayout.AddChild(GuiDefaultStyle.CreateButton("Save", Save, 12, 5, 1.1f));
        }

        #endregion

        /// <summary>
        /// The checks run in order and stop at the first failure, so only one message is shown even
        /// when both lists are empty.
        /// </summary>
        public override bool ValidationSucces()
        {
            if (_actionsList.SelectedItem == null)
            {
                IGame.Message("Action is null!", 0xFFFFFFFF);
                return false;
            }

            if (_harvestingWaypointsList.SelectedItem == null)
            {
                IGame.Message("Harvesting Waypoint is null!", 0xFFFFFFFF);
                return false;
            }

            return true;
        }
    }
}
