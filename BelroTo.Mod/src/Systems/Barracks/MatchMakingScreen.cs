/*
 * Shows a full-screen dimmed overlay with a popup where the player picks a matchmaking region,
 * joins the queue and waits for a server. Open either shows an onboarding FIGHT bar or opens the
 * popup at once. The popup asks MatchmakingPinger for data centres and pings, fills the region
 * list and shows player count and ping for the chosen region. To Battle saves the choice, switches
 * to the searching view and posts AddToQueue. It then polls GetQueueUpdate through per-frame
 * callbacks, throttled to one request per 5 seconds, until a server string arrives and
 * ConnectToServer runs. _addPending, _lastUpdateSent and currentMatchmakingParameters carry the
 * queue state between those callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Steamworks;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Common;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Gui1.Controls.Navigation;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Mod.Systems;

namespace BelroTo.Mod.Systems.Barracks
{
    /// <summary>
    /// Overlay that holds the popup and both onboarding prompts; outside code drives it through
    /// Open, ShowJustDarkened and OnSquadModelChanged.
    /// </summary>
    internal class MatchMakingScreen : Control
    {
        /// <summary>
        /// Its Closing event hides this whole overlay and records time spent, so closing the popup
        /// and connecting both dismiss the screen.
        /// </summary>
        private PopupControl _panel;

        /// <summary>
        /// Innermost nested panel; its backdrop alpha marks the mode: 128 for the plain popup, 192
        /// for onboarding or ShowJustDarkened.
        /// </summary>
        private Control innerPanel;
        private TopMenuBar onboardingMenu;
        Label _pressFightOnboarding;
        Label _chooseRegionOnboarding;
        
        public MatchMakingScreen()
        {
            // Starts at the full UI size and anchors all four edges, so the overlay keeps covering
            // the screen when it resizes.
            Size = new Size(UI.Size.X, UI.Size.Y);
            Anchor = AnchorStyle.Left | AnchorStyle.Right | AnchorStyle.Top | AnchorStyle.Bottom;

            var current = (Control)this;

            // Each pass adds a fill-docked panel inside the previous one and steps down into it,
            // so afterwards current is the tenth, innermost panel that gets the backdrop colour
            // and every child below.
            for (int i = 0; i < 10; ++i)
            {
                var div = new Panel
                {
                    Dock = DockStyle.Fill,
                };
                current.Children.Add(div);
                current = div;
            }

            // The innermost panel is passed in as the popup's parent so SetupRegionList can later
            // add its full-screen list container there as well; OnToBattleClicked runs before the
            // popup's own queue logic.
            _panel = new PopupControl(current, OnToBattleClicked);
            _panel.Closing += (sender, e) => { Visible = false; };
            _panel.Closing += (sender, e) => { BelroTo.ClientStatistics?.TrackSpentTime(null, "BarracksMatchmaking"); };
            
            innerPanel = current;
            innerPanel.BackColor = Color.Black.Alpha(128);

            _pressFightOnboarding = new Label
            {
                Size = new Size(700, 40),
                Dock = DockStyle.None,
                Anchor = AnchorStyle.None,
                TextAlign = Alignment.MiddleCenter,
                Text = "Press FIGHT in the top menu bar to get started!",
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(40),
                Visible = false
            };
            // Centred prompt, visible only in onboarding mode until FIGHT is pressed.
            current.Children.Add(_pressFightOnboarding, Alignment.MiddleCenter);
            
            _chooseRegionOnboarding = new Label
            {
                Size = new Size(1000, 40),
                Dock = DockStyle.None,
                Anchor = AnchorStyle.None,
                TextAlign = Alignment.MiddleCenter,
                Text = "Choose your preferred server, or let the game find the closest one",
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(40),
                Padding = new Padding(0, 0, 0, 350),
                Visible = false
            };
            current.Children.Add(_chooseRegionOnboarding, Alignment.MiddleCenter);
            
            onboardingMenu = new TopMenuBar(false);
            // Pressing FIGHT opens the popup in onboarding mode, which disables Close, and swaps
            // the FIGHT prompt for the region prompt.
            onboardingMenu.Action += (c, o) =>
            {
                _panel.Open(true);
                onboardingMenu.Visible = false;
                _pressFightOnboarding.Visible = false;
                _chooseRegionOnboarding.Visible = true;
            };
            
            onboardingMenu.AddPrimaryAction("FIGHT", "joinfight");
            current.Children.Add(onboardingMenu);

            current.Children.Add(_panel, Alignment.MiddleCenter);
        }

        /// <summary>
        /// Runs first on each To Battle click; the flag check means the config is written only on
        /// the first click, not on every later one.
        /// </summary>
        private void OnToBattleClicked()
        {
            _chooseRegionOnboarding.Visible = false;
            
            if (!ManualConfig.MyConfig.ToBattleOnboardShown)
            {
                ManualConfig.MyConfig.ToBattleOnboardShown = true;
                ManualConfig.SaveConfig();
            }
        }
        
        /// <summary>
        /// Passes squad changes to the popup, which may cancel a running search or disable To
        /// Battle.
        /// </summary>
        public void OnSquadModelChanged(SquadModel model)
        {
            _panel.OnSquadModelChanged(model);
        }
        
        /// <summary>
        /// Leaves only the darker backdrop: popup and FIGHT bar hidden, onboarding labels
        /// untouched.
        /// </summary>
        public void ShowJustDarkened()
        {
            innerPanel.BackColor = Color.Black.Alpha(192);
            _panel.Visible = false;
            
            Visible = true;
            onboardingMenu.Visible = false;
        }
        
        /// <summary>
        /// With onboarding true only the FIGHT bar and its prompt show; otherwise the popup opens
        /// directly with Close enabled.
        /// </summary>
        public void Open(bool onboarding)
        {
            onboardingMenu.Visible = onboarding;
            innerPanel.BackColor = Color.Black.Alpha((byte) (onboarding ? 192 : 128));
            _pressFightOnboarding.Visible = onboarding;
            
            // Forces a false-to-true visibility change even when the overlay is already showing.
            base.Visible = false;
            base.Visible = true;
            if (onboarding)
            {
                _chooseRegionOnboarding.Visible = false;
                _panel.Visible = false;
            }
            else
            {
                _panel.Open(false);
            }
        }
        
        /// <summary>
        /// Popup with region selector, status and ping lines, and the To Battle, Close and Cancel
        /// buttons; it also runs the queue and poll cycle.
        /// </summary>
        private class PopupControl : Panel
        {
            /// <summary>
            /// Looping search sound; set while searching, stopped and cleared by
            /// StopLookingForBattle.
            /// </summary>
            private FMOD.Studio.EventInstance searching_sound;
            private Label _header;
            private Panel _content;
            private FlowLayoutPanel _buttons;
            private Label _toBattleButton;
            private Label _cancelButton;
            private Label _closeButton;
            private Label _lookingForBattleLabel;
            private Label _statusMessage;
            private Label _pingMessage;
            private Control _ourParent;
            private FlowLayoutPanel _regionSelection;
            private ListBox _regionList;
            private Panel _regionListContainer;
            private Label _currentRegion;
            private FlowLayoutPanel _devButtons;

            /// <summary>
            /// Set when a queue request comes in before any ping results exist; OnGotPingResults
            /// consumes it and queues then.
            /// </summary>
            private bool _addPending = false;
            /// <summary>
            /// Engine.Time of the last queue post or poll; RetryAddToQueue and UpdateInQueue each
            /// wait until 5 seconds have passed since it.
            /// </summary>
            private double _lastUpdateSent = 0;
            /// <summary>
            /// World.Time of the last fetch result, success or failure; CheckRefreshDataCenters
            /// starts a new fetch once more than 30 seconds have passed.
            /// </summary>
            private double _refreshDataCenterTime = 0;
            /// <summary>
            /// Pairs of data-centre name and display text, seeded with the "Default" entry so
            /// automatic selection is always offered; OnGotDataCenters appends each new name once.
            /// </summary>
            private List<Tuple<string, string>> regions = new List<Tuple<string, string>>(){ Tuple.Create("Default", "Select automatically")};
            /// <summary>
            /// Last parameters built by AddToQueue; the deferred add, retries and re-queues read
            /// ServerTypeEnabled from it.
            /// </summary>
            MatchmakingParametersDto currentMatchmakingParameters = null;
            
            public PopupControl(Control ourParent, System.Action onToBattleClicked)
            {
                _ourParent = ourParent;
            
                ControlStyle = Appearances.WindowThinBorderWithBar;
                Size = new Size(500, 270);
                Anchor = AnchorStyle.None;
        
                _header = new Label(Appearances.WindowHeader);
                _header.Text = "JOIN";
                _header.Dock = DockStyle.Top;

                _content = new Panel { Dock = DockStyle.Fill, Margin = new Padding(20) };

                _buttons = new FlowLayoutPanel();
                _buttons.Dock = DockStyle.Bottom;
                _buttons.Size = new Size(0, Appearances.HudButtonSmall.Control.Default.Height);
                _buttons.FlowDirection = FlowDirection.RightToLeft;
                _content.Children.Add(_buttons);

                Children.Add(_header, _content);
                
                _regionSelection = new FlowLayoutPanel();
                _regionSelection.Anchor = AnchorStyle.Top;
                _regionSelection.Dock = DockStyle.Top;
                _regionSelection.Size = new Size(200, 30);
                _regionSelection.WidthTransform = DimensionTransform.None;
                _regionSelection.FlowDirection = FlowDirection.LeftToRight;
                _regionSelection.Children.Add(new Label(Appearances.WindowHeader)
                {
                    Text = "Region",
                    Size = new Size(200, 30),
                    ForeColor = Colors.White,
                    Dock = DockStyle.Left,
                    Font = Appearances.SongStd.Regular(22),
                    TextAlign = Alignment.MiddleCenter
                });

                // A missing or empty saved preference falls back to "Default" before being turned
                // into display text.
                var memConfiguredRegion = String.IsNullOrEmpty(ManualConfig.MyConfig.RegionPreference) ? "Default" : ManualConfig.MyConfig.RegionPreference;
                var displayName = My.MasterServer.GetRegionNameForDisplay(memConfiguredRegion);
                // use currentRegion as selected item
                _currentRegion = CreateButton(displayName, (c) =>
                {
                });
                // Gray and inert until data centres load; OnGotDataCenters turns it white and
                // attaches CurrentRegionClicked, so an earlier click does nothing.
                _currentRegion.ForeColor = Colors.Gray;
                _currentRegion.Size = new Size(200, 30);
                _currentRegion.Margin = new Padding(15, 0, 0, 0);
                
                _regionSelection.Children.Add(_currentRegion);
                
                // Red by default; UpdateStatusMessage recolours it by player count.
                _statusMessage = new Label();
                _statusMessage.Size = new Size(400, 20);
                _statusMessage.Dock = DockStyle.Top;
                _statusMessage.Margin = new Padding(0, 20, 0, 0);
                _statusMessage.TextAlign = Alignment.MiddleCenter;
                _statusMessage.Text = "";
                _statusMessage.ForeColor = Colors.Red;
                _statusMessage.Font = Appearances.SongStd.Regular(22);

                _pingMessage = new Label();
                _pingMessage.Size = new Size(400, 20);
                _pingMessage.Dock = DockStyle.Top;
                _pingMessage.Margin = new Padding(0, 5, 0, 0);
                _pingMessage.TextAlign = Alignment.MiddleCenter;
                _pingMessage.Text = "";
                _pingMessage.ForeColor = Colors.DimWhite;
                _pingMessage.Font = Appearances.SongStd.Regular(22);

                // Hidden until Show(false) switches to the searching layout.
                _cancelButton = CreateButton("Cancel", CancelButtonClicked);
                _cancelButton.Visible = false;
                _cancelButton.Anchor = AnchorStyle.Bottom;

                _closeButton = CreateButton("Close", CloseButtonClicked);
                _closeButton.Dock = DockStyle.Left;

                _lookingForBattleLabel = new Label();
                _lookingForBattleLabel.Size = new Size(100, 20);
                _lookingForBattleLabel.Dock = DockStyle.Top;
                _lookingForBattleLabel.Margin = new Padding(0, 20, 0, 0);
                _lookingForBattleLabel.TextAlign = Alignment.MiddleCenter;
                _lookingForBattleLabel.Text = "Looking for battle...";
                _lookingForBattleLabel.ForeColor = Colors.White;
                _lookingForBattleLabel.Font = Appearances.SongStd.Regular(22);
                _lookingForBattleLabel.Visible = false;

                // The outer callback runs before the queue logic, so the onboarding flag is saved
                // even when the tutorial starts instead of a search.
                _toBattleButton = CreateButton("To Battle!", (c) =>
                {
                    onToBattleClicked();
                    ToBattleClicked(c);
                });
                _toBattleButton.Dock = DockStyle.Left;

                // With right-to-left flow the first control added is placed rightmost.
                _buttons.Children.AddRange(new Control[] {_toBattleButton, _closeButton, _cancelButton });

                // Added in this order, so the top-docked children stack as region row, status,
                // ping, searching label.
                _content.Children.AddRange(new Control[] { _regionSelection, _statusMessage, _pingMessage, _lookingForBattleLabel });
            }

            /// <summary>
            /// Does nothing until SetupRegionList has built the list; otherwise it hides the label
            /// and shows the list on the next battle frame.
            /// </summary>
            private void CurrentRegionClicked(Control sender)
            {
                if (_regionList != null)
                {
                    _currentRegion.Visible = false;
                    
                    BattleEvent.BattleFrameStarted(ShowRegionListOnFrame);
                }
            }

            /// <summary>
            /// Per-frame handler; once more than 30 seconds have passed since the last fetch
            /// result, it detaches itself and starts a fetch. For example, a result at 100 triggers
            /// a refetch on the first frame after 130. The fetch callbacks reattach it.
            /// </summary>
            private void CheckRefreshDataCenters(float time)
            {
                if (World.Time - _refreshDataCenterTime > 30)
                {
                    BattleEvent.BattleFrameStarted(CheckRefreshDataCenters, false);
                    MatchmakingPinger.CommenceFetch(OnGotDataCenters, OnGotDataCentersFailed, OnGotPingResults);
                }
            }

            /// <summary>
            /// Built once, on the first successful data-centre result; the items are display texts,
            /// so the selection is matched back to a region by text.
            /// </summary>
            private void SetupRegionList()
            {
                _regionList = new ListBox(new Appearance {
                    Control = Appearances.ComboBox.Container,
                    Item = Appearances.ComboBox.Item
                });
                _regionList.Font = Appearances.SongStd.Regular(22);
                _regionList.Items = new ObservableCollection<object>(regions.Select(r => r.Item2).ToList());
                // Height is 50 plus 22 per line with at least three lines: two regions give 50 +
                // 3×22 = 116, six give 182.
                var lines = Math.Max(regions.Count, 3);
                _regionList.Size = new Size(200, 50 + lines * 22);
                _regionList.Visible = false;
                _regionList.Anchor = AnchorStyle.None;
                // Full-screen container with five nested panels to centre the list; it is added to
                // the overlay's inner panel so it spans the whole UI rather than the 500×270
                // popup.
                _regionListContainer = new Panel();
                _regionListContainer.Size = new Size(UI.Size.X, UI.Size.Y);
                _regionListContainer.Anchor = AnchorStyle.Left | AnchorStyle.Top | AnchorStyle.Right | AnchorStyle.Bottom;
                _regionListContainer.Visible = false;
                Control current = _regionListContainer;
                for (var i = 0; i < 5; ++i)
                {
                    var div = new Panel
                    {
                        Dock = DockStyle.Fill,
                    };
                    current.Children.Add(div);
                    current = div;
                }
                _ourParent.Children.Add(_regionListContainer);
                current.Children.Add(_regionList, Alignment.MiddleCenter);
                
                var memConfiguredRegion = String.IsNullOrEmpty(ManualConfig.MyConfig.RegionPreference) ? "Default" : ManualConfig.MyConfig.RegionPreference;
                var displayName = My.MasterServer.GetRegionNameForDisplay(memConfiguredRegion);
                // The saved region is preselected only if it is already among the known regions;
                // otherwise HideRegionListOnFrame later syncs the list from the label text.
                if (regions.FirstOrDefault(r => r.Item1 == memConfiguredRegion) != null)
                {
                    _regionList.SelectedItem = displayName;
                }
                // Picking an item hides the list at once; updating the label is deferred to the
                // next battle frame.
                _regionList.SelectionChanged += (l) =>
                {
                    _regionList.Visible = false;
                    _regionListContainer.Visible = false;
                    
                    BattleEvent.BattleFrameStarted(HideRegionListOnFrame);
                };
            }

            /// <summary>
            /// One-shot: detaches itself before showing the list, so it runs for exactly one frame
            /// after a click.
            /// </summary>
            private void ShowRegionListOnFrame(float time)
            {
                BattleEvent.BattleFrameStarted(ShowRegionListOnFrame, false);
                _regionList.Visible = true;
                _regionListContainer.Visible = true;
            }
            
            /// <summary>
            /// One-shot as well; the label returns, and a selection becomes its text and refreshes
            /// the status, while no selection copies the label text back into the list.
            /// </summary>
            private void HideRegionListOnFrame(float time)
            {
                BattleEvent.BattleFrameStarted(HideRegionListOnFrame, false);
                
                _currentRegion.Visible = true;
                
                if (_regionList.SelectedItem != null)
                {
                    _currentRegion.Text = _regionList.SelectedItem.ToString();
                    UpdateStatusMessage();
                }
                else if (_currentRegion.Text != null)
                {
                    _regionList.SelectedItem = _currentRegion.Text;
                }
            }
            
            /// <summary>
            /// Restores the default red colour so the next message starts from the same state.
            /// </summary>
            public void ClearStatusMessage()
            {
                _statusMessage.ForeColor = Colors.Red;
                _statusMessage.Text = "";
                _pingMessage.Text = "";
            }

            /// <summary>
            /// Looks the label's display text up in regions to get the data-centre name, then
            /// reports lobby state and ping for it.
            /// </summary>
            private void UpdateStatusMessage()
            {
                string preferredDc = regions.FirstOrDefault(r => r.Item2 == _currentRegion.Text)?.Item1;
                _pingMessage.Text = "";
                
                // "Default", or no data-centre info yet, clears the status text and leaves its
                // colour as it was.
                if (MatchmakingPinger._dataCentersInfo != null && preferredDc != "Default")
                {
                    bool foundDCInList = false;

                    // check for online status
                    foreach (var dc in MatchmakingPinger._dataCentersInfo)
                    {
                        if (dc.Name == preferredDc)
                        {
                            // A region only counts as found when its lobby is live; a listed but
                            // non-live data centre falls through to the offline message.
                            if (dc.LobbyIsLive)
                            {
                                // 5 or fewer is Low in orange, under 15 is Medium, and 15 or more
                                // is High; an estimate of 12 shows Medium in dim yellow.
                                if (dc.EstimatedPlayerCount <= 5)
                                {
                                    _statusMessage.ForeColor = Colors.Orange;
                                    _statusMessage.Text = $"Player count: Low";
                                }
                                else if (dc.EstimatedPlayerCount < 15)
                                {
                                    _statusMessage.ForeColor = Colors.DimYellow;
                                    _statusMessage.Text = $"Player count: Medium";
                                }
                                else
                                {
                                    _statusMessage.ForeColor = Colors.Green;
                                    _statusMessage.Text = $"Player count: High";
                                }

                                foundDCInList = true;
                            }
                        }
                    }

                    // Returning here leaves the ping line empty, since it was cleared above.
                    if (!foundDCInList)
                    {
                        _statusMessage.ForeColor = Colors.Red;
                        _statusMessage.Text = $"Lobby for this region is offline";
                        return;
                    }

                    // Ping?
                    if (MatchmakingPinger._serverPingLocations != null)
                    {
                        // Find our current preferred dcid
                        var preferredDcId = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => d.Name == preferredDc && d.LobbyIsLive)?.Id ?? -1;
                        // -1 means no live match; a ping is shown only when the stored value is
                        // above zero.
                        if (preferredDcId != -1 && MatchmakingPinger._serverPingLocations.TryGetValue(preferredDcId, out int pingResult))
                        {
                            if (pingResult > 0)
                            {
                                _pingMessage.Text = "Ping: " + pingResult + "ms";
                            }
                        }
                    }
                }
                else
                {
                    _statusMessage.Text = $"";
                }
            }
            
            /// <summary>
            /// Raised by Close and ConnectToServer; the outer screen hides itself and tracks time
            /// on it.
            /// </summary>
            public event EventHandler Closing;
            
            /// <summary>
            /// Saves the chosen region, raises Closing and detaches the 30-second refresh so
            /// nothing refetches while the popup is hidden.
            /// </summary>
            private void CloseButtonClicked(Control sender)
            {
                SaveMatchmakingPreferences();
                Closing?.Invoke(this, null);
                BattleEvent.BattleFrameStarted(CheckRefreshDataCenters, false);
            }

            /// <summary>
            /// Buttons are clickable labels in the small HUD button style, 200×40 with 5-pixel side
            /// margins.
            /// </summary>
            private Label CreateButton(string text, ControlEventHandler action)
            {
                var button = new Label(Gui1.Appearances.HudButtonSmall)
                {
                    Text = text,
                    Margin = new Padding(5, 0, 5, 0),
                    Size = new Size(200, 40)
                };
                button.Click += action;
                return button;
            }
            
            /// <summary>
            /// Saves the preference and switches to the searching layout; without a completed
            /// tutorial it starts the tutorial and returns before any search or queue request.
            /// </summary>
            private void ToBattleClicked(Control sender)
            {
                SaveMatchmakingPreferences();

                // Stamps the send time so a failed post waits 5 seconds in RetryAddToQueue before
                // resending.
                _lastUpdateSent = Engine.Time;
                Show(false);

                if (!BarracksSystem.Instance.HasCompletedTutorial)
                {
                    BarracksSystem.Instance.StartTutorial();
                    return;
                }

                StartLookingForBattle();
                AddToQueue(ServerType.Matchmaking);
            }
            
            /// <summary>
            /// Stops any previous loop first so only one sound instance plays; LookingForBattle is
            /// the flag that retry and poll handlers check to stop.
            /// </summary>
            private void StartLookingForBattle()
            {
                searching_sound?.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                searching_sound = SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_lobby_ready_loop"].GetSound());
                My.Barracks.LookingForBattle = true;
            }

            private void StopLookingForBattle()
            {
                searching_sound?.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                searching_sound = null;
                My.Barracks.LookingForBattle = false;
            }

            /// <summary>
            /// Ends the search locally, detaches the poll and refresh handlers and returns to the
            /// selection layout.
            /// </summary>
            private void CancelButtonClicked(Control sender)
            {
                StopLookingForBattle();

                BattleEvent.BattleFrameStarted(UpdateInQueue, false);
                BattleEvent.BattleFrameStarted(CheckRefreshDataCenters, false);

                Show(true);
            }
            
            /// <summary>
            /// Clears any deferred queue request, shows the selection layout, disables Close during
            /// onboarding and starts a new data-centre and ping fetch.
            /// </summary>
            public void Open(bool onboarding)
            {
                base.Visible = true;
                _addPending = false;
                Show(true);
                _closeButton.Enabled = !onboarding;

                ClearStatusMessage();

                MatchmakingPinger.CommenceFetch(OnGotDataCenters, OnGotDataCentersFailed, OnGotPingResults);
            }

            /// <summary>
            /// Runs the queue request deferred by AddToQueue, using the server type saved in
            /// currentMatchmakingParameters, then refreshes the status.
            /// </summary>
            private void OnGotPingResults()
            {
                if (_addPending)
                {
                    _addPending = false;
                    AddToQueue(currentMatchmakingParameters.ServerTypeEnabled);
                }

                UpdateStatusMessage();
            }

            /// <summary>
            /// Merges each data-centre name not yet in regions, builds the region list on the first
            /// result, and makes the region label clickable.
            /// </summary>
            private void OnGotDataCenters()
            {
                foreach (var dc in MatchmakingPinger._dataCentersInfo)
                {
                    if (regions.FirstOrDefault(r => r.Item1 == dc.Name) == null)
                        regions.Add(My.MasterServer.GetRegionNameMapping(dc.Name));
                }
                
                if (_regionList == null)
                    SetupRegionList();

                // Removing before adding keeps exactly one click handler although this runs on
                // every fetch.
                _currentRegion.Click -= CurrentRegionClicked;
                _currentRegion.Click += CurrentRegionClicked;
                _currentRegion.ForeColor = Colors.White;
                
                UpdateStatusMessage();
                
                // Restarts the 30-second refresh clock; detaching before attaching keeps a single
                // registration of the per-frame check.
                _refreshDataCenterTime = World.Time;
                BattleEvent.BattleFrameStarted(CheckRefreshDataCenters, false);
                BattleEvent.BattleFrameStarted(CheckRefreshDataCenters);
            }

            /// <summary>
            /// Shows the error only when no ping data has ever arrived, so earlier results stay on
            /// screen; the refresh cycle is still restarted.
            /// </summary>
            private void OnGotDataCentersFailed()
            {
                if (MatchmakingPinger._serverPingLocations == null || MatchmakingPinger._serverPingLocations.Count == 0)
                {
                    _statusMessage.ForeColor = Colors.Red;
                    _statusMessage.Text = "Region list not available";
                    _pingMessage.Text = "";
                }
                _refreshDataCenterTime = World.Time;
                BattleEvent.BattleFrameStarted(CheckRefreshDataCenters, false);
                BattleEvent.BattleFrameStarted(CheckRefreshDataCenters);

            }

            /// <summary>
            /// Builds queue parameters from the ping map and the chosen region, posts them and
            /// routes the reply.
            /// </summary>
            private void AddToQueue(ServerType serverType)
            {
                // With no ping data yet, only the server type is kept and _addPending is set;
                // OnGotPingResults calls back in once pings arrive.
                if (MatchmakingPinger._serverPingLocations == null)
                {
                    _addPending = true;

                    currentMatchmakingParameters = new MatchmakingParametersDto
                    {
                        ServerTypeEnabled = serverType,
                        EventID = -1,
                    };
                    return;
                }

                // Copied so narrowing it below leaves the pinger's own dictionary untouched.
                var serverPingLocations = new Dictionary<int, int>(MatchmakingPinger._serverPingLocations);
                var currentRegionDisplayName = _currentRegion.Text;
                var preferredDc = My.MasterServer.GetDataCenterNameFromRegionDisplay(currentRegionDisplayName, currentRegionDisplayName);

                // The case-insensitive "default" test keeps the full ping map when the region is
                // chosen automatically.
                if (!string.IsNullOrEmpty(preferredDc) && preferredDc.ToLower() != "default")
                {
                    var preferredDcObject = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => d.Name == preferredDc);

                    // An unknown region name leaves the full ping map in place.
                    if (preferredDcObject != null)
                    {
                        serverPingLocations.Clear();
                        serverPingLocations[preferredDcObject.Id] = 0; // zero ping = always use this dc, the rest of the logic will take care of using different dc if it is down/has no room etc
                    }
                }

                // Every request built here bypasses matchmaking and carries EventID -1.
                currentMatchmakingParameters = new MatchmakingParametersDto
                {
                    ServerTypeEnabled = serverType,
                    PingToLocations = serverPingLocations,
                    BypassMatchmaking = true,
                    EventID = -1,
                };

                // An empty reply means queued, so polling starts; a reply starting "error" in any
                // case, or a ban notice, shows an error and returns to selection; anything else is
                // a server address. An unsuccessful HTTP status schedules RetryAddToQueue.
                My.MasterServer.SerializeAndPost("api/Matchmaking/AddToQueue", currentMatchmakingParameters,
                    task =>
                    {
                        if (task.Response.IsSuccessStatusCode)
                        {
                            var server = (string)task.Data;

                            if (string.IsNullOrWhiteSpace(server))
                            {
                                BattleEvent.BattleFrameStarted(UpdateInQueue);
                            }
                            else if (server.ToLower().StartsWith("error"))
                            {
                                My.Barracks.ShowError("Error whilst connecting: please try again later");
                                StopLookingForBattle();
                                Show(true);
                            }
                            else if (server.StartsWith("You will be unbanned"))
                            {
                                // show error to user, ban notice
                                My.Barracks.ShowError(server);
                                StopLookingForBattle();
                                Show(true);
                            }
                            else
                            {
                                ConnectToServer(server);
                            }
                        }
                        else
                        {
                            // failed to post
                            BattleEvent.BattleFrameStarted(RetryAddToQueue);
                        }
                    }, typeof(string));
            }

            /// <summary>
            /// Per-frame retry: it detaches if the search was cancelled, waits until 5 seconds
            /// since the last send, then detaches and reposts. A send at 40.0 means frames before
            /// 45.0 return and the first frame at or after 45.0 posts again.
            /// </summary>
            private void RetryAddToQueue(float time)
            {
                if (!My.Barracks.LookingForBattle)
                {
                    BattleEvent.BattleFrameStarted(RetryAddToQueue, false);
                    return;
                }
                
                if (Engine.Time < _lastUpdateSent + 5)
                    return;
                
                BattleEvent.BattleFrameStarted(RetryAddToQueue, false);
                _lastUpdateSent = Engine.Time;

                AddToQueue(currentMatchmakingParameters.ServerTypeEnabled);
            }

            /// <summary>
            /// Per-frame poll throttled to 5 seconds; it detaches before the request so only one
            /// poll is in flight, and the reply reattaches it when there is nothing yet.
            /// </summary>
            private void UpdateInQueue(float time)
            {
                if (Engine.Time < _lastUpdateSent + 5)
                    return;
                
                _lastUpdateSent = Engine.Time;

                BattleEvent.BattleFrameStarted(UpdateInQueue, false);
                
                if (!My.Barracks.LookingForBattle)
                    return;
                
                My.MasterServer.Get("api/Matchmaking/GetQueueUpdate?alreadyInDuel=false", typeof(string), task =>
                {
                    // Checked again because the player may cancel while the request is
                    // outstanding.
                    if (!My.Barracks.LookingForBattle)
                        return;
                    
                    var server = (string)task.Data;

                    if (server == null)
                    {
                        // no reply, poll again
                        BattleEvent.BattleFrameStarted(UpdateInQueue);
                        return;
                    }

                    // An error or could-not-rejoin reply starts a fresh queue request with the
                    // same server type instead of polling.
                    if (server.ToLower().StartsWith("error") || server == StringID.DuelCouldNotRejoinYouLeftTooLong.ToString())
                    {
                        Game.Message("Error in GetQueueUpdate from matchmakingscreen_popupcontrol");
                        // retry with a new queue
                        AddToQueue(currentMatchmakingParameters.ServerTypeEnabled);
                    }
                    else if (!string.IsNullOrWhiteSpace(server))
                    {
                        // battle found
                        ConnectToServer(server);
                    }
                    else
                    {
                        // keep waiting
                        BattleEvent.BattleFrameStarted(UpdateInQueue);
                    }
                }, 10);
            }

            /// <summary>
            /// Splits the address on ':'; with more than three tokens, the fourth is looked up as a
            /// data-centre name. For "a:b:c:d" that is "d", and an unknown name stores -1.
            /// </summary>
            private void ConnectToServer(string server)
            {
                var serverTokens = server.Split(new char[] {':'});

                if (serverTokens.Length > 3)
                {
                    // set region
                    BelroTo.LastConnectedDataCenterID = MatchmakingPinger._dataCentersInfo
                        ?.FirstOrDefault(d => d.Name == serverTokens[3])?.Id ?? -1;
                }
                
                // Stops the search, hides the overlay, stops the refresh and resets to the
                // selection layout for the next open before connecting.
                StopLookingForBattle();
                Closing?.Invoke(this, null);
                BattleEvent.BattleFrameStarted(CheckRefreshDataCenters, false);
                Show(true);
                BelroTo.ConnectToServer(server, 0);
            }

            /// <summary>
            /// true shows the selection layout (region, status, ping, To Battle, Close, dev
            /// buttons); false shows only Cancel and the searching label.
            /// </summary>
            private void Show(bool selection)
            {
                _regionSelection.Visible = selection;
                _toBattleButton.Visible = selection;
                _closeButton.Visible = selection;
                _statusMessage.Visible = selection;
                _pingMessage.Visible = selection;

                if (_devButtons != null)
                    _devButtons.Visible = selection;

                _cancelButton.Visible = !selection;
                _lookingForBattleLabel.Visible = !selection;
            }

            /// <summary>
            /// A squad member who is not leader has any running search cancelled, since a visible
            /// Cancel button means searching; To Battle is enabled only with no squad or as leader.
            /// </summary>
            public void OnSquadModelChanged(SquadModel model)
            {
                // check if we're looking for battle
                if (model.Squad != null && !model.Squad.PlayerIsLeader)
                {
                    if (_cancelButton.Visible)
                    {
                        // we are, cancel
                        CancelButtonClicked(null);
                    }
                }

                _toBattleButton.Enabled = model.Squad == null || model.Squad.PlayerIsLeader;
            }

            /// <summary>
            /// Stores the name whose display text equals the label; with no match null is stored,
            /// which reads back as "Default".
            /// </summary>
            private void SaveMatchmakingPreferences()
            {
                ManualConfig.MyConfig.RegionPreference = regions.FirstOrDefault(r => r.Item2 == _currentRegion.Text)?.Item1;
                ManualConfig.SaveConfig();
            }

            /// <summary>
            /// Shift+F6 asks the server whether bypass is allowed and, if so, adds a row of
            /// Conquest and Skirmish buttons; once the row exists the hotkey sends nothing.
            /// </summary>
            protected override void OnFrame(float time)
            {
                // debug menu
                if (Input.KeyClicked(KeyCode.F6))
                {
                    if (Input.KeyDown(KeyCode.LShift) ||
                        Input.KeyDown(KeyCode.RShift))
                    {
                        if (_devButtons == null)
                        {
                            My.MasterServer.Get("api/Matchmaking/GetBypassAllowed",
                                typeof(BypassAllowed),
                                task =>
                                {
                                    if (task.Response.IsSuccessStatusCode && 
                                        ((BypassAllowed) task.Data).Allowed)
                                    {
                                        Size = new Size(500, 250);
                                        
                                        _devButtons = new FlowLayoutPanel();
                                        _devButtons.Dock = DockStyle.Bottom;
                                        _devButtons.Size = new Size(0, Appearances.HudButtonSmall.Control.Default.Height);
                                        _devButtons.FlowDirection = FlowDirection.RightToLeft;
                                        _content.Children.Add(_devButtons);

                                        var conquestButton = CreateButton("Conquest\n(bypass matchmaking)", DevConquestButtonClicked);
                                        conquestButton.TextSizing = TextSizing.NoWrap;
                                        conquestButton.Dock = DockStyle.Left;

                                        var skirmishButton = CreateButton("Skirmish\n(bypass matchmaking)", DevSkirmishButtonClicked);
                                        skirmishButton.Dock = DockStyle.Left;
                                        skirmishButton.TextSizing = TextSizing.NoWrap;

                                        _devButtons.Children.AddRange(new Control[] {conquestButton, skirmishButton});    
                                    }
                                }, 0);
                        }
                    }
                }
            }

            /// <summary>
            /// Like To Battle but skips the tutorial check and the outer callback, and queues for a
            /// fixed server type.
            /// </summary>
            private void DevConquestButtonClicked(Control sender)
            {
                SaveMatchmakingPreferences();

                _lastUpdateSent = Engine.Time;
                Show(false);
                StartLookingForBattle();
                AddToQueue(ServerType.Conquest);
            }

            /// <summary>
            /// Same steps as the Conquest button, queuing for Skirmish instead.
            /// </summary>
            private void DevSkirmishButtonClicked(Control sender)
            {
                SaveMatchmakingPreferences();
                
                _lastUpdateSent = Engine.Time;
                Show(false);
                StartLookingForBattle();
                AddToQueue(ServerType.Skirmish);
            }
        }
    }
}
