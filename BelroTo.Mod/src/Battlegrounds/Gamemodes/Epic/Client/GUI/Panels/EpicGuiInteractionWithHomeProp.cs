/*
 * Extends the container interaction panel for a home prop. It adds a line showing whether the prop
 * is the player's selected home and, if not, a button to make it so. InitialFill records the prop
 * and compares its grid tile id with the player's SelectedHome. SetPlayerHome sends that id to the
 * server and redraws at once.
 */
using BelroTo;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers.EpicControllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    internal class EpicGuiInteractionWithHomeProp : EpicGuiInteractionWithContainer
    {
        public new const string Name = "InteractionWithHomeProp";

        private PropGridCellObject _currentProp;
        private bool _playerHome;

        /// <summary>
        /// Calls the base rebuild first, then adds the home status label. The Set Home button is
        /// added only while this prop is not the current home.
        /// </summary>
        protected override GuiVBoxLayout RefreshActionsLayout()
        {
            base.RefreshActionsLayout();
            var currentHomeText = _playerHome ? "Current Home" : "Not home";
            ActionsLayout.AddChild(new GuiLabel {Text = currentHomeText, Size = new GuiSize(20, 5), TextSize = 3});
            if (!_playerHome)
            {
                ActionsLayout.AddChild(
                    new GuiButton("Set Home", SetPlayerHome)
                        {
                            Size = new GuiSize(20, 5),
                            TextSize = 3,
                            MouseOverColor = GuiColor.LightYellow,
                            MouseDownColor = GuiDefaultStyle.ButtonMouseDown
                        });
            }

            return ActionsLayout;
        }

        public override void InitialFill(PropGridCellObject homeProp)
        {
            base.InitialFill(homeProp);
            _currentProp = homeProp;
            // The comparison uses the grid tile id from PropObjectMapper, the same value
            // SetPlayerHome later sends to the server.
            _playerHome = EpicClientController.Self.MyPlayer.SelectedHome == PropObjectMapper.GridTileId(homeProp);
            RefreshActionsLayout();
        }

        public void SetPlayerHome()
        {
            if (_currentProp == null)
            {
                return;
            }

            EpicNetworkConstructing.SetPlayerHome.SendToServer(PropObjectMapper.GridTileId(_currentProp));
            // The flag is set without waiting for a server reply, so the redraw that follows drops
            // the Set Home button straight away.
            _playerHome = true;
            RefreshActionsLayout();
        }

        /// <summary>
        /// Detaches the container state and its change callback, returns to Spawned, hides the
        /// panel, then tells the server the interaction has ended.
        /// </summary>
        public override void Close()
        {
            Containers.CurrentContainer = null;
            Containers.OnCurrentContainerContentsChanged = null;
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;

            BelroTo.Game.GuiManager.HideControl(Name);
            EpicNetworkContainers.StopInteraction.SendToServer();
        }
    }
}
