/*
 * Builds and drives the clan screen. A tab strip on the left shows a browser, a details editor or
 * a member list, and a right-hand column holds the emblem editor, clan info and friend-invite
 * views, with a notification screen and a modal yes/no confirmation alongside. The membership
 * status fetched from the master server is the shared state: it decides which tabs SetupTabs
 * offers and is passed to the sub-controllers built in the constructor. It is also compared with
 * last-seen values kept per server type in the saved config, so that CheckForNotification raises
 * each clan notice once. RefreshMembershipStatus fetches the status, and its reply runs the
 * caller's action before recording the last-seen values and rebuilding the tabs.
 */
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Mod.Utils;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod.Systems.Clan
{
    /// <summary>
    /// Owns every clan view and sub-controller, and each sub-controller receives this instance as
    /// its parent; it also acts as the chest source for the contribute dialog.
    /// </summary>
    public class ClanViewController : IClanChestInterface
    {
        private Panel clanContainer;
        private ClanTabContainerView tabContainer;
        private ClanEmblemContainerView emblemContainer;
        private ClanDetailsEditorView detailsEditor;
        private ClanBrowserView browser;
        private ClanEmblemEditorView emblemEditor;
        private ClanInfoView info;
        private ClanMemberListView memberList;
        private ClanInviteFriendsView inviteFriends;
        private ConfirmationView confirmation;
        private Panel confirmationContainer;
        private ClanDetailsEditorController detailsController;
        private ClanBrowserController browserController;
        private ClanInfoController infoController;
        private ClanMemberListController memberListController;
        private ClanInviteFriendsController inviteFriendsController;
        private Panel topPanel;
        /// <summary>
        /// Holds the name of the tab currently shown ("Browse", "Create", "MyClan" or "EditClan").
        /// The tab handlers skip reloading when it already matches, and Open and Close reset it to
        /// empty so the next tab selection always reloads.
        /// </summary>
        private string selectedTab = "";
        private int clanOnOpen = -1;

        /// <summary>
        /// Holds the last status returned by the server, or null before the first reply or after a
        /// failed request. The IClanChestInterface getters read it without a null check, so they
        /// need a loaded status.
        /// </summary>
        public ClanMembershipStatusDto membershipStatus;
        public NotificationScreen notification;
        /// <summary>
        /// Holds the callback for the next completed status refresh; a newer
        /// RefreshMembershipStatus call replaces it.
        /// </summary>
        private Action ActionOnRefresh;
        /// <summary>
        /// Stays true while a status request is in flight or waiting for authentication, so
        /// repeated refresh calls share one request instead of sending several.
        /// </summary>
        private bool refreshPending = false;
        /// <summary>
        /// Raised after a successful refresh whose clan ID differs from the previous one, including
        /// the first load, where the previous value is null.
        /// </summary>
        public Action OnClanChanged;

        public ClanViewController(GuiManager gui, int dataCenterID = -1)
        {
            clanContainer = new Panel();
            tabContainer = new ClanTabContainerView();
            // Wires the browse tab handler here and hides its button; SetupTabs later rewires only
            // tabs 2 to 4.
            tabContainer.SetOnBrowserButtonClicked(OnBrowseTabClicked);
            tabContainer.HideBrowseButton();
            tabContainer.SetupTabs("", "", "");
            emblemContainer = new ClanEmblemContainerView();
            // The container spans the scaled screen width less 100 and is as tall as the tab
            // strip. For example, a 1920 wide screen at scale 1 gives 1820, and the tab strip then
            // gets 1820 minus the emblem column width minus a 20 gap, with the emblem column
            // pinned to the right edge.
            clanContainer.Size = new Size(-100 + UI.Size.X / gui.ScaleFactor, tabContainer.Size.Height);
            tabContainer.Size = new Size(clanContainer.Size.Width - emblemContainer.Size.Width - 20, tabContainer.Size.Height);
            tabContainer.Position = new Point(0, 0);
            emblemContainer.Position = new Point(clanContainer.Size.Width - emblemContainer.Size.Width, 0);

            // The left-hand views are children of the tab container and share its width; they
            // start hidden, and HideAllChildViews hides them together.
            detailsEditor = new ClanDetailsEditorView();
            detailsEditor.Size = new Size(tabContainer.Size.Width, detailsEditor.Size.Height);
            tabContainer.Children.Add(detailsEditor);
            detailsEditor.Visible = false;

            // The right-hand views live in the emblem column, and HideAllRightViews hides exactly
            // these three.
            emblemEditor = new ClanEmblemEditorView();
            emblemEditor.SetupLink();
            emblemEditor.Visible = false;
            emblemContainer.Children.Add(emblemEditor);

            info = new ClanInfoView();
            info.Visible = false;
            emblemContainer.Children.Add(info);

            inviteFriends = new ClanInviteFriendsView();
            inviteFriends.Visible = false;
            emblemContainer.Children.Add(inviteFriends);

            browser = new ClanBrowserView();
            browser.FixComboBoxDepths();
            browser.Size = new Size(tabContainer.Size.Width, browser.Size.Height);
            tabContainer.Children.Add(browser);
            browser.Visible = false;

            memberList = new ClanMemberListView();
            // The member list takes the browser's height rather than its own.
            memberList.Size = new Size(tabContainer.Size.Width, browser.Size.Height);
            tabContainer.Children.Add(memberList);
            memberList.Visible = false;

            clanContainer.Children.Add(tabContainer, emblemContainer);

            // topPanel is the same panel as clanContainer; IsOpen, Open, Close and the
            // notification code toggle visibility through it.
            topPanel = clanContainer;
            gui.Add(clanContainer);
            notification = new NotificationScreen(16);
            notification.Visible = false;
            gui.Add(notification);

            // Centres the container on the unscaled screen size; for example, a screen of 1920 and
            // a container of 1820 gives x = 50.
            clanContainer.Position = new Point((UI.Size.X - clanContainer.Size.Width) * 0.5f, (UI.Size.Y - clanContainer.Size.Height) * 0.5f);
            clanContainer.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;

            AddConfirmationView(gui);

            // The controllers are built after all views exist because each takes views in its
            // constructor. The info controller is created before the browser and member-list
            // controllers, which receive it.
            detailsController = new ClanDetailsEditorController(this, detailsEditor, emblemEditor, dataCenterID);
            infoController = new ClanInfoController(this, info);
            browserController = new ClanBrowserController(this, browser, infoController, dataCenterID);
            memberListController = new ClanMemberListController(this, memberList, infoController);
            inviteFriendsController = new ClanInviteFriendsController(this, inviteFriends, info);

            topPanel.Visible = false; //initially false state to checknotification
        }

        public int GetPreferredDataCenterID()
        {
            // Falls back to -1, the same default the constructor uses for the data center ID, when
            // no status has been loaded.
            return membershipStatus?.PreferredDataCenterID ?? -1;
        }

        /// <summary>
        /// Builds a full-screen overlay of ten fill-docked panels nested inside one another. The
        /// innermost panel gets a half-transparent black background and holds the centred
        /// confirmation dialog.
        /// </summary>
        void AddConfirmationView(GuiManager gui)
        {
            confirmationContainer = new Panel();
            confirmationContainer.Size = new Size(UI.Size.X, UI.Size.Y);
            confirmationContainer.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right | AnchorStyle.Bottom;
            var cont = confirmationContainer;
            for (int i = 0; i < 10; i++)
            {
                var dockPanel = new Panel() { Dock = DockStyle.Fill };
                cont.Children.Add(dockPanel);
                cont = dockPanel;
            }

            confirmation = new ConfirmationView();
            confirmation.Position = new Point((UI.Size.X - confirmation.Size.Width) * 0.5f, (UI.Size.Y - confirmation.Size.Height) * 0.5f);
            cont.BackColor = Color.Black.Alpha(128);
            cont.Children.Add(confirmation);

            gui.Add(confirmationContainer);
            // The overlay stays hidden until ShowConfirmation.
            confirmationContainer.Visible = false;
        }

        /// <summary>
        /// Rebinds both buttons on every call, so only the latest caller's callbacks run. Each
        /// button hides the overlay before invoking its callback, which lets a callback open
        /// another confirmation; onNo may be null.
        /// </summary>
        public void ShowConfirmation(string title, string message, Action onYes, Action onNo = null)
        {
            confirmation.SetOnYesButtonClicked((Control sender) =>
            {
                confirmationContainer.Visible = false;
                onYes?.Invoke();
            });

            confirmation.SetOnNoButtonClicked((Control sender) =>
            {
                confirmationContainer.Visible = false;
                onNo?.Invoke();
            });

            confirmation.SetText(title, message);
            confirmationContainer.Visible = true;
        }

        /// <summary>
        /// Shows at most one clan notice, checked in priority order: an unseen server message, a
        /// clan the player has not been notified about, a weekend upkeep warning, then an upkeep
        /// lockout. It compares against last-seen values that GetMembershipStatus writes only after
        /// running its refresh callback. It must therefore run from that callback or before the
        /// next refresh, or the new status already counts as seen. Returns true when the caller
        /// should treat a notice as handled.
        /// </summary>
        public bool CheckForNotification()
        {
            if (membershipStatus == null)
                return false;

            int serverType = (int)My.MasterServer.GetServerType();

            // On a custom master server, a saved hash that is non-zero and differs from the
            // current address's hash means the last-seen values belong to another address, so no
            // notice is shown. A zero hash means none has been saved yet.
            if (serverType == (int)MyConfig.MasterServerType.Custom && ManualConfig.MyConfig.LastCustomMasterHash != 0
                && ManualConfig.MyConfig.LastCustomMasterHash != ManualConfig.MyConfig.MasterAddress.GetHashCode())
            {
                return false;
            }

            bool showedANotification = false;

            // Message IDs count as seen per server type. For example, a saved 7 and a new 9 enters
            // the switch, while 7 again or 0 falls through to the checks below.
            if (membershipStatus.MessageID > 0 && membershipStatus.MessageID > ManualConfig.MyConfig.LastClanMessageIDByServer[serverType])
            {
                switch (membershipStatus.JoinMessage)
                {
                    case ClanMessageType.ApprovedForClan:
                        {
                            My.Barracks.CloseScreens();
                            topPanel.Visible = true;
                            notification.ShowNotification("", StringLookup.GetString(new StringDto() { Id = StringID.ClanMyClanApproveMessage, Params = new List<string>() { membershipStatus.ClanName } }));
                            showedANotification = true;
                        }
                        break;
                    case ClanMessageType.RemovedFromClan:
                        {
                            My.Barracks.CloseScreens();
                            topPanel.Visible = true;
                            notification.ShowNotification("", StringLookup.GetString(new StringDto() { Id = StringID.ClanMyClanRemoveMessage, Params = new List<string>() { My.Barracks.ClanController.membershipStatus.ClanName } }));
                            showedANotification = true;
                        }
                        break;
                    case ClanMessageType.NewApplicant:
                        {
                            // Only leaders and officers see the applicant notice, but the flag is
                            // set for every rank, so the caller still treats the message as
                            // handled.
                            if (membershipStatus.Rank == ClanRank.Leader || membershipStatus.Rank == ClanRank.Officer)
                            {
                                My.Barracks.CloseScreens();
                                topPanel.Visible = true;
                                notification.ShowNotification("", StringLookup.GetString(StringID.ClanNewApplicant));
                            }
                            showedANotification = true;
                        }
                        break;
                    case ClanMessageType.Disbanded:
                        {
                            My.Barracks.CloseScreens();
                            topPanel.Visible = true;
                            notification.ShowNotification("", StringLookup.GetString(new StringDto() { Id = StringID.ClanDisbanded, Params = new List<string>() { My.Barracks.ClanController.membershipStatus.ClanName } }));
                            showedANotification = true;
                        }
                        break;
                    // Other message types show nothing and leave the result false.
                    default:
                        {
                        }
                        break;
                }
            }

            else if (membershipStatus.ClanID > 0 && membershipStatus.Rank != ClanRank.NotInClan && membershipStatus.Rank != ClanRank.Leader && membershipStatus.ClanID != ManualConfig.MyConfig.LastClanMessageForClanByServer[serverType])
            {
                // Reached when there is no new message but the clan ID differs from the one last
                // recorded for this server, for any rank other than leader or not-in-clan. For
                // example, a saved 0 and a current 12 shows the clan message.
                My.Barracks.CloseScreens();
                topPanel.Visible = true;
                notification.ShowNotification("", StringLookup.GetString(new StringDto() { Id = StringID.ClanMyClanMessage, Params = new List<string>() { My.Barracks.ClanController.membershipStatus.ClanName } }));
                showedANotification = true;
            }

                                                                                                     //notification if upkeep is not paid and game start
            else if ((DateTime.Now.DayOfWeek == DayOfWeek.Friday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday)
                && membershipStatus.Rank >= ClanRank.Member
                && My.Barracks.Characters?.Points?.Currency > 0
                && My.Barracks.ClanController.membershipStatus.ChestCurrency < My.Barracks.ClanController.membershipStatus.Upkeep)
            {
                // Runs on Fridays and Sundays by the local clock, for ranks at or above Member,
                // when the player has currency and the chest holds less than the upkeep, e.g.
                // chest 40 against upkeep 100. Yes opens the contribute dialog with this
                // controller as the chest source, and No only closes. Nothing records that the
                // warning was shown, so it appears on every check on those days.
                My.Barracks.CloseScreens();
                topPanel.Visible = true;
                My.Barracks.ClanController.ShowConfirmation("UPKEEP",
                StringLookup.GetString(StringID.ClanUpkeepMessage, My.Barracks.ClanController.membershipStatus.Upkeep, DayOfWeek.Monday.ToString(), membershipStatus.ChestCurrency),
                () => { My.Barracks.ContributeController.Open(this); },
                () => { });
                showedANotification = true;
            }

            else if (membershipStatus.UpkeepLockoutUntil != DateTime.MinValue
                && DateTime.UtcNow < membershipStatus.UpkeepLockoutUntil
                && membershipStatus.UpkeepLockoutUntil != ManualConfig.MyConfig.LastClanUpkeepLockTime)
            {
                //server returns Utc, our time is set as utc this is just to localize it for players
                DateTime localTime = TimeZoneInfo.ConvertTimeFromUtc(
                    DateTime.SpecifyKind(membershipStatus.UpkeepLockoutUntil, DateTimeKind.Utc),
                    TimeZoneInfo.Local);
                // Shown without closing other screens or setting the return flag; saving the
                // lockout time makes each lockout appear once.
                notification.ShowNotification("UPKEEP", StringLookup.GetString(StringID.ClanUpkeepLockedMessage, localTime.ToString("ddd d MMMM HH:mm")));
                ManualConfig.MyConfig.LastClanUpkeepLockTime = membershipStatus.UpkeepLockoutUntil;
                ManualConfig.SaveConfig();
            }

            return showedANotification;
        }

        /// <summary>
        /// Resets the tab so that SetupTabs in the refresh reply reloads the default tab. The panel
        /// is shown once the reply arrives, with an error notice when the status failed to load.
        /// </summary>
        public void Open()
        {
            selectedTab = "";
            RefreshMembershipStatus(() =>
            {
                if (membershipStatus == null)
                {
                    notification.ShowNotification("ERROR", StringLookup.GetString(StringID.ClanLoadError));
                }
                topPanel.Visible = true;
            });
        }

        public bool IsOpen()
        {
            return topPanel.Visible;
        }

        public int GetPlayerIDForMemberName(string name)
        {
            return memberListController.GetPlayerIDForMemberName(name);
        }

        /// <summary>
        /// Hides the content views at once and keeps only the latest callback; if a request is
        /// already pending, that reply runs this callback. While the account ID is still zero, it
        /// checks every battle frame until it is set.
        /// </summary>
        public void RefreshMembershipStatus(Action actionOnRefresh = null)
        {
            ActionOnRefresh = actionOnRefresh;
            HideAllChildViews();
            
            if (!refreshPending)
            {
                refreshPending = true;
                if (My.Account.SteamId == 0)
                {
                    BattleEvent.BattleFrameStarted(GetMembershipStatusOnceAuthenticated, true);
                }
                else
                    GetMembershipStatus();
            }
        }

        public void RefreshMemberList()
        {
            memberListController.Open();
        }

        /// <summary>
        /// Returns null unless the member list is showing.
        /// </summary>
        public ClanMemberDto GetSelectedMember()
        {
            if (!memberList.Visible)
                return null;

            return memberList.GetSelectedMember();
        }

        /// <summary>
        /// Per-frame handler that waits until the account ID is set, then unsubscribes itself and
        /// fetches the status.
        /// </summary>
        void GetMembershipStatusOnceAuthenticated(float time)
        {
            if (My.Account.SteamId == 0)
                return;
            BattleEvent.BattleFrameStarted(GetMembershipStatusOnceAuthenticated, false);
            GetMembershipStatus();
        }

        /// <summary>
        /// The reply handler's order matters. Pending is cleared first so the callback may start a
        /// new refresh, and the stored action is copied and cleared before running so a refresh
        /// started inside it keeps its own action. Last-seen values are saved only after the
        /// action, so CheckForNotification called from it still sees the old ones. A failed request
        /// sets the status to null and skips saving and tab setup.
        /// </summary>
        void GetMembershipStatus()
        {
            My.MasterServer.Get("api/Battlegrounds/Clan/GetMembershipStatus",
                r =>
                {
                    refreshPending = false;
                    var previousClan = membershipStatus?.ClanID;
                    if (r.Response.IsSuccessStatusCode)
                    {
                        membershipStatus = JsonConvert.DeserializeObject<ClanMembershipStatusDto>(r.Response.Content.ReadAsStringAsync().Result);
                       
                        if (previousClan != membershipStatus?.ClanID) // it was either from clan to no clan or or no clan to clan or clan to a different clan
                            OnClanChanged?.Invoke();
                    }                        
                    else
                        membershipStatus = null;

                    if (ActionOnRefresh != null)
                    {
                        Action tempAction = ActionOnRefresh;
                        ActionOnRefresh = null;
                        tempAction();
                    }

                    if (membershipStatus == null)
                        return;

                    int serverType = (int)My.MasterServer.GetServerType();
                    // Records this status as seen per server type, and on a custom server stamps
                    // the address hash that CheckForNotification compares against.
                    ManualConfig.MyConfig.LastClanMessageIDByServer[serverType] = membershipStatus.MessageID;
                    ManualConfig.MyConfig.LastClanMessageForClanByServer[serverType] = membershipStatus.ClanID;


                    if (serverType == (int)MyConfig.MasterServerType.Custom)
                        ManualConfig.MyConfig.LastCustomMasterHash = ManualConfig.MyConfig.MasterAddress.GetHashCode();

                    ManualConfig.SaveConfig();
                    SetupTabs();
                });
        }

        public void OpenInviteFriends()
        {
            HideAllRightViews();
            inviteFriendsController.Open();
        }

        /// <summary>
        /// Chooses tabs by rank and opens the default one. Players with no clan get a Create tab
        /// and land on the browser, leaders get My Clan and Edit Clan, and other ranks get My Clan;
        /// nothing happens while the status is null.
        /// </summary>
        public void SetupTabs()
        {
            if (membershipStatus != null)
            {
                if (membershipStatus.Rank == ClanRank.NotInClan)
                {
                    tabContainer.SetupTabs("CREATE", "", "");
                    tabContainer.SetOnTab2ButtonClicked(OnCreateTabClicked);
                    tabContainer.SetOnTab3ButtonClicked(null);
                    tabContainer.SetOnTab4ButtonClicked(null);
                    OnBrowseTabClicked(null);
                }

                else if (membershipStatus.Rank == ClanRank.Leader)
                {
                    tabContainer.SetupTabs("MY CLAN", "EDIT CLAN", "");
                    tabContainer.SetOnTab2ButtonClicked(OnMyClanTabClicked);
                    tabContainer.SetOnTab3ButtonClicked(OnEditClanTabClicked);
                    tabContainer.SetOnTab4ButtonClicked(null);
                    OnMyClanTabClicked(null);
                }

                else
                {
                    tabContainer.SetupTabs("MY CLAN", "", "");
                    tabContainer.SetOnTab2ButtonClicked(OnMyClanTabClicked);
                    tabContainer.SetOnTab3ButtonClicked(OnEditClanTabClicked);
                    tabContainer.SetOnTab4ButtonClicked(null);
                    OnMyClanTabClicked(null);
                }
            }
        }

        /// <summary>
        /// The tab highlight is updated even when the tab is already selected, but the views are
        /// rebuilt only on a change of tab.
        /// </summary>
        private void OnMyClanTabClicked(Control sender)
        {
            tabContainer.SetTabSelected(1);
            if (selectedTab == "MyClan")
                return;
            selectedTab = "MyClan";
            
            HideAllChildViews();
            memberListController.Open();
        }

        private void OnEditClanTabClicked(Control sender)
        {
            tabContainer.SetTabSelected(2);
            if (selectedTab == "EditClan")
                return;
            selectedTab = "EditClan";
            HideAllChildViews();
            // Loads this clan's details and opens the details editor with false and the loaded
            // details, while the Create tab passes true and no details. A failed request shows a
            // communication error and leaves the left side empty.
            My.MasterServer.Get("api/Battlegrounds/Clan/ClanDetails?id=" + membershipStatus.ClanID,
                task =>
                {
                    if (!task.Response.IsSuccessStatusCode)
                        notification.ShowNotification("ERROR", StringLookup.GetString(StringID.ServerCommunicationError));
                    else
                    {
                        ClanDetailsDto clanDetails = JsonConvert.DeserializeObject<ClanDetailsDto>(task.Response.Content.ReadAsStringAsync().Result);
                        detailsController.Open(false, clanDetails);
                    }
                });
        }

        /// <summary>
        /// Clearing the pending action means a status reply arriving after closing skips the
        /// caller's callback, and resetting the tab makes reopening reload.
        /// </summary>
        public void Close()
        {
            HideAllChildViews();
            topPanel.Visible = false;
            selectedTab = "";
            ActionOnRefresh = null;
        }

        private void OnBrowseTabClicked(Control sender)
        {
            tabContainer.SetTabSelected(0);
            if (selectedTab == "Browse")
                return;
            selectedTab = "Browse";
            
            HideAllChildViews();
            browserController.Open();
        }

        private void OnCreateTabClicked(Control sender)
        {
            tabContainer.SetTabSelected(1);
            if (selectedTab == "Create")
                return;
            selectedTab = "Create";
            
            HideAllChildViews();
            detailsController.Open(true);
        }

        /// <summary>
        /// Hides every content view on both sides and also closes the browser's open drop-downs.
        /// </summary>
        public void HideAllChildViews()
        {
            detailsEditor.Visible = false;
            browser.Visible = false;
            browser.CloseDropDowns();
            memberList.Visible = false;
            HideAllRightViews();
        }

        public void HideAllRightViews()
        {
            emblemEditor.Visible = false;
            info.Visible = false;
            inviteFriends.Visible = false;
        }

        #region IClanChestInterface

        /// <summary>
        /// These chest-interface members serve the contribute dialog and read the loaded status
        /// directly.
        /// </summary>
        public int GetChestCurrency()
        {
            return membershipStatus.ChestCurrency;
        }

        /// <summary>
        /// Returns zero when the barracks has no characters or points loaded.
        /// </summary>
        public int GetPlayerCurrency()
        {
            return My.Barracks.Characters?.Points?.Currency ?? 0;
        }

        /// <summary>
        /// Applies a successful contribution locally: the new chest total replaces the status value
        /// without a refetch, and the member list redraws if it is open. In the barracks game mode,
        /// the barracks also reloads its partial data.
        /// </summary>
        public void UpdateLocalValues(int chestAmount, int playerAmount)
        {
            membershipStatus.ChestCurrency = chestAmount;
            memberListController.RefreshIfOpen();
            if (My.Gamemode is BarracksGameMode)
            {
                My.Barracks.LoadPartialData();
            }
        }

        public string GetClanName()
        {
            return membershipStatus.ClanName;
        }

        public int GetUpkeep()
        {
            return membershipStatus.Upkeep;
        }

        public int GetClanID()
        {
            return membershipStatus.ClanID;
        }

        #endregion
    }
}
