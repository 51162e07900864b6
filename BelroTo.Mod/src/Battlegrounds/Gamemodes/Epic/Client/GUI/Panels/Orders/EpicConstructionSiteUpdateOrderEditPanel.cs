/*
 * Edits a construction-site update order with two side-by-side lists of the player's waypoints
 * that have a prop: one picks the construction site, the other the container. The base class
 * builds the frame and calls CreateAndAddBody, which adds both lists and a Save button. Update
 * fills the lists and preselects the order's waypoints. On Save, a construction site is required,
 * and SaveInternal writes both choices into the order.
 */
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders
{
    internal class EpicConstructionSiteUpdateOrderEditPanel : AbstractOrderEditPanel<EpicConstructionSiteUpdateAiOrder>
    {
        /// <summary>
        /// The control name returned as PanelName, which the base Close uses to hide this panel.
        /// </summary>
        public const string Name = "ConstructionSiteUpdateOrderEdit";

        #region Elements

        private GuiItemList<EpicWaypoint> _constructionSiteWaypointsList;
        private GuiItemList<EpicWaypoint> _containerWaypointsList;

        #endregion

        protected override string PanelName => Name;

        /// <summary>
        /// Both lists offer the same candidates: the player's waypoints that have a prop. The
        /// choice in each list decides its role; the order's own waypoints, while the player still
        /// has them, start selected.
        /// </summary>
        public override void Update()
        {
            // Each list gets its own ToList copy, rebuilt from the player's current waypoints on
            // every Update.
            _constructionSiteWaypointsList.SetItems(EpicClientController.Self.MyPlayer.Waypoints
                .Where(waypoint => waypoint.HasProp).ToList());
            _containerWaypointsList.SetItems(EpicClientController.Self.MyPlayer.Waypoints
                .Where(waypoint => waypoint.HasProp).ToList());

            // Contains is checked against all of the player's waypoints, not the filtered list. An
            // order waypoint that is null or no longer among them skips SetSelectedItem.
            if (EpicClientController.Self.MyPlayer.Waypoints.Contains(Order.ConstructionWaypoint))
                _constructionSiteWaypointsList.SetSelectedItem(Order.ConstructionWaypoint);
            if (EpicClientController.Self.MyPlayer.Waypoints.Contains(Order.ContainerWaypoint))
                _containerWaypointsList.SetSelectedItem(Order.ContainerWaypoint);
        }

        #region Creation

        protected override void CreateAndAddBody(GuiVBoxLayout mainLayout)
        {
            var bodyLayout = new GuiHBoxLayout();

            #region ConstructionSite

            var constructionLayout = new GuiVBoxLayout();
            constructionLayout.AddChild(GuiDefaultStyle.CreateLabel("Construction site:"));

            // The list is created once with the panel and kept across InitialFill calls; only its
            // items and selection change.
            _constructionSiteWaypointsList =
                new GuiItemList<EpicWaypoint>(waypoint => waypoint.Name, 35.0f, 50.0f, true)
                {
                    ElementSize = new GuiSize(30.0f, 5.0f)
                };
            _constructionSiteWaypointsList.TextSize = 2.0f;
            constructionLayout.AddChild(_constructionSiteWaypointsList);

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
            // Either selection may be null here; only the construction site has been validated.
            Order.ConstructionWaypoint = _constructionSiteWaypointsList.SelectedItem;
            Order.ContainerWaypoint = _containerWaypointsList.SelectedItem;
            // The container is optional, and this flag records whether one was chosen, so a null
            // ContainerWaypoint gives false.
            Order.HasContainerWaypoint = Order.ContainerWaypoint != null;
        }

        public override bool ValidationSucces()
        {
            // Only the construction site is required; a missing container still passes.
            if (_constructionSiteWaypointsList.SelectedItem == null)
            {
                Game.Message("Construction site is null!");
                return false;
            }

            return true;
        }
    }
}
