/*
 * Edits a settlement update order by choosing a settlement from the client's id-and-name pairs
 * and, optionally, a container waypoint with a prop. Update refills both lists and reselects the
 * order's container waypoint. SaveInternal stores the settlement as a new EpicSettlement that
 * carries only the chosen id. A settlement counts as chosen only when its key is nonzero.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders
{
    internal class EpicSettlementUpdateOrderEditPanel : AbstractOrderEditPanel<EpicSettlementUpdateAiOrder>
    {
        public const string Name = "SettlementUpdateOrderEdit";

        #region Elements

        private GuiItemList<EpicWaypoint> _containerWaypointsList;
        /// <summary>
        /// Entries are id and name pairs, and the list shows the name. A KeyValuePair is a struct
        /// and cannot be null, so ValidationSucces treats key 0 as no choice.
        /// </summary>
        private GuiItemList<KeyValuePair<long, string>> _settlementsList;

        #endregion

        protected override string PanelName => Name;

        public override void Update()
        {
            // The order's current Settlement is not reselected, so editing needs a settlement to
            // be chosen again.
            _settlementsList.SetItems(EpicClientController.Self.Settlements.ToList());
            _containerWaypointsList.SetItems(EpicClientController.Self.MyPlayer.Waypoints
                .Where(waypoint => waypoint.HasProp).ToList());
            // Only reselected while the player still has that waypoint; a null or lost waypoint
            // leaves the selection alone.
            if (EpicClientController.Self.MyPlayer.Waypoints.Contains(Order.ContainerWaypoint))
                _containerWaypointsList.SetSelectedItem(Order.ContainerWaypoint);
        }

        #region Creation

        protected override void CreateAndAddBody(GuiVBoxLayout mainLayout)
        {
            var bodyLayout = new GuiHBoxLayout();

            #region Settlement

            var constructionLayout = new GuiVBoxLayout();
            constructionLayout.AddChild(GuiDefaultStyle.CreateLabel("Settlement:"));

            _settlementsList =
                new GuiItemList<KeyValuePair<long, string>>(settlement => settlement.Value, 35.0f, 50.0f, true)
                {
                    ElementSize = new GuiSize(30.0f, 5.0f)
                };
            _settlementsList.TextSize = 2.0f;
            constructionLayout.AddChild(_settlementsList);

            bodyLayout.AddChild(constructionLayout);

            #endregion

            #region Container

            bodyLayout.AddSeparator(0.5f);
            var containerLayout = new GuiVBoxLayout();
            containerLayout.AddChild(GuiDefaultStyle.CreateLabel("Container:"));


            _containerWaypointsList =
                new GuiItemList<EpicWaypoint>(waypoint => waypoint.Name, 35.0f, 50.0f, true)
                {
                    ElementSize = new GuiSize(30.0f, 5.0f)
                };
            _containerWaypointsList.TextSize = 2.0f;
            containerLayout.AddChild(_containerWaypointsList);

            bodyLayout.AddChild(containerLayout);

            #endregion

            mainLayout.AddChild(bodyLayout);

            mainLayout.AddSeparator(0.5f);
            mainLayout.AddChild(GuiDefaultStyle.CreateButton("Save", Save));
        }

        #endregion

        public override void SaveInternal()
        {
            // Only the Id is filled; the order refers to the settlement by id alone.
            Order.Settlement = new EpicSettlement {Id = _settlementsList.SelectedItem.Key};
            Order.ContainerWaypoint = _containerWaypointsList.SelectedItem;
            // The container is optional, and this flag records whether one was chosen.
            Order.HasContainerWaypoint = _containerWaypointsList.SelectedItem != null;
        }

        public override bool ValidationSucces()
        {
            // A key of 0 counts as no settlement and blocks saving; a missing container does not.
            if (_settlementsList.SelectedItem.Key == 0)
            {
                Game.Message("Settlement is null!");
                return false;
            }

            return true;
        }
    }
}
