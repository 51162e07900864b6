/*
 * Runs the strategic map screen. It subscribes to StrategicMapDataModel events and turns status,
 * objective and army updates into fief labels, army emblems, a battle countdown and kill-feed
 * messages. It also keeps an in-game menu with battle scheduler, clan and region panels on a
 * separate window. Update runs every frame: it handles Escape and Space, ticks the countdown, and
 * raycasts the mouse onto the terrain to get a hex for hover and click selection. Highlights are
 * painted onto StrategicMapHexGrid and committed with WriteHexGrid only when something changed.
 * Info panels report their mouse events through RecordMouseTime, so map clicks right after a panel
 * click are ignored.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Gui1.Controls.Navigation;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Mod.GameModes.StrategicMap;
using BelroTo.Mod.Systems.BattleScheduler;
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Systems.Clan;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Color = BelroTo.Sdk.Color;
using Control = BelroTo.Sdk.Gui.Control;
using Label = BelroTo.Sdk.Gui.Label;
using Point = BelroTo.Sdk.Gui.Point;
using Size = BelroTo.Sdk.Gui.Size;
using Window = BelroTo.Sdk.Internals.Window;

namespace BelroTo.Mod.Systems.StrategicMap
{
    /// <summary>
    /// One instance owns all map UI for a session. Construct it after the hex grid, data model and
    /// fog of war exist. Call CleanupOnQuit when leaving so both GUI managers are destroyed.
    /// </summary>
    public class StrategicMapUI
    {
        StrategicMapHexGrid hexGrid;
        StrategicMapDataModel model;
        StrategicMapFogOfWar fogOfWar;

        StrategicMapObjectiveInfoController infoController;
        StrategicMapArmyInfoController armyInfoController;
        StrategicMapUIStyles uiStyles;

        /// <summary>
        /// Persistent fief labels keyed by objective id. A label is created only when an objective
        /// is attacked or occupied (or when an attack is created on it), and then reused for later
        /// status changes.
        /// </summary>
        Dictionary<long, FiefLabel> fiefLabels = new Dictionary<long, FiefLabel>();

        /// <summary>
        /// selectedObjective and selectedArmy are exclusive: the click handling in Update clears
        /// one whenever it sets the other.
        /// </summary>
        MapObjectiveDto selectedObjective;
        MapObjectiveDto hoveredObjective;
        /// <summary>
        /// Extra label drawn under hoveredObjectiveParent for the hovered objective. While it
        /// exists, CheckFiefLabelVisibility hides the persistent label for the same objective.
        /// </summary>
        FiefLabel hoveredObjectiveLabel;

        /// <summary>
        /// Starts far outside any valid hex coordinate, so the first click on a grid hex always
        /// counts as a new selection.
        /// </summary>
        int selectedX = -100000;
        int selectedY = -100000;
        /// <summary>
        /// Hex painted as hovered last frame. Update repaints it in the neutral tint when the hover
        /// moves.
        /// </summary>
        int highlightedX;
        int highlightedY;

        /// <summary>
        /// Both fields end up pointing at the innermost panel of a chain of nested fill-docked
        /// panels built in the constructor.
        /// </summary>
        Control hoveredObjectiveParent;
        Control troopsParent;

        TopMenuBar _menu;

        BattleSchedulerController BattleSchedulerController;
        ClanViewController clanViewController;

        Label troopsLabel;

        Window _menuWindow;
        GuiManager _menuGui;

        NotificationScreen notification;
        KillMessagesManager killMessagesManager;

        /// <summary>
        /// Attack event ids whose start message has already been sent. UpdateObjectiveStatus and
        /// Update both check it, so each event is announced at most once.
        /// </summary>
        HashSet<long> notifiedEventsStarting = new HashSet<long>();

        bool introShown;

        bool goToLobbyOnExit;

        StrategicMapRegionSelectView regionSelect;
        /// <summary>
        /// Number of frames ChangeRegion waits, updating the loading screen, before switching game
        /// mode.
        /// </summary>
        int regionChangeCountdown = 0;

        Label countdownLabel;
        /// <summary>
        /// Absolute World.Time at which the tracked event starts; Update subtracts the current time
        /// to get the seconds left.
        /// </summary>
        double countdownLabelTime = 0;
        string countdownLabelObjectiveName = "";
        long countdownLabelAttackEvent = 0;

        ConfirmationView confirmation;
        Control confirmationContainer;

        /// <summary>
        /// Emblems keyed by army id, kept in step with the visible armies by UpdateArmies.
        /// </summary>
        Dictionary<int, FiefLabel> armyEmblems = new Dictionary<int, FiefLabel>();
        /// <summary>
        /// Hit-test map from hex coordinates to army. It is rebuilt on each UpdateArmies call and
        /// covers the army's own hex plus up to six neighbouring hexes.
        /// </summary>
        Dictionary<Tuple<int, int>, MapArmyDto> armiesByPos = new Dictionary<Tuple<int, int>, MapArmyDto>();
        MapArmyDto selectedArmy;
        MapArmyDto hoveredArmy;
        /// <summary>
        /// Time of the last mouse event on an info panel or notification. Update ignores map clicks
        /// within 0.2 seconds of it.
        /// </summary>
        private double lastMouseUpTime = 0;
        /// <summary>
        /// World-space distance from an army's position to the six sample points whose hexes also
        /// select that army.
        /// </summary>
        float ArmySelectionRadius = 2.0f;

        public StrategicMapUI(StrategicMapHexGrid grid, StrategicMapDataModel m, StrategicMapFogOfWar fow, Boolean lobbyOnExit)
        {
            // Camera movement starts enabled. ShowNotification, the Escape menu and the
            // out-of-date error turn it off while they are shown.
            OverviewMapCamera.SetAllowMovement(true);

            goToLobbyOnExit = lobbyOnExit;

            hexGrid = grid;
            model = m;
            fogOfWar = fow;

            // These model subscriptions drive everything that changes after construction; the
            // constructor itself shows no army or objective state.
            model.OnStatusUpdateBegin += OnStatusUpdateBegin;
            model.OnStatusUpdated += OnStatusUpdated;
            model.OnObjectiveStatusUpdated += UpdateObjectiveStatus;
            model.OnClanStrongholdFound += ResetCameraToStronghold;

            // Until a status arrives (and ResetCameraToStronghold runs), the camera looks at hex
            // (0,0).
            OverviewMapCamera.TargetAt(hexGrid.HexCoordsToWorldPos(0, 0, true));
            
            // Replaces the game mode's GUI manager. All map labels, info views, the countdown and
            // the notification are added to this manager, and CleanupOnQuit destroys it.
            My.Gamemode.NewGui = new GuiManager(World.Window);

            // The info controller receives RecordMouseTime so clicks inside it can suppress map
            // clicks, and OnTroopsUpdated so the troop counter follows allocation changes.
            infoController = new StrategicMapObjectiveInfoController(My.Gamemode.NewGui, model, RecordMouseTime, OnTroopsUpdated);
            infoController.OnInvalidatePlayerLists += InfoControllerInvalidatedPlayerLists;
            infoController.AddOnJoinBattle(OnJoinBattle);

            armyInfoController = new StrategicMapArmyInfoController(My.Gamemode.NewGui, model, RecordMouseTime);
            // The army view's own mouse events are also hooked here, so clicks on it count as
            // panel clicks for the 0.2 second guard in Update.
            armyInfoController.infoView.MouseDown += RecordMouseTime;
            armyInfoController.infoView.MouseUp += RecordMouseTime;
            armyInfoController.AddOnJoinBattle(OnJoinBattle);

            model.OnAttackCreated += OnAttackCreated;
            model.OnArmyCreated += OnArmyCreated;
            model.OnAttackScheduled += OnAttackScheduled;
            model.OnMarchStarted += OnMarchStarted;
            model.OnEnlistingStarted += OnEnlistingStarted;
            model.OnArmyArrived += OnArmyArrived;
            model.OnAmbush += OnAmbush;

            // Attaches a 5000 by 5000 container widget to the world window and stores it in the
            // window's UserData.
            World.Window.UserData = new ContainerWidget()
            {
                Size = new Vector2(5000, 5000),
                Position = default(Vector2),
            };
            World.Window.AddWidget((World.Window.UserData as ContainerWidget));

            var hoveredObjectiveRoot = new Panel
            {
                Size = new Size(UI.Size.X, UI.Size.Y),
                Anchor = AnchorStyle.Left | AnchorStyle.Right | AnchorStyle.Top | AnchorStyle.Bottom,
                Visible = true
            };
            hoveredObjectiveParent = hoveredObjectiveRoot;
            // Builds two nested fill-docked panels under the root. Each pass adds a layer to the
            // current panel and moves down into it, so hoveredObjectiveParent ends two levels
            // deep.
            for (int i = 0; i < 2; i++)
            {
                var layer = new Panel
                {
                    Dock = DockStyle.Fill
                };
                hoveredObjectiveParent.Children.Add(layer);
                hoveredObjectiveParent = layer;
            }
            My.Gamemode.NewGui.Children.Add(hoveredObjectiveRoot);

            var troopsRoot = new Panel
            {
                Size = new Size(UI.Size.X, UI.Size.Y),
                Anchor = AnchorStyle.Left | AnchorStyle.Right | AnchorStyle.Top | AnchorStyle.Bottom,
                Visible = true
            };
            // The troops chain also starts at hoveredObjectiveRoot. Its eight layers form a second
            // branch inside that root, beside the two-layer hover chain, and troopsLabel goes in
            // the innermost one.
            troopsParent = hoveredObjectiveRoot;
            for (int i = 0; i < 8; i++)
            {
                var layer = new Panel
                {
                    Dock = DockStyle.Fill
                };
                troopsParent.Children.Add(layer);
                troopsParent = layer;
            }
            My.Gamemode.NewGui.Children.Add(troopsRoot);

            countdownLabel = new Label
            {
                BackColor = Color.Black.Alpha(128),
                Font = Appearances.SongStd.Regular(30),
                ForeColor = Color.White,
                TextAlign = Alignment.BottomCenter,
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Text = "Battle of x starts in 0m0s"
            };
            // The width is measured from placeholder text so the label has a size before its first
            // real update. Update re-measures it on every tick while it is visible.
            countdownLabel.Size = new Size(countdownLabel.Font.MeasureText(countdownLabel.Text), 30);

            My.Gamemode.NewGui.Children.Add(countdownLabel);
            countdownLabel.Position = new Point(4, 4);
            countdownLabel.Visible = false;

            // The menu lives on its own window and GUI manager. It is closed right after creation
            // and reopened only by Escape or OnJoinBattle.
            _menuWindow = new Window();
            _menuWindow.BackgroundTint = Color.Transparent.Value;
            _menuWindow.IsSolid = false;
            _menuWindow.Close();
            _menuGui = new GuiManager(_menuWindow);
            _menuGui.BackColor = Color.Black.Alpha(128);

            _menu = new TopMenuBar(false);
            _menu.Visible = false;
            // The second argument of each action is the string that MenuAction receives and
            // switches on.
            _menu.AddPrimaryAction("BATTLES","battles", true, false, false);
            _menu.AddPrimaryAction("CLAN", "clan", false, false, false);
            _menu.AddPrimaryAction("REGION", "region", false, false, false);
            _menu.AddSecondaryAction("EXIT","quit", false, false, false);
            _menu.AddSecondaryAction("RESUME","resume", false, false, false);
            _menu.Action += MenuAction;
            _menuGui.Add(_menu);

            // Both menu panels are built on the menu GUI manager and scoped to the model's current
            // data center id.
            BattleSchedulerController = new BattleSchedulerController(_menuGui, m.GetDataCenterID());
            infoController.GetSignUpMessage += BattleSchedulerController.GetSignUpMessage;

            clanViewController = new ClanViewController(_menuGui, m.GetDataCenterID());
            // Changing clan asks the model for a fresh status, which flows back through
            // OnStatusUpdated.
            clanViewController.OnClanChanged += model.RequestRefresh;

            regionSelect = new StrategicMapRegionSelectView();
            regionSelect.Visible = false;
            // Fills the region list with display names for every known data center once the pinger
            // has them. The failure and progress callbacks do nothing, so on failure the list
            // stays as it was.
            MatchmakingPinger.UseOrFetch(delegate
                {
                    this.regionSelect.SetRegions((from d in MatchmakingPinger._dataCentersInfo
                                                  select My.MasterServer.GetRegionNameForDisplay(d.Name)).ToList<string>());
                }, delegate
                {
                }, delegate
                {
                });
            regionSelect.SetOnOKButtonClicked(OnRegionSelectOKPressed);
            regionSelect.SetOnCancelButtonClicked(delegate (Control c)
            {
                this.regionSelect.Visible = false;
            });
            _menuGui.Add(regionSelect);
            // Centres the region dialog on screen: for example, with a 1920 wide screen and a 600
            // wide dialog, X = (1920 - 600) * 0.5 = 660.
            regionSelect.Position = new Point((UI.Size.X - regionSelect.Size.Width) * 0.5f, (UI.Size.Y - regionSelect.Size.Height) * 0.5f);

            uiStyles = new StrategicMapUIStyles();

            // Registers Update as a per-frame callback; all mouse picking and hex painting happen
            // there.
            BattleEvent.BattleFrameStarted(Update);

            notification = new NotificationScreen(10);
            notification.Visible = false;
            notification.MouseDown += RecordMouseTime;
            notification.MouseUp += RecordMouseTime;
            My.Gamemode.NewGui.Add(notification);

            // The troop counter sits in the bottom-right corner over the troops icon skin. It is
            // hidden until an objective or army is selected.
            troopsLabel = new Label()
            {
                Size = new Size(100, 100),
                Position = new Point(UI.Size.X - 100, UI.Size.Y - 100),
                Anchor = AnchorStyle.Bottom | AnchorStyle.Right,
                Text = "0",
                Font = Appearances.SongStd.Regular(30),
                ForeColor = Color.White,
                TextSizing = TextSizing.Fit,
                TextAlign = Alignment.MiddleCenter,
                SuppressedInput = true,
                Visible = false,
                ControlStyle = new Style
                {
                    Skin = new Skin
                    {
                        Type = SkinType.Stretched,
                        Inner = new SkinPart(Color.White, "mod/ui/icons/rewards/troops_m")
                    }
                }
            };
            troopsParent.Children.Add(troopsLabel);

            killMessagesManager = new KillMessagesManager(false, true);

            // The confirmation overlay is built last and given to both info controllers, so either
            // can ask the player to confirm through the same view.
            AddConfirmationView();
            infoController.SetShowConfirmation(ShowConfirmation);
            armyInfoController.SetShowConfirmation(ShowConfirmation);
        }

        /// <summary>
        /// Stores the time of any mouse down or up on a registered panel. The click guard in Update
        /// compares against it; for example, a panel mouse-up at 10.0 s blocks a map release at
        /// 10.15 s but not one at 10.25 s.
        /// </summary>
        public void RecordMouseTime(Control sender, ControlMouseEventArgs e)
        {
            lastMouseUpTime = World.Time;
        }

        /// <summary>
        /// Builds a full-screen container with depth nested fill-docked panels. The innermost panel
        /// gets a half-transparent black background and holds the centred ConfirmationView. The
        /// container starts hidden.
        /// </summary>
        private void AddConfirmationView(int depth = 20)
        {
            confirmationContainer = new Panel { Size = new Size(UI.Size.X, UI.Size.Y), Anchor = AnchorStyle.Left | AnchorStyle.Right | AnchorStyle.Top | AnchorStyle.Bottom };
            var parent = confirmationContainer;
            for (int i = 0; i < depth; i++)
            {
                var layer = new Panel
                {
                    Dock = DockStyle.Fill
                };
                parent.Children.Add(layer);
                parent = layer;
            }
            confirmation = new ConfirmationView();
            confirmation.Position = new Point((UI.Size.X - confirmation.Size.Width) * 0.5f, (UI.Size.Y - confirmation.Size.Height) * 0.5f);
            parent.BackColor = Color.Black.Alpha(128);
            parent.Children.Add(confirmation);
            My.Gamemode.NewGui.Add(confirmationContainer);
            confirmationContainer.Visible = false;
        }

        /// <summary>
        /// Reconfigures the single shared confirmation view and shows it. The overlay is hidden
        /// before a callback runs, so a callback that calls ShowConfirmation again leaves the new
        /// prompt visible. Either callback may be null.
        /// </summary>
        public void ShowConfirmation(string title, string message, Action onYes, Action onNo, string yesButtonText = "YES", string noButtonText = "NO")
        {
            confirmation.SetOnYesButtonClicked(sender =>
            {
                confirmationContainer.Visible = false;
                if (onYes != null) onYes();
            });
            confirmation.SetOnNoButtonClicked(sender =>
            {
                confirmationContainer.Visible = false;
                if (onNo != null) onNo();
            });
            confirmation.SetText(title, message);
            confirmation.SetButtonTexts(yesButtonText, noButtonText);
            confirmationContainer.Visible = true;
        }

        /// <summary>
        /// Starts a region change only when the chosen region maps to a non-empty data center name
        /// that differs from the current one. Choosing the current region, or one that cannot be
        /// resolved, leaves the dialog open and does nothing.
        /// </summary>
        void OnRegionSelectOKPressed(Control sender)
        {
            // Resolves the current data center id to its name; this is null if the pinger has no
            // data or no entry matches.
            string name = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => d.Id == model.GetDataCenterID())?.Name;
            String selectedRegion = My.MasterServer.GetDataCenterNameFromRegionDisplay(regionSelect.GetRegion());
            if (name != selectedRegion && !String.IsNullOrEmpty(selectedRegion))
            {
                CloseMenu();
                My.MainMenu.LoadingAction("/mod/ui/mainmenu/background/LoadingScreenMain");
                // ChangeRegion then runs once per frame, keeping the loading screen updated for
                // five frames before switching.
                regionChangeCountdown = 5;
                BattleEvent.BattleFrameStarted(ChangeRegion);
            }
        }

        /// <summary>
        /// Per-frame step of a region change. It decrements the counter and, on the frame it hits
        /// zero, stops itself, ends the network game mode and starts a new StrategicMapGameMode in
        /// the chosen region.
        /// </summary>
        void ChangeRegion(float time)
        {
            regionSelect.Visible = false;
            My.MainMenu.UpdateLoadingScreen();
            regionChangeCountdown--;
            if (regionChangeCountdown == 0)
            {
                // Passing false takes ChangeRegion off the per-frame callback, so it does not keep
                // counting below zero.
                BattleEvent.BattleFrameStarted(ChangeRegion, false);
                BelroTo.EndCurrentNetworkGameMode(false);
                Gamemode.SwitchGamemode(typeof(StrategicMapGameMode));
                String selectedRegion = My.MasterServer.GetDataCenterNameFromRegionDisplay(regionSelect.GetRegion());
                // If no data center has the selected name, the new mode is started with -1 as the
                // region id.
                int? selectedRegionId = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => d.Name == selectedRegion)?.Id;
                (My.Gamemode as StrategicMapGameMode).Start(selectedRegionId.HasValue ? selectedRegionId.Value : -1, StrategicMapGameMode.FromGameServer);
            }
        }

        /// <summary>
        /// Locks camera movement while the notification is shown and unlocks it from the dismiss
        /// callback.
        /// </summary>
        public void ShowNotification(String title, String message)
        {
            OverviewMapCamera.SetAllowMovement(false);
            notification.ShowNotification(title, message, delegate ()
            {
                OverviewMapCamera.SetAllowMovement(true);
            });
        }

        /// <summary>
        /// Hides the countdown at the start of each status refresh. UpdateObjectiveStatus shows it
        /// again for any objective whose event is still within the countdown window.
        /// </summary>
        void OnStatusUpdateBegin()
        {
            countdownLabel.Visible = false;
        }

        void OnTroopsUpdated(int troopsAllocated)
        {
            // The allocated amount passed in is not used; the counter always shows the model's
            // current available troops.
            troopsLabel.Text = model.GetStatus().PlayerAvailableTroops.ToString();
        }

        /// <summary>
        /// Handles each full status refresh. An out-of-date client gets an error that sends the
        /// player to the barracks, and nothing else is updated. Otherwise it refreshes the troop
        /// counter and info views, shows one intro message the first time, and rebuilds armies.
        /// </summary>
        void OnStatusUpdated(RaidStatusDto status)
        {
            if (status.OutOfDateClient)
            {
                OverviewMapCamera.SetAllowMovement(false);
                notification.ShowNotification("ERROR", StringLookup.GetString(StringID.StrategicMapVersionOutOfDate), delegate ()
                {
                    BarracksGameMode.EnterBarracks();
                });
                return;
            }

            troopsLabel.Text = status.PlayerAvailableTroops.ToString();
            RefreshInfoView();

            if (!introShown)
            {
                introShown = true;

                // The intro checks run in order and only the first match shows: clan based in
                // another region, no clan, stronghold not yet allowed, too few members, upkeep
                // lockout. If none applies, camera movement is simply re-enabled.
                if (status.ClanDataCenterID > 0 && status.ClanDataCenterID != model.GetDataCenterID())
                {
                    ShowNotification(StringLookup.GetString(StringID.StrategicMapRegionTitle, My.MasterServer.GetRegionNameForDisplay(status.DataCenterName)), StringLookup.GetString(StringID.StrategicMapRegionHasClan));
                }
                else if (status.ClanID <= 0)
                {
                    ShowNotification(StringLookup.GetString(StringID.StrategicMapRegionTitle, My.MasterServer.GetRegionNameForDisplay(status.DataCenterName)), StringLookup.GetString(StringID.StrategicMapRegionNoClan));
                }
                else if (status.ClanStrongholdID <= 0 && status.HoursUntilStronghold > 0)
                {
                    String hoursStr = "";
                    // Formats the wait as days from 24 hours up, otherwise as hours. For example,
                    // 48 gives "2 days", 5 gives "5 hours" and 1 gives "1 hour".
                    if (status.HoursUntilStronghold >= 24)
                    {
                        hoursStr = (status.HoursUntilStronghold / 24) + " day" + (status.HoursUntilStronghold >= 48 ? "s" : "");
                    }
                    else
                    {
                        hoursStr = status.HoursUntilStronghold + " hour" + (status.HoursUntilStronghold == 1 ? "" : "s");
                    }
                    ShowNotification(StringLookup.GetString(StringID.StrategicMapRegionTitle, My.MasterServer.GetRegionNameForDisplay(status.DataCenterName)), StringLookup.GetString(StringID.StrategicMapRegionNoStrongholdYet, hoursStr));
                }
                else if (status.ClanStrongholdID <= 0 && status.ClanMemberCount < 8)
                {
                    ShowNotification(StringLookup.GetString(StringID.StrategicMapRegionTitle, My.MasterServer.GetRegionNameForDisplay(status.DataCenterName)), StringLookup.GetString(StringID.StrategicMapRegionNeedMoreMembers, 8));
                }
                else if (status.UpkeepLockoutUntil != DateTime.MinValue)
                {
                    // The lockout time is treated as UTC, since its kind is forced to Utc before
                    // conversion, and is shown in the local time zone. DateTime.MinValue means no
                    // lockout.
                    DateTime time = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(status.UpkeepLockoutUntil, DateTimeKind.Utc), TimeZoneInfo.Local);
                    String dateStr = time.ToString("ddd d MMMM HH:mm");
                    ShowNotification(StringLookup.GetString(StringID.StrategicMapRegionTitle, My.MasterServer.GetRegionNameForDisplay(status.DataCenterName)), StringLookup.GetString(StringID.StrategicMapStartLockout, dateStr));
                }
                else
                {
                    OverviewMapCamera.SetAllowMovement(true);
                }
            }
            UpdateArmies();
        }

        /// <summary>
        /// Rebuilds army emblems and the army hit-test map from the latest status, then re-resolves
        /// the selected army. Emblems whose army is no longer listed or visible are removed.
        /// </summary>
        private void UpdateArmies()
        {
            armiesByPos.Clear();
            // Starts with every known emblem id. Ids are struck off as their army is processed,
            // and whatever is left is removed at the end.
            List<int> unadded = armyEmblems.Keys.ToList<int>();

            // Keeps armies whose order type is numerically below RespawningRaiders. It also keeps
            // non-defender armies that are Moving against an opposing army that is currently
            // InCombat.
            foreach (MapArmyDto army in model.GetStatus().Armies.Where(a => { return (int)a.Order.Type < (int)ArmyOrderState.RespawningRaiders || (a.Order.Type == ArmyOrderState.Moving && a.Order.OpposingArmyID > 0 && !a.FiefDefenders && model.GetArmy(a.Order.OpposingArmyID) != null && model.GetArmy(a.Order.OpposingArmyID).Order.Type == ArmyOrderState.InCombat); }))
            {
                // Armies whose order type is at or above InCombat get no emblem and no hit-test
                // entry.
                if ((int)army.Order.Type >= (int)ArmyOrderState.InCombat)
                {
                    continue;
                }
                // An army is hidden only when neither its start nor its target objective is
                // revealed by the fog of war.
                if (!fogOfWar.IsRevealed(model.GetObjective(army.Order.StartLocation.ObjectiveID)) && !fogOfWar.IsRevealed(model.GetObjective(army.Order.TargetLocation.ObjectiveID)))
                {
                    continue;
                }

                Vector3 pIn;
                Vector3 pOutTo;
                Vector3 pOutFrom;
                // The army is placed at its current point along its march line; the same
                // computation feeds GetArmyLocation.
                Vector3 linePosition = StrategicMapProps.GetArmyWorldLine(army, hexGrid, out pIn, out pOutTo, out pOutFrom);

                if (!armyEmblems.ContainsKey(army.Id))
                {
                    armyEmblems[army.Id] = new FiefLabel(null, linePosition, My.Gamemode.NewGui, uiStyles, c => true);
                }
                armyEmblems[army.Id].UpdatePosition(linePosition);
                armyEmblems[army.Id].UpdateStatus(true, false, model.GetClan(army.InitiatingClanID));
                unadded.Remove(army.Id);

                int cx, cy;
                hexGrid.WorldPosToHexCoords(linePosition, out cx, out cy);

                Tuple<int, int> pos = new Tuple<int, int>(cx, cy);
                // The army's own hex is always written, overwriting any earlier entry. The six
                // ring hexes below only claim hexes not yet taken.
                armiesByPos[pos] = army;

                // Samples six points 60 degrees apart at ArmySelectionRadius around the army. For
                // example, angle 1 gives an offset of about 1 forward and 1.73 right at radius 2.
                // Each point's hex becomes a click target for the army.
                for (float angle = 0; angle < 6; angle++)
                {
                    Vector3 offset = ArmySelectionRadius * Vector3.Forward * Mathf.Cos(angle * Mathf.Pi / 3) + ArmySelectionRadius * Vector3.Right * Mathf.Sin(angle * Mathf.Pi / 3);
                    
                    hexGrid.WorldPosToHexCoords(linePosition + offset, out cx, out cy);

                    Tuple<int, int> hex = new Tuple<int, int>(cx, cy);
                    if (armiesByPos.ContainsKey(hex)) continue;
                    armiesByPos[hex] = army;
                }
            }

            unadded.ForEach(id => { armyEmblems[id].Remove(); armyEmblems.Remove(id); });

            // The old highlight is repainted in the neutral tint first. The army is then looked up
            // again by id in the new status, and its highlight and info panel move to its current
            // hex, or the panel closes if the army is gone.
            if(selectedArmy != null)
            {
                Tuple<int, int> pos = GetArmyLocation(selectedArmy);
                hexGrid.PaintCircle(pos.Item1, pos.Item2, 255, 255, 255, 16, 1);

                selectedArmy = model.GetStatus().Armies.FirstOrDefault(a => a.Id == selectedArmy.Id);
                if (selectedArmy != null)
                {
                    pos = GetArmyLocation(selectedArmy);
                    hexGrid.PaintCircle(pos.Item1, pos.Item2, 255, 0, 0, 255, 0);
                    armyInfoController.Open(selectedArmy.Id, hexGrid.HexCoordsToWorldPos(pos.Item1, pos.Item2, true));
                }
                else
                {
                    armyInfoController.Close();
                }
            }
        }

        /// <summary>
        /// Aims the camera at the clan stronghold's hex when the status has one and the objective
        /// is known, otherwise at hex (0,0). Space and the OnClanStrongholdFound event both call
        /// it.
        /// </summary>
        private void ResetCameraToStronghold()
        {
            if (model.GetStatus()?.ClanStrongholdID > 0)
            {
                MapObjectiveDto stronghold = model.GetObjective(model.GetStatus().ClanStrongholdID);
                if (stronghold != null)
                {
                    OverviewMapCamera.TargetAt(hexGrid.HexCoordsToWorldPos(stronghold.LocationX, stronghold.LocationY, true));
                }
                else
                {
                    OverviewMapCamera.TargetAt(hexGrid.HexCoordsToWorldPos(0, 0, true));
                }
            }
            else
            {
                OverviewMapCamera.TargetAt(hexGrid.HexCoordsToWorldPos(0, 0, true));
            }

            if (OverviewMapCamera.GetAllowMovement()) OverviewMapCamera.SetAllowMovement(true);
        }

        /// <summary>
        /// Handles the action strings registered on the top menu bar. Each panel action opens its
        /// panel and closes the other two, and quit goes to either the lobby or the barracks
        /// depending on how the map was entered.
        /// </summary>
        private void MenuAction(object sender, object e)
        {
            switch ((string)e)
            {
                case "battles":
                        BattleSchedulerController.Open();
                        clanViewController.Close();
                        regionSelect.Visible = false;
                    break;
                case "clan":
                        BattleSchedulerController.Close();
                        clanViewController.Open();
                        regionSelect.Visible = false;
                    break;
                case "region":
                    // Preselects the display name of the current data center before showing the
                    // region dialog.
                    regionSelect.SetRegion(My.MasterServer.GetRegionNameForDisplay(MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => d.Id == model.GetDataCenterID())?.Name));
                    regionSelect.Visible = true;
                    BattleSchedulerController.Close();
                    clanViewController.Close();
                    break;

                case "resume":
                    _menu.Visible = false;
                    CloseMenu();
                    break;
                case "quit":
                    if (goToLobbyOnExit)
                    {
                        BelroTo.BackToLobby();
                    }
                    else
                    {
                        BarracksGameMode.EnterBarracks();
                    }
                    break;
            }
        }

        /// <summary>
        /// Hides the menu bar, the notification and every menu panel, and closes the menu window.
        /// Update calls it when Escape hides the menu, and OnRegionSelectOKPressed calls it before
        /// a region change.
        /// </summary>
        private void CloseMenu()
        {
            _menu.Visible = false;
            notification.Visible = false;
            _menuWindow.Close();

            BattleSchedulerController.Close();
            clanViewController.Close();
            regionSelect.Visible = false;
        }

        /// <summary>
        /// Destroys both GUI managers and clears the references. The null checks make a second call
        /// harmless.
        /// </summary>
        public void CleanupOnQuit()
        {
            My.Gamemode.NewGui?.Destroy();
            My.Gamemode.NewGui = null;

            _menuGui?.Destroy();
            _menuGui = null;
        }

        void InfoControllerInvalidatedPlayerLists()
        {
        }

        /// <summary>
        /// Opens the menu window with the battle scheduler and sets the event to join as soon as
        /// the scheduler opens.
        /// </summary>
        void OnJoinBattle(BattleSchedulerEventDto ev)
        {
            _menu.Visible = true;
            _menuWindow.Open();
            BattleSchedulerController.JoinEventOnOpen = ev.Id;
            BattleSchedulerController.Open();
        }

        /// <summary>
        /// Called after an attack is created on an objective. A positive id makes sure a fief label
        /// exists and is marked as attacked, refreshes the hover label if it is the same objective,
        /// and posts an attack message naming the player's clan.
        /// </summary>
        void OnAttackCreated(long objectiveID)
        {
            troopsLabel.Visible = false;

            if (objectiveID > 0)
            {
                if (!fiefLabels.ContainsKey(objectiveID))
                {
                    MapObjectiveDto objective = model.GetObjective(objectiveID);
                    fiefLabels[objectiveID] = new FiefLabel(objective, hexGrid.HexCoordsToWorldPos(objective.LocationX, objective.LocationY, true), My.Gamemode.NewGui, uiStyles,
                        id => CheckFiefLabelVisibility(id));
                }
                fiefLabels[objectiveID].UpdateStatus(true, false, null);

                if (hoveredObjective?.Id == objectiveID)
                {
                    hoveredObjectiveLabel?.UpdateStatus(true, true, null);
                }


                // The clan name falls back to "Your clan". The objective name falls back to the
                // selected objective's name, then to an empty string.
                killMessagesManager.OnFiefAttackScheduled(model.GetStatus().Clans.FirstOrDefault(c => c.Id == model.GetStatus().ClanID)?.Name ?? "Your clan", model.GetObjective(objectiveID)?.Name ?? selectedObjective?.Name ?? "", false, false);
            }
            RefreshInfoView();
        }

        /// <summary>
        /// A new army closes any open objective panel and posts an enlisting message as if the map
        /// were not just opened. The emblems are then rebuilt so it appears at once.
        /// </summary>
        void OnArmyCreated(MapArmyDto army)
        {
            troopsLabel.Visible = false;
            if (selectedObjective != null)
            {
                infoController.Close();
            }
            OnEnlistingStarted(model.GetObjective(army.Order.StartLocation.ObjectiveID), model.GetObjective(army.Order.TargetLocation.ObjectiveID), army, false);
            UpdateArmies();
        }

        /// <summary>
        /// Messages for events found while loading the map (mapJustOpened) appear only if the
        /// player's clan attacks or defends and the player is not already in the event. Later
        /// events are always announced.
        /// </summary>
        private void OnAttackScheduled(MapObjectiveDto objective, bool mapJustOpened)
        {
            Boolean attacking = objective.Status.AttackingClan?.Id == model.GetStatus().ClanID;
            Boolean defending = objective.Status.OccupyingClan?.Id == model.GetStatus().ClanID;
            if (!mapJustOpened || (!objective.Status.PlayerInEvent && (attacking || defending)))
            {
                killMessagesManager.OnFiefAttackScheduled(objective.Status.AttackingClan?.Name, objective.Name, attacking && !objective.Status.PlayerInEvent, defending && !objective.Status.PlayerInEvent);
            }
        }

        /// <summary>
        /// Same pattern for marches: on first load only marches by or against the player's clan are
        /// announced; later ones always are. A null objective posts nothing.
        /// </summary>
        private void OnMarchStarted(MapObjectiveDto objective, MapArmyDto army, bool mapJustOpened)
        {
            if (objective != null)
            {
                Boolean attacking = army.InitiatingClanID == model.GetStatus().ClanID;
                Boolean defending = objective?.Status.OccupyingClan?.Id == model.GetStatus().ClanID;
                if (!mapJustOpened || attacking || defending)
                {
                    killMessagesManager.OnMarchingToFief(model.GetClan(army.InitiatingClanID)?.Name, objective.Name);
                }
            }
        }

        /// <summary>
        /// The target name falls back to the clan name of the opposing army, looked up with -1 when
        /// there is none. The last argument is true for a non-defender army with no target
        /// objective.
        /// </summary>
        private void OnEnlistingStarted(MapObjectiveDto enlistingAt, MapObjectiveDto target, MapArmyDto army, bool mapJustOpened)
        {
            if (!mapJustOpened || (!army.PlayerHasRegiment && army.InitiatingClanID == model.GetStatus().ClanID))
            {
                killMessagesManager.OnEnlisting(enlistingAt?.Name, target?.Name ?? model.GetClan(model.GetArmy(army.Order.OpposingArmyID)?.InitiatingClanID ?? -1)?.Name, !army.PlayerHasRegiment, army.FiefDefenders, !army.FiefDefenders && target == null);
            }
        }

        /// <summary>
        /// Nothing is posted when the opposing army is not in the status, or when the player takes
        /// part in the ambush.
        /// </summary>
        private void OnAmbush(MapArmyDto army, bool mapJustOpened)
        {
            MapArmyDto targetArmy = model.GetArmy(army.Order.OpposingArmyID);
            if (targetArmy == null)
            {
                return;
            }
            if (!army.PlayerInEvent)
            {
                killMessagesManager.OnAmbush(model.GetClan(army.InitiatingClanID)?.Name, model.GetClan(targetArmy.InitiatingClanID)?.Name);
            }
        }

        /// <summary>
        /// Posted only when the player's clan leads the army or holds the objective. The final
        /// argument is true when the first regiment listed for the player's clan belongs to the
        /// current player.
        /// </summary>
        private void OnArmyArrived(MapObjectiveDto objective, MapArmyDto army, bool mapJustOpened)
        {
            Boolean attacking = army.InitiatingClanID == model.GetStatus().ClanID;
            Boolean defending = objective?.Status.OccupyingClan?.Id == model.GetStatus().ClanID;
            if (attacking || defending)
            {
                killMessagesManager.OnArmyArrived(model.GetClan(army.InitiatingClanID)?.Name, objective?.Name, army.OurClanRegiments != null && army.OurClanRegiments.Count > 0 && army.OurClanRegiments[0].PlayerId == model.GetStatus().PlayerID);
            }
        }

        /// <summary>
        /// Both info controllers refresh from the model, so open panels pick up the latest status.
        /// </summary>
        public void RefreshInfoView()
        {
            infoController.Refresh();
            armyInfoController.Refresh();
        }

        /// <summary>
        /// Handles a per-objective update. It creates or updates the fief label, keeps the hover
        /// label in step, and drives the countdown for an event the player has joined.
        /// </summary>
        public void UpdateObjectiveStatus(MapObjectiveDto o)
        {
            var status = o.Status;
            // An objective counts as attacked when it has an attack event or an occupying clan;
            // only such objectives get a new fief label.
            Boolean attacking = o.Status.AttackEvent > 0 || o.Status.OccupyingClan != null;
            Boolean defending = false;

            if (!fiefLabels.ContainsKey(status.Id))
            {
                if (attacking || defending)
                {
                    fiefLabels[status.Id] = new FiefLabel(o, hexGrid.HexCoordsToWorldPos(o.LocationX, o.LocationY, true), My.Gamemode.NewGui, uiStyles,
                        id => CheckFiefLabelVisibility(id));
                    fiefLabels[status.Id].UpdateStatus(attacking, defending, null);
                }
            }
            else
            {
                fiefLabels[status.Id].UpdateStatus(attacking, defending, null);
            }

            if (hoveredObjective?.Id == status.Id)
            {
                hoveredObjectiveLabel?.UpdateStatus(attacking, true, null);
            }

            // The countdown tracks events starting in under 300 seconds or started less than 90
            // seconds ago, and only if the player is in them. When several objectives qualify, the
            // last update processed wins.
            if (o.Status.EventStartingSeconds < 300 && o.Status.EventStartingSeconds > -90 && o.Status.PlayerInEvent)
            {
                countdownLabelTime = World.Time + o.Status.EventStartingSeconds;
                countdownLabelAttackEvent = o.Status.AttackEvent;
                countdownLabelObjectiveName = o.Name;
                // An event that has already started is announced once, through
                // notifiedEventsStarting, and the countdown stays hidden.
                if (o.Status.EventStartingSeconds <= 0)
                {
                    if(!notifiedEventsStarting.Contains(countdownLabelAttackEvent))
                    {
                        notifiedEventsStarting.Add(countdownLabelAttackEvent);
                        killMessagesManager.OnFiefAttackStarting(countdownLabelObjectiveName);
                    }
                    countdownLabel.Visible = false;
                }
                else
                {
                    countdownLabel.Visible = true;
                }
            }
        }

        /// <summary>
        /// Hides a persistent fief label while its objective is hovered, because the separate hover
        /// label is drawn for it then.
        /// </summary>
        bool CheckFiefLabelVisibility(long objectiveID)
        {
            return (objectiveID != hoveredObjective?.Id);
        }

        /// <summary>
        /// Travel time is the hex distance from the stronghold times two, rounded. With no
        /// stronghold it is measured from hex (0,0); for example, a distance of 3 gives 6.
        /// </summary>
        int ComputeTravelTimeFromStronghold(int toLocationX, int toLocationY)
        {
            return (int)Math.Round((double)hexGrid.ComputeDistance((model.GetStronghold()?.LocationX ?? 0), (model.GetStronghold()?.LocationY ?? 0), toLocationX, toLocationY) * 2 + 0);
        }

        /// <summary>
        /// Hex that contains the army's current point on its march line. This is the same hex
        /// UpdateArmies stores as the army's own entry.
        /// </summary>
        Tuple<int, int> GetArmyLocation(MapArmyDto army)
        {
            Vector3 pIn;
            Vector3 pOutTo;
            Vector3 pOutFrom;
            Vector3 pos = StrategicMapProps.GetArmyWorldLine(army, hexGrid, out pIn, out pOutTo, out pOutFrom);
            hexGrid.WorldPosToHexCoords(pos, out int cx, out int cy);
            return new Tuple<int, int>(cx, cy);
        }

        /// <summary>
        /// Per-frame handler. It toggles the menu on Escape, recentres on Space, and ticks the
        /// countdown. When no menu or modal dialog is open, it picks the terrain under the mouse to
        /// update selection on left-button release and hover on hex change.
        /// </summary>
        public void Update(float time)
        {
            RaycastHit info = default(RaycastHit);

            if (Input.KeyClicked(KeyCode.Escape))
            {
                // Showing the menu opens its window and locks the camera; hiding it closes every
                // menu panel and unlocks the camera.
                _menu.Visible = !_menu.Visible;
                if (!_menu.Visible)
                {
                    CloseMenu();
                }
                else
                {
                    _menuWindow.Open();
                }
                OverviewMapCamera.SetAllowMovement(!_menu.Visible);
            }

            if (InputHandler.KeyClicked(KeyCode.Space))
            {
                ResetCameraToStronghold();
            }

            if (countdownLabel.Visible)
            {
                // Once the start time passes, the start message is sent once per event and the
                // label hides. Otherwise the text is rebuilt; for example, 125.4 seconds left
                // shows "2m 05s".
                double timeLeft = countdownLabelTime - World.Time;
                if(timeLeft < 0)
                {
                    if (!notifiedEventsStarting.Contains(countdownLabelAttackEvent))
                    {
                        notifiedEventsStarting.Add(countdownLabelAttackEvent);
                        killMessagesManager.OnFiefAttackStarting(countdownLabelObjectiveName);
                    }
                    countdownLabel.Visible = false;
                }
                else
                {
                    countdownLabel.Text = String.Format("Battle of {0} starts in {1:0}m {2:00}s", countdownLabelObjectiveName, Math.Floor(timeLeft / 60), Math.Floor(timeLeft % 60));
                }
                // Re-measures the label every tick so its width follows the objective name and
                // time text.
                countdownLabel.Size = new Size(countdownLabel.Font.MeasureText(countdownLabel.Text), 30);
            }

            World.Window.MouseEnabled = true;

            if (_menu?.Visible != true)
            {
                if (infoController?.IsModalDialogOpen() == false)
                {
                    if (armyInfoController?.IsModalDialogOpen() == false)
                    {
                        // Casts a 1000-unit ray from the camera through the mouse against terrain
                        // only; a hit gives the world point to convert to a hex.
                        if (World.Scene.Raycast(Camera.ViewerPosition.Translation, Helper.GetMouseVector().Forward * 1000, RaycastFlags.Distance, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain, PhysicsQueryFlags.None, 0xFFFFFFFF, PhysicsFilterType.Both), ref info))
                        {
                            int x;
                            int y;

                            hexGrid.WorldPosToHexCoords(info.Position, out x, out y);

                            // Hits outside the grid bounds are ignored, so nothing is painted or
                            // selected off the map.
                            if (x >= 0 && x < hexGrid.GridWidth && y >= 0 && y < hexGrid.GridHeight)
                            {
                                // Set whenever a selection or hover change has painted the grid;
                                // WriteHexGrid is called only then.
                                bool flag = false;

                                // A left-button release counts only if no panel mouse event
                                // happened in the last 0.2 seconds.
                                if (lastMouseUpTime < World.Time - 0.2 && Input.KeyRaised(KeyCode.LeftButton))
                                {
                                    Tuple<int, int> t = new Tuple<int, int>(x, y);
                                    // Re-clicking the selected hex is ignored, unless the click
                                    // can switch between an army and an objective on that hex.
                                    if (selectedX != x || selectedY != y || (selectedArmy != null && model.GetObjectiveAt(t) != null) || (selectedObjective != null && armiesByPos.TryGetValue(t, out MapArmyDto po)))
                                    {
                                        Boolean performedClick = false;
                                        if (selectedObjective != null)
                                        {
                                            // The previous selection is repainted in the neutral
                                            // tint before the new one is chosen.
                                            hexGrid.PaintCircle(selectedObjective.LocationX, selectedObjective.LocationY, 255, 255, 255, 16, selectedObjective.Type == MapObjectiveType.Stronghold ? 1 : 0);
                                        }
                                        if (selectedArmy != null)
                                        {
                                            Tuple<int, int> pos = GetArmyLocation(selectedArmy);
                                            hexGrid.PaintCircle(pos.Item1, pos.Item2, 255, 255, 255, 16, 1);
                                            selectedArmy = null;
                                            // Clicking the hex of the selected army again, when an
                                            // objective is there, is treated as a click on the
                                            // objective rather than reselecting the army.
                                            performedClick = selectedX == x && selectedY == y && model.GetObjectiveAt(t) != null;
                                        }
                                        selectedX = x;
                                        selectedY = y;
                                        flag = true;
                                        bool clickedOnArmy = armiesByPos.TryGetValue(t, out MapArmyDto army);
                                        MapObjectiveDto objectiveOnTile = model.GetObjectiveAt(t);
                                        // When a click lands on an army's ring hex rather than its
                                        // own hex, a non-stronghold objective on that tile wins,
                                        // unless that objective is already selected.
                                        if (clickedOnArmy && !GetArmyLocation(army).Equals(t) && objectiveOnTile != null && selectedObjective != objectiveOnTile && objectiveOnTile.Type != MapObjectiveType.Stronghold)
                                        {
                                            performedClick = true;
                                        }
                                        Boolean troopsUpdated = false;
                                        if (clickedOnArmy && !performedClick)
                                        {
                                            selectedArmy = army;
                                            selectedObjective = null;
                                            troopsLabel.Visible = false;
                                            infoController.Close();
                                            Tuple<int, int> pos = GetArmyLocation(selectedArmy);
                                            hexGrid.PaintCircle(pos.Item1, pos.Item2, 255, 0, 0, 255, 0);
                                            armyInfoController.Open(selectedArmy.Id, hexGrid.HexCoordsToWorldPos(pos.Item1, pos.Item2, true));
                                            troopsUpdated = true;
                                        }
                                        else
                                        {
                                            armyInfoController.Close();
                                            selectedObjective = model.GetObjectiveAt(t);
                                            Boolean isRevealed = false;
                                            if (selectedObjective != null)
                                            {
                                                isRevealed = fogOfWar.IsRevealed(selectedObjective);
                                            }
                                            // An objective opens only if revealed, under attack,
                                            // or a stronghold; otherwise the selection is cleared
                                            // and the panel closes.
                                            if (selectedObjective != null && (isRevealed || selectedObjective.Status.AttackEvent > 0 || selectedObjective.Type == MapObjectiveType.Stronghold))
                                            {
                                                troopsUpdated = true;
                                                infoController.Open(selectedObjective, hexGrid.HexCoordsToWorldPos(selectedX, selectedY, true), ComputeTravelTimeFromStronghold(selectedObjective.LocationX, selectedObjective.LocationY), isRevealed);
                                                hexGrid.PaintCircle(selectedObjective.LocationX, selectedObjective.LocationY, 255, 0, 0, 255, selectedObjective.Type == MapObjectiveType.Stronghold ? 1 : 0);
                                            }
                                            else
                                            {
                                                selectedObjective = null;
                                                infoController.Close();
                                            }
                                        }

                                        if (troopsUpdated)
                                        {
                                            troopsLabel.Text = model.GetStatus().PlayerAvailableTroops.ToString();
                                        }
                                        // The troop counter is shown only while an army or
                                        // objective panel was opened by this click.
                                        troopsLabel.Visible = troopsUpdated;
                                    }
                                }
                                // Hover is recomputed when the mouse moves to another hex, or
                                // right after a click so the new selection is redrawn.
                                if (flag || highlightedX != x || highlightedY != y)
                                {
                                    Tuple<int, int> pos = new Tuple<int, int>(x, y);
                                    MapObjectiveDto gotObjective = null;
                                    hoveredArmy = null;
                                    // An army on the hex takes precedence: when one is found, no
                                    // objective is looked up for hover.
                                    if (!armiesByPos.TryGetValue(pos, out hoveredArmy))
                                    {
                                        gotObjective = model.GetObjectiveAt(pos);
                                    }
                                    // The hover label is rebuilt whenever the hex holds no
                                    // objective or a different one; hovering the same objective
                                    // keeps its label.
                                    if (gotObjective == null || gotObjective != hoveredObjective)
                                    {
                                        if (hoveredObjectiveLabel != null)
                                        {
                                            hoveredObjectiveLabel.Remove();
                                            hoveredObjectiveLabel = null;
                                        }
                                        if (hoveredObjective != null && hoveredObjective.Type == MapObjectiveType.Stronghold)
                                        {
                                            hexGrid.PaintCircle(hoveredObjective.LocationX, hoveredObjective.LocationY, 255, 255, 255, 16, 1);
                                        }
                                        hoveredObjective = gotObjective;
                                        Boolean isRevealed = false;
                                        if (hoveredObjective != null)
                                        {
                                            // Hidden objectives cannot be hovered unless they are
                                            // under attack or a stronghold; otherwise
                                            // hoveredObjective is cleared.
                                            isRevealed = hoveredObjective.Status.AttackEvent > 0 || fogOfWar.IsRevealed(hoveredObjective) || hoveredObjective.Type == MapObjectiveType.Stronghold;
                                            if (isRevealed)
                                            {
                                                Boolean attacking = hoveredObjective.Status.AttackEvent > 0 || hoveredObjective.Status.OccupyingClan != null;
                                                hoveredObjectiveLabel = new FiefLabel(hoveredObjective, hexGrid.HexCoordsToWorldPos(hoveredObjective.LocationX, hoveredObjective.LocationY, true), hoveredObjectiveParent, uiStyles,
                                                    id => true);
                                                hoveredObjectiveLabel.UpdateStatus(attacking, true, null);
                                            }
                                            else
                                            {
                                                hoveredObjective = null;
                                            }
                                        }
                                        // Repaints the previously hovered hex in the neutral tint
                                        // before painting the new hover.
                                        hexGrid.PaintHex(highlightedX, highlightedY, 255, 255, 255, 16);
                                        if (isRevealed)
                                        {
                                            hexGrid.PaintCircle(hoveredObjective.LocationX, hoveredObjective.LocationY, 255, 0, 0, 192, hoveredObjective.Type == MapObjectiveType.Stronghold ? 1 : 0);
                                        }
                                        else if (hoveredObjective != null)
                                        {
                                            hexGrid.PaintCircle(hoveredObjective.LocationX, hoveredObjective.LocationY, 255, 128, 0, 192, hoveredObjective.Type == MapObjectiveType.Stronghold ? 1 : 0);
                                        }
                                        else
                                        {
                                            hexGrid.PaintHex(x, y, 255, 128, 0, 192);
                                        }
                                        if (hoveredArmy != null)
                                        {
                                            hexGrid.PaintCircle(x, y, 255, 0, 0, 192, 0);
                                        }
                                        // The selections are repainted last, so clearing the old
                                        // hover hex cannot erase their highlight.
                                        if (selectedObjective != null)
                                        {
                                            hexGrid.PaintCircle(selectedObjective.LocationX, selectedObjective.LocationY, 255, 0, 0, 255, selectedObjective.Type == MapObjectiveType.Stronghold ? 1 : 0);
                                        }
                                        if (selectedArmy != null)
                                        {
                                            Tuple<int, int> armyPos = GetArmyLocation(selectedArmy);
                                            hexGrid.PaintCircle(armyPos.Item1, armyPos.Item2, 255, 0, 0, 255, 0);
                                        }
                                        highlightedX = x;
                                        highlightedY = y;
                                        flag = true;
                                    }
                                }
                                if (flag)
                                {
                                    // Commits all painting done this frame to the grid.
                                    hexGrid.WriteHexGrid();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
