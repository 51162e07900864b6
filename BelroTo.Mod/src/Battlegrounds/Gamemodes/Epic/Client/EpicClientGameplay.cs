/*
 * Drives the client side of the Epic gamemode: it registers the GUI panels, tells the server the
 * player has joined, and runs a per-frame handler chosen by the current client state. The
 * constructor builds the helper objects, stores itself in the static Gameplay field and registers
 * every panel under a string key. Later calls reach those panels by the same keys, so each key
 * must match its registration exactly. Activate adds the aim and status widgets and subscribes
 * Update to battle frames; Exit removes only that frame subscription. While the player is spawned,
 * a camera raycast caches the prop under the crosshair, and pressing E sends that prop to an
 * interaction panel or to a server request chosen by its type and groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Fractions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.GlobalMap;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers.EpicControllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Sdk.Logging;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Sdk;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client
{
    class EpicClientGameplay
    {
        /// <summary>
        /// Reads the static gamemode on every access rather than caching it, so it always follows
        /// whatever BelroTo.Game currently holds.
        /// </summary>
        private static global::BelroTo.Mod.Gamemode Game => global::BelroTo.Mod.BelroTo.Game;
        /// <summary>
        /// Set in the constructor, so it points at the most recently constructed instance.
        /// </summary>
        public static EpicClientGameplay Gameplay;
        /// <summary>
        /// Set by the container, home, production, construction-site and inventory paths to the key
        /// of the panel they fill. The faction and settlement paths leave it unchanged.
        /// </summary>
        public string CurrentPanelName { get; set; }
        public EpicConstructionPlacement ConstructionPlacement { get; }
        public EpicOwnershipCreator OwnershipCreator { get; private set; }
        /// <summary>
        /// Created in Activate as an empty widget that serves as the on-screen aim marker.
        /// </summary>
        private GuiObject _aim;
        /// <summary>
        /// Floating label that shows the looked-at prop's blueprint path. It is created lazily by
        /// CheckEntityRaycast. HidePropNameLabel dereferences it, so CheckEntityRaycast must have
        /// run at least once before; in the Spawned state it always runs before
        /// ProcessSpawnedInput.
        /// </summary>
        private GuiObject _entityRaycastDescription;
        /// <summary>
        /// Entity hit by the previous raycast. Comparing against it lets the grid search run only
        /// when the looked-at entity changes.
        /// </summary>
        private Entity _lastEntityRaycast;
        /// <summary>
        /// Grid prop matching _lastEntityRaycast, or null when the ray hits nothing or hits
        /// something that is not a grid prop. E interaction, the quick menu and UpdateSiteProgress
        /// all read it.
        /// </summary>
        private PropGridCellObject _lastEntityRaycastProp;
        /// <summary>
        /// Set to true by Activate; Exit does not reset it.
        /// </summary>
        public bool Activated;
        private static EpicLogger Logger = new EpicLogger(typeof(EpicClientGameplay));
        public GlobalMapClientGameplay GlobalMapClientGameplay { get; }
        public WallTool WallTool { get; set; }

        /// <summary>
        /// Creates the helpers before assigning Gameplay and before CreateGuiPanels, so anything
        /// reached from panel creation that reads the static Gameplay sees this fully built
        /// instance. The server is notified last.
        /// </summary>
        public EpicClientGameplay(Epic main)
        {
            ConstructionPlacement = new EpicConstructionPlacement();
            OwnershipCreator = new EpicOwnershipCreator();
            GlobalMapClientGameplay = new GlobalMapClientGameplay();
            WallTool = new WallTool();
            Gameplay = this;
            CreateGuiPanels();
            
            // Announces this client to the server with its Steam id and the character picked in
            // EpicClientController.
            EpicNetworkMessages.PlayerConnected.SendToServer(Engine.SteamId, EpicClientController.SelectedCharId);

            Logger.Info("Client gameplay is created");
        }
        
        /// <summary>
        /// Applies construction progress p to whichever prop the player is currently looking at,
        /// not to a site chosen by id. If nothing is cached or the cached prop is not a
        /// construction site, it only shows a message and returns.
        /// </summary>
        public void UpdateSiteProgress(float p)
        {
            if (_lastEntityRaycastProp == null){
                Game.Message("_lastEntityRaycastProp null");
                return;
            }

            // The as-cast yields null for any prop that is not a ConstructionSiteProp, which the
            // next check turns into an early return.
            var site = _lastEntityRaycastProp.Prop as ConstructionSiteProp;
            if (site == null){
                Game.Message("site null");
                return;
            }
            
            site.UpdateConstructionAnimation(p);
        }
        
        public void UpdateSiteProgress2(float p)
        {
            if (_lastEntityRaycastProp == null){
                Game.Message("_lastEntityRaycastProp null");
                return;
            }

            var site = _lastEntityRaycastProp.Prop as ConstructionSiteProp;
            if (site == null){
                Game.Message("site null");
                return;
            }
        }

        /// <summary>
        /// Call order matters here. The status panel must be registered before it is hidden, and
        /// the frame handler is subscribed last, so the first Update runs with the widgets already
        /// in place.
        /// </summary>
        public void Activate()
        {
            Epic.Main.ClientController.StartUpdatePropsVisibility();
            Activated = true;
            
            // Position (50, 50) uses the same 0–100 scale that CheckEntityRaycast produces by
            // multiplying projected coordinates by 100, which puts the marker at mid-screen.
            _aim = Game.ClientEntity.Gui.Add("");
            _aim.WidgetPosition = new Vector2(50f, 50f);
            _aim.WidgetSize = new Vector2(0.3F, 0.3F);
            _aim.BackgroundColor = new Color(204, 255, 0, 0).Value;
            _aim.UpdateWidget();

            // add panels

            Game.GuiManager.AddControl("statusPanel", CreateEpicStatusPanel());

            EpicGui.AddEpicGuiControls();
            Game.GuiManager.ShowControl("statusPanel", false);
            // Hides the authorization panel now. The delayed task queued in CreateGuiPanels still
            // shows it once its one-second delay expires.
            ShowAuthorization(false);

            // The true flag subscribes these handlers. Exit passes false only for Update, so the
            // connect and disconnect handlers stay registered.
            BattleEvent.BattleFrameStarted(Update, true);
            BattleEvent.NetworkPlayerConnected(OnPlayerConnected, true);
            BattleEvent.NetworkPlayerDisconnected(OnPlayerDisconnected, true);

            Logger.Info("Epic activated");
        }

        /// <summary>
        /// Each key registered here is what the rest of the class and GuiManager lookups use.
        /// Renaming a key means changing every GetControl and ShowControl call that uses it.
        /// </summary>
        private void CreateGuiPanels()
        {
            Game.GuiManager.AddControl("InventoryManagement", new EpicGuiInventoryManagement());
            Game.GuiManager.AddControl("InteractionWithContainer", new EpicGuiInteractionWithContainer());
            Game.GuiManager.AddControl("AuthorizationPanel", new EpicGuiAuthorizationPanel());
            Game.GuiManager.AddControl("Building", new EpicGuiConstructionProcessPanel());
            Game.GuiManager.AddControl("ActionsPanel", new EpicGuiActionsPanel());
            Game.GuiManager.AddControl("ProductionProp", new EpicProductionPropPanel());
            Game.GuiManager.AddControl("InteractionWithHomeProp", new EpicGuiInteractionWithHomeProp());
            Game.GuiManager.AddControl("FamilyManagement", new EpicFamilyManagementPanel());
            Game.GuiManager.AddControl("CreateCharacter", new EpicCreateCharacterPanel());
            Game.GuiManager.AddControl("WaypointsManagement", new EpicWaypointsManagementPanel());
            Game.GuiManager.AddControl("WaypointEdit", new EpicWaypointEditPanel());
            Game.GuiManager.AddControl("CharacterManagement", new EpicCharacterManagementPanel());
            Game.GuiManager.AddControl("SelectingOrderType", new EpicSelectingOrderTypePanel());
            Game.GuiManager.AddControl("MoveToPointOrderEdit", new EpicMoveToPointOrderEditPanel());
            Game.GuiManager.AddControl("CraftOrderEdit", new EpicCraftOrderEditPanel());
            Game.GuiManager.AddControl("HarvestingOrderEdit", new EpicHarvestingOrderEditPanel());
            Game.GuiManager.AddControl("ProductionOrderEdit", new EpicProductionOrderEditPanel());
            Game.GuiManager.AddControl("ContainerInteractionOrderEdit", new EpicContainerInteractionOrderEditPanel());
            Game.GuiManager.AddControl("SettlementUpdateOrderEdit", new EpicSettlementUpdateOrderEditPanel());
            Game.GuiManager.AddControl("ConstructionSiteUpdateOrderEdit", new EpicConstructionSiteUpdateOrderEditPanel());
            Game.GuiManager.AddControl("SettlementCreate", new EpicGuiSettlementCreatePanel());
            Game.GuiManager.AddControl("SettlementManagement", new EpicGuiSettlementManagementPanel());
            Game.GuiManager.AddControl("ArmyPanel", new GlobalMapArmyManagementPanel());
            Game.GuiManager.AddControl("SettlementPanel", new GlobalMapSettlementManagementPanel());
            Game.GuiManager.AddControl("ContextMenuPanel", new GlobalMapContextMenu());
            Game.GuiManager.AddControl("FactionCreate", new EpicFactionCreatePanel());
            Game.GuiManager.AddControl("FactionApllications", new EpicFactionApplicationsPanel());
            Game.GuiManager.AddControl("FactionManagement", new EpicFactionManagementPanel());
            Game.GuiManager.AddControl("FactionList", new EpicFactionListPanel());
            Game.GuiManager.AddControl("ChangeFactionRank", new EpicFactionChangeRankPanel());
            
            // Shows the authorization panel one second after the panels are created, through the
            // delayed action controller.
            Game.DelayedActionController.AddTask(()=>{ShowAuthorization(true);}, 1f);
        }

        /// <summary>
        /// Input is handled before state updates. A state change made by input, such as leaving the
        /// quick menu, is therefore already visible to UpdateState in the same frame.
        /// </summary>
        private void Update(float time){
            ClientInput(time);
            
            UpdateState(time);
        }
        
        /// <summary>
        /// Only the Harvesting, Crafting, PlacingConstruction and Constructing states do per-frame
        /// work here. Any enum value without a case throws ArgumentOutOfRangeException, so a new
        /// client state needs a case in this switch.
        /// </summary>
        private void UpdateState(float time){
            switch (EpicClientController.Self.CurrentState){
                case EpicClientController.EpicClientState.NotSpawned: break;
                case EpicClientController.EpicClientState.Spawned: break;
                case EpicClientController.EpicClientState.Harvesting:
                    EpicControllers.Harvesting.UpdateClientState();
                    break;
                case EpicClientController.EpicClientState.InQuickMenu:break;
                case EpicClientController.EpicClientState.Crafting:
                    (Game.GuiManager.GetControl("ActionProgressBar") as DurableActionProgressBar).Update();
                    break;
                case EpicClientController.EpicClientState.SelectingPlaceForConstruction:break;
                case EpicClientController.EpicClientState.PlacingConstruction:
                    EpicControllers.Constructing.UpdateClientState();
                    break;
                case EpicClientController.EpicClientState.Constructing:
                    EpicControllers.Constructing.UpdateClientState();
                    break;
                case EpicClientController.EpicClientState.GuiPanelOpened: break;
                case EpicClientController.EpicClientState.TestProjection:break;
                case EpicClientController.EpicClientState.WallTool:break;
                default: throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Routes keyboard handling by client state. Unlike UpdateState, unknown states fall to a
        /// default that silently returns.
        /// </summary>
        private void ClientInput(float time)
        {
            switch (EpicClientController.Self.CurrentState){
                case EpicClientController.EpicClientState.NotSpawned:
                    // A space press while dead or not yet spawned asks the server for a respawn.
                    if (InputHandler.KeyClicked(KeyCode.Space)){
                        EpicNetworkDeadAgents.SendRespawn.SendToServer();
                    }
                    break;
                    
                case EpicClientController.EpicClientState.Spawned:
                    CheckEntityRaycast();
                    ProcessSpawnedInput();
                    break;
                    
                case EpicClientController.EpicClientState.Harvesting:
                    EpicControllers.Harvesting.UpdateClientInput();
                    break;
                    
                case EpicClientController.EpicClientState.InQuickMenu:
                    // The quick menu lasts only while R is held. On release the state returns to
                    // Spawned and the CraftingPanel control is removed, so each opening builds a
                    // fresh panel bound to the prop in sight at that moment.
                    if (!Input.KeyDown(KeyCode.R)){
                        EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
                        Game.GuiManager.RemoveControl("CraftingPanel");
                    }
                    break;
                    
                case EpicClientController.EpicClientState.Crafting:
                    EpicControllers.Crafting.UpdateClientInput();
                    break;
                    
                case EpicClientController.EpicClientState.GuiPanelOpened:
                    break;
                    
                // Construction selection, placement and building each hand input to their own
                // controller or to ConstructionPlacement.
                case EpicClientController.EpicClientState.SelectingPlaceForConstruction:
                    ConstructionPlacement.PropSelectionUpdate(time);
                    break;
                    
                case EpicClientController.EpicClientState.PlacingConstruction:
                    EpicControllers.Constructing.UpdateClientPlacingInput();
                    break;
                    
                case EpicClientController.EpicClientState.Constructing:
                    EpicControllers.Constructing.UpdateClientConstructingInput();
                    break;

                case EpicClientController.EpicClientState.TestProjection:
                    GlobalMapClientGameplay.ProcessGlobalMapRaycast(time);

                    // Switch between RTS && 1st-person mode
                    if (InputHandler.KeyClicked(KeyCode.I))
                        GlobalMapClientGameplay.SwitchToEpicMode();

                    break;
                    
                // States without their own case, such as WallTool, take no input here.
                default: return;
            }
        }

        private void ProcessSpawnedInput(){
            if (InputHandler.KeyClicked(KeyCode.E) && _lastEntityRaycastProp != null)
                InteractWithProp(_lastEntityRaycastProp);

            if (InputHandler.KeyRaised(KeyCode.I)){
                HidePropNameLabel();
                ShowInventory(true);
            }

            if (InputHandler.KeyDown(KeyCode.R)){
                HidePropNameLabel();
                ShowQuickMenu();
            }

            if (InputHandler.KeyRaised(KeyCode.J))
                ShowActionsPanel(true);

            if (InputHandler.KeyClicked(KeyCode.B)){
                HidePropNameLabel();
                StartConstructionPlacement();
            }

            if (InputHandler.KeyClicked(KeyCode.U))
                GlobalMapClientGameplay.SwitchToRtsMode();
            if (InputHandler.KeyClicked(KeyCode.Y)){
                HidePropNameLabel();
                ShowFactionsList();
            }

            if (InputHandler.KeyClicked(KeyCode.T)){
                HidePropNameLabel();
                ShowFactionManagement();
            }
        }

        /// <summary>
        /// Passes the player's faction to the list panel even when it is null.
        /// ShowFactionManagement rejects that case instead.
        /// </summary>
        private void ShowFactionsList(){
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.GuiPanelOpened;
            var panel = Game.GuiManager.GetControl<EpicFactionListPanel>("FactionList");
            panel.FactionInfo = EpicClientController.Self.MyPlayer.Faction;
            panel.InitialFill();
            Game.GuiManager.ShowControl("FactionList", true);
        }

        /// <summary>
        /// Returns before touching state or the panel when the player has no faction, so the state
        /// stays Spawned.
        /// </summary>
        private void ShowFactionManagement(){
            Game.Message("ShowFactionManagement " + EpicClientController.Self.MyPlayer.Faction);
            if (EpicClientController.Self.MyPlayer.Faction == null){
                Game.Message("You are not in a faction yet");
                return;
            }
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.GuiPanelOpened;
            var panel = Game.GuiManager.GetControl<EpicFactionManagementPanel>("FactionManagement");
            panel.FactionInfo = EpicClientController.Self.MyPlayer.Faction;
            panel.InitialFill();
            Game.GuiManager.ShowControl("FactionManagement", true);
        }

        /// <summary>
        /// Each frame it casts a ray from the camera, finds which grid prop owns the hit entity,
        /// caches that prop and positions its name label over the hit point.
        /// </summary>
        private void CheckEntityRaycast(){
            RaycastHit hit;
            if (_entityRaycastDescription == null){
                _entityRaycastDescription = Game.ClientEntity.Gui.Add("");
                _entityRaycastDescription.WidgetSize = new Vector2(1f, 1f);
            }

            // The ray starts at the viewer and uses the camera's forward vector scaled by 10. The
            // filter covers objects and terrain and keeps hidden objects.
            World.Scene.Raycast(
                Camera.ViewerPosition.Translation,
                Camera.ViewerPosition.Forward * 10f,
                RaycastFlags.All,
                PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain, PhysicsQueryFlags.None, 0, PhysicsFilterType.KeepHidden),
                out hit);

            // When the same entity is hit again, the cached prop is reused and the grid scan is
            // skipped.
            if (hit.Entity != _lastEntityRaycast){
                _lastEntityRaycast = hit.Entity;

                if (hit.Entity == null){
                    _lastEntityRaycastProp = null;
                    _entityRaycastDescription.Content = "";
                }

                else{
                    // Searches each non-null prop grid for the tile at the hit position and takes
                    // the first tile that holds a prop for the hit entity.
                    var prop = GridHelper.PropGrids.Where(g => g != null)
                        .Select(t => t.GetTile(hit.Position))
                        .Where(p => p.GetProp(hit.Entity) != null)
                        .Select(y => y.GetProp(hit.Entity))
                        .FirstOrDefault();

                    if (prop != null){
                        _lastEntityRaycastProp = prop;
                        // Both branches clear the label text, and the check below refills it when
                        // a prop was found.
                        _entityRaycastDescription.Content = "";
                    }
                    else{
                        _entityRaycastDescription.Content = "";
                        _lastEntityRaycastProp = null;
                    }
                }
            }

            // The label is refilled whenever it is blank and a prop is cached. Text cleared by
            // HidePropNameLabel therefore returns on the next Spawned frame, but it stays hidden
            // while a panel state keeps this method from running.
            if (_lastEntityRaycastProp != null && _entityRaycastDescription.Content == "")
                _entityRaycastDescription.Content = _lastEntityRaycastProp.Blueprint?.Path ?? "Empty";

            // Pressing G prints the hash codes of the hit entity, the cached entity and the cached
            // prop as messages.
            if (InputHandler.KeyClicked(KeyCode.G)){
                Game.Message("hit " + (hit.Entity == null ? "null" : hit.Entity.GetHashCode().ToString()));
                Game.Message("_lastEntityRaycast " + (_lastEntityRaycast == null ? "null" : _lastEntityRaycast.GetHashCode().ToString()));
                Game.Message("_lastEntityRaycastProp " + _lastEntityRaycastProp);

                if (_lastEntityRaycastProp != null)
                    Game.Message("_lastEntityRaycastProp.Entity " + _lastEntityRaycastProp.Entity.GetHashCode());
            }

            // Projects the hit point to screen space, shifts it left by 0.01 and scales it to the
            // 0–100 widget range. For example, a projection of (0.5, 0.5) becomes (0.49, 0.5) and
            // then a position of (49, 50).
            if (_entityRaycastDescription.Content != ""){
                var projection = World.View.Project(hit.Position).XY;
                projection.X -= 0.01f;
                _entityRaycastDescription.WidgetPosition = projection * 100f;
                _entityRaycastDescription.UpdateWidget();
            }
        }

        /// <summary>
        /// Branch order decides the route for props that belong to several groups. Any prop in
        /// GroupHome goes to home interaction, including one that is also a settlement base. A prop
        /// matching no branch only logs a warning.
        /// </summary>
        private void InteractWithProp(PropGridCellObject prop){
            HidePropNameLabel();
            
            if (prop.PropType.HasGroup(GroupType.GroupHome) && prop.PropType.HasGroup(GroupType.GroupSettlementBase)){
                InteractWithHomeProp(prop);
                return;
            }
            
            if (prop.PropType.HasGroup(GroupType.GroupHome)){
                InteractWithHomeProp(prop);
            }

            else if (prop.PropType.HasGroup(GroupType.GroupContainer))
                InteractWithContainer(prop);

            else if (prop.PropType == PropType.ItemContainer){
                // Grid id, tile id and local id together identify the prop to the server, which
                // handles the pickup.
                EpicNetworkInventoryManagement.PickItem.SendToServer(
                    prop.Position.GridId,
                    prop.Position.TileId,
                    prop.LocalId
                );
            }

            else if (prop.PropType.HasGroup(GroupType.GroupHarvestable)){
                EpicControllers.Harvesting.InteractWithHarvestable(prop);
            }

            else if (prop.PropType == PropType.ConstructionSite)
                InteractWithConstructionSite(prop);

            else if (prop.PropType.HasGroup(GroupType.GroupProductionProp))
                InteractWithProductionProp(prop);

            else if (prop.PropType.HasGroup(GroupType.GroupSettlementBase))
                InteractWithSettlementBase(prop);
            
            else
                Logger.Warning("Unsuccessful attempt to interact with prop: " + prop.PropType.Name);
        }

        /// <summary>
        /// Clears the label and pushes the change to the widget immediately, so it vanishes before
        /// a panel opens.
        /// </summary>
        private void HidePropNameLabel(){
            _entityRaycastDescription.Content = "";
            _entityRaycastDescription.UpdateWidget();
        }

        /// <summary>
        /// The ownership check runs on the client before anything changes. The panel is filled
        /// before it is shown, and the server is told about the interaction last.
        /// </summary>
        public void InteractWithContainer(PropGridCellObject prop){
            if (OwnershipGrid.BelongsToSomeoneElseClient(prop)){
                GeneralClientMessages.AddMessage("Container belongs to someone else", GuiColor.Red);
                return;
            }

            ((EpicGuiInteractionWithContainer) Game.GuiManager.GetControl("InteractionWithContainer")).InitialFill(prop);
            CurrentPanelName = "InteractionWithContainer";
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.GuiPanelOpened;
            Game.GuiManager.ShowControl("InteractionWithContainer", true);
            EpicNetworkContainers.StartInteraction.SendToServer(prop.Position.GridId, prop.Position.TileId, prop.LocalId);
        }

        /// <summary>
        /// Uses the same container StartInteraction message as InteractWithContainer.
        /// </summary>
        private void InteractWithHomeProp(PropGridCellObject prop){
            if (OwnershipGrid.BelongsToSomeoneElseClient(prop)){
                GeneralClientMessages.AddMessage("Home belongs to someone else", GuiColor.Red);
                return;
            }

            ((EpicGuiInteractionWithHomeProp) Game.GuiManager.GetControl("InteractionWithHomeProp")).InitialFill(prop);
            CurrentPanelName = "InteractionWithHomeProp";
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.GuiPanelOpened;
            Game.GuiManager.ShowControl("InteractionWithHomeProp", true);
            EpicNetworkContainers.StartInteraction.SendToServer(prop.Position.GridId, prop.Position.TileId, prop.LocalId);
        }

        /// <summary>
        /// Opens the panel locally only and sends no server message, unlike the container and home
        /// paths.
        /// </summary>
        private void InteractWithProductionProp(PropGridCellObject prop){
            if (OwnershipGrid.BelongsToSomeoneElseClient(prop)){
                GeneralClientMessages.AddMessage("Production belongs to someone else", GuiColor.Red);
                return;
            }

            ((EpicProductionPropPanel) Game.GuiManager.GetControl("ProductionProp")).InitialFill(prop);
            CurrentPanelName = "ProductionProp";
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.GuiPanelOpened;
            Game.GuiManager.ShowControl("ProductionProp", true);
        }

        /// <summary>
        /// Sets the state and fills the Building panel but never shows it here. It only sends
        /// ConstructionSiteInteractionRequest to the server.
        /// </summary>
        private void InteractWithConstructionSite(PropGridCellObject prop){
            if (OwnershipGrid.BelongsToSomeoneElseClient(prop)){
                GeneralClientMessages.AddMessage("Construction belongs to someone else", GuiColor.Red);
                return;
            }

            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.GuiPanelOpened;
            ((EpicGuiConstructionProcessPanel) Game.GuiManager.GetControl("Building")).InitialFill(prop);
            CurrentPanelName = "Building";
            
            EpicNetworkConstructing.ConstructionSiteInteractionRequest.SendToServer(
                prop.Position.GridId, 
                prop.Position.TileId, 
                prop.LocalId);
        }

        /// <summary>
        /// Sends the prop's grid and tile as a GridTileIdDto and prefills both settlement panels.
        /// The client state is not changed and neither panel is shown here.
        /// </summary>
        private void InteractWithSettlementBase(PropGridCellObject prop){
            if (OwnershipGrid.BelongsToSomeoneElseClient(prop)){
                GeneralClientMessages.AddMessage("Production belongs to someone else", GuiColor.Red);
                return;
            }

            GridTileIdDto gridTile = PropObjectMapper.GridTileId(prop);

            EpicNetworkSettlement.RequestSettlementManagementProp.SendToServer(gridTile);
            
            Game.GuiManager.GetControl<EpicGuiSettlementCreatePanel>("SettlementCreate").InitialFill(prop);
            Game.GuiManager.GetControl<EpicGuiSettlementManagementPanel>("SettlementManagement").InitialFill(prop);
        }

        /// <summary>
        /// Passes the currently cached prop, which may be null, to the new quick menu. The control
        /// is added here and removed when R is released.
        /// </summary>
        private void ShowQuickMenu(){
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.InQuickMenu;
            Game.GuiManager.AddControl("CraftingPanel", new EpicQuickMenuPanel(_lastEntityRaycastProp));
            Game.GuiManager.ShowControl("CraftingPanel", true);
        }

        /// <summary>
        /// With false it only hides the panel and does not reset the client state.
        /// </summary>
        private void ShowInventory(bool show){
            if (!show){
                Game.GuiManager.HideControl("InventoryManagement");
                return;
            }

            ((EpicGuiInventoryManagement) Game.GuiManager.GetControl("InventoryManagement")).FillInfo();
            CurrentPanelName = "InventoryManagement";
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.GuiPanelOpened;
            Game.GuiManager.ShowControl("InventoryManagement", true);
        }

        private void ShowAuthorization(bool show){
            if (!show){
                Game.GuiManager.HideControl("AuthorizationPanel");
                return;
            }

            Game.GuiManager.ShowControl("AuthorizationPanel", true);
        }

        private void ShowActionsPanel(bool show){
            if (!show){
                Game.GuiManager.HideControl("ActionsPanel");
                return;
            }

            Game.GuiManager.ShowControl("ActionsPanel", true);
        }

        /// <summary>
        /// Keeps building actions whose finished prop is not a wall and that the current character
        /// can start. With none left, it shows a message and the state stays Spawned.
        /// </summary>
        private void StartConstructionPlacement(){
            List<BuildingAction> actions = EpicTypesClasses.Self.BuildingActions
                .Where(action => !action.FinishedProp.HasGroup(GroupType.GroupWall))
                .Where(action => action.CanBeStartedByAgent(EpicClientController.Self.MyCharacter))
                .ToList();

            if (actions.Count > 0){
                EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.SelectingPlaceForConstruction;
                ConstructionPlacement.Start(actions);
            }
            else{
                Game.Message("No available constructions");
            }
        }

        /// <summary>
        /// Refreshing the status panel re-evaluates its label, so the online count follows connects
        /// and disconnects.
        /// </summary>
        private void OnPlayerConnected(Player player){
            Game.GuiManager.RefreshControl("statusPanel");
        }

        private void OnPlayerDisconnected(Player player){
            Game.GuiManager.RefreshControl("statusPanel");
        }

        /// <summary>
        /// Counts only players whose name is not empty. For example, with three players connected
        /// and one unnamed, the label reads "2 Players online".
        /// </summary>
        private string GetContextMenu(){
            return "Hello " + Epic.PlayerName + "\n" + Network.Players.Count(player => !player.Name.Equals("")) + " Players online\n";
        }

        /// <summary>
        /// Unsubscribes only the frame handler. Widgets, panels and the connect and disconnect
        /// handlers are left in place.
        /// </summary>
        internal void Exit(){
            BattleEvent.BattleFrameStarted(Update, false);
        }

        /// <summary>
        /// The label takes GetContextMenu as a TextFunction instead of fixed text, so each refresh
        /// recomputes the greeting and the player count.
        /// </summary>
        public GuiPanel CreateEpicStatusPanel(){
            GuiPanel panel = new GuiPanel{
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                VerticalAlignment = GuiVerticalAlignment.Top,
                BackColor = new GuiColor(GuiNamedColor.LightGray),
            };

            GuiVBoxLayout hbox = new GuiVBoxLayout();

            GuiLabel label = new GuiLabel{
                TextFunction = GetContextMenu,
                Size = new GuiSize(12f, 10f),
                TextSize = 2f,
            };

            // Add label to the next layout.
            hbox.AddChild(label);

            // Add layout into the primary panel.
            panel.Layout = hbox;
            return panel;
        }
    }
}
