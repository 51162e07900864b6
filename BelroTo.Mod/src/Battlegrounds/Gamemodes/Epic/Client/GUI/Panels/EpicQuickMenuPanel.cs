/*
 * Builds the radial quick menu for a targeted grid prop, or for no prop when none is targeted. The
 * constructor fills crafting, harvesting and building sub-menus with the actions the local
 * character can start, skipping any empty list. It then adds buttons that depend on ownership of
 * the prop and of the player's position, and finally the family, actions overview and waypoints
 * buttons. Each callback starts a client action, sends a network request, or shows another panel
 * through the GUI manager, using the prop stored at construction.
 */
using System.Collections.Generic;
using System.Linq;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers.EpicControllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction.EpicNetworkConstructing;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction.EpicNetworkWalls;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    class EpicQuickMenuPanel : GuiPanel
    {
        /// <summary>
        /// Shortcut to the game's global GUI manager, used to fetch, show and hide other panels by
        /// name.
        /// </summary>
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        /// <summary>
        /// Close hides the control registered under this key.
        /// </summary>
        public const string Name = "CraftingPanel";

        /// <summary>
        /// Can be null; Deconstruct is offered only when it is not, but the Waypoints panel
        /// receives it either way.
        /// </summary>
        private readonly PropGridCellObject _selectedProp;

        public EpicQuickMenuPanel(PropGridCellObject _currentRaycastedObject)
        {
            _selectedProp = _currentRaycastedObject;

            GuiRadialLayout radialLayout = new GuiRadialLayout(Close);
            List<CraftingAction> availableCraftingActions = GetAvailableCraftingActions();
            if (availableCraftingActions.Count > 0)
            {
                radialLayout.AddChild(CreateCraftingMenu(availableCraftingActions));
            }

            List<HarvestingAction> availableHarvestingActions = GetAvailableHarvestingActions();
            if (availableHarvestingActions.Count > 0)
            {
                radialLayout.AddChild(CreateHarvestingMenu(availableHarvestingActions));
            }

            List<BuildingAction> availableBuildingActions = GetAvailableBuildingActions();
            if (availableBuildingActions.Count > 0)
            {
                radialLayout.AddChild(CreateBuildingMenu(availableBuildingActions));
            }

            // Deconstruct needs a targeted prop that no other client owns.
            if (_currentRaycastedObject != null && !OwnershipGrid.BelongsToSomeoneElseClient(_currentRaycastedObject))
            {
                radialLayout.AddChild(new GuiButton("Deconstruct", DeconstructProp));
            }

            // Wall designing is offered only while the local agent stands on ground the ownership
            // grid assigns to this player.
            if (OwnershipGrid.BelongsToPlayer(Sdk.Internals.Network.Network.MyPlayer.Agent.Position.Translation, EpicClientController.Self.MyPlayer))
            {
                radialLayout.AddChild(new GuiButton("Wall constructor", StartWallDesigning));
            }

            // These remaining buttons are added every time, whatever is targeted.
            radialLayout.AddChild(new GuiButton("Family management", ShowFamilyManagementMenu));

            radialLayout.AddChild(new GuiButton("Actions overview", OpenActionsOverviewPanel));
            radialLayout.AddChild(new GuiButton("Waypoints", OpenWaypointsPanel));

            Layout = radialLayout;
        }

        private GuiSubMenu CreateCraftingMenu(List<CraftingAction> actions)
        {
            var subLayout = new GuiSubMenu("Crafting");
            foreach (var craftingAction in actions)
            {
                // Each button's lambda captures its own action through this local.
                var action = craftingAction;
                subLayout.AddChild(new GuiButton(action.ToString(), () => StartCraftItemClient(action)));
            }
            return subLayout;
        }

        private GuiSubMenu CreateHarvestingMenu(List<HarvestingAction> actions)
        {
            var subLayout = new GuiSubMenu("Harvesting");
            foreach (HarvestingAction harvestingAction in actions)
            {
                var action = harvestingAction;
                subLayout.AddChild(new GuiButton(action.MachineName, () => StartHarvesting(action)));
            }
            return subLayout;
        }

        private GuiSubMenu CreateBuildingMenu(List<BuildingAction> actions)
        {
            var subLayout = new GuiSubMenu("Building");
            foreach (BuildingAction craftingAction in actions)
            {
                var action = craftingAction;
                // The full building list goes along with the chosen action, so placement receives
                // every option plus the selection.
                subLayout.AddChild(new GuiButton(action.MachineName, () => StartPlacing(actions, action)));
            }
            return subLayout;
        }

        private List<HarvestingAction> GetAvailableHarvestingActions()
        {
            EpicCharacter agent = EpicClientController.Self.MyCharacter;
            // Only harvesting actions with no prop attached are listed, then narrowed to those the
            // character can start.
            return EpicTypesClasses.Self.HarvestingActions
                .Where(action => action.Prop == null && action.CanBeStartedByAgent(agent))
                .ToList();
        }

        private List<CraftingAction> GetAvailableCraftingActions()
        {
            EpicCharacter agent = EpicClientController.Self.MyCharacter;
            // Same filter as harvesting: crafting actions that need no production prop and that
            // the character can start.
            return EpicTypesClasses.Self.CraftingActions
                .Where(action => action.PropForProduction == null && action.CanBeStartedByAgent(agent))
                .ToList();
        }

        private List<BuildingAction> GetAvailableBuildingActions()
        {
            EpicCharacter agent = EpicClientController.Self.MyCharacter;
            // Actions whose finished prop belongs to the wall group are left out; this menu
            // reaches walls only through the wall constructor button.
            return EpicTypesClasses.Self.BuildingActions
                    .Where(action => !action.FinishedProp.HasGroup(GroupType.GroupWall) && action.CanBeStartedByAgent(agent))
                    .ToList();
        }

        private void StartCraftItemClient(CraftingAction action)
        {
            Crafting.CraftItemClient(action);
        }

        private void StartHarvesting(HarvestingAction action)
        {
            Harvesting.StartHarvestingClient(action);
        }

        private void StartPlacing(List<BuildingAction> actions, BuildingAction selected)
        {
            // The client state is switched first, then construction placement is started with the
            // list and the chosen action.
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.SelectingPlaceForConstruction;
            EpicClientGameplay.Gameplay.ConstructionPlacement.Start(actions, selected);
        }

        private void ShowFamilyManagementMenu()
        {
            // The cast throws InvalidCastException if the control under this name is not a family
            // management panel.
            var control = (EpicFamilyManagementPanel)GuiManager.GetControl("FamilyManagement");
            GuiManager.ShowControl("FamilyManagement", true);
            // Here the panel is shown before it is filled; the waypoints panel below is filled
            // first.
            control.InitialFill();
        }

        private void OpenActionsOverviewPanel()
        {
            GuiManager.ShowControl("ActionsPanel", true);
        }

        private void OpenWaypointsPanel()
        {
            var control = (EpicWaypointsManagementPanel)GuiManager.GetControl("WaypointsManagement");
            control.InitialFill(_selectedProp);
            GuiManager.ShowControl("WaypointsManagement", true);
        }

        private void DeconstructProp()
        {
            // The server request identifies the prop by its grid tile id rather than the object
            // itself.
            NetworkInteraction.EpicNetworkConstructing.DeconstructProp.SendToServer(PropObjectMapper.GridTileId(_selectedProp));
        }

        private void StartWallDesigning()
        {
            RequestWallDraftEditing.SendToServer();
        }

        /// <summary>
        /// Given to the radial layout as its close callback; it hides this panel by its Name.
        /// </summary>
        private void Close()
        {
            GuiManager.HideControl(Name);
        }
    }
}
