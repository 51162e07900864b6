/*
 * Runs the clan browser panel. It fetches the clan list from the master server, fills the region
 * dropdown from matchmaking data-center info, and lists the clans for the chosen region, sorted by
 * name. Open starts region setup and the clan fetch as separate callbacks. SetClans fills the list
 * only once both clans and currentRegion are set, so whichever callback finishes second brings up
 * the list. Picking a single clan passes its Id to the info controller.
 */
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Systems.Clan;
using BelroTo.Mod.Utils;
using BelroTo.Sdk.Gui;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;


namespace BelroTo.Mod.Systems.Clan
{
    public class ClanBrowserController
    {
        private ClanBrowserView view = null;
        private ClanViewController parentController = null;
        private ClanInfoController infoController = null;
        private ClanSummaryDto currentSelected = null;
        private List<ClanSummaryDto> clans = null;
        private string currentRegion = null;

        /// <summary>
        /// -1 means no data center was given, so GetDefaultDataCenterName falls back to the
        /// configured preference or the lowest ping.
        /// </summary>
        private int defaultDataCenterID = -1;
        
        public ClanBrowserController(ClanViewController parent, ClanBrowserView v, ClanInfoController info, int dataCenterID = -1)
        {
            this.parentController = parent;
            this.view = v;
            this.infoController = info;
            defaultDataCenterID = dataCenterID;

            view.SetSelectionChanged(OnSelectionChanged);
            view.SetRegionSelected(OnRegionSelected);
        }

        public void OnSelectionChanged(Control sender)
        {
            // A clan opens in the info view only when exactly one ClanSummaryDto is selected and
            // it is a different object from the last one, so selecting the same clan again does
            // not reopen it.
            if (sender is ListBox && ((ListBox)sender).SelectedItems.Count == 1 && ((ListBox)sender).SelectedItems[0] is ClanSummaryDto && (ClanSummaryDto)((ListBox)sender).SelectedItems[0] != currentSelected)
            {
                currentSelected = (ClanSummaryDto)((ListBox)sender).SelectedItems[0];
                infoController.Open(currentSelected.Id);
            }
        }

        public void Open()
        {
            // Clearing clans makes SetClans do nothing until the new fetch finishes, so setting
            // the region cannot show an old list.
            clans = null;
            // prepare the selections
            MatchmakingPinger.UseOrFetch(() =>
            {
                // "All" is always the first entry. Union also drops repeated display names, so two
                // data centers that share a region name appear only once.
                view.SetRegions(new List<string> { "All" }.Union(MatchmakingPinger._dataCentersInfo.Select((DataCenterDto d) => My.MasterServer.GetRegionNameForDisplay(d.Name))).ToList());
                SetInitialRegion();
            }, () =>
            {
                // This callback offers only "All", so every clan is listed.
                view.SetRegions(new List<string> { "All" });
                SetInitialRegion();
            }, () =>
            {

            });

            GetClans();

        }

        private void GetClans()
        {
            My.MasterServer.Get("api/Battlegrounds/Clan/ClanList", (MasterServer.ResponseToHttpTask task) =>
            {
                if (!task.Response.IsSuccessStatusCode)
                {
                    parentController.notification.ShowNotification("ERROR", "Could not fetch clan list");
                    return;
                }

                // After a successful fetch, the browser replaces any other child view of the
                // parent.
                parentController.HideAllChildViews();
                view.Visible = true;
                // Result blocks inside this callback until the response body has been read.
                clans = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ClanSummaryDto>>(task.Response.Content.ReadAsStringAsync().Result);

                SetClans();
            });
        }

        private void OnRegionSelected(Control sender)
        {
            if (view.GetRegion() != null)
            {
                currentRegion = view.GetRegion();
                SetClans();
            }
        }

        private void SetClans()
        {
            if (clans != null && currentRegion != null)
            {
                
                IEnumerable<ClanSummaryDto> filtered;
                // "All" shows every clan. Any other region is turned back into a data-center name
                // and matched exactly against PreferredDataCenter.
                if (currentRegion == "All")
                {
                    filtered = clans.OrderBy(c => c.Name);
                }
                else
                {
                    var dcName = My.MasterServer.GetDataCenterNameFromRegionDisplay(currentRegion, "");
                    filtered = clans.Where(c => c.PreferredDataCenter == dcName).OrderBy(c => c.Name);
                }

                view.SetListItems(filtered);

                if (parentController.membershipStatus.JoinMessage == ClanMessageType.InClan)
                {
                    // For a clan member, their own clan is found by Id in the filtered list.
                    // FindIndex gives -1 if that clan is not in the list.
                    view.SelectIndex(filtered.ToList().FindIndex(c => c.Id == parentController.membershipStatus.ClanID));
                }
            }
        }

        private void SetInitialRegion()
        {
            // A region chosen earlier is kept when the browser is reopened, and it takes priority
            // over any default.
            if (!string.IsNullOrEmpty(currentRegion))
            {
                view.SetRegion(currentRegion);
                return;
            }

            var dc = GetDefaultDataCenterName();
            // Clan members start on "All", so their own clan is listed whatever its data center.
            if (dc != null && parentController.membershipStatus.JoinMessage != ClanMessageType.InClan)
            {
                view.SetRegion(My.MasterServer.GetRegionNameForDisplay(dc));
            }
            else
            {
                view.SetRegion("All");
            }
        }

        /// <summary>
        /// The order of checks is: the given data-center id, then RegionPreference if it is not
        /// "Default" and names a known data center (ignoring case), then the lowest ping. Returns
        /// null if none of these applies.
        /// </summary>
        private string GetDefaultDataCenterName()
        {
            string dcName = null;
            if (defaultDataCenterID != -1)
            {
                dcName = (MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => d.Id == defaultDataCenterID))?.Name;
            }

            if (string.IsNullOrEmpty(dcName) && !string.IsNullOrEmpty(ManualConfig.MyConfig.RegionPreference)
                && ManualConfig.MyConfig.RegionPreference != "Default" 
                && (MatchmakingPinger._dataCentersInfo?.Any(d => string.Equals(d.Name, ManualConfig.MyConfig.RegionPreference, StringComparison.InvariantCultureIgnoreCase))).GetValueOrDefault())
            {
                dcName = ManualConfig.MyConfig.RegionPreference;
            }

            if (dcName == null)
            {
                if (MatchmakingPinger._serverPingLocations?.Count > 0)
                {
                    // Takes the entry with the smallest ping. For example, pings {1:80, 2:35} give
                    // key 2.
                    var dataCenterID = (from d in MatchmakingPinger._serverPingLocations
                                        orderby d.Value ascending
                                        select d).FirstOrDefault().Key;
                    dcName = MatchmakingPinger._dataCentersInfo.FirstOrDefault((DataCenterDto d) => d.Id == dataCenterID).Name;
                }
            }

            return dcName;
        }
    }
}
