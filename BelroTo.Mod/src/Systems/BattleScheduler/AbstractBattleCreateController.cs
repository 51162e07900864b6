/*
 * Lets a player pick a region, date and free time slot and then asks the master server to book a
 * battle there. Opening the controller resets the caches, fills the regions and hooks Update to
 * the end of each battle frame. Choosing a region fetches the booked slots, turns the free ones
 * into per-date lists of local times and caches them by data center and display date. Choosing a
 * date then reads that cache. Scheduling posts a DTO built by the subclass, reports the outcome
 * through the notification delegate and closes on success.
 */
using BelroTo.Common; using BelroTo.Sdk; using BelroTo.Sdk.Gui; using BelroTo.Sdk.Internals; using System; using System.Collections.Generic; using System.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using static BelroTo.Mod.Utils.MasterServer;
using System.Globalization;

namespace BelroTo.Mod.Systems.BattleScheduler
{
    public abstract class AbstractBattleCreateController
    {
        public delegate void NotificationDelegate(string title, string message, System.Action onClosed = null);
        public delegate void OnBattleCreatedDelegate(long eventID, int armyID, int regimentID, DateTime timeUTC);

        protected AbstractBattleCreateView view;
        protected string currentRegion;
        
        /// <summary>
        /// Free time strings keyed by data center ID and the display date string, the same text the
        /// date dropdown shows, so view.GetDate() can be used directly as the key.
        /// </summary>
        private Dictionary<Tuple<int, String>, List<string>> freeSlotsCache = new Dictionary<Tuple<int, String>, List<String>>();
        /// <summary>
        /// Sorted local dates that have free slots, keyed by region display name, used to refill
        /// the date list without fetching again.
        /// </summary>
        private Dictionary<String, List<DateTime>> daysCache = new Dictionary<string, List<DateTime>>();
        /// <summary>
        /// Engine.Time when each region's fetch was started, compared against refreshTime to decide
        /// when cached slots are stale.
        /// </summary>
        private Dictionary<string, double> timeLastFetch = new Dictionary<string, double>();
        private BattleSchedulerSlotsDto slotInfo;
        /// <summary>
        /// Set when the last fetch failed, so Update can retry even though slotInfo stays null.
        /// </summary>
        private bool lastFetchFailed = false;

        /// <summary>
        /// Set only by Update so that an automatic refresh does not disable the date, time and
        /// region controls.
        /// </summary>
        private bool forcedRefresh = false;
        private const float refreshTime = 60.0f;

        public System.Action OnClose;
        protected NotificationDelegate OnNotification;
        private OnBattleCreatedDelegate OnCreated;
        /// <summary>
        /// Local time of the slot shown as "Now", filled during slot building and used when the
        /// user picks that entry.
        /// </summary>
        protected DateTime NowTimeSlot;
        public const string NowSlotString = "Now";

        public AbstractBattleCreateController(NotificationDelegate onNotification, OnBattleCreatedDelegate onCreated, AbstractBattleCreateView v)
        {
            OnNotification = onNotification;
            OnCreated = onCreated;
            view = v;

            // The view stays hidden until Open is called, and date and time stay disabled until a
            // region's slots arrive.
            view.Visible = false;
            
            currentRegion = "";
            view.SetDateSelected(OnDateSelected);
            view.SetupDroppedDownCallback();

            view.SetButtonCallbacks(OnScheduleClicked, OnCancelClicked);

            view.DisableDateAndTime();
        }

        // Abstracts
        abstract protected ServerType GetServerType();
        abstract protected bool RegionChangeInProgress();
        abstract protected void SetRegionChangeInProgress(bool inProgress);
        abstract protected void SetupRegions(string dataCenterName);
        abstract protected int GetDataCenterID();
        abstract protected BattleSchedulerRequestSlotDto CreateRequestSlotDetails(DateTime time);
        abstract protected string GetRequestSlotEndpoint();

        protected void Open(string defaultDataCenterName)
        {
            // Both caches are cleared on every open, so slots from an earlier session are never
            // shown. timeLastFetch is kept.
            freeSlotsCache.Clear();
            daysCache.Clear();
            view.SetDefaults();
            SetupRegions(defaultDataCenterName);

            view.Visible = true;
            // Registers Update to run after each battle frame. Close removes it with the same call
            // and false.
            BattleEvent.BattleFrameEnded(Update, true);
        }

        public bool IsOpen()
        {
            return view.Visible;
        }

        private void OnCancelClicked(Control sender)
        {            
            Close();
        }

        private void OnScheduleClicked(Control sender)
        {            
            if (!string.IsNullOrEmpty(currentRegion))
            {
                // Dates in the current year are shown without a year (see GetDisplayDate), so a
                // failed parse is retried with the current year appended, e.g. "5 March" becomes
                // "5 March 2025". If both parses fail, nothing is sent.
                if (!DateTime.TryParseExact(view.GetDate(), "d MMMM yyyy", System.Globalization.CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime time))
                    if (!DateTime.TryParseExact($"{view.GetDate()} {DateTime.Now.Year}", "d MMMM yyyy", System.Globalization.CultureInfo.CurrentCulture, DateTimeStyles.None, out time)) return;

                if (view.GetTime() == NowSlotString)
                {
                    time = NowTimeSlot;
                }
                else
                {
                    time = time.Add(DateTime.ParseExact(view.GetTime(), "HH:mm", System.Globalization.CultureInfo.CurrentCulture).TimeOfDay);
                }
                // Requests more than 30 days in the past or more than 180 days ahead are dropped
                // without a message.
                var timeOffset = (time - DateTime.Now).TotalDays;

                if (timeOffset < -30 || timeOffset > 180) return;

                // Now send the request
                var requestAdhocSlotDto = CreateRequestSlotDetails(time);
                if (requestAdhocSlotDto == null) return;

                view.EnableButtons(false);
                // Buttons stay disabled while the request is in flight and are re-enabled as soon
                // as any reply arrives.
                My.MasterServer.SerializeAndPost($"api/Battlegrounds/BattleScheduler/{GetRequestSlotEndpoint()}", requestAdhocSlotDto, (t) =>
                {
                    view.EnableButtons(true);
                    if (!t.Response.IsSuccessStatusCode)
                    {
                        OnNotification.Invoke("ERROR", StringLookup.GetString(StringID.INFO_BATTLESCHEDULER_REQUEST_FAILED), null);
                        return;
                    }

                    var result = JsonConvert.DeserializeObject<StringDto>(t.Response.Content.ReadAsStringAsync().Result);
                    if (result.Id == StringID.RESULT_BATTLESCHEDULER_SLOT_REQUESTED)
                    {
                        // Missing entries in Params are passed as -1, and the selected local time
                        // is handed over as UTC.
                        OnCreated(result.Params != null && result.Params.Count >= 1 ? System.Convert.ToInt64(result.Params[0]) : -1, result.Params != null && result.Params.Count >= 2 ? System.Convert.ToInt32(result.Params[1]) : -1,
                                  result.Params != null && result.Params.Count >= 2 ? System.Convert.ToInt32(result.Params[1]) : -1, time.ToUniversalTime());

                        OnCreateInternal();
                        Close();
                    } else if (result.Id == StringID.ERROR_BATTLESCHEDULER_TOO_CLOSE_TO_ANOTHER_SLOT)
                    {
                        // The server sends the conflicting slot as a UTC "yyyy-MM-dd HH:mm" string
                        // in Params[0]. It is converted to local time for the message.
                        var conflictTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(DateTime.ParseExact(result.Params[0], "yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc), TimeZoneInfo.Local);
                        OnNotification.Invoke("ERROR", StringLookup.GetString(result.Id, new object[] {conflictTime.ToString("ddd d MMMM HH:mm")}), null);
                    } else
                    {
                        OnNotification.Invoke("ERROR", StringLookup.GetString(result), null);
                        return;

                    }
                });
            }
        }

        protected virtual void OnCreateInternal() { }

        private void Update(float time)
        {
            // Read each frame so the staleness check uses the region currently shown in the view.
            currentRegion = view.GetRegion();
            // Refreshes only after a fetch has finished (succeeded or failed), when no region
            // change is running, and when more than refreshTime has passed since that region's
            // fetch began.
            if (view.Visible && !string.IsNullOrEmpty(currentRegion) && !RegionChangeInProgress() && (slotInfo != null || lastFetchFailed) && timeLastFetch.ContainsKey(currentRegion) && Engine.Time - timeLastFetch[currentRegion] > refreshTime)
            {
                // Clearing currentRegion makes OnRegionSelected treat the same region as a change,
                // so it fetches again.
                currentRegion = null;
                forcedRefresh = true;
                OnRegionSelected(null);
            }
        }

        public void Close()
        {
            view.CloseDropDowns();
            view.Visible = false;
            OnClose?.Invoke();
            BattleEvent.BattleFrameEnded(Update, false);
        }

        private void OnDateSelected(Control sender)
        {
            var date = DateTime.Now.Date;
            // TryParseExact sets date to its default value when parsing fails, which overwrites
            // the initial DateTime.Now.Date. The time zone label follows daylight saving on the
            // selected date, not today.
            if (!DateTime.TryParseExact(view.GetDate(), "d MMMM yyyy", System.Globalization.CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                DateTime.TryParseExact($"{view.GetDate()} {DateTime.Now.Year}", "d MMMM yyyy", System.Globalization.CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
           
            view.SetTimeZone(date.IsDaylightSavingTime() ? TimeZoneInfo.Local.DaylightName : TimeZoneInfo.Local.StandardName);
            List<string> times;

            var dataCenter = GetDataCenterID();
            // An unresolved data center (-1) or a date with no cached entry gives an empty time
            // list.
            if (dataCenter != -1 && freeSlotsCache.TryGetValue(new Tuple<int, String>(dataCenter, view.GetDate()), out times))
            {
                view.SetTimes(times);
            }
            else
            {
                view.SetTimes(new List<string>());
            }
        }

        private string GetDisplayDate(DateTime date)
        {
            // Omits the year for the current year, e.g. "5 March" against "5 March 2026". Cache
            // keys and the date list both use this format.
            return (date.Year == DateTime.Now.Year ? date.ToString("d MMMM") : date.ToString("d MMMM yyyy"));
        }

        protected virtual string GetTimeSlotsParamString(int dataCenterID)
        {
            return $"dataCenterID={dataCenterID}&daysAhead={GetBookingDaysAhead()}";
        }

        protected virtual int GetBookingDaysAhead() { return 7; }

        protected void OnRegionSelected(Control sender)
        {
            // Game.Message writes a debug line on every call, even when nothing changes.
            Game.Message("OnRegionSelected " + view.GetRegion() + " current:" + currentRegion);
            if (view.GetRegion() != currentRegion)
            {
                int dataCenterID = GetDataCenterID();
                if (dataCenterID != -1)
                {
                    currentRegion = view.GetRegion();
                    
                    // check the cached values. Only refetch if they are greater than X minutes old.
                    if (timeLastFetch.ContainsKey(currentRegion) && Engine.Time - timeLastFetch[currentRegion] > refreshTime)
                    {
                        freeSlotsCache.Keys.Where(t => t.Item1 == dataCenterID).ToList().ForEach(r => freeSlotsCache.Remove(r));
                    }
                    // check to see if we already have the details cached, if so we dont really need to reload it
                    else if (freeSlotsCache.Keys.Any(t => t.Item1 == dataCenterID))
                    {
                        view.SetDates(daysCache[currentRegion].Select(d => GetDisplayDate(d)).ToList());
                        return;
                    }

                    if (!forcedRefresh)
                    {
                        view.DisableDateAndTime();
                        SetRegionChangeInProgress(true);
                    }

                    forcedRefresh = false;
                    slotInfo = null;
                    lastFetchFailed = false;
                    // Recorded before the request starts, so staleness is measured from when the
                    // fetch began.
                    timeLastFetch[currentRegion] = Engine.Time;

                    var daysAhead = GetBookingDaysAhead();

                    My.MasterServer.Get($"api/Battlegrounds/BattleScheduler/BookedTimeSlots?{GetTimeSlotsParamString(dataCenterID)}", typeof(BattleSchedulerSlotsDto), (r) =>
                    {
                        SetRegionChangeInProgress(false);
                        if (!r.Response.IsSuccessStatusCode)
                        {
                            OnNotification.Invoke("ERROR", StringLookup.GetString(StringID.UI_BATTLESCHEDULER_ERROR_DOWNLOAD_BATTLES), null);
                            lastFetchFailed = true;
                            return;
                        }

                        slotInfo = ((BattleSchedulerSlotsDto)r.Data);

                        int bits = 0;
                        
                        var dateToDates = new Dictionary<DateTime, List<string>>();

                        // Walks slot indices from StartSlotUTC in SlotLengthMinutes steps (at
                        // least 1 minute) up to UTC midnight, daysAhead + 1 days after the start
                        // date. With a 10:00 start, 30-minute slots and 7 days, index 0 is 10:00
                        // and index 1 is 10:30. Indices listed in Slots are booked and skipped.
                        for (var time = slotInfo.StartSlotUTC; time < slotInfo.StartSlotUTC.Date.AddDays(daysAhead + 1); time = time.AddMinutes(Mathf.Max(1f, (float)slotInfo.SlotLengthMinutes)), bits++)
                        {
                            if (slotInfo.Slots.Contains(bits)) continue;

                            var convertedTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(time, DateTimeKind.Utc), TimeZoneInfo.Local);
                            // Limits the slots to local dates before today plus daysAhead + 1,
                            // because the UTC window can spill into an extra local day.
                            if (convertedTime.Date >= DateTime.Now.Date.AddDays(daysAhead + 1)) continue;

                            if (!dateToDates.ContainsKey(convertedTime.Date)) dateToDates[convertedTime.Date] = new List<string>();
                            // A slot that has already started is listed as "Now". Slots are
                            // visited in ascending order, so NowTimeSlot ends up holding the
                            // latest such slot.
                            if(convertedTime <= DateTime.Now)
                            {
                                dateToDates[convertedTime.Date].Add(NowSlotString);
                                NowTimeSlot = convertedTime;
                            }else
                                dateToDates[convertedTime.Date].Add(convertedTime.ToString("HH:mm"));
                        }
                        var dates = dateToDates.Keys.ToList();
                        dates.Sort();

                        foreach (var date in dates)
                        {
                            var dateString = GetDisplayDate(date);
                            freeSlotsCache[new Tuple<int, string>(dataCenterID, dateString)] = dateToDates[date];
                        }

                        daysCache[currentRegion] = dates;
                        // Lets the view try to keep the user's chosen time across the refresh.
                        // OnDateSelected then fills the times for the date now selected.
                        view.RememberLastSelectedTime();
                        view.SetDates(daysCache[currentRegion].Select(d => GetDisplayDate(d)).ToList());
                        OnDateSelected(null);
                        
                        // With no free slot on any day, the user is told, and the controller
                        // closes when the notice is dismissed.
                        if (dateToDates.Count == 0)
                            OnNotification.Invoke("INFO", StringLookup.GetString(StringID.INFO_BATTLESCHEDULER_NO_SLOTS), Close);
                    });
                }
            }
        }

    }
}
