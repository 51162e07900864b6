using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Systems.BattleScheduler;
using static BelroTo.Mod.Utils.MasterServer;
using Newtonsoft.Json;

namespace BelroTo.Mod.Systems.StrategicMap
{
	/// <summary>
	/// Controls the layout (location on screen) and behaviour of the event display view.
	/// </summary>
	internal class StrategicMapRaidEventController 
	{
		private StrategicMapRaidEventView eventView; //!< View for rendering event details and signup status toggle
		private StrategicMapObjectiveButtonsView buttonsView; //!< View for rendering the signup button(s)
		private BattleSchedulerTeamListController teamListController; //!< View for rendering the players who have signed up

		private class EventCacheEntry //!< Client-side storage to cache request results for optimisation of time-efficiency
		{
			public BattleSchedulerEventDto Event;
			public double LastUpdateTime;
		}
		private const double eventCacheTime = 30; //!< How long to wait from last request until new request is made
		private bool signupInProgress = false; //!< Semaphore to prevent multiple signups before previous one has been finished
		private long pendingEventRequest = -1; //!< If >0, we have a request queued for EventId and cannot make another one
		public long currentEvent = -1; //!< Which event we are currently displaying
		private Dictionary<long, EventCacheEntry> eventCache = new Dictionary<long, EventCacheEntry>(); //!< Cache to store request results from events we have already seen

		private StrategicMapDataModel model; //!< Handle to the State object
		private NotificationDelegate ShowNotification; //!< Callback to show a notification dialog
		private Control container; //!< Parent control to determine visibility

		public System.Action OnInvalidatePlayerLists; //!< Callback to strategic map controller when army status of something might have changed
		public System.Action<BattleSchedulerEventDto> OnJoinBattle; //!< Callback to strategic map controller to initiate joining of the battle
		public delegate void GetSignUpMessageDelegate(long eventID, bool isAttack, System.Action<string> onSuccess, System.Action onError);
		public GetSignUpMessageDelegate GetSignUpMessage;
		private BattleSchedulerController.ShowConfirmationDelegate ShowConfirmation; //!< Callback to tell message dialog to show signup message with button accepts

		public string AttackButtonText = "ATTACK"; //!< What to show on attack button
		public string DefendButtonText = "DEFEND"; //!< What to show on defend button

		public delegate bool GetAdditionalButtonDelegate(out string additionalButton, out string additionalButtonShort, out ControlEventHandler additionalButtonAction);
		private GetAdditionalButtonDelegate GetAdditionalButton; //!< Request the signup controller to check if we can display one additional button (and what it should do)

		/// <summary>
		/// Constructor sets up references and registers event handlers.
		/// </summary>
		/// <param name="gui">Shared GUI manager</param>
		/// <param name="view">The event details view</param>
		/// <param name="buttons">The save, cancel buttons for the joined status toggle</param>
		/// <param name="m">Handle to the State object</param>
		/// <param name="RecordMouseTime">Event handler function to pass to controls to notify click event</param>
		/// <param name="onNotification">Callback function to show a notification dialog</param>
		/// <param name="parentContainer">Parent control to determine visibility</param>
		/// <param name="getButton">Function to request additional button from signup controller</param>
		public StrategicMapRaidEventController(GuiManager gui, StrategicMapRaidEventView view, StrategicMapObjectiveButtonsView buttons, StrategicMapDataModel m, ControlMouseEventHandler RecordMouseTime, NotificationDelegate onNotification, Control parentContainer, GetAdditionalButtonDelegate getButton)
		{
			GetAdditionalButton = getButton;
			container = parentContainer;
			ShowNotification = onNotification;
			eventView = view;
			buttonsView = buttons;
			model = m;

			eventView.MouseDown += RecordMouseTime;
			buttonsView.MouseDown += RecordMouseTime;
			eventView.MouseUp += RecordMouseTime;
			buttonsView.MouseUp += RecordMouseTime;

			eventView.SetOnAttackerPlayersClicked(new ControlEventHandler(ShowPlayersList), true);
			eventView.SetOnDefenderPlayersClicked(new ControlEventHandler(ShowPlayersList), true);

			//Set up internal controller to show a menu of who is signed up
			teamListController = new BattleSchedulerTeamListController(gui, OnTeamCountUpdatedFromPlayerList, onNotification, RefreshRequestedByPlayerList);
			teamListController.playerListContainer.MouseDown += RecordMouseTime;
			teamListController.playerListContainer.MouseUp += RecordMouseTime;
			
			// From here on Update runs every battle frame, which is what drives the stale-cache
			// refresh.
			BattleEvent.BattleFrameStarted(Update);
		}

		public virtual void SetShowConfirmation(BattleSchedulerController.ShowConfirmationDelegate onConfirm)
		{
			ShowConfirmation = onConfirm;
			teamListController.ShowConfirmation = onConfirm;
		}
		
		/// <summary>
		/// Invalidate our view if team counts have changed from the player list
		/// </summary>
		private void OnTeamCountUpdatedFromPlayerList(long eventID, BattleSchedulerEventPlayersDto players)
		{
			// Skipped while a request is pending, because fresh details are already on their way.
			// A refetch happens only when one of the four counts differs from the cached event.
			if (currentEvent == eventID && eventCache.ContainsKey(currentEvent) && pendingEventRequest == -1)
			{
				var cacheEntry = eventCache[currentEvent].Event;
				if (players.AttackPlayerCount != cacheEntry.AttackPlayerCount
				    || players.DefendPlayerCount != cacheEntry.DefendPlayerCount
				    || players.AttackPlayerCountApprovedOnly != cacheEntry.AttackPlayerCountApprovedOnly
				    || players.DefendPlayerCountApprovedOnly != cacheEntry.DefendPlayerCountApprovedOnly)
					RequestEventDetails(currentEvent, true, false);
			}
		}
		
		private void RefreshRequestedByPlayerList(long originalEventId)
		{
			// Avoids queuing a second request for the event that is already being fetched.
			if (originalEventId == currentEvent && pendingEventRequest != currentEvent)
				RequestEventDetails(currentEvent, true, false);
		}

		/// <summary>
		/// Display view for new event
		/// </summary>
		public void Open(long eventID)
		{
			currentEvent = eventID;
			// Hidden until RequestEventDetails shows it from the cache or from the response.
			eventView.Visible = false;

			// Always request event details in the beginning
			RequestEventDetails(eventID, false, true);

			// Call update to refresh UI
			Update(0f);
		}

		/// <summary>
		/// Stop displaying
		/// </summary>
		public void Close()
		{
			// With -1, Update does nothing (it needs a value above 0), and RequestEventDetails
			// returns early for negative ids.
			currentEvent = -1;
			eventView.Visible = false;
		}

		/// <summary>
		/// Display controller with list of signed-up players
		/// </summary>
		private void ShowPlayersList(Control sender)
		{
			// Does nothing until the details for the shown event have been cached once.
			if (eventCache.ContainsKey(currentEvent))
				teamListController.OpenForEvent(eventCache[currentEvent].Event);
		}

		/// <summary>
		/// Get event information from mastershard if not cached locally
		/// </summary>
		private void RequestEventDetails(long eventID, bool force = false, bool refreshTeamList = true)
		{
			if (eventID < 0)
				return;

			// With force set, the cached entry is skipped entirely and the view stays as it is
			// until the response arrives.
			if (!force && eventCache.ContainsKey(eventID))
			{
				eventView.Visible = true;
				
				eventView.SetDetails(eventCache[eventID].Event);
				SetupButtonsForEvent(eventCache[eventID].Event);

				// Cached details are shown at once, and the server is asked again only once the
				// entry is at least eventCacheTime seconds old. Example: an entry stored at
				// World.Time 100 returns early here at 125, and at 131 it is fetched again.
				if (eventCache[eventID].LastUpdateTime > World.Time - eventCacheTime)
					return;
			}
			
			currentEvent = eventID;
			// Kept so the callback can compare against currentEvent, which may have changed while
			// the request was running.
			var requestedFor = currentEvent;
			// Update checks this value so it does not queue a second request for the same event
			// each frame while one is outstanding.
			pendingEventRequest = eventID;

			My.MasterServer.Get($"api/Battlegrounds/BattleScheduler/GetEvents?singleEventID={eventID}", typeof(List<BattleSchedulerEventDto>), delegate(ResponseToHttpTask task)
			{
				// Cleared before the status check, so a failed request does not block later
				// refreshes. Once the cache entry is older than eventCacheTime, Update can try
				// again.
				pendingEventRequest = -1;
				
				if (task.Response.IsSuccessStatusCode)
				{
					var details = ((List<BattleSchedulerEventDto>) task.Data).FirstOrDefault();
					if (details != null)
					{
						// The cache key comes from the returned Id, not the requested eventID. The
						// cache is filled even when the view no longer shows this event.
						eventCache[details.Id] = new EventCacheEntry { Event = details, LastUpdateTime = World.Time};
						
						if (container.Visible 
						    && requestedFor == currentEvent) // The request took so long that the user has already switched the event shown
						{
							eventView.Visible = true;
							eventView.SetDetails(details);
							SetupButtonsForEvent(details);
							if (refreshTeamList)
								teamListController.RemoveEventFromCache(details.Id);
						}
					}
				}
			});
		}

		private void SetupButtonsForEvent(BattleSchedulerEventDto eventDetails)
		{
			bool addAttack = false, addDefend = false;
			
			// Original start time or adjusted autostart time must be in the future to unlock the sign-up buttons
			if ((eventDetails.WhenUtc - DateTime.UtcNow).TotalSeconds > 0)
			{
				if (eventDetails.QueryingPlayerStatus == ScheduledEventPlayerStatus.NotSignedUp
					|| eventDetails.QueryingPlayerStatus == ScheduledEventPlayerStatus.SignedInObserverOnly)
				{
					if (eventDetails.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.Leaner || eventDetails.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.NotSignedIn)
						addAttack = true;
					
					if (eventDetails.QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.Leaner|| eventDetails.QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.NotSignedIn)
						addDefend = true;
				}
			}
			// A late-joinable event always offers defend, whatever the start time or the player's
			// status.
			if (eventDetails.IsPotentiallyLateJoinableEvent())
				addDefend = true;

			ControlEventHandler additionalButtonAction;
			string additionalButton, additionalButtonShort;
			// Asked every time, even on paths that do not use the additional button.
			bool additionalButtonPossible = GetAdditionalButton(out additionalButton, out additionalButtonShort, out additionalButtonAction);
			
			// Three slots are used. Slots 1 and 2 hold a pair, and slot 3 holds a single button.
			// Whichever layout is chosen, the unused slots are set to null text.
			if (addAttack && addDefend)
			{
				buttonsView.SetActionButton1Text(AttackButtonText);
				buttonsView.SetActionButton2Text(DefendButtonText);
				buttonsView.SetActionButton3Text(null);
				buttonsView.SetOnActionButton1Clicked(SignUpForAttack, true);
				buttonsView.SetOnActionButton2Clicked(SignUpForDefend, true);
				buttonsView.Visible = true;
			}
			else if (addAttack)
			{
				buttonsView.SetActionButton1Text(null);
				buttonsView.SetActionButton2Text(null);
				buttonsView.SetActionButton3Text(AttackButtonText);
				buttonsView.SetOnActionButton3Clicked(SignUpForAttack, true);
				buttonsView.Visible = true;
			}
			else if (addDefend)
			{
				if (additionalButtonPossible)
				{
					buttonsView.SetActionButton1Text(additionalButtonShort);
					buttonsView.SetActionButton2Text(DefendButtonText);
					buttonsView.SetActionButton3Text(null);
					buttonsView.SetOnActionButton1Clicked(additionalButtonAction, true);
					buttonsView.SetOnActionButton2Clicked(SignUpForDefend, true);
					buttonsView.Visible = true;
				}
				else
				{
					buttonsView.SetActionButton1Text(null);
					buttonsView.SetActionButton2Text(null);
					buttonsView.SetActionButton3Text(DefendButtonText);
					buttonsView.SetOnActionButton3Clicked(SignUpForDefend, true);
					buttonsView.Visible = true;
				}
			}
			else if (eventDetails.QueryingPlayerStatus == ScheduledEventPlayerStatus.SignedIn
			         && eventDetails.WhenUtc <= DateTime.UtcNow
			         && eventDetails.EndUtc > DateTime.UtcNow.AddMinutes(8)) // Original start adjusted by battle-minimum-duration-minutes server config
			{
				//On time to join!
				if (additionalButtonPossible)
				{
					buttonsView.SetActionButton1Text(additionalButtonShort);
					buttonsView.SetActionButton2Text("TO BATTLE!");
					buttonsView.SetActionButton3Text(null);
					buttonsView.SetOnActionButton1Clicked(additionalButtonAction, true);
					buttonsView.SetOnActionButton2Clicked(JoinBattleClicked, true);
					buttonsView.Visible = true;
				}
				else
				{
					buttonsView.SetActionButton1Text(null);
					buttonsView.SetActionButton2Text(null);
					buttonsView.SetActionButton3Text("TO BATTLE!");
					buttonsView.SetOnActionButton3Clicked(JoinBattleClicked, true);
					buttonsView.Visible = true;
				}
			}
			else
			{
				// In this fallback the long text is used, because the button sits alone in slot 3.
				// Paired layouts use the short text.
				if (additionalButtonPossible)
				{
					buttonsView.SetActionButton3Text(additionalButton);
					buttonsView.SetActionButton1Text(null);
					buttonsView.SetActionButton2Text(null);
					buttonsView.SetOnActionButton3Clicked(additionalButtonAction, true);
					buttonsView.Visible = true;
				}
				else
				{
					buttonsView.Visible = false;
				}
			}
		}

		public bool IsModalDialogOpen()
		{
			return teamListController.IsVisible();
		}
		
		private void JoinBattleClicked(Control sender)
		{
			// Joining needs cached details because the callback receives the whole event object.
			if (!eventCache.ContainsKey(currentEvent))
				return;
			
			OnJoinBattle?.Invoke(eventCache[currentEvent].Event);
		}
		
		/// <summary>
		/// Sign up as attacker for the event shown (if it still exists)
		/// </summary>
		private void SignUpForAttack(Control sender)
		{
			SignUpOrConfirm(false);
		}
		
		/// <summary>
		/// Sign up as defender for the event shown (if it still exists)
		/// </summary>
		private void SignUpForDefend(Control sender)
		{
			SignUpOrConfirm(true);
		}
		
		private void SignUpOrConfirm(bool defend)
		{
			// Hidden first so the player cannot click again while a signup or confirmation is
			// under way. The cancel and error callbacks below show the buttons again.
			buttonsView.Visible = false;
			
			if (!eventCache.ContainsKey(currentEvent))
				return;

			var eventDetails = eventCache[currentEvent].Event;

			// Once the start time has passed, only a defend signup on a late-joinable event may
			// continue.
			if ((eventDetails.WhenUtc - DateTime.UtcNow).TotalSeconds <= 0) //late event joining
			{
				if (!defend || !eventDetails.IsPotentiallyLateJoinableEvent()) // for attack = post-game, just don't
				{
					ShowNotification("ERROR", StringLookup.GetString(StringID.GUI_BATTLESCHEDULER_SIGNUP_TOOLATE));
					return;
				}
			}

			if ((eventDetails.HasAttackMessage && !defend) ||
			    (eventDetails.HasDefendMessage && defend)) // Is there something to display?
			{
				GetSignUpMessage?.Invoke(eventDetails.Id, !defend, message =>
				{
					ShowConfirmation?.Invoke("SIGN UP?", message, () =>
					{
						// Uses the event that was shown when the dialog opened, not currentEvent
						// at the moment the player confirms.
						SignUp(defend, eventDetails.Id);
					}, () =>
					{
						buttonsView.Visible = true;
					}, defend ? DefendButtonText : AttackButtonText, "CANCEL");

				}, () =>
				{
					ShowNotification("ERROR", StringLookup.GetString(StringID.GUI_BATTLESCHEDULER_SIGNUP_ERROR), () =>
					{
						buttonsView.Visible = true;
					});
				});
			}
			else
			{
				SignUp(defend, currentEvent);
			}
		}
		
		private void SignUp(bool defend, long eventID)
		{
			var signingUp = true;
			
			// A click made while a signup is still in flight is ignored. The flag is cleared as
			// the first step of the response callback, whatever the outcome.
			if (!signupInProgress)
			{
				signupInProgress = true;
				
				// signingUp is always true here, so this always posts to SignUp. The
				// raidModeAttack parameter is only appended for an attack.
				My.MasterServer.SerializeAndPost($"api/Battlegrounds/BattleScheduler/{(signingUp ? "SignUp" : "Leave")}?eventID={eventID}{(defend ? "" : "&raidModeAttack=true")}", new EmptyRequest(), delegate(ResponseToHttpTask task)
				{
					// Cleared before the early returns below, so switching events cannot leave
					// signups blocked.
					signupInProgress = false;

					BattleSchedulerEventDto signUpEvent;
					// The response is dropped when the shown event has no cache entry or is a
					// different event from the one signed up for.
					if (eventCache.ContainsKey(currentEvent))
					{
						signUpEvent = eventCache[currentEvent].Event;
						if (signUpEvent.Id != eventID)
							return; // The request took so long that the user has switched to a different event
					}
					else
					{
						return; // The event has been replaced/removed
					}

					if (!task.Response.IsSuccessStatusCode)
					{
						buttonsView.Visible = true;
						ShowNotification("ERROR", StringLookup.GetString(signingUp ? StringID.GUI_BATTLESCHEDULER_SIGNUP_ERROR : StringID.GUI_BATTLESCHEDULER_SIGNUP_CANCELLATIONERROR));
					}
					else
					{
						var respMessage = JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);
						
						if (!BattleSchedulerController.IsSuccessfulSignUpMessage(respMessage))
						{
							buttonsView.Visible = true;
							ShowNotification("ERROR", StringLookup.GetString(respMessage));
							
							if (respMessage.Id == StringID.GUI_BATTLESCHEDULER_OBSERVER_SIGNUP_JOINABLE)
							{
								// Above message doesn't come with a forced refresh, so make sure we don't block signing up for a battle in end screen
								RequestEventDetails(currentEvent, true);
								// The team lists and the player lists held elsewhere are also
								// invalidated, because the server state changed without the usual
								// refresh.
								teamListController.ClearCache();
								OnInvalidatePlayerLists?.Invoke();
							}
						}
						else
						{
							if (signUpEvent != null)
							{
								BattleSchedulerController.ShowSignUpMessageIfApplicable(respMessage, signUpEvent.WhenUtc, ShowNotification);
								
                                // invalidate event cache so we refresh page
	                            teamListController.RemoveEventFromCache(signUpEvent.Id);

	                            // Set our signup status in the local event object so we get the right ui
                                BattleSchedulerController.UpdateLocalEventStatus(signUpEvent, signingUp, defend,
                                    respMessage.Id == StringID.GUI_BATTLESCHEDULER_LATEJOIN_BATTLEJOINABLE ||
                                    respMessage.Id == StringID.GUI_BATTLESCHEDULER_FINE_TO_JOIN_BATTLE_LATE);

								// And update the view. Just change current object; don't query whether anything changed with server since we know it did
								eventView.SetDetails(signUpEvent);

								// Only this response message leads straight into the battle. The
								// late-join messages only change the local status.
								if (respMessage.Id == StringID.GUI_BATTLESCHEDULER_JOIN_BATTLEJOINABLE)
									OnJoinBattle?.Invoke(signUpEvent);
							}
						}
					}
				});
			}
		}
		
		/// <summary>
		/// Gets called every frame to advance animation
		/// </summary>
		/// <param name="time">Time since last frame</param>
		public void Update(float time)
		{
			// Automatic refresh of data in case event cache is outdated - to also auto update if dlg already visible
			if (container.Visible && currentEvent > 0
			    && eventCache.ContainsKey(currentEvent) && eventCache[currentEvent].LastUpdateTime < World.Time - eventCacheTime
			    && pendingEventRequest != currentEvent)
			{
				RequestEventDetails(currentEvent);
			}
		}

		/// <summary>
		/// Keep info view centred overlaid on event view within screen and check whether any window positions are outdated
		/// </summary>
		public void PerformLayout(Vector3 worldPos, Control infoView)
		{
			// Set window position
			var windowPosScreen = World.View.Project(worldPos);
			// The projected position is scaled by the UI size, which treats it as a fraction of
			// the screen.
			windowPosScreen.X *= UI.Size.X;
			windowPosScreen.Y *= UI.Size.Y;

			// Centres the info view horizontally on the projected point.
			windowPosScreen.X -= infoView.Size.Width * 0.5f;

			// Appear on top of objective
			float margin = UI.Size.Y * 0.015f;
			windowPosScreen.Y += margin;

			// Keeps the info view fully on screen horizontally. The event and buttons views share
			// this X.
			windowPosScreen.X = Mathf.Clamp(windowPosScreen.X, 0, UI.Size.X - infoView.Size.Width);
			// The lower bound leaves room above for the visible event and buttons views, each with
			// its own margin. Example: at UI height 1080 the margin is 16.2, so with an event view
			// 100 high and a buttons view 40 high the minimum Y is 116.2 + 56.2 = 172.4.
			windowPosScreen.Y = Mathf.Clamp(windowPosScreen.Y, (eventView.Visible ? eventView.Size.Height + margin : 0) + (buttonsView.Visible ? buttonsView.Size.Height + margin : 0), UI.Size.Y - (infoView?.Visible == true ? infoView.Size.Height : 0));

			infoView.Position = new Point(windowPosScreen.X, windowPosScreen.Y);

			// The event view is stacked directly above the info view, with one margin between
			// them.
			eventView.Position = new Point(windowPosScreen.X, windowPosScreen.Y - eventView.Size.Height - margin);
			// The buttons view sits above the event view when that is visible, and otherwise
			// directly above the info view.
			buttonsView.Position = new Point(windowPosScreen.X, windowPosScreen.Y - (eventView.Visible ? eventView.Size.Height + margin : 0) - buttonsView.Size.Height - margin);
		}
	}
}
