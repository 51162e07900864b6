/*
 * Shows a pop-up list of the players signed up for one scheduled battle event, fetching them from
 * the master server and caching each event's reply for 15 seconds of world time. The constructor
 * builds the hidden GUI tree once and hooks Update to every battle frame. OpenForEvent either
 * draws from a fresh cache entry or requests the list and shows the panel when the reply arrives.
 * While the panel is shown, Update counts down and requests again once the timeout passes.
 * Subclasses supply the concrete view in CreateView and redraw it in UpdatePlayersList, calling
 * the base so the cache stays current.
 */
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;
using static BelroTo.Mod.AbstractPlayerListView;

namespace BelroTo.Mod.Systems.BattleScheduler
{
    public abstract class AbstractPlayerListController
    {
        public delegate void PlayersUpdateDelegate(long eventID, BattleSchedulerEventPlayersDto players);

        protected AbstractPlayerListView view;
        protected BattleSchedulerEventDto eventOpenedFor;
        protected abstract AbstractPlayerListView CreateView();

        /// <summary>
        /// -1 means no event has been opened yet, and Update will not refresh until OpenForEvent
        /// sets a real ID.
        /// </summary>
        protected long currentEventID = -1;

        private const double playerCacheTimeout = 15.0;
        /// <summary>
        /// Maps an event ID to the world time its players were stored and the players themselves.
        /// </summary>
        private Dictionary<long, Tuple<double, BattleSchedulerEventPlayersDto>> eventPlayerCache = new Dictionary<long, Tuple<double, BattleSchedulerEventPlayersDto>>();

        /// <summary>
        /// Counts down in Update while the list is shown. Once it goes negative, counting stops
        /// until a reply sets it back to the timeout.
        /// </summary>
        private double playerListRefreshTimer = playerCacheTimeout;

        public Panel playerListContainer;

        private PlayersUpdateDelegate OnPlayersUpdatedForEvent;
        protected NotificationDelegate OnNotification;

        protected bool getPlayersPending;

        /// <summary>
        /// AddView must run before SetOnOKButton because it creates view. It calls the overridable
        /// CreateView before any derived constructor body has run.
        /// </summary>
        public AbstractPlayerListController(GuiManager gui, PlayersUpdateDelegate onUpdate, NotificationDelegate onNotification)
        {
            OnNotification = onNotification;
            OnPlayersUpdatedForEvent = onUpdate;
            AddView(gui);

            view.SetOnOKButton(OnOKButtonPressed);

            BattleEvent.BattleFrameStarted(Update);
        }

        public bool IsVisible()
        {
            return playerListContainer.Visible;
        }
        protected virtual void OnOKButtonPressed(Control sender)
        {
            Close();
        }

        public void Close()
        {
            playerListContainer.Visible = false;
        }

        private void AddView(GuiManager gui)
        {
            playerListContainer = new Panel();
            // The container covers the whole UI and stretches with it.
            playerListContainer.Size = new Size(Sdk.Internals.UI.Size.X, Sdk.Internals.UI.Size.Y);
            playerListContainer.Anchor = AnchorStyle.Horizontal | AnchorStyle.Vertical;

            var guiParent = (Control)playerListContainer;
            // Nests ten centred panels. The innermost one gets the half-transparent black
            // background and holds the view.
            for (int i = 0; i < 10; i++)
            {
                var borderGuiParent = new Panel();
                borderGuiParent.Dock = DockStyle.Centre;
                guiParent.Children.Add(borderGuiParent);
                guiParent = borderGuiParent;
            }

            view = CreateView();

            // Centres the view: with a UI width of 1920 and a view width of 800, x = (1920 - 800)
            // * 0.5 = 560.
            view.Position = new Point((Sdk.Internals.UI.Size.X - view.Size.Width) * 0.5f, (Sdk.Internals.UI.Size.Y - view.Size.Height) * 0.5f);

            guiParent.BackColor = Sdk.Color.Black.Alpha(128);
            guiParent.Children.Add(view);

            gui.Add(playerListContainer);
            // Stays hidden until OpenForEvent shows it.
            playerListContainer.Visible = false;
        }

        public virtual void OpenForEvent(BattleSchedulerEventDto ev)
        {
            currentEventID = ev.Id;
            eventOpenedFor = ev;
            // An entry is fresh while its stored time is later than now minus 15. If it was stored
            // at 100, it is still used at 112 (100 > 97) but refetched at 116 (100 > 101 is
            // false).
            if (eventPlayerCache.ContainsKey(currentEventID) &&
                    (eventPlayerCache[currentEventID].Item1 > Sdk.Internals.World.Time - playerCacheTimeout))
            {
                UpdatePlayersList(eventPlayerCache[currentEventID].Item2);
                playerListContainer.Visible = true;
            }
            else
            {
                // The panel is shown only when a successful reply for this same event arrives.
                // After a failed request it stays hidden.
                RefreshPlayers(() => playerListContainer.Visible = true);
            }
        }

        private void RefreshPlayers(Action onComplete = null)
        {
            getPlayersPending = true;
            // The reply is applied only if the same event is still open when it arrives, so
            // opening another event before then drops this reply.
            var requestedEventID = currentEventID;
            My.MasterServer.Get("api/Battlegrounds/BattleScheduler/GetPlayers?eventID=" + requestedEventID, typeof(BattleSchedulerEventPlayersDto), (task) =>
            {
                // Both values are reset whatever the outcome, so message saves are allowed again
                // and the countdown can restart.
                getPlayersPending = false;
                playerListRefreshTimer = playerCacheTimeout;
                if (task.Response.IsSuccessStatusCode && requestedEventID == currentEventID)
                {
                    var data = task.Data as BattleSchedulerEventPlayersDto;
                    // The outside listener is told before the view is redrawn.
                    OnPlayersUpdatedForEvent?.Invoke(currentEventID, data);
                    UpdatePlayersList(data);
                    onComplete?.Invoke();
                }
            });
        }

        protected virtual void UpdatePlayersList(BattleSchedulerEventPlayersDto players)
        {
            // The entry is stamped with the same World.Time clock the freshness check uses. It is
            // keyed by currentEventID, which RefreshPlayers has already matched to the requested
            // ID.
            eventPlayerCache[currentEventID] = new Tuple<double, BattleSchedulerEventPlayersDto>(World.Time, players);
        }

        private void Update(float time)
        {
            // Once the timer drops below zero this block is skipped, so the countdown issues one
            // request and then waits for its reply.
            if (view.IsVisible() && playerListContainer.Visible && playerListRefreshTimer >= 0.0 && currentEventID != -1)
            {
                playerListRefreshTimer -= time;
                if (playerListRefreshTimer < 0.0)
                {
                    RefreshPlayers();
                }
            }
        }

        public void RemoveEventFromCache(long id)
        {
            // The next open of this event fetches from the server again.
            eventPlayerCache.Remove(id);
        }

        public void ClearCache()
        {
            eventPlayerCache.Clear();
        }
        protected BattleSchedulerEventPlayersDto FindEventPlayers(long id)
        {
            Tuple<double, BattleSchedulerEventPlayersDto> result = null;
            eventPlayerCache.TryGetValue(id, out result);
            // Returns null when there is no entry. A stale entry is still returned, since its age
            // is not checked.
            return result?.Item2;
        }
    }

    /// <summary>
    /// Lists only the player names of the event.
    /// </summary>
    public class BattleSchedulerPlayerListController : AbstractPlayerListController
    {
        public BattleSchedulerPlayerListController(GuiManager gui, PlayersUpdateDelegate onUpdate, NotificationDelegate onNotification) : base(gui, onUpdate, onNotification)
        {
        }

        protected override void UpdatePlayersList(BattleSchedulerEventPlayersDto players)
        {
            base.UpdatePlayersList(players);
            (view as BattleSchedulerPlayerListView).SetListItems(players.Players.Select(p => p.PlayerName));
            // The panel is shown on every redraw, including one drawn from the cache.
            playerListContainer.Visible = true;
        }

        protected override AbstractPlayerListView CreateView()
        {
            return new BattleSchedulerPlayerListView();
        }
    }
}
