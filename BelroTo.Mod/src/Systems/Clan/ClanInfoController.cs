/*
 * Fetches one clan's details from the master server and sets up a two-button info view based on
 * the local player's membership state, which lives on the parent controller. Open stores the clan
 * id and sends the request. The response handler deserializes the details and calls
 * UpdateClanDetails, which picks the button labels and click handlers. Each button handler posts a
 * request keyed by currentClan. On success it patches parentController.membershipStatus and
 * clanDetails.StatusMessage locally, then reruns UpdateClanDetails so the buttons match the new
 * state without another fetch.
 */
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Gui;
using System.Text;

namespace BelroTo.Mod.Systems.Clan
{
    public class ClanInfoController
    {
        protected ClanInfoView view;
        ClanCreationInfoDto clanCreationInfo;
        ClanViewController parentController;
        /// <summary>
        /// Clan id passed to Open; every action URL is built from it, so Open must run before any
        /// button handler fires.
        /// </summary>
        protected int currentClan;
        /// <summary>
        /// Last details received for currentClan. Handlers overwrite its StatusMessage locally so
        /// UpdateClanDetails takes the right branch without a new request.
        /// </summary>
        protected ClanDetailsWithStatusMessageDto clanDetails;

        /// <summary>
        /// The parent supplies the shared membership status, notifications, confirmation dialogs
        /// and the member selection.
        /// </summary>
        public ClanInfoController(ClanViewController parent, ClanInfoView v)
        {
            parentController = parent;
            view = v;
        }

        public void Open(int clanID)
        {
            // Stored before the request so the response handler and later actions refer to this
            // clan.
            currentClan = clanID;

            // Right-side views are hidden here; this view becomes visible again only when
            // UpdateClanDetails gets non-null details.
            parentController.HideAllRightViews();
            My.MasterServer.Get($"api/Battlegrounds/Clan/ClanDetails?id={clanID}", ClanDetails_HandleResponse);
        }

        void ClanDetails_HandleResponse(ResponseToHttpTask task)
        {
            // On HTTP failure clanDetails keeps its previous value and the view stays hidden.
            if (!task.Response.IsSuccessStatusCode)
            {
                parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.MsgErrorCouldntGetData));
                return;
            }

            parentController.HideAllRightViews();

            // Result blocks until the body is read. If deserialization yields null,
            // UpdateClanDetails leaves the view hidden.
            clanDetails = JsonConvert.DeserializeObject<ClanDetailsWithStatusMessageDto>(task.Response.Content.ReadAsStringAsync().Result);
            UpdateClanDetails();
        }

        void UpdateClanDetails()
        {
            // Both buttons are reset first, so no label or handler from an earlier clan or state
            // survives. This matters for branches that set nothing, such as blocked/rejected or a
            // member viewing another clan.
            view.SetAction1Text(null);
            view.SetOnActionButton1Clicked(null);
            view.SetAction1Enabled(true);
            view.SetAction2Text(null);
            view.SetOnActionButton2Clicked(null);
            view.SetUpkeepVisible(false);
            if (clanDetails != null)
            {
                if (parentController.membershipStatus.Rank != ClanRank.None) //я в клане
                {
                    // A member viewing a clan other than their own gets no buttons and no upkeep
                    // display.
                    if (parentController.membershipStatus.ClanID == currentClan)
                    {
                        // Upkeep is shown only when the viewed clan is the player's own, whatever
                        // their rank.
                        view.SetUpkeepVisible(true);
                        if (parentController.membershipStatus.Rank == ClanRank.Leader)
                        {
                            view.SetAction2Text("TRANSFER LEADERSHIP");
                            view.SetOnActionButton2Clicked(OnTransferLeadershipClicked);
                            view.SetAction1Text("INVITE FRIENDS");
                            view.SetOnActionButton1Clicked(OnInviteFriendsClicked);
                            // For the leader the status message is set to StringID.Zero before
                            // SetDetails receives it.
                            clanDetails.StatusMessage = StringID.Zero;
                        }
                        else
                        {
                            view.SetAction1Text("LEAVE CLAN");
                            view.SetOnActionButton1Clicked(OnLeaveClanClicked);
                        }
                    }
                }
                else //я не в клане
                {
                    //приглашение в этот клан
                    if (clanDetails.StatusMessage == StringID.ClanInviteReceived)
                    {
                        // The invite check comes first, so an invite takes precedence over the
                        // player's own pending request and over the clan's privacy.
                        view.SetAction1Text("ACCEPT INVITE");
                        view.SetOnActionButton1Clicked(OnAcceptInviteClicked);
                    }
                    else if (clanDetails.StatusMessage == StringID.ClanStatusBlocked 
                            || clanDetails.StatusMessage == StringID.ClanStatusRejected) 
                    {
                        //этот клан заблокировал меня из-за слишком большого кол-ва заявок
                        //этот клан отклонил заявку
                    }
                    else if (clanDetails.StatusMessage == StringID.ClanStatusPending)
                    {
                        //этот клан отправил заявку на вступление
                        view.SetAction1Text("CANCEL REQUEST");
                        // A pending status from the server is checked before the local
                        // JoinMessage, so a pending clan always shows CANCEL REQUEST.
                        view.SetOnActionButton1Clicked(OnCancelRequestClicked);
                    }
                    else if (parentController.membershipStatus.JoinMessage == ClanMessageType.Request) //я отправил заявку
                    {
                        // A request pending to a different clan replaces the status with
                        // ClanStatusYesClanRequested. Action1 stays empty, so no join button is
                        // offered here.
                        if (parentController.membershipStatus.ClanID != clanDetails.Id)
                        {
                            clanDetails.StatusMessage = StringID.ClanStatusYesClanRequested;
                        }
                        else
                        {
                            // The local state says this clan was requested but the server status
                            // did not report pending. Membership is refetched and notifications
                            // are rechecked, while the current details are still shown below.
                            parentController.RefreshMembershipStatus(() => parentController.CheckForNotification());
                        }
                    }
                    else if (clanDetails.Privacy == ClanPrivacy.Open)
                    {
                        // Open clans get an active JOIN button that sends a join request.
                        view.SetAction1Text("JOIN");
                        view.SetOnActionButton1Clicked(OnJoinClicked);
                    }
                    else
                    {
                        // Non-open clans show JOIN disabled with no handler. The
                        // SetAction1Enabled(true) at the top re-enables it on the next update.
                        view.SetAction1Text("JOIN");
                        view.SetOnActionButton1Clicked(null);
                        view.SetAction1Enabled(false);
                    }
                }

                // Details and visibility are applied only after the buttons are configured, and
                // only for non-null details.
                view.SetDetails(clanDetails);
                view.Visible = true;
            }
        }

        private void OnTransferLeadershipClicked(Control sender)
        {
            // The target is whichever member the parent's list has selected. Null, the current
            // leader, or rank None is rejected before any request.
            var member = parentController.GetSelectedMember();
            if(member == null || member.Rank == ClanRank.Leader || member.Rank == ClanRank.None)
            {
                parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.ClanTransferLeadershipInvalid));
                return;
            }

            // The confirm closure captures the selected member; the cancel action does nothing.
            parentController.ShowConfirmation("TRANSFER LEADERSHIP", StringLookup.GetString(StringID.ClanTransferLeadershipConfirm, member.PlayerName), () => OnTransferLeadershipConfirmed(member), () => { return; });
        }

        void OnTransferLeadershipConfirmed(ClanMemberDto member)
        {
            // The body is an empty object; clan and player ids travel in the query string.
            My.MasterServer.SerializeAndPost($"api/Battlegrounds/Clan/TransferLeadership?clanID={currentClan}&playerID={member.PlayerId}", new { }, task =>
            {
                if (!task.Response.IsSuccessStatusCode)
                {
                    view.SetAction1Text("ACCEPT INVITE");
                    parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.ClanTransferLeadershipFailed));
                    return;
                }

                // An HTTP success can still carry a refusal. Only MsgOK changes local state; any
                // other id is looked up and shown as an error.
                var res = JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);

                if (res.Id == StringID.MsgOK)
                {
                    // Local state is patched to match the transfer: the member becomes Leader and
                    // the local player becomes Officer. The final UpdateClanDetails therefore
                    // takes the non-leader branch and shows LEAVE CLAN.
                    member.Rank = ClanRank.Leader;
                    parentController.membershipStatus.Rank = ClanRank.Officer;
                    clanDetails.StatusMessage = StringID.Zero;
                    parentController.SetupTabs();

                    // The member list is refreshed after SetupTabs so the ranks shown reflect the
                    // new leader.
                    parentController.RefreshMemberList();

                    UpdateClanDetails();
                }
                else
                {
                    parentController.notification.ShowNotification("ERROR", StringLookup.GetString(res));
                }
            });
        }

        private void OnInviteFriendsClicked(Control sender)
        {
            parentController.OpenInviteFriends();
        }

        private void OnAcceptInviteClicked(Control sender)
        {
            // The label is cleared while the request is in flight; the failure path restores it.
            view.SetAction1Text(null);
            My.MasterServer.SerializeAndPost($"api/Battlegrounds/Clan/AcceptInvite?clanID={currentClan}", new { }, task =>
            {
                if (!task.Response.IsSuccessStatusCode)
                {
                    view.SetAction1Text("ACCEPT INVITE");
                    parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.ClanAcceptInviteFailed));
                    return;
                }

                var res = JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);

                if (res.Id == StringID.MsgOK)
                {
                    // Accepting an invite records the player locally as Officer of this clan with
                    // no pending join message.
                    parentController.membershipStatus.Rank = ClanRank.Officer;
                    parentController.membershipStatus.JoinMessage = ClanMessageType.None;
                    parentController.membershipStatus.ClanID = currentClan;
                    // The stronghold count is copied so a later leave knows whether to ask for
                    // confirmation; it falls back to 0 when details are null.
                    parentController.membershipStatus.ClanNumStrongsholdsCreated = clanDetails?.NumStrongholdsCreated ?? 0;

                    // With rank set and ClanID equal to currentClan, UpdateClanDetails now takes
                    // the own-clan member branch and shows LEAVE CLAN.
                    clanDetails.StatusMessage = StringID.Zero;

                    parentController.SetupTabs();
                    UpdateClanDetails();

                    // Barracks data is reloaded only when the current game mode is the barracks
                    // mode.
                    if (My.Gamemode is Mod.GameModes.Barracks.BarracksGameMode)
                    {
                        My.Barracks.LoadPartialData();
                    }
                }
                else
                {
                    parentController.notification.ShowNotification("ERROR", StringLookup.GetString(res));
                }
            });
        }

        private void OnLeaveClanClicked(Control sender)
        {
            // Confirmation is asked only when the clan has created at least one stronghold. With a
            // count of 0 the player leaves immediately.
            if (parentController.membershipStatus.ClanNumStrongsholdsCreated > 0)
            {
                // The text "7 days" is passed as the format argument of the confirmation string.
                parentController.ShowConfirmation("LEAVE?", StringLookup.GetString(StringID.ClanLeaveConfirmation, "7 days"), () => { LeaveClan(); }, () => { return; });
            }
            else
            {
                LeaveClan();
            }
        }

        void LeaveClan()
        {
            view.SetAction1Text(null);
            My.MasterServer.SerializeAndPost($"api/Battlegrounds/Clan/LeaveClan?clanID={currentClan}", new { }, task =>
            {
                if (!task.Response.IsSuccessStatusCode)
                {
                    view.SetAction1Text("LEAVE CLAN");
                    parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.MsgErrorCouldntJoin));
                    return;
                }

                var res = JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);

                if (res.Id == StringID.MsgOK)
                {
                    parentController.membershipStatus.Rank = ClanRank.None;
                    parentController.membershipStatus.JoinMessage = ClanMessageType.None;
                    // -1 marks no clan. Together with rank None it sends UpdateClanDetails into
                    // the non-member branch.
                    parentController.membershipStatus.ClanID = -1;

                    clanDetails.StatusMessage = StringID.Zero;

                    parentController.SetupTabs();
                    UpdateClanDetails();

                    // Listeners are notified after the view is updated; the null-conditional call
                    // tolerates having no subscribers.
                    parentController.OnClanChanged?.Invoke();
                }
                else
                {
                    parentController.notification.ShowNotification("ERROR", StringLookup.GetString(res));
                }
            });
        }

        private void OnCancelRequestClicked(Control sender)
        {
            view.SetAction1Text(null);
            My.MasterServer.SerializeAndPost($"api/Battlegrounds/Clan/CancelJoin?clanID={currentClan}", new { }, task =>
            {
                if (!task.Response.IsSuccessStatusCode)
                {
                    view.SetAction1Text("CANCEL REQUEST");
                    parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.ClanAcceptInviteFailed));
                    return;
                }

                var res = JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);

                // This endpoint signals success with ClanRequestCancelled rather than MsgOK.
                if (res.Id == StringID.ClanRequestCancelled)
                {
                    parentController.membershipStatus.Rank = ClanRank.None;
                    parentController.membershipStatus.JoinMessage = ClanMessageType.None;
                    parentController.membershipStatus.ClanID = -1;

                    // With JoinMessage None and StatusMessage cleared, UpdateClanDetails falls
                    // through to the privacy check. For an open clan that shows JOIN again.
                    clanDetails.StatusMessage = StringID.Zero;

                    UpdateClanDetails();
                }
                else
                {
                    parentController.notification.ShowNotification(res.Id == StringID.ClanRequestCancelled ? "SENT" : "ERROR", StringLookup.GetString(res));
                }
            });
        }

        private void OnJoinClicked(Control sender)
        {
            view.SetAction1Text(null);
            My.MasterServer.SerializeAndPost($"api/Battlegrounds/Clan/RequestToJoin?clanID={currentClan}", new { }, task =>
            {
                if (!task.Response.IsSuccessStatusCode)
                {
                    view.SetAction1Text("JOIN");
                    parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.MsgErrorCouldntSendRequest));
                    return;
                }

                var res = JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);

                // A notification is shown in both cases: SENT when the id is MsgSuccess, ERROR
                // with the looked-up text otherwise.
                parentController.notification.ShowNotification(res.Id == StringID.MsgSuccess ? "SENT" : "ERROR", StringLookup.GetString(res));

                if (res.Id == StringID.MsgSuccess)
                {
                    // Local state becomes a pending request to this clan. Setting StatusMessage to
                    // Pending makes UpdateClanDetails show CANCEL REQUEST, because that check
                    // precedes the JoinMessage branch.
                    parentController.membershipStatus.Rank = ClanRank.None;
                    parentController.membershipStatus.JoinMessage = ClanMessageType.Request;
                    parentController.membershipStatus.ClanID = currentClan;

                    clanDetails.StatusMessage = StringID.ClanStatusPending;
                    UpdateClanDetails();
                }

            });
        }
    }
}
