/*
 * Runs the client side of the global map. Each frame, ProcessGlobalMapRaycast adds time toward a
 * periodic refresh, reads the mouse buttons and raycasts from the cursor. A left click selects a
 * settlement or army, a long right press opens a context menu, and a short right press places a
 * move order. UpdateMapState pulls map info from the master server and rebuilds the settlement and
 * army props, the two lookup dictionaries and, for the player's own armies, the hidden order
 * markers. LastSelectedEntityId, _leftMbEntity and _selectedEntityMarkers carry selection state
 * between SelectGlobalMapEntity, which shows the owner's panel and markers, and
 * ProcessDefaultOrder, which adds markers and posts the army's whole order list back.
 * SwitchToRtsMode lifts the camera, hides nearby props and loads the map; SwitchToEpicMode removes
 * the map props and restores the normal camera and state.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.GlobalMap;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client
{
    internal class GlobalMapClientGameplay
    {
        /// <summary>
        /// Evaluated on every access, so it reads whatever GuiManager the game holds at that
        /// moment.
        /// </summary>
        private static global::BelroTo.Mod.GuiControls.GuiManager GuiManager => global::BelroTo.Mod.BelroTo.Game.GuiManager;
        /// <summary>
        /// Panel names shared by CloseGlobalMapPanels, which hides each one, and
        /// PanelsAndMouseIntersects, which hit-tests the visible ones. A new map panel must be
        /// listed here, or clicks on it will clear the selection.
        /// </summary>
        private static readonly List<string> _globalMapPanels = new List<string>
        {
            "ArmyPanel",
            "SettlementPanel",
            "ContextMenuPanel"
        };

        private readonly List<PropGridCellObject> _epicProps = new List<PropGridCellObject>();

        /// <summary>
        /// Non-garrison armies from the last successful refresh, keyed by army id. Being present
        /// here is how ArmySelected and SelectGlobalMapEntity tell an army id apart.
        /// </summary>
        private readonly Dictionary<long, DeprecatedArmyDto> _globalMapArmies =
            new Dictionary<long, DeprecatedArmyDto>();

        /// <summary>
        /// Props spawned for settlements and armies. Each successful refresh removes them from the
        /// scene and rebuilds this list.
        /// </summary>
        private readonly List<Entity> _globalMapEntities = new List<Entity>();

        /// <summary>
        /// Order marker entities per army id. FillOrderMarkers builds them hidden for the player's
        /// armies, and ProcessDefaultOrder extends them. After a refresh, an army with no orders
        /// has no entry.
        /// </summary>
        private readonly Dictionary<long, List<Entity>> _globalMapOrderMarkers =
            new Dictionary<long, List<Entity>>();

        private readonly Dictionary<long, GlobalMapSettlementDto> _globalMapSettlements =
            new Dictionary<long, GlobalMapSettlementDto>();

        /// <summary>
        /// Refresh period, compared against the sum of the per-frame time values passed to
        /// ProcessGlobalMapRaycast.
        /// </summary>
        private readonly float _updateMapInterval = 2f;
        /// <summary>
        /// Markers currently made visible. This list is separate from the stored per-army lists, so
        /// it can be hidden and cleared without emptying them.
        /// </summary>
        private List<Entity> _selectedEntityMarkers = new List<Entity>();
        /// <summary>
        /// Kept after deselection; ShowAllOrders hands it to the context menu as the acting army.
        /// </summary>
        private DeprecatedArmyDto _lastSelectedDeprecatedArmy;
        private GlobalMapSettlementDto _lastSelectedSettlement;

        /// <summary>
        /// Entity hit by the last left click, whether or not it carries map data; ShowAllOrders
        /// does nothing while it is null.
        /// </summary>
        private Entity _leftMbEntity;
        /// <summary>
        /// Seconds-equivalent of how long the right button has been held; zeroed on any frame it is
        /// up.
        /// </summary>
        private float _rightMbTimer;
        private float _updateMapTimer;
        /// <summary>
        /// 0 means no selection; ArmySelected and SettlementSelected both reject it before the
        /// dictionary lookup.
        /// </summary>
        public long LastSelectedEntityId { get; set; }

        public void ProcessGlobalMapRaycast(float time)
        {
            // The comparison is strict and the overshoot is dropped. With a time of 0.5 per call,
            // the fifth call reaches 2.5 and refreshes, and counting restarts from 0.
            _updateMapTimer += time;
            if (_updateMapTimer > _updateMapInterval)
            {
                _updateMapTimer = 0;
                UpdateMapState();
            }

            // While the button stays down, the timer grows. Once it passes 0.75 (for example on
            // the fourth frame at 0.25 per frame), every further held frame rebuilds the context
            // menu and returns before any raycast or click handling.
            if (InputHandler.KeyDown(KeyCode.RightButton))
            {
                _rightMbTimer += time;
                if (_rightMbTimer > 0.75f)
                {
                    ShowAllOrders(_leftMbEntity);
                    return;
                }
            }
            else
            {
                _rightMbTimer = 0;
                var matrix = Helper.GetMouseVector();

                // Casts 1000 units along the cursor ray. The hit is used both for left-click
                // selection and for the order placed when the right button is released.
                World.Scene.Raycast(matrix.Translation, matrix.Forward * 1000,
                    RaycastFlags.AllHitsAnyObject,
                    PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain), out var raycastHit);

                if (InputHandler.KeyClicked(KeyCode.LeftButton))
                {
                    var data = raycastHit.Entity?.UserData as GlobalMapData;
                    // Resets the tint of the previously clicked entity before the new hit replaces
                    // it.
                    _leftMbEntity?.Let(it => Helper.SetColor(it, 0xFFFFFFFF));
                    _leftMbEntity = raycastHit.Entity;
                    if (data != null)
                    {
                        // Only hits whose UserData is GlobalMapData count as map entities. Order
                        // markers carry such data with Id left at 0, so a hit on one selects id 0.
                        _leftMbEntity?.Let(it => Helper.SetColor(it, Helper.ColorToUInt(255, 0, 0, 255)));
                        LastSelectedEntityId = data.Id;
                        SelectGlobalMapEntity(LastSelectedEntityId);
                    }
                    else
                    {
                        // A click on empty space over a visible map panel keeps the current
                        // selection. Anywhere else, the panels close and the selection is cleared
                        // with id 0.
                        if (!PanelsAndMouseIntersects())
                        {
                            CloseGlobalMapPanels();

                            LastSelectedEntityId = 0;
                            SelectGlobalMapEntity(LastSelectedEntityId);
                        }
                    }
                }

                if (InputHandler.KeyRaised(KeyCode.RightButton))
                {
                    // Releasing after a long press finds the context menu open, so the release
                    // does not also issue a default move.
                    if (!GuiManager.GetControl("ContextMenuPanel").Visible)
                    {
                        ProcessDefaultOrder(raycastHit.Position, _leftMbEntity, raycastHit.Entity);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when a known army is selected. It builds a red square land marker at the hit
        /// point, carrying a Move order and the hit point mapped to a map point. Without Shift, the
        /// army's stored list is emptied and the markers shown until now are hidden, so the new
        /// move replaces the old orders. With Shift, the marker is appended. The army's full list
        /// is then sent to the master server.
        /// </summary>
        private void ProcessDefaultOrder(Vector3 position, Entity leftMbEntity,
            Entity rightMbEntity)
        {
            if (ArmySelected())
            {
                var marker = MarkersHelper.CreateLandMarker(MarkersHelper.CreateSquarePolygon(position), GuiColor.Red.Value,
                    0.1f);
                marker.UserData = new GlobalMapData
                {
                    OrderType = ArmyOrderType.Move, Position = PointMapper.MapToPoint(position)
                };
                // The first order for an army creates its list and syncs just that marker.
                if (!_globalMapOrderMarkers.TryGetValue(LastSelectedEntityId, out var list))
                {
                    _selectedEntityMarkers.Add(marker);
                    _globalMapOrderMarkers.Add(LastSelectedEntityId, new List<Entity> {marker});
                    SyncOrdersWithMaster(new List<Entity> {marker}, LastSelectedEntityId);
                }
                else
                {
                    if (InputHandler.KeyDown(KeyCode.Shift))
                    {
                        _selectedEntityMarkers.Add(marker);
                        list.Add(marker);
                    }
                    else
                    {
                        list.Clear();
                        list.Add(marker);

                        foreach (var entity in _selectedEntityMarkers)
                        {
                            Helper.SetVisible(entity, false);
                        }

                        _selectedEntityMarkers.Clear();

                        _selectedEntityMarkers.Add(marker);
                    }

                    SyncOrdersWithMaster(list, LastSelectedEntityId);
                }
            }
        }

        /// <summary>
        /// True only for a non-zero id that the last refresh loaded as a non-garrison army.
        /// </summary>
        private bool ArmySelected()
        {
            return LastSelectedEntityId != 0 && _globalMapArmies.ContainsKey(LastSelectedEntityId);
        }

        private bool SettlementSelected()
        {
            return LastSelectedEntityId != 0 && _globalMapSettlements.ContainsKey(LastSelectedEntityId);
        }

        /// <summary>
        /// Converts each marker's GlobalMapData into an ArmyOrderDto in list order and posts them
        /// for armyId in one request. A marker without data is reported and skipped. Only Move can
        /// be converted; any other order type throws ArgumentOutOfRangeException before anything is
        /// posted.
        /// </summary>
        private void SyncOrdersWithMaster(List<Entity> markers, long armyId)
        {
            var orders = new List<ArmyOrderDto>();
            foreach (var marker in markers)
            {
                var data = marker.UserData as GlobalMapData;
                if (data == null)
                {
                    Game.Message("SyncOrdersWithMaster null Data");
                    continue;
                }

                switch (data.OrderType)
                {
                    case ArmyOrderType.Move:
                        orders.Add(new ArmyOrderDto
                        {
                            Type = ArmyOrderType.Move,
                            Dto = new MoveArmyOrderDto
                            {
                                Destination = data.Position
                            }
                        });
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            My.Gamemode.MasterServer.SerializeAndPost($"api/GlobalMap/UpdateArmyOrders?id={armyId}", orders);
        }

        /// <summary>
        /// Raycasts again from the current cursor. It resets the context menu and fills it with the
        /// last selected army, the hit point, the Shift state, and the settlement or army under the
        /// cursor when the hit carries GlobalMapData with a matching id. Both targets are set if
        /// the id is in both dictionaries.
        /// </summary>
        private void ShowAllOrders(Entity leftMbEntity)
        {
            if (leftMbEntity == null)
                return;
            var matrix = Helper.GetMouseVector();

            World.Scene.Raycast(matrix.Translation, matrix.Forward * 1000,
                RaycastFlags.AllHitsAnyObject,
                PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain), out var raycastHit);

            var guiPanel = (GlobalMapContextMenu) GuiManager.GetControl("ContextMenuPanel");
            guiPanel.Reset();
            guiPanel.DeprecatedArmy = _lastSelectedDeprecatedArmy;
            guiPanel.ClickPosition = raycastHit.Position;
            guiPanel.ShiftPressed = InputHandler.KeyDown(KeyCode.Shift);

            var targetData = raycastHit.Entity?.UserData as GlobalMapData;
            if (targetData != null)
            {
                if (_globalMapSettlements.TryGetValue(targetData.Id, out var settlement))
                {
                    guiPanel.TargetSettlement = settlement;
                }

                if (_globalMapArmies.TryGetValue(targetData.Id, out var targetArmy))
                {
                    guiPanel.TargetDeprecatedArmy = targetArmy;
                }
            }

            guiPanel.CreateElement();
            GuiManager.ShowControl("ContextMenuPanel", false);
        }

        /// <summary>
        /// Hides the visible markers and tints the last clicked entity. If the id is a settlement,
        /// or else an army, the method records it, and when the player owns it, fills and shows
        /// that panel. For an owned army it also shows the stored order markers. An id in neither
        /// dictionary leaves only the hiding and tinting.
        /// </summary>
        private void SelectGlobalMapEntity(long id)
        {
            foreach (var entity in _selectedEntityMarkers)
            {
                Helper.SetVisible(entity, false);
            }

            _selectedEntityMarkers.Clear();
            _leftMbEntity?.Let(it => Helper.SetColor(it, Helper.ColorToUInt(255, 0, 0, 255)));

            if (_globalMapSettlements.ContainsKey(id))
            {
                if (!_globalMapSettlements.TryGetValue(id, out var settlement))
                {
                    return;
                }

                _lastSelectedSettlement = settlement;

                if (IsPlayerSettlement(settlement))
                {
                    ((GlobalMapSettlementManagementPanel) GuiManager.GetControl("SettlementPanel"))
                        .InitialFill(settlement);
                    EpicClientGameplay.Gameplay.CurrentPanelName = "SettlementPanel";
                    GuiManager.ShowControl("SettlementPanel");
                }
            }
            else if (_globalMapArmies.ContainsKey(id))
            {
                if (!_globalMapArmies.TryGetValue(id, out var deprecatedArmy))
                {
                    return;
                }

                _lastSelectedDeprecatedArmy = deprecatedArmy;

                if (IsPlayerArmy(deprecatedArmy))
                {
                    ((GlobalMapArmyManagementPanel) GuiManager.GetControl("ArmyPanel"))
                        .InitialFill(deprecatedArmy);
                    EpicClientGameplay.Gameplay.CurrentPanelName = "ArmyPanel";
                    GuiManager.ShowControl("ArmyPanel");

                    if (_globalMapOrderMarkers.ContainsKey(id))
                    {
                        if (!_globalMapOrderMarkers.TryGetValue(id, out var markers))
                        {
                            return;
                        }

                        // A copy, so clearing _selectedEntityMarkers later leaves the army's
                        // stored list intact.
                        _selectedEntityMarkers = new List<Entity>(markers);
                        foreach (var entity in _selectedEntityMarkers)
                        {
                            Helper.SetVisible(entity, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ownership is a plain comparison of Owner with the local player's Id; this and
        /// IsPlayerSettlement drive both panel access and the red tint for foreign props.
        /// </summary>
        public static bool IsPlayerArmy(DeprecatedArmyDto deprecatedArmy)
        {
            return deprecatedArmy.Owner == EpicClientController.Self.MyPlayer.Id;
        }

        public static bool IsPlayerSettlement(GlobalMapSettlementDto settlement)
        {
            return settlement.Owner == EpicClientController.Self.MyPlayer.Id;
        }

        /// <summary>
        /// Skipped entirely while Shift is held, so FillOrderMarkers does not rebuild the selected
        /// army's markers while orders are being chained. A failed response leaves the old state
        /// untouched. On success, everything is cleared and rebuilt; Dictionary.Add throws if the
        /// response repeats an id.
        /// </summary>
        public void UpdateMapState()
        {
            if (InputHandler.KeyDown(KeyCode.Shift))
                return;
            My.Gamemode.MasterServer.Get("Api/GlobalMap/MapInfo", typeof(GlobalMapInfoDto),
                task =>
                {
                    if (task.Response.IsSuccessStatusCode)
                    {
                        _globalMapSettlements.Clear();
                        _globalMapArmies.Clear();

                        foreach (var entity in _globalMapEntities)
                        {
                            SuperKludge.RemoveEntity(entity);
                        }

                        _globalMapEntities.Clear();

                        var info = (GlobalMapInfoDto) task.Data;

                        // Settlements are all loaded before any army, so the settlement lookups in
                        // FillOrderMarkers succeed. Each settlement becomes a small log house
                        // placed at ground height under its origin.
                        foreach (var settlement in info.Settlements)
                        {
                            var x = settlement.SettlementOrigin.X;
                            var y = settlement.SettlementOrigin.Y;
                            var position = new Vector3(x, y, 0);
                            position.Z = TerrainHelper.GetGroundHeight(World.Scene, position, false);
                            var entity = SuperKludge.CreateEntityFromPropTemplate(
                                    "/mod/buildings/homes/log/log_house_small", new Transform(position))
                                .Also(it => { it.UserData = new GlobalMapData {Id = settlement.Id}; });
                            _globalMapSettlements.Add(settlement.Id, settlement);
                            _globalMapEntities.Add(entity);
                            if (!IsPlayerSettlement(settlement))
                            {
                                Helper.SetColor(entity, GuiColor.Red.Value);
                            }
                        }

                        foreach (var deprecatedArmy in info.Armies)
                        {
                            // Garrisoned armies get no prop and no dictionary entry, so they
                            // cannot be selected or targeted by id.
                            if (!deprecatedArmy.Garrison)
                            {
                                var x = deprecatedArmy.Position.X;
                                var y = deprecatedArmy.Position.Y;
                                var position = new Vector3(x, y, 0);
                                position.Z = TerrainHelper.GetGroundHeight(World.Scene, position, false);

                                var entity = SuperKludge.CreateEntityFromPropTemplate(
                                        "/mod/buildings/homes/tent/tent", new Transform(position))
                                    .Also(it => { it.UserData = new GlobalMapData {Id = deprecatedArmy.Id}; });
                                _globalMapArmies.Add(deprecatedArmy.Id, deprecatedArmy);
                                _globalMapEntities.Add(entity);

                                if (IsPlayerArmy(deprecatedArmy))
                                {
                                    // An army target resolves in FillOrderMarkers only if that
                                    // army appeared earlier in info.Armies; otherwise
                                    // GetGlobalMapEntityPosition falls back to Vector3.Zero.
                                    FillOrderMarkers(deprecatedArmy);
                                }
                                else
                                {
                                    Helper.SetColor(entity, GuiColor.Red.Value);
                                }
                            }
                        }
                    }
                });
            // Runs right after the request is issued, against whatever the dictionaries hold at
            // that moment. Whether the callback has run by then depends on MasterServer.Get.
            if (LastSelectedEntityId != 0)
            {
                SelectGlobalMapEntity(LastSelectedEntityId);
            }
        }

        /// <summary>
        /// Settlements are checked first, so an id present in both dictionaries maps to the
        /// settlement origin. An army maps to its Destination, not its current Position. An unknown
        /// id logs a message and yields Vector3.Zero.
        /// </summary>
        private Vector3 GetGlobalMapEntityPosition(long entityId)
        {
            if (_globalMapSettlements.ContainsKey(entityId))
            {
                if (_globalMapSettlements.TryGetValue(entityId, out var settlement))
                {
                    return PointMapper.Map(settlement.SettlementOrigin);
                }
            }
            else
            {
                if (_globalMapArmies.ContainsKey(entityId))
                {
                    if (_globalMapArmies.TryGetValue(entityId, out var deprecatedArmy))
                    {
                        return PointMapper.Map(deprecatedArmy.Destination);
                    }
                }
            }

            Game.Message("GetGlobalMapEntityPosition failed");
            return Vector3.Zero;
        }

        /// <summary>
        /// Removes the army's previous markers from the scene, from the visible list and from the
        /// dictionary, and then builds one hidden marker per order. The colors are Move red,
        /// Garrison AliceBlue, Attack Brown, AttackSettlement Gold and Merge Honeydew. The markers'
        /// data holds only the order type. An unlisted order type throws, after the old markers are
        /// already gone.
        /// </summary>
        private void FillOrderMarkers(DeprecatedArmyDto deprecatedArmy)
        {
            //Cleanup our dictionary
            if (_globalMapOrderMarkers.TryGetValue(deprecatedArmy.Id, out var oldMarkers))
            {
                foreach (var oldMarker in oldMarkers)
                {
                    _selectedEntityMarkers.Remove(oldMarker);
                    SuperKludge.RemoveEntity(oldMarker);
                }
            }
            _globalMapOrderMarkers.Remove(deprecatedArmy.Id);
            // With no orders, the army is left without an entry, so later selection shows nothing
            // for it.
            if (deprecatedArmy.Orders.Count == 0)
                return;

            var markers = new List<Entity>();

            foreach (var order in deprecatedArmy.Orders)
            {
                switch (order.Type)
                {
                    case ArmyOrderType.Move:
                        var moveArmyOrderDto = (MoveArmyOrderDto) order.Dto;
                        var moverMarker = MarkersHelper.CreateLandMarker(
                            MarkersHelper.CreateSquarePolygon(PointMapper.Map(moveArmyOrderDto.Destination)),
                            GuiColor.Red.Value);
                        moverMarker.UserData = new GlobalMapData {OrderType = ArmyOrderType.Move};
                        Helper.SetVisible(moverMarker, false);
                        markers.Add(moverMarker);
                        break;
                    case ArmyOrderType.Garrison:
                        var garrisonArmyOrderDto = (GarrisonArmyOrderDto) order.Dto;
                        var garrisonMarker = MarkersHelper.CreateLandMarker(
                            MarkersHelper.CreateSquarePolygon(
                                GetGlobalMapEntityPosition(garrisonArmyOrderDto.SettlementId)),
                            GuiColor.AliceBlue.Value);
                        garrisonMarker.UserData = new GlobalMapData {OrderType = ArmyOrderType.Garrison};
                        Helper.SetVisible(garrisonMarker, false);
                        markers.Add(garrisonMarker);
                        break;
                    case ArmyOrderType.Attack:
                        var attackArmyOrderDto = (AttackArmyOrderDto) order.Dto;
                        var attackMarker = MarkersHelper.CreateLandMarker(
                            MarkersHelper.CreateSquarePolygon(
                                GetGlobalMapEntityPosition(
                                    attackArmyOrderDto.TargetArmyId)),
                            GuiColor.Brown.Value);
                        attackMarker.UserData = new GlobalMapData {OrderType = ArmyOrderType.Attack};
                        Helper.SetVisible(attackMarker, false);
                        markers.Add(attackMarker);
                        break;
                    case ArmyOrderType.AttackSettlement:
                        var attackSettlementArmyOrderDto = (AttackSettlementOrderDto) order.Dto;
                        var attackSettlementMarker = MarkersHelper.CreateLandMarker(
                            MarkersHelper.CreateSquarePolygon(
                                GetGlobalMapEntityPosition(
                                    attackSettlementArmyOrderDto.SettlementId)),
                            GuiColor.Gold.Value);
                        attackSettlementMarker.UserData = new GlobalMapData {OrderType = ArmyOrderType.AttackSettlement};
                        Helper.SetVisible(attackSettlementMarker, false);
                        markers.Add(attackSettlementMarker);
                        break;
                    case ArmyOrderType.Merge:
                        var mergeArmyOrderDto = (MergeArmyOrderDto) order.Dto;
                        var mergeMarker = MarkersHelper.CreateLandMarker(
                            MarkersHelper.CreateSquarePolygon(
                                GetGlobalMapEntityPosition(mergeArmyOrderDto.TargetArmyId)), GuiColor.Honeydew.Value);
                        mergeMarker.UserData = new GlobalMapData {OrderType = ArmyOrderType.Merge};
                        Helper.SetVisible(mergeMarker, false);
                        markers.Add(mergeMarker);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            _globalMapOrderMarkers.Add(deprecatedArmy.Id, markers);
        }

        /// <summary>
        /// Stops the controller's prop visibility updates and enters the TestProjection state. It
        /// turns on the overview camera 50 units above the current viewer. It then hides every prop
        /// within 500 units in each prop grid, indexing PropGrids by the enum's integer value, and
        /// loads the map.
        /// </summary>
        public void SwitchToRtsMode()
        {
            EpicClientController.Self.StopUpdatePropsVisibility();
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.TestProjection;
            var cameraPos = Camera.ViewerPosition;
            OverviewMapCamera.TurnOn(new Vector3(cameraPos.Translation.X, cameraPos.Translation.Y,
                cameraPos.Translation.Z +
                50),
                new Vector3(-1000, -1000, 0), new Vector3(1000, 1000, 0), Vector3.Zero, Vector3.Zero, 10, 1000, 45,
                true, false, true, 90);

            _epicProps.Clear();
            foreach (PropGridType type in Enum.GetValues(typeof(PropGridType)))
            {
                var result =
                    GridHelper.PropGrids[(int) type].GetElementsInRadius(cameraPos.Translation, 500);
                foreach (var prop in result)
                {
                    prop.HidePropClient();
                }
            }

            UpdateMapState();
        }

        /// <summary>
        /// Restarts the prop visibility updates and removes the map props from the scene before
        /// turning the overview camera off and returning to the Spawned state.
        /// </summary>
        public void SwitchToEpicMode()
        {
            EpicClientController.Self.StartUpdatePropsVisibility();
            foreach (var entity in _globalMapEntities)
            {
                SuperKludge.RemoveEntity(entity);
            }

            OverviewMapCamera.TurnOff();

            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
        }

        public void CloseGlobalMapPanels()
        {
            foreach (var panel in _globalMapPanels)
            {
                GuiManager.HideControl(panel);
            }

            // Hiding the panels also hands the mouse back to the world window.
            World.Window.MouseEnabled = true;
        }

        /// <summary>
        /// Returns true as soon as the cursor lies inside any visible map panel, using each
        /// widget's position and size as an axis-aligned rectangle.
        /// </summary>
        private bool PanelsAndMouseIntersects()
        {
            foreach (var panel in _globalMapPanels)
            {
                var globalMapPanel = GuiManager.GetControl(panel);
                if (globalMapPanel.Visible)
                {
                    var panelPosition = globalMapPanel.ControlWidget.Position;
                    var panelSize = globalMapPanel.ControlWidget.Size;
                    var mousePoint = new Vector3(UI.MousePosition, 0);
                    var polygon = PanelBoundingBox(panelPosition, panelSize);

                    if (GeomHelper.PointInPolygon(mousePoint, polygon))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Corners in winding order: origin, origin plus height, far corner, origin plus width. For
        /// example, corner (10, 20) with size (100, 50) gives (10, 20), (10, 70), (110, 70), (110,
        /// 20).
        /// </summary>
        private static Vector3[] PanelBoundingBox(Vector2 leftCorner, Vector2 size)
        {
            return new[]
            {
                new Vector3(leftCorner.X, leftCorner.Y, 0),
                new Vector3(leftCorner.X, leftCorner.Y + size.Y, 0),
                new Vector3(leftCorner.X + size.X, leftCorner.Y + size.Y, 0),
                new Vector3(leftCorner.X + size.X, leftCorner.Y, 0)
            };
        }

        /// <summary>
        /// UserData attached to map entities. Settlement and army props set only Id. Markers from
        /// ProcessDefaultOrder set OrderType and Position, while markers from FillOrderMarkers set
        /// only OrderType.
        /// </summary>
        private class GlobalMapData
        {
            public ArmyOrderType OrderType { get; set; }

            public long Id { get; set; }
            public PointDto Position { get; set; }
        }
    }
}
