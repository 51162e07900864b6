/*
 * Ad hoc version of the battle creation controller. It reads regions from the pinged data center
 * list and resolves the selected region to a data center ID by case-insensitive name match. It
 * picks War or Conquest from a checkbox and books through the RequestAdhocSlot endpoint with
 * source=AdHoc added to the slot query. It remembers the request it built so that, after a
 * successful "Now" booking, it can tell the user how many more players are needed.
 */
using BelroTo.Common; using System.Globalization; using BelroTo.Sdk; using BelroTo.Sdk.Gui; using BelroTo.Sdk.Internals; using System; using System.Collections.Generic; using System.Linq;
using Newtonsoft.Json;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using static BelroTo.Mod.Utils.MasterServer;

namespace BelroTo.Mod.Systems.BattleScheduler
{
    public class BattleSchedulerCreateController : AbstractBattleCreateController
    {
        private BattleSchedulerRequestAdhocSlotDto createParams = null;
        private bool createSlotImmediate;

        public BattleSchedulerCreateController(NotificationDelegate onNotification, OnBattleCreatedDelegate onCreated,
            BattleSchedulerCreateView v) : base(onNotification, onCreated, v)
        {
            // Region selection is wired here because only this view exposes a region dropdown.
            v.SetRegionSelected(OnRegionSelected);
        }

        /// <summary>
        /// Hides the protected base Open with a public one so callers outside the hierarchy can
        /// open it.
        /// </summary>
        public new void Open(string defaultDataCenterName) { base.Open(defaultDataCenterName); }

        protected override void OnCreateInternal()
        {
            if (createSlotImmediate)
            {
                // One fewer than the per-server requirement for the requested server type, e.g. a
                // requirement of 10 reports 9. No notice is shown when the result is zero or less.
                int playersRequired = BattlegroundsConstants.Server.RequiredPlayersPerServer[(int)createParams.ServerType] - 1;
                if(playersRequired > 0)
                OnNotification?.Invoke("INFO", StringLookup.GetString(StringID.INFO_BATTLESCHEDULER_PLAYERS_REQUIRED, new object[] { playersRequired }), null);
            }
        }

        protected override int GetDataCenterID()
        {
            // Returns -1 when the data center list is null or no name matches, which the base
            // class treats as "no region selected".
            var matchingDC = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => string.Equals(d.Name, My.MasterServer.GetDataCenterNameFromRegionDisplay(view.GetRegion()), StringComparison.InvariantCultureIgnoreCase));
            if (matchingDC == null) return -1;
            return matchingDC.Id;
        }

        protected override ServerType GetServerType()
        {
            return ((view as BattleSchedulerCreateView).IsConquestChecked() ?
                ServerType.Conquest :
                ServerType.War);
        }

        /// <summary>
        /// The region dropdown's enabled state doubles as the in-progress flag: it is disabled
        /// while a fetch runs.
        /// </summary>
        protected override bool RegionChangeInProgress() { return !(view as BattleSchedulerCreateView).IsRegionEnabled(); }
        protected override void SetRegionChangeInProgress(bool inProgress) { (view as BattleSchedulerCreateView).EnableRegion(!inProgress); }
        protected override void SetupRegions(string dataCenterName)
        {
            (view as BattleSchedulerCreateView).SetRegions(
                MatchmakingPinger._dataCentersInfo.Select(d =>
                    My.MasterServer.GetRegionNameForDisplay(d.Name)).ToList()
                );
            // Clearing currentRegion first ensures that setting the default region is seen as a
            // change and triggers a fetch.
            currentRegion = null;
            view.SetRegion(null);

            if (dataCenterName != null)
                view.SetRegion(My.MasterServer.GetRegionNameForDisplay(dataCenterName));
        }

        protected override string GetTimeSlotsParamString(int dataCenterID)
        {
            return base.GetTimeSlotsParamString(dataCenterID) + "&source=AdHoc";
        }

        protected override BattleSchedulerRequestSlotDto CreateRequestSlotDetails(DateTime time)
        {
            // Returns null, so no request is sent, when currentRegion cannot be resolved to a
            // known data center.
            var dataCenterID = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => string.Equals(d.Name, My.MasterServer.GetDataCenterNameFromRegionDisplay(currentRegion), StringComparison.InvariantCultureIgnoreCase))?.Id;
            if (dataCenterID == null) return null;

            // True only when the base class replaced the chosen time with NowTimeSlot, that is,
            // the user picked "Now".
            createSlotImmediate = time == NowTimeSlot;
            createParams = new BattleSchedulerRequestAdhocSlotDto() { DataCenterID = (int) dataCenterID, ServerType = GetServerType(), TimeUTC = time.ToUniversalTime() };
            return createParams;
        }

        protected override string GetRequestSlotEndpoint() { return "RequestAdhocSlot"; }
    }
}
