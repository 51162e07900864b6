/*
 * Edits the ordered waypoint list of a move-to-point AI order. On the right is the list of all the
 * player's waypoints; on the left are the chosen destinations, each row with Up, Down and Del
 * buttons. Every button changes Order.Waypoints directly and then calls Update, which rebuilds all
 * destination rows from the list. SaveInternal therefore has nothing to copy, and validation
 * always passes.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using IGame = BelroTo.Sdk.Internals.Game;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders
{
    internal class EpicMoveToPointOrderEditPanel : AbstractOrderEditPanel<EpicMoveToPointAiOrder>
    {
        #region ELEMENTS

        public const string Name = "MoveToPointOrderEdit";
        protected override string PanelName => Name;
        /// <summary>
        /// Holds one row per destination. It is rebuilt from scratch on every Update.
        /// </summary>
        private GuiVBoxLayout _selectedWaypointsList;

        #endregion

        #region FIELDS

        private GuiItemList<EpicWaypoint> _allWaypointsList;

        #endregion

        protected override void CreateAndAddBody(GuiVBoxLayout mainLayout)
        {
            GuiHBoxLayout firstHorizontalLayout = new GuiHBoxLayout();
            _selectedWaypointsList = new GuiVBoxLayout();
            firstHorizontalLayout.AddChild(_selectedWaypointsList);
            firstHorizontalLayout.AddSeparator(0.5f);

            GuiVBoxLayout waypointsLayout = new GuiVBoxLayout();
            waypointsLayout.AddChild(new GuiLabel { Size = new GuiSize(15, 5), Text = "Waypoints", TextSize = 1.5f });
            _allWaypointsList = new GuiItemList<EpicWaypoint>(true, 20, 50) {ElementSize = new GuiSize(20, 4)};
            waypointsLayout.AddChild(_allWaypointsList);
            firstHorizontalLayout.AddChild(waypointsLayout);
            mainLayout.AddChild(firstHorizontalLayout);
            mainLayout.AddSeparator(0.5f);
            GuiHBoxLayout secondHorizontalLayout = new GuiHBoxLayout();
            secondHorizontalLayout.AddChild(GuiDefaultStyle.CreateButton("Add destination", AddDestination, 12, 5, 1.1f));
            secondHorizontalLayout.AddChild(GuiDefaultStyle.CreateButton("Save", Save, 12, 5, 1.1f));
            mainLayout.AddChild(secondHorizontalLayout);
        }

        public override void Update()
        {
            _allWaypointsList.SetItems(EpicClientController.Self.MyPlayer.Waypoints);
            //clear
            _selectedWaypointsList.Clear();
            for (int index = 0; index < Order.Waypoints.Count; index++)
            {
                CreateDestinationEntry(index);
            }
        }

        /// <summary>
        /// The index is a parameter, so each row's lambdas capture their own copy rather than the
        /// loop variable.
        /// </summary>
        private void CreateDestinationEntry(int index)
        {
            GuiHBoxLayout entryLayout = new GuiHBoxLayout();
            entryLayout.AddChild(GuiDefaultStyle.CreateLabel(Order.Waypoints[index].Name, 15, 5, 1.5f));
            entryLayout.AddChild(GuiDefaultStyle.CreateButton("Up", () => MoveDestinationUp(index), 5, 5, 1.1f));
            entryLayout.AddChild(GuiDefaultStyle.CreateButton("Down", () => MoveDestinationDown(index), 5, 5, 1.1f));
            entryLayout.AddChild(GuiDefaultStyle.CreateButton("Del", () => RemoveDestination(index), 5, 5, 1.1f));
            _selectedWaypointsList.AddChild(entryLayout);
        }

        private void AddDestination()
        {
            // Does nothing if no waypoint is selected. The same waypoint can be added more than
            // once, since List.Add allows duplicates.
            if (_allWaypointsList.IsSelected)
            {
                Order.Waypoints.Add(_allWaypointsList.SelectedItem);
                IGame.Message(_allWaypointsList.SelectedItem.Name, 0xFFFFFFFF);
                Update();
            }
        }

        private void MoveDestinationUp(int index)
        {
            //up
            if (index != 0)
            {
                Helper.Swap(Order.Waypoints, index - 1, index);
                Update();
            }
        }

        private void MoveDestinationDown(int index)
        {
            //down
            if (index != Order.Waypoints.Count - 1)
            {
                Helper.Swap(Order.Waypoints, index, index + 1);
                Update();
            }
        }

        #region SETUP

        /// <summary>
        /// Empty, because the Add, Up, Down and Del buttons already write into Order.Waypoints.
        /// </summary>
        public override void SaveInternal()
        {
        }

        private void RemoveDestination(int index)
        {
            Order.Waypoints.RemoveAt(index);
            Update();
        }

        #endregion

        /// <summary>
        /// Always passes, even when Order.Waypoints is empty.
        /// </summary>
        public override bool ValidationSucces()
        {
            return true;
        }
    }
}
