/*
 * Base panel for moving things between an agent's inventory and a container. Its header has a
 * close action, and below it sit the agent's contents, an actions column and the container's
 * contents in one row. It listens to both contents panels, and its base handlers keep at most one
 * side selected, recording which side in ItemOwner and exposing the choice through typed Selected*
 * properties. Subclasses fill ActionsLayout and may override the handlers. Close returns the
 * client to the Spawned state and detaches the current container.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers.EpicControllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    internal abstract class AbstractContainerInteractionPanel : GuiPanel
    {
        public AbstractContainerInteractionPanel()
        {
            // Stays None until the first selection on either side. The removal handlers leave it
            // unchanged.
            ItemOwner = SelectedItemOwner.None;
            var layout = new GuiVBoxLayout();
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            layout.AddChild(new PanelHeader(Close, 60f, 10f, ""));
            layout.AddSeparator(0.5f);
            layout.AddChild(CreateBodyLayout());
            Layout = layout;
        }

        /// <summary>
        /// Records which panel the latest selection came from.
        /// </summary>
        public enum SelectedItemOwner
        {
            None,
            Agent,
            Container
        }

        public SelectedItemOwner ItemOwner { get; private set; }
        protected EpicEntityContentsGui AgentsContentPanel     { get; private set; }
        protected EpicEntityContentsGui ContainersContentPanel { get; private set; }
        protected GuiVBoxLayout      ActionsLayout         { get; private set; }
        
        /// <summary>
        /// Prefers the agent side. The base handlers clear the other side on every selection, so
        /// normally only one side is non-null.
        /// </summary>
        protected IInventoryElement       SelectedElement                { get { return SelectedAgentsElement ?? SelectedContainersElement;                                                                   } }
        protected IInventoryElement       SelectedAgentsElement          { get; private set; }
        protected IInventoryElement       SelectedContainersElement      { get; private set; }
        /// <summary>
        /// These typed views return null when that side has no selection or holds the other element
        /// type.
        /// </summary>
        protected EpicItem SelectedAgentsItem     { get { return SelectedAgentsElement as EpicItem;     } }
        protected EpicResource    SelectedAgentsResource { get { return SelectedAgentsElement as EpicResource; } }
        protected EpicItem        SelectedContainersItem     { get { return SelectedContainersElement as EpicItem;     } }
        protected EpicResource    SelectedContainersResource { get { return SelectedContainersElement as EpicResource; } }

        protected GuiHBoxLayout CreateBodyLayout()
        {
            // Both panels start with null contents and empty names, so they show empty grids until
            // SetContents is called on them.
            AgentsContentPanel     = new EpicEntityContentsGui(null, "");
            ContainersContentPanel = new EpicEntityContentsGui(null, "");
            ActionsLayout          = new GuiVBoxLayout();

            // Subscribed straight after creation, before anything can be selected.
            AgentsContentPanel.ElementSelected     += PlayerElementSelected;
            AgentsContentPanel.SelectionRemoved    += PlayerElementRemoveSelection;
            ContainersContentPanel.ElementSelected += ContainersElementSelected;
            ContainersContentPanel.SelectionRemoved += ContainersElementRemoveSelection;

            var hLayout = new GuiHBoxLayout();
            hLayout.AddChild(AgentsContentPanel);
            hLayout.AddSeparator(0.5f);
            hLayout.AddChild(ActionsLayout);
            hLayout.AddSeparator(0.5f);
            hLayout.AddChild(ContainersContentPanel);
            return hLayout;

        }

        /// <summary>
        /// The base version returns the layout unchanged.
        /// </summary>
        protected virtual GuiVBoxLayout RefreshActionsLayout()
        {
            return ActionsLayout;
        }

        protected virtual void PlayerElementSelected(IInventoryElement element)
        {
            ItemOwner              = SelectedItemOwner.Agent;
            SelectedAgentsElement = element;
            // Clearing the container side with fireEvent true runs
            // ContainersElementRemoveSelection, which nulls SelectedContainersElement.
            ContainersContentPanel.RemoveSelection(true);
        }

        protected virtual void ContainersElementSelected(IInventoryElement element)
        {
            ItemOwner = SelectedItemOwner.Container;
            SelectedContainersElement = element;
            AgentsContentPanel.RemoveSelection(true);
        }
        protected virtual void PlayerElementRemoveSelection()
        {
            SelectedAgentsElement = null;
        }
        protected virtual void ContainersElementRemoveSelection()
        {
            SelectedContainersElement = null;
        }

        public override void Close()
        {
            EpicClientController.Self.CurrentState  = EpicClientController.EpicClientState.Spawned;
            Visible                     = false;
            // Clears the shared current container and drops the change callback set for it.
            Controllers.EpicControllers.Containers.CurrentContainer = null;
            Controllers.EpicControllers.Containers.OnCurrentContainerContentsChanged = null;
        }
    }
}
