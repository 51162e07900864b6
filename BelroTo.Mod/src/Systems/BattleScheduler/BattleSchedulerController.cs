/*
 * Drives the battle scheduler screen: a list of scheduled battles per region, an overlaid create
 * view, a confirmation dialog, and player and team list controllers. Open waits on
 * MatchmakingPinger for data centers, fills the region combo, picks a starting region and
 * subscribes Update to the battle frame. OnRegionSelected fetches the region's events from the
 * master server into eventsCache, keyed by data center id, and timeLastFetch, keyed by region
 * display string, makes a list older than 120 seconds refetch. Button clicks go through
 * OnClickedForEvent to sign up, leave or join through BelroTo.SwitchServer, and successful replies
 * patch the cached event in place. joinInProgress marks the event whose server switch is pending,
 * and two in-progress flags pause Update's polling while requests are outstanding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Utils;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using UI = BelroTo.Sdk.Internals.UI;

namespace BelroTo.Mod.Systems.BattleScheduler
{
	public class BattleSchedulerController
	{
		// ------------------------- fields ------------------------- //

		protected BattleSchedulerListView listView;
		/// <summary>
		/// Full-size overlay panel parented to the list view; its Visible flag is what shows or
		/// hides the create view stacked inside it.
		/// </summary>
		private Panel createViewContainer;
		protected BattleSchedulerCreateView createView;
		protected BattleSchedulerCreateController createController;

		/// <summary>
		/// Unfiltered event lists per data center id; the battle type filter is applied only when
		/// handing a list to listView, and entries are mutated in place by local status updates or
		/// swapped by single-event refreshes.
		/// </summary>
		private Dictionary<int, List<BattleSchedulerEventDto>> eventsCache = new Dictionary<int, List<BattleSchedulerEventDto>>();
		/// <summary>
		/// Sign-up message text keyed by (eventID, isAttack); cleared on Open, on a clearAll
		/// refresh and after every region fetch, so a message is reused only while that list is
		/// current.
		/// </summary>
		private Dictionary<Tuple<long, bool>, string> signupMessageCache = new Dictionary<Tuple<long, bool>, string>();
		/// <summary>
		/// Engine.Time at which the last GetEvents request for a region was sent, keyed by the
		/// region's display name rather than its data center id.
		/// </summary>
		private Dictionary<string /* region */, double /* time */> timeLastFetch = new Dictionary<string, double>();
		private string currentRegion;
		/// <summary>
		/// Set by Refresh so the next OnRegionSelected drops the cache and refetches even when the
		/// list is fresh, keeps the region combo enabled, and suppresses the no-internet error if
		/// that fetch fails.
		/// </summary>
		private bool forcedRefresh;
		/// <summary>
		/// Countdown for the half-second tick that redraws remaining times and flips the approval
		/// flash state.
		/// </summary>
		private float timesRefreshTimer = 0.5f;

		private const float refreshTime = 120.0f; // 2 minutes
		/// <summary>
		/// Used both as seconds (poll intervals) and as minutes (the look-ahead window in Update),
		/// so an event in RequestingToJoin that starts within 5 minutes is re-fetched every 5
		/// seconds.
		/// </summary>
		private const float imminentRequestedRefreshTime = 5.0f;
		/// <summary>
		/// Starts at 0, so the first eligible Update drives it negative and fires a single-event
		/// refresh right away; it is set back to 5 when the refresh is sent and again when its
		/// reply arrives.
		/// </summary>
		private float refreshImminentRequestedEventsTimer;
		/// <summary>
		/// While joinInProgress is set, polls the approved player count every 5 seconds; after a
		/// request is sent the timer stays negative, so the `&gt;= 0` check blocks another poll
		/// until the reply resets it.
		/// </summary>
		private float joinPlayerCountRefreshTimer = imminentRequestedRefreshTime;
		private BattleSchedulerEventDto joinInProgress;
		private bool signupInProgress;
		private bool signupMessageInProgress;

		private ConfirmationView confirmation;
		private Panel confirmationContainer;
		private float NotificationStatusCheckTimer;
		/// <summary>
		/// Raised while the battle type combo is filled so that populating it does not run the
		/// filter handler.
		/// </summary>
		private bool suppressBattleTypeChange;

		public NotificationScreen notification;
		private BattleSchedulerPlayerListController playerListController;
		private BattleSchedulerTeamListController teamListController;
		/// <summary>
		/// Data center id recorded when a player or team list opens, so count callbacks patch the
		/// cache of the region the list was opened from even if the region has changed since.
		/// </summary>
		private int playerListEventDataCenterId = -1;

		public delegate void ShowConfirmationDelegate(string title, string message, Action onYes, Action onNo, string yesButtonText, string noButtonText);

		/// <summary>
		/// Event id to join automatically once the region's events arrive; -1 means none, and it is
		/// reset to -1 after any fetch result or cache hit.
		/// </summary>
		public long JoinEventOnOpen = -1;
		
		/// <summary>
		/// Lets the deferred pinger callbacks in Open skip showing the list if Close ran before
		/// they fired.
		/// </summary>
		private bool InOpenState;
		
		private int defaultDataCenterID = -1;

		/// <summary>
		/// Builds every view hidden and adds it to gui; the list width is the screen width in GUI
		/// units minus 300, e.g. UI.Size.X 1920 at ScaleFactor 1 gives 1620.
		/// </summary>
		public BattleSchedulerController(GuiManager gui, int dataCenterID = -1)
		{
			defaultDataCenterID = dataCenterID;
			listView = new BattleSchedulerListView ();
			listView.FixComboBoxDepths ();
			listView.Anchor = AnchorStyle.None;
			listView.Size = new Size (-300 + UI.Size.X / gui.ScaleFactor, listView.Size.Height);

			createViewContainer = new Panel ();
			createViewContainer.Size = listView.Size;
			createViewContainer.Anchor = AnchorStyle.All;
			listView.Children.Add (createViewContainer);
			createViewContainer.Visible = false;

			// Chains five full-size panels under the container; the innermost one gets the
			// half-transparent black backdrop and hosts the create view.
			Control parent = createViewContainer;
			for (int i = 0; i < 5; i++)
			{
				Panel panel = new Panel ();
				panel.Position = new Point (0, 0);
				panel.Size = listView.Size;
				panel.Anchor = AnchorStyle.All;
				parent.Children.Add (panel);
				parent = panel;
			}

			parent.BackColor = Color.Black.Alpha (0.5f);

			createView = new BattleSchedulerCreateView ();
			createView.Anchor = AnchorStyle.None;
			createView.Dock = DockStyle.None;
			parent.Children.Add (createView);
			
			gui.Add (listView);

			// Centers both views once sizes are known, e.g. (1920 - 1620) * 0.5 = 150 for the
			// list's x; anchors are switched only after this so the centering is not stretched.
			listView.Position = new Point ((UI.Size.X - listView.Size.Width) * 0.5f, (UI.Size.Y - listView.Size.Height) * 0.5f);
			createView.Position = new Point ((createViewContainer.Size.Width - createView.Size.Width) * 0.5f, (createViewContainer.Size.Height - createView.Size.Height) * 0.5f);
				
			listView.Anchor = AnchorStyle.All & (~AnchorStyle.Right);
			createView.Anchor = AnchorStyle.Vertical;

			listView.Visible = false;

			listView.OnActionButtonClickedForEvent = OnActionClickedForEvent;
			listView.OnActionButton2ClickedForEvent = OnAction2ClickedForEvent;
			listView.OnPlayersClickedForEvent = OnPlayersClickedForEvent;
			// Compares ids rather than references, so a refreshed copy of the event being joined
			// still renders as joining.
			listView.GetJoinStatusForEvent = e => joinInProgress?.Id == e.Id;

			currentRegion = "";
			listView.SetRegionSelected (OnRegionSelected);
			listView.SetBattleTypeSelected(OnBattleTypeSelected);

			listView.SetOnScheduleButtonClicked (OnScheduleButtonClicked);
			listView.SetOnNotificationsButtonClicked (OnNotificationsButtonClicked);
			
			suppressBattleTypeChange = true;
			listView.SetBattleTypes (new List<string>
			{
				"All", "Event", "Normal", "Raid"
			});
			suppressBattleTypeChange = false;

			notification = new NotificationScreen (16);
			notification.Visible = false;
			gui.Add (notification);

			// The create controller reports new events through RefreshRequestedByCreate, which
			// ignores the details and does a full clearAll refresh.
			createController = new BattleSchedulerCreateController (notification.ShowNotification, RefreshRequestedByCreate, createView);
			createController.OnClose = () => createViewContainer.Visible = false;
			AddConfirmationView (gui);

			playerListController = new BattleSchedulerPlayerListController (gui, OnPlayersCountUpdatedFromPlayerList, notification.ShowNotification);
			teamListController = new BattleSchedulerTeamListController(gui, OnTeamCountUpdatedFromPlayerList, notification.ShowNotification, RefreshExistingEvent, ShowConfirmation);
			
			BattleSchedulerItemView.SetupStyles ();
		}

		/// <summary>
		/// Copies the four attack and defend counts from the team list into the cached event and
		/// redraws its row; does nothing if that data center or event is no longer cached.
		/// </summary>
		private void OnTeamCountUpdatedFromPlayerList(long eventID, BattleSchedulerEventPlayersDto players)
		{
			if (eventsCache.ContainsKey(playerListEventDataCenterId))
			{
				var ev = eventsCache[playerListEventDataCenterId].FirstOrDefault(e => e.Id == eventID);
				if (ev != null)
				{
					ev.AttackPlayerCount = players.AttackPlayerCount;
					ev.DefendPlayerCount = players.DefendPlayerCount;
					ev.AttackPlayerCountApprovedOnly = players.AttackPlayerCountApprovedOnly;
					ev.DefendPlayerCountApprovedOnly = players.DefendPlayerCountApprovedOnly;
					listView.SetupButtonAndStatus(ev);
				}
			}
		}

		private void RefreshRequestedByCreate(long eventID, int armyID, int regimentID, DateTime timeUTC)
		{
			Refresh (true);
		}

		/// <summary>
		/// Resolves the selected region's data center and re-fetches just this event if it is in
		/// the cache; with no matching data center the lookup key is -1.
		/// </summary>
		private void RefreshExistingEvent(long originalEventId)
		{
			var dataCenter = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => string.Equals(d.Name, My.MasterServer.GetDataCenterNameFromRegionDisplay(listView.GetRegion()), StringComparison.InvariantCultureIgnoreCase));
			if (eventsCache.ContainsKey(dataCenter?.Id ?? -1))
			{
				var ev = eventsCache[dataCenter.Id].FirstOrDefault(e => e.Id == originalEventId);
				if (ev != null)
				{
					RefreshSingleEvent(ev, dataCenter.Id);
				}
			}
		}

		public bool IsOpen()
		{
			return listView.Visible;
		}
		
		/// <summary>
		/// Maps the battle type combo label to an event source; "All" passes everything and an
		/// unknown label passes nothing.
		/// </summary>
		private bool IsInBattleTypeFilter(ScheduledBattleSource source)
		{
			var battleType = listView.GetBattleType();
			if (battleType == "All")
			{
				return true;
			}
			else if (battleType == "Event")
			{
				return source == ScheduledBattleSource.WarTent;
			}
			else if (battleType == "Normal")
			{
				return source == ScheduledBattleSource.SelfCreatedRandomTeams;
			}
			else if (battleType == "Raid")
			{
				return source == ScheduledBattleSource.Raid;
			}
			return false;
		}

		/// <summary>
		/// Re-filters the cached list of the current region without any request; the list stays
		/// unchanged if nothing is cached yet.
		/// </summary>
		private void OnBattleTypeSelected(Control sender)
		{
			if (!suppressBattleTypeChange)
			{
				var dataCenter = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => string.Equals(d.Name, My.MasterServer.GetDataCenterNameFromRegionDisplay(listView.GetRegion()), StringComparison.InvariantCultureIgnoreCase));
				if (eventsCache.ContainsKey(dataCenter?.Id ?? -1))
				{
					listView.SetEvents(eventsCache[dataCenter?.Id ?? -1].Where(e => IsInBattleTypeFilter(e.Source)).ToList());
				}
			}
		}

		private void CheckNotificationStatus()
		{
		}

		/// <summary>
		/// Counts down from the 30 seconds set after the Discord authorize prompt, then
		/// unsubscribes itself from the battle frame and runs the status check if the list is
		/// visible.
		/// </summary>
		private void CheckNotificationStatusUpdate(float time)
		{
			NotificationStatusCheckTimer -= time;
			if (NotificationStatusCheckTimer < 0f)
			{
				BattleEvent.BattleFrameStarted(CheckNotificationStatusUpdate, false);
				if (listView.IsVisible())
				{
					CheckNotificationStatus();
				}
			}
		}

		/// <summary>
		/// Resets the screen to a loading state: buttons and region combo disabled, region cleared,
		/// sign-up state reset; events are fetched later once a region is chosen.
		/// </summary>
		public void Open(bool forceRefresh = false)
		{
			InOpenState = true;
			listView.SetNotificationsButtonVisible(false);
			
			createViewContainer.Visible = false;
			
			listView.EnableRegion (false);
			listView.SetRegionLabel ("");
			listView.SetTimeZoneInfoLabel($"CURRENT TIMEZONE: {(DateTime.Now.IsDaylightSavingTime() ? TimeZoneInfo.Local.DaylightName : TimeZoneInfo.Local.StandardName)}");

			signupInProgress = false;
			
			currentRegion = null;
			listView.SetRegion(null);
			// An auto-join request or forced refresh clears both fetch times and cache so the next
			// region selection must hit the server.
			if (JoinEventOnOpen != -1 || forceRefresh)
			{
				timeLastFetch.Clear ();
				eventsCache.Clear ();
			}
			
			ClearSignUpMessageCache();
			
			listView.EnableButtons (false);

			// Of the three callbacks, the first shows an empty list with "Pinging..." while ping
			// data is missing, the second reports no internet, and the third fills the regions,
			// selects the default one and starts Update.
			MatchmakingPinger.UseOrFetch (() =>
				{
					if (InOpenState)
						listView.Visible = true;
					
					listView.SetEvents (new List<BattleSchedulerEventDto> ());

					if (MatchmakingPinger._serverPingLocations == null)
						listView.SetRegionLabel ("Pinging...");

					CheckNotificationStatus ();
				},
				() =>
				{
					listView.SetRegionLabel ("REGION:");
					notification.ShowNotification ("ERROR", StringLookup.GetString (StringID.GENERAL_NO_INTERNET), null);
				},
				() =>
				{
					listView.SetRegionLabel ("REGION:");
					listView.EnableButtons (true);
					listView.EnableRegion (true);
					// The combo holds display names; GetDataCenterNameFromRegionDisplay maps them
					// back to data center names wherever the selected region is resolved.
					listView.SetRegions (MatchmakingPinger._dataCentersInfo.Select (d => My.MasterServer.GetRegionNameForDisplay (d.Name)).ToList ());
					SetInitialRegion ();
					if(InOpenState)
						listView.Visible = true;
					
					BattleEvent.BattleFrameStarted(Update, true);
				});
		}

		/// <summary>
		/// Hides everything and unsubscribes Update, which stops all polling until the next Open.
		/// </summary>
		public void Close()
		{
			InOpenState = false;
			listView.Visible = false;
			createController.Close();
			playerListController.Close();
			teamListController.Close();
			BattleEvent.BattleFrameStarted (Update, false);
		}

		/// <summary>
		/// Works only with a region selected and the combo enabled, so it is a no-op while a normal
		/// fetch is in flight; nulling currentRegion makes OnRegionSelected treat the same region
		/// as a change.
		/// </summary>
		public void Refresh (bool clearAll = false)
		{
			if (!string.IsNullOrEmpty (currentRegion) && listView.IsRegionEnabled ())
			{
				if (clearAll)
				{
					eventsCache.Clear ();
					ClearSignUpMessageCache();
				}

				// Clear any cached info, as the server has been refreshed and we could already be in 'refreshing' state for the next region
				currentRegion = null;
				forcedRefresh = true;
				OnRegionSelected (null);
			}
		}

		/// <summary>
		/// Runs each battle frame after Open; re-reads the selected region, then does timed work
		/// only while the list is visible and no sign-up or sign-up message request is pending.
		/// </summary>
		private void Update (float time)
		{
			currentRegion = listView.GetRegion ();

			if (listView.IsVisible () && !signupInProgress && !signupMessageInProgress)
			{
				// A list older than 120 seconds triggers a full refresh, and the rest of this
				// frame is skipped.
				if (!string.IsNullOrEmpty (currentRegion) && listView.IsRegionEnabled () && timeLastFetch.ContainsKey (currentRegion) && Engine.Time - timeLastFetch [currentRegion] > refreshTime)
				{
					Refresh ();
					return;
				}

				timesRefreshTimer -= time;
				if (!string.IsNullOrEmpty (currentRegion) && timesRefreshTimer <= 0f)
				{
					timesRefreshTimer = 0.5f;
					BattleSchedulerItemView.FlashApprovalCycle = !BattleSchedulerItemView.FlashApprovalCycle;

					listView.RefreshTimes ();
				}

				if (joinInProgress != null && joinPlayerCountRefreshTimer >= 0)
				{
					joinPlayerCountRefreshTimer -= time;
					if (joinPlayerCountRefreshTimer < 0)
					{
						long joinInProgressBeforeID = joinInProgress.Id;
						// The id is captured so a reply that arrives after the join was cancelled
						// or replaced is ignored.
						My.MasterServer.Get($"api/Battlegrounds/BattleScheduler/GetApprovedPlayerCount?eventID={joinInProgress.Id}", typeof(int), task =>
						{
							joinPlayerCountRefreshTimer = imminentRequestedRefreshTime;
							if (task.Response.IsSuccessStatusCode && joinInProgress != null && joinInProgressBeforeID == joinInProgress.Id)
							{
								joinInProgress.SignedUpPlayerCount = (int)task.Data;
							}
						});
					}
				}

				// Waits at least 3 seconds after the region's last fetch before polling imminent
				// requested events.
				if (timeLastFetch.ContainsKey(currentRegion) && Engine.Time - timeLastFetch[currentRegion] > 3.0 && refreshImminentRequestedEventsTimer >= 0)
				{
					refreshImminentRequestedEventsTimer -= time;
					if (refreshImminentRequestedEventsTimer < 0)
					{
						refreshImminentRequestedEventsTimer = imminentRequestedRefreshTime;

						var dataCenter = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => string.Equals(d.Name, My.MasterServer.GetDataCenterNameFromRegionDisplay(listView.GetRegion()), StringComparison.InvariantCultureIgnoreCase));
						if (eventsCache?.ContainsKey(dataCenter.Id) == true)
						{
							// Picks the first cached event where the player is still requesting to
							// join and the start is less than 5 minutes away, including events
							// already past their start.
							var ev = eventsCache[dataCenter.Id].FirstOrDefault(e => e.QueryingPlayerStatus == ScheduledEventPlayerStatus.RequestingToJoin && e.WhenUtc < DateTime.UtcNow.AddMinutes(imminentRequestedRefreshTime));
							if (ev != null)
							{
								RefreshSingleEvent(ev, dataCenter.Id);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fetches one event by id and swaps it into the cached list at the same index, then lets
		/// the list view replace its row.
		/// </summary>
		private void RefreshSingleEvent(BattleSchedulerEventDto originalEvent, int dataCenterId)
		{
			My.MasterServer.Get($"api/Battlegrounds/BattleScheduler/GetEvents?singleEventID={originalEvent.Id}", typeof(List<BattleSchedulerEventDto>), task =>
			{
				refreshImminentRequestedEventsTimer = imminentRequestedRefreshTime;

				if (task.Response.IsSuccessStatusCode)
				{
					var newEvent = ((List<BattleSchedulerEventDto>)task.Data).FirstOrDefault();
					// If originalEvent is no longer in the cache (for example the list was
					// refetched meanwhile), the index is -1 and the reply is discarded.
					var originalIndex = eventsCache.ContainsKey(dataCenterId) ? eventsCache[dataCenterId].IndexOf(originalEvent) : -1;
					if (newEvent != null && originalIndex != -1)
					{
						// This assumes the cache is not updated after the above call to update it
						eventsCache[dataCenterId].RemoveAt(originalIndex);
						eventsCache[dataCenterId].Insert(originalIndex, newEvent);
						listView.UpdateEvent(originalEvent, newEvent);
					}
				}
			});
		}

		/// <summary>
		/// Picks a data center name in priority order: the connected server's when auto-joining,
		/// the constructor's id, a configured region preference that names a known data center and
		/// is not "Default", then the lowest-ping location; null if none applies.
		/// </summary>
		private string GetDefaultDataCenterName()
		{
			if (JoinEventOnOpen != -1 && !string.IsNullOrEmpty(BelroTo.ConnectedServerDataCenterName))
			{
				return BelroTo.ConnectedServerDataCenterName;
			}
            
			string dataCenterName = null;
			if (defaultDataCenterID != -1)
			{
				dataCenterName = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => d.Id == defaultDataCenterID)?.Name;
			}
			if (string.IsNullOrEmpty(dataCenterName) && !string.IsNullOrEmpty(ManualConfig.MyConfig.RegionPreference) && ManualConfig.MyConfig.RegionPreference != "Default" && MatchmakingPinger._dataCentersInfo?.Any(d => string.Equals(d.Name, ManualConfig.MyConfig.RegionPreference, StringComparison.InvariantCultureIgnoreCase)) == true)
			{
				dataCenterName = ManualConfig.MyConfig.RegionPreference;
			}
			if(dataCenterName == null && MatchmakingPinger._serverPingLocations?.Count > 0)
			{
				// Orders pings ascending and takes the first key, e.g. {3: 40, 7: 25} gives data
				// center 7.
				int dataCenterID = MatchmakingPinger._serverPingLocations.OrderBy (d => d.Value).FirstOrDefault ().Key;
				dataCenterName = MatchmakingPinger._dataCentersInfo.FirstOrDefault (d => d.Id == dataCenterID).Name;
			}

			return dataCenterName;
		}

		private void SetInitialRegion()
		{
			var name = GetDefaultDataCenterName();
			if (name != null)
			{
				listView.SetRegion(My.MasterServer.GetRegionNameForDisplay(name));
			}
		}

		/// <summary>
		/// Opens the create overlay preset to the same default data center used for the initial
		/// region.
		/// </summary>
		private void OnScheduleButtonClicked (Control sender)
		{
			listView.CloseDropDowns ();
			createViewContainer.Visible = true;
			createController.Open (GetDefaultDataCenterName());
		}

		/// <summary>
		/// Chooses the explanation text from the saved Discord status (authorize or join-server
		/// steps), falling back to the general text for any other status.
		/// </summary>
		private void OnNotificationsButtonClicked (Control sender)
		{
			var descriptionStatus = StringID.CLIENT_OKM_DISCORD_BOT_EXPLANATION_GENERAL;
			switch (ManualConfig.MyConfig.DiscordNotification)
			{
				case MyConfig.DiscordNotificationStatus.NotYetAuthorizedShown:
				case MyConfig.DiscordNotificationStatus.AuthorizeRequested:
					descriptionStatus = StringID.CLIENT_OKM_DISCORD_BOT_EXPLANATION_AUTHORIZE;
					break;
				case MyConfig.DiscordNotificationStatus.NotJoinedServerShown:
				case MyConfig.DiscordNotificationStatus.JoinRequested:
					descriptionStatus = StringID.CLIENT_OKM_DISCORD_BOT_EXPLANATION_SERVER;
					break;
			}
			
			ShowConfirmation(StringLookup.GetString(StringID.CLIENT_SETTINGS_DISCORD_NOTIFICATION), StringLookup.GetString(descriptionStatus),
				() =>
				{
					listView.SetNotificationsButtonVisible(false);
					// The reply body is the authorize URL; only an absolute http or https URL is
					// opened in the shell's browser and recorded as AuthorizeRequested, otherwise
					// the notifications button is shown again.
					My.MasterServer.Get("api/Discord/RequestAuthorizeUser", task =>
					{
						string authorizeUrl = task.Response.IsSuccessStatusCode ? task.Response.Content.ReadAsStringAsync().Result : null;
						if (task.Response.IsSuccessStatusCode && IsWebUrl(authorizeUrl))
						{
							notification.ShowNotification("", StringLookup.GetString(StringID.CLIENT_OKM_DISCORD_BOT_SHOWING_AUTHORIZE_SCREEN_NEXT_INSTRUCTIONS),
								() =>
								{
									NotificationStatusCheckTimer = 30f;
									// Removing the handler before adding it keeps repeated prompts
									// from stacking subscriptions; the timer restarts at 30
									// seconds.
									BattleEvent.BattleFrameStarted(CheckNotificationStatusUpdate, false);
									BattleEvent.BattleFrameStarted(CheckNotificationStatusUpdate, true);
								});
							var startInfo = new ProcessStartInfo { UseShellExecute = true, FileName = authorizeUrl };
							var process = new Process { StartInfo = startInfo };
							process.Start();
							ManualConfig.MyConfig.DiscordNotification = MyConfig.DiscordNotificationStatus.AuthorizeRequested;
							ManualConfig.SaveConfig();
						}
						else
						{
							listView.SetNotificationsButtonVisible(true);
						}
					});
				}, () => {}, "YES", "NO");
		}

		private static bool IsWebUrl(string value)
		{
			Uri uri;
			return Uri.TryCreate(value, UriKind.Absolute, out uri) &&
				(uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
		}

		/// <summary>
		/// Rebinds both buttons on every call, so only the latest callbacks run; either button
		/// hides the dialog before invoking its action.
		/// </summary>
		public void ShowConfirmation(string title, string message, Action onYes, Action onNo, string yesButtonText = "YES", string noButtonText = "NO")
		{
			confirmation.SetOnYesButtonClicked(sender =>
			{
				confirmationContainer.Visible = false;
				onYes?.Invoke();
			});
			confirmation.SetOnNoButtonClicked(sender =>
			{
				confirmationContainer.Visible = false;
				onNo?.Invoke();
			});

			confirmation.SetText(title, message);
			confirmation.SetButtonTexts(yesButtonText, noButtonText);
			confirmationContainer.Visible = true;
		}

		/// <summary>
		/// Stacks depth full-fill panels (20 by default) over the whole screen; the innermost one
		/// gets the dim backdrop and holds the dialog centered on screen.
		/// </summary>
		private void AddConfirmationView (GuiManager gui, int depth = 20)
		{
			confirmationContainer = new Panel ();
			confirmationContainer.Size = new Size (UI.Size.X, UI.Size.Y);
			confirmationContainer.Anchor = AnchorStyle.All;

			Control parent = confirmationContainer;
			for (int i = 0; i < depth; i++)
			{
				Panel panel = new Panel ();
				panel.Dock = DockStyle.Fill;
				parent.Children.Add (panel);
				parent = panel;
			}

			confirmation = new ConfirmationView();
			confirmation.Position = new Point ((UI.Size.X - confirmation.Size.Width) * 0.5f, (UI.Size.Y - confirmation.Size.Height) * 0.5f);
			parent.BackColor = Color.Black.Alpha (128);
			parent.Children.Add (confirmation);

			gui.Add (confirmationContainer);
			confirmationContainer.Visible = false;
		}

		/// <summary>
		/// Marks the event as joining and starts the player count poll, then switches servers using
		/// the data center id matched by name (-1 if unknown); each callback clears joinInProgress
		/// and redraws the row.
		/// </summary>
		private void Join (BattleSchedulerEventDto e)
		{
			joinInProgress = e;
			joinPlayerCountRefreshTimer = imminentRequestedRefreshTime;
			listView.SetupButtonAndStatus (e);

			int? dataCenterID = MatchmakingPinger._dataCentersInfo?.FirstOrDefault (d => d.Name == e.DataCenterName)?.Id;
			BelroTo.SwitchServer (dataCenterID.HasValue ? dataCenterID.Value : -1, e.ServerType,
				() =>
				{
					joinInProgress = null;
					listView.SetupButtonAndStatus (e);
					Close ();
				}, () =>
				{
					joinInProgress = null;
					listView.SetupButtonAndStatus (e);
					Refresh();
					notification.ShowNotification ("ERROR", BelroTo.LastNetworkDisconnectedError.Item2, null);
				}, () =>
				{
					joinInProgress = null;
					listView.SetupButtonAndStatus (e);
				}, BelroTo.WhenToEndGameMode.AfterSuccess, KeyCode.RALT, e.Id, true);
		}

		/// <summary>
		/// Remembers the selected region's data center for the count callbacks, then opens the team
		/// list for predetermined-team events and the player list otherwise.
		/// </summary>
		private void OnPlayersClickedForEvent(Control sender, BattleSchedulerEventDto e)
		{
			var dataCenter = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => string.Equals(d.Name, My.MasterServer.GetDataCenterNameFromRegionDisplay(listView.GetRegion()), StringComparison.InvariantCultureIgnoreCase));
			playerListEventDataCenterId = dataCenter.Id;
			if (e.IsPredeterminedTeams)
			{
				teamListController.OpenForEvent(e);
			}
			else
			{
				playerListController.OpenForEvent(e);
			}
		}

		/// <summary>
		/// The signed-up count is set to the number of players the list returned.
		/// </summary>
		private void OnPlayersCountUpdatedFromPlayerList(long eventID, BattleSchedulerEventPlayersDto players)
		{
			if (eventsCache.ContainsKey(playerListEventDataCenterId))
			{
				var ev = eventsCache[playerListEventDataCenterId].FirstOrDefault(e => e.Id == eventID);
				if (ev != null)
				{
					ev.SignedUpPlayerCount = players.Players.Count;
				}
			}
		}

		private void OnActionClickedForEvent(Control sender, BattleSchedulerEventDto e)
		{
			OnClickedForEvent(e, 1);
		}

		private void OnAction2ClickedForEvent(Control sender, BattleSchedulerEventDto e)
		{
			OnClickedForEvent(e, 2);
		}

		/// <summary>
		/// Once the start time has passed and the player is confirmed, the button toggles between
		/// joining and cancelling a pending join; otherwise it signs up or leaves.
		/// </summary>
		private void OnClickedForEvent(BattleSchedulerEventDto existingEvent, int buttonNumber)
		{
			var whenUTC = existingEvent.WhenUtc - DateTime.UtcNow;
			if (whenUTC.TotalSeconds <= 0 && existingEvent.QueryingPlayerStatus == ScheduledEventPlayerStatus.Confirmed)
			{
				if (joinInProgress == null)
				{
					Join (existingEvent);
				}
				else
				{
					BelroTo.TerminatePendingServerSwitch ();
					joinInProgress = null;
					listView.SetupButtonAndStatus (existingEvent);
				}
				return;
			}

			listView.HideButtons(existingEvent);
			
			// Sign-up means the player is neither confirmed nor requesting; button 2 is the attack
			// side and button 1 the defend side.
			bool signingUp = existingEvent.QueryingPlayerStatus != ScheduledEventPlayerStatus.Confirmed &&
				existingEvent.QueryingPlayerStatus != ScheduledEventPlayerStatus.RequestingToJoin;
			// When the chosen side has a message, e.g. HasDefendMessage with button 1, the text
			// for (eventID, false) is fetched and must be accepted in a DEFEND/CANCEL dialog
			// before signing up.
			if (signingUp && ((existingEvent.HasAttackMessage && buttonNumber == 2) || (existingEvent.HasDefendMessage && buttonNumber == 1)))
			{
				GetSignUpMessage(existingEvent.Id, buttonNumber == 2,
					message =>
					{
						ShowConfirmation("SIGN UP?", message,
						() => {
							// The dialog can be answered after the scheduler closed, so the
							// request is skipped then.
							if (IsOpen())
							{
								SignUpOrLeave(existingEvent.Id, buttonNumber, signingUp);
							}
						},
						() => { if (IsOpen()) listView.SetupButtonAndStatus(FindEvent(existingEvent.Id)); },
						buttonNumber == 1 ? "DEFEND" : "ATTACK", "CANCEL");
					},
					() => notification.ShowNotification("ERROR", StringLookup.GetString(StringID.CLIENT_OKM_CANT_SIGN_UP_TO_BATTLE), () => listView.SetupButtonAndStatus(FindEvent(existingEvent.Id))));
			}
			else
			{
				SignUpOrLeave(existingEvent.Id, buttonNumber, signingUp);
			}
		}
		
		public void ClearSignUpMessageCache()
		{
			signupMessageCache.Clear();
		}
		
		/// <summary>
		/// A cache hit calls onSuccess synchronously; otherwise signupMessageInProgress pauses
		/// Update's refreshes until the reply arrives, and only successful texts are cached.
		/// </summary>
		public void GetSignUpMessage(long eventID, bool isAttack, Action<string> onSuccess, Action onError)
		{
			string message;
			var key = new Tuple<long, bool>(eventID, isAttack);
			if (signupMessageCache.TryGetValue(key, out message))
			{
				onSuccess.Invoke(message);
				return;
			}
			
			signupMessageInProgress = true;
			My.MasterServer.Get($"api/Battlegrounds/BattleScheduler/GetSignUpMessage?eventID={eventID}&attack={isAttack.ToString()}", t =>
			{
				signupMessageInProgress = false;
				if (t.Response.IsSuccessStatusCode)
				{
					message = t.Response.Content.ReadAsStringAsync().Result;
					signupMessageCache[key] = message;
					onSuccess.Invoke(message);
				}
				else
				{
					onError.Invoke();
				}
			});
		}
		
		/// <summary>
		/// Looks in the currently selected region's cache, so it returns null when the region has
		/// changed to one without this event.
		/// </summary>
		private BattleSchedulerEventDto FindEvent (long eventID)
		{
			var dataCenter = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => string.Equals(d.Name, My.MasterServer.GetDataCenterNameFromRegionDisplay(listView.GetRegion()), StringComparison.InvariantCultureIgnoreCase));
			if (dataCenter != null && eventsCache.ContainsKey(dataCenter.Id))
			{
				return eventsCache[dataCenter.Id].FirstOrDefault(ne => ne.Id == eventID);
			}
			return null;
		}

		/// <summary>
		/// Ignored while another sign-up or leave is pending; e.g. eventID 42, button 2, signing up
		/// posts to SignUp?eventID=42&amp;raidModeAttack=true.
		/// </summary>
		private void SignUpOrLeave (long eventID, int buttonNumber, bool signingUp)
		{
			if(!signupInProgress)
			{
				signupInProgress = true;
				My.MasterServer.SerializeAndPost($"api/Battlegrounds/BattleScheduler/{(signingUp ? "SignUp" : "Leave")}?eventID={eventID}{(buttonNumber == 2 ? "&raidModeAttack=true" : "")}", new BattleSchedulerPlayerDto(), task =>
				{
					// The event is looked up at reply time so the current cached object is the one
					// updated.
					var existingEvent = FindEvent(eventID);
					signupInProgress = false;

					if (!task.Response.IsSuccessStatusCode)
					{
						if(existingEvent != null)
							listView.SetupButtonAndStatus(existingEvent);
						
						notification.ShowNotification("ERROR", StringLookup.GetString(signingUp ? StringID.CLIENT_OKM_CANT_SIGN_UP_TO_BATTLE : StringID.CLIENT_OKM_CANT_LEAVE_BATTLE), null);
					}
					else
					{
						// A successful HTTP reply still carries a StringDto whose Id says whether
						// the action was accepted.
						var result = JsonConvert.DeserializeObject<StringDto> (task.Response.Content.ReadAsStringAsync ().Result);
						if (!IsSuccessfulSignUpMessage(result))
						{
							if(existingEvent != null)
								listView.SetupButtonAndStatus(existingEvent);
							
							notification.ShowNotification ("ERROR", StringLookup.GetString (result), null);
							// For this refusal the event is re-fetched and the team cache dropped
							// so the team state shown catches up.
							if (result.Id == StringID.CLIENT_OKM_NOT_ON_A_TEAM_YET_MESSAGE_IN_SIGNUP)
							{
								RefreshExistingEvent(eventID);
								teamListController.ClearCache();
							}
						}
						else
						{
							if(existingEvent != null)
							{
								if (signingUp)
								{
									ShowSignUpMessageIfApplicable (result, existingEvent.WhenUtc, notification.ShowNotification);
								}
								// Button 1 is passed as the defend/leave flag; approval counts as
								// granted only for the two confirmed replies.
								UpdateLocalEventStatus (existingEvent, signingUp, buttonNumber == 1, result.Id == StringID.CLIENT_OKM_YOURE_CONFIRMED ||
									result.Id == StringID.CLIENT_OKM_YOURE_CONFIRMED_AND_CANT_LEAVE);
								listView.SetupButtonAndStatus (existingEvent);

								// Dropping per-event caches makes both list controllers refetch
								// player data next time they open.
								playerListController.RemoveEventFromCache(existingEvent.Id);
								teamListController.RemoveEventFromCache(existingEvent.Id);
								if (BelroTo.Game is DuelGamemode)
								{
									BelroTo.Duel.DuelClientController?.RefreshEventStatus(existingEvent);
								}

								// A reply telling the player to join the server now starts the
								// join at once.
								if (result.Id == StringID.CLIENT_OKM_CONFIRMED_NOW_JOIN_THE_SERVER)
								{
									Join(existingEvent);
								}
							}
						}
					}
				});
			}
		}

		/// <summary>
		/// Six reply ids count as success; any other id is shown to the player as an error message.
		/// </summary>
		public static bool IsSuccessfulSignUpMessage(StringDto result)
		{
			return result.Id == StringID.CLIENT_OKM_YOURE_CONFIRMED ||
									result.Id == StringID.CLIENT_OKM_YOURE_CONFIRMED_AND_CANT_LEAVE ||
									result.Id == StringID.GENERAL_OK ||
									result.Id == StringID.CLIENT_OKM_CONFIRMED_NOW_JOIN_THE_SERVER ||
									result.Id == StringID.CLIENT_OKM_YOURE_IN_TO_CONFIRM_MESSAGE_IN_SIGNUP ||
									result.Id == StringID.CLIENT_OKM_YOURE_IN_AND_CANT_LEAVE_TO_CONFIRM_MESSAGE_IN_SIGNUP;
		}

		/// <summary>
		/// Shows an INFO notice only for the four confirmed or in-to-confirm replies; for confirmed
		/// ones it gives the local start time, e.g. "at 20:30" on the same day or "on &lt;day&gt;
		/// &lt;month name&gt; at 20:30" otherwise.
		/// </summary>
		public static void ShowSignUpMessageIfApplicable(StringDto result, DateTime whenUtc, NotificationDelegate showNotification)
		{
			if (result.Id == StringID.CLIENT_OKM_YOURE_CONFIRMED ||
				result.Id == StringID.CLIENT_OKM_YOURE_CONFIRMED_AND_CANT_LEAVE ||
				result.Id == StringID.CLIENT_OKM_YOURE_IN_TO_CONFIRM_MESSAGE_IN_SIGNUP ||
				result.Id == StringID.CLIENT_OKM_YOURE_IN_AND_CANT_LEAVE_TO_CONFIRM_MESSAGE_IN_SIGNUP
			)
			{
				string messageToShow;
				if (result.Id == StringID.CLIENT_OKM_YOURE_CONFIRMED || result.Id == StringID.CLIENT_OKM_YOURE_CONFIRMED_AND_CANT_LEAVE)
				{
					var convertedTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(whenUtc, DateTimeKind.Utc), TimeZoneInfo.Local);
					var dayString = "";
					if (convertedTime.Day != DateTime.Now.Day)
					{
						dayString = $"on {convertedTime.ToString("d MMMM")} at {convertedTime.ToString("HH:mm")}";
					}
					else
					{
						dayString = $"at {convertedTime.ToString("HH:mm")}";
					}
					messageToShow = StringLookup.GetString(StringID.CLIENT_OKM_BATTLE_STARTS_AT_TIME, dayString);
				}
				else
				{
					messageToShow = StringLookup.GetString(result);
				}

				// For a confirmed-and-can't-leave reply, a second notice follows once the first is
				// dismissed.
				showNotification.Invoke("INFO", messageToShow, () =>
				{
					if (result.Id == StringID.CLIENT_OKM_YOURE_CONFIRMED_AND_CANT_LEAVE)
					{
						showNotification.Invoke(StringLookup.GetString(StringID.CLIENT_OKM_SORRY_YOU_SIGNED_UP_TOO_LATE), StringLookup.GetString(result), null);
					}
				});
			}
		}

		/// <summary>
		/// Mirrors the server's result on the cached event without a refetch; a side that needs
		/// approval but was not approved yields RequestingToJoin, otherwise Confirmed.
		/// </summary>
		public static void UpdateLocalEventStatus(BattleSchedulerEventDto updatedEvent, bool signingUp, bool isDefendOrLeave, bool isApproved)
		{
			var joinRequiresApproval = isDefendOrLeave ? updatedEvent.DefendRequiresApproval : updatedEvent.AttackRequiresApproval;
			var localApprovalStatusToUse = (joinRequiresApproval && !isApproved) ? ScheduledEventPlayerStatus.RequestingToJoin : ScheduledEventPlayerStatus.Confirmed;

			if (updatedEvent.IsPredeterminedTeams)
			{
				if (signingUp)
				{
					// Counts change only when the status actually changes, so a repeated success
					// does not double count; e.g. defend needing approval gives DefendPlayerCount
					// + 1 but no approved-only increment.
					if (updatedEvent.QueryingPlayerStatus != localApprovalStatusToUse)
					{
						updatedEvent.QueryingPlayerStatus = localApprovalStatusToUse;
						if (isDefendOrLeave)
						{
							updatedEvent.DefendPlayerCount++;
							if (localApprovalStatusToUse == ScheduledEventPlayerStatus.Confirmed)
							{
								updatedEvent.DefendPlayerCountApprovedOnly++;
							}

							if (updatedEvent.QueryingPlayerTeam2Status != ScheduledEventPlayerTeamStatus.RequestingToJoinTransferring)
							{
								updatedEvent.QueryingPlayerTeam2Status = localApprovalStatusToUse == ScheduledEventPlayerStatus.RequestingToJoin
									? ScheduledEventPlayerTeamStatus.RequestingToJoin
									: ScheduledEventPlayerTeamStatus.Active;
							}
						}
						else
						{
							updatedEvent.AttackPlayerCount++;
							
							if (localApprovalStatusToUse == ScheduledEventPlayerStatus.Confirmed)
							{
								updatedEvent.AttackPlayerCountApprovedOnly++;
							}
							
							if (updatedEvent.QueryingPlayerTeam1Status != ScheduledEventPlayerTeamStatus.RequestingToJoinTransferring)
							{
								updatedEvent.QueryingPlayerTeam1Status = localApprovalStatusToUse == ScheduledEventPlayerStatus.RequestingToJoin
									? ScheduledEventPlayerTeamStatus.RequestingToJoin
									: ScheduledEventPlayerTeamStatus.Active;
							}
						}
					}
				}
				else
				{
					// Leaving applies only on button 1 and only from Confirmed or
					// RequestingToJoin; the ">=" tests rely on the team status enum's numeric
					// order.
					if (isDefendOrLeave && (updatedEvent.QueryingPlayerStatus == ScheduledEventPlayerStatus.Confirmed ||
						updatedEvent.QueryingPlayerStatus == ScheduledEventPlayerStatus.RequestingToJoin))
					{
						if (updatedEvent.QueryingPlayerTeam1Status >= ScheduledEventPlayerTeamStatus.RequestingToJoin && updatedEvent.QueryingPlayerTeam2Status != ScheduledEventPlayerTeamStatus.Active)
						{
							// Math.Max keeps counts from going below 0, e.g. an attack count of 0
							// stays 0; the approved-only count drops only for a confirmed player.
							updatedEvent.AttackPlayerCount = Math.Max(updatedEvent.AttackPlayerCount - 1, 0);
							
							if (updatedEvent.QueryingPlayerStatus == ScheduledEventPlayerStatus.Confirmed)
							{
								updatedEvent.AttackPlayerCountApprovedOnly = Math.Max(updatedEvent.AttackPlayerCountApprovedOnly - 1, 0);
							}
							
							if (updatedEvent.QueryingPlayerTeam1Status != ScheduledEventPlayerTeamStatus.RequestingToJoinTransferring)
							{
								updatedEvent.QueryingPlayerTeam1Status = ScheduledEventPlayerTeamStatus.None;
							}
						}
						else if (updatedEvent.QueryingPlayerTeam2Status >= ScheduledEventPlayerTeamStatus.RequestingToJoin && updatedEvent.QueryingPlayerTeam1Status != ScheduledEventPlayerTeamStatus.Active)
						{
							updatedEvent.DefendPlayerCount = Math.Max(updatedEvent.DefendPlayerCount - 1, 0);
							
							if (updatedEvent.QueryingPlayerStatus == ScheduledEventPlayerStatus.Confirmed)
							{
								updatedEvent.DefendPlayerCountApprovedOnly = Math.Max(updatedEvent.DefendPlayerCountApprovedOnly - 1, 0);
							}

							if (updatedEvent.QueryingPlayerTeam2Status != ScheduledEventPlayerTeamStatus.RequestingToJoinTransferring)
							{
								updatedEvent.QueryingPlayerTeam2Status = ScheduledEventPlayerTeamStatus.None;
							}
						}

						updatedEvent.QueryingPlayerStatus = ScheduledEventPlayerStatus.None;
					}
				}
			}
			else
			{
				// Events without predetermined teams keep just one count and have no approval
				// step, so sign-up confirms directly.
				updatedEvent.SignedUpPlayerCount += signingUp ? 1 : -1;
				updatedEvent.QueryingPlayerStatus = signingUp ? ScheduledEventPlayerStatus.Confirmed : ScheduledEventPlayerStatus.None;
			}
		}

		/// <summary>
		/// Acts only when the selected display region differs from currentRegion; it clears the
		/// list, then shows the cache if it is fresh or else fetches.
		/// </summary>
		public void OnRegionSelected (Control sender)
		{
			if (listView.GetRegion () != currentRegion)
			{
				var dataCenter = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => string.Equals(d.Name, My.MasterServer.GetDataCenterNameFromRegionDisplay(listView.GetRegion()), StringComparison.InvariantCultureIgnoreCase));

				listView.SetEvents (new List<BattleSchedulerEventDto> ());
				if (dataCenter != null)
				{
					var wasForcedRefresh = forcedRefresh;

					currentRegion = listView.GetRegion ();
					if (forcedRefresh ||
						(timeLastFetch.ContainsKey (currentRegion) && Engine.Time - timeLastFetch [currentRegion] > refreshTime)
					)
					{
						eventsCache.Remove (dataCenter.Id);
					}
					else if (eventsCache.ContainsKey(dataCenter.Id))
					{
						listView.SetEvents (eventsCache [dataCenter.Id].Where(e => IsInBattleTypeFilter(e.Source)).ToList());

						JoinEventOnOpen = -1;

						return;
					}

					// A normal fetch disables the region combo, which also keeps Refresh from
					// starting a second request until the reply re-enables it.
					if (!forcedRefresh)
						listView.EnableRegion (false);

					forcedRefresh = false;

					const int daysAhead = 8;
					// The time is stamped when the request is sent, so both the 120-second
					// staleness and the 3-second imminent-poll delay count from the request.
					timeLastFetch [currentRegion] = Engine.Time;
					My.MasterServer.Get ($"api/Battlegrounds/BattleScheduler/GetEvents?daysAhead={daysAhead}&dataCenterID={dataCenter.Id}", typeof (List<BattleSchedulerEventDto>), task =>
					{
						teamListController.ClearCache();
						ClearSignUpMessageCache();
						listView.EnableRegion (true);
						if (task.Response.IsSuccessStatusCode)
						{
							// The list is stored under the data center captured when the request
							// was sent.
							eventsCache [dataCenter.Id] = (List<BattleSchedulerEventDto>)task.Data;
							listView.SetEvents (eventsCache [dataCenter.Id].Where(e => IsInBattleTypeFilter(e.Source)).ToList());

							// A pending join is re-pointed at the fresh object with the same id
							// from its own data center's cache; if it has vanished, the server
							// switch is cancelled.
							if (joinInProgress != null)
							{
								var joinDataCenterId = MatchmakingPinger._dataCentersInfo.FirstOrDefault(d => d.Name == joinInProgress.DataCenterName);
								if (eventsCache.ContainsKey(joinDataCenterId.Id))
								{
									joinInProgress = eventsCache[joinDataCenterId.Id].FirstOrDefault(e => e.Id == joinInProgress.Id);
								}
								else
								{
									joinInProgress = null;
								}
								
								if (joinInProgress == null)
								{
									Game.Message ("Terminating server join as battle is no longer joinable (maybe too late?)");

									notification.ShowNotification ("ERROR", StringLookup.GetString (StringID.CLIENT_OKM_MATCHMAKING_SERVER_FULL), null);
									BelroTo.TerminatePendingServerSwitch ();
								}
							}
							else if (!ManualConfig.MyConfig.BattleSchedulerIntroShown && JoinEventOnOpen == -1)
							{
								notification.ShowNotification (StringLookup.GetString (StringID.CLIENT_OKM_BATTLE_SCHEDULER_EXPLANATION_HEADING),
																StringLookup.GetString (StringID.CLIENT_OKM_BATTLE_SCHEDULER_EXPLANATION), () =>
										{
											ManualConfig.MyConfig.BattleSchedulerIntroShown = true;
											ManualConfig.SaveConfig ();
										});
							}

							if (JoinEventOnOpen != -1)
							{
								var scheduledEvent = eventsCache [dataCenter.Id].FirstOrDefault (ne => ne.Id == JoinEventOnOpen);
								if (scheduledEvent != null)
								{
									Join (scheduledEvent);
								}

								JoinEventOnOpen = -1;
							}
						}
						else
						{
							// A failed fetch drops any auto-join; the no-internet error is shown
							// only for fetches that were not forced refreshes.
							JoinEventOnOpen = -1;
							if (!wasForcedRefresh)
															notification.ShowNotification ("ERROR", StringLookup.GetString (StringID.GENERAL_NO_INTERNET), null);
						}
					});
				}
			}
		}
	}
}
