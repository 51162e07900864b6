/*
 * Lets the player choose Steam friends and send them invites to the local player's clan. Open
 * collects every Steam friend ID and posts them to the master server, which replies with the
 * subset that may be invited; those IDs get persona names, are sorted by name and become the
 * view's rows. The friends list is shared state: OnInvite turns the view's selected row indices
 * back into IDs through it, so its order must match the rows shown. OnInvite hides the view while
 * its request is pending, shows it again on failure, and on success returns to the info panel and
 * asks the parent to refresh members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Utils;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using Steamworks;

namespace BelroTo.Mod.Systems.Clan
{
    public class ClanInviteFriendsController
    {
        private ClanInviteFriendsView view;
        private ClanViewController parentController;
        private ClanInfoView infoView;

        /// <summary>
        /// Pairs of (Steam ID, persona name) kept in the same order as the view's rows, so a row
        /// index is also an index into this list.
        /// </summary>
        private List<Tuple<ulong, string>> friends = new List<Tuple<ulong, string>>();

        public ClanInviteFriendsController(ClanViewController parent, ClanInviteFriendsView v, ClanInfoView info)
        {
            parentController = parent;
            view = v;
            infoView = info;
            view.SetOnCancelButtonClicked(OnCancel);
            view.SetOnInviteButtonClicked(OnInvite);
            view.SetOnSelectAllButtonClicked(view.OnSelectAll);
        }

        /// <summary>
        /// Goes back to the clan info panel; Open's callback also calls this with a null sender
        /// when loading fails, which works because sender is not read.
        /// </summary>
        private void OnCancel(Control sender)
        {
            view.Visible = false;
            infoView.Visible = true;
        }

        private void OnInvite(Control sender)
        {
            // Each selected row index picks that entry's ID; for example, rows 0 and 2 of
            // [(5,"A"),(9,"B"),(3,"C")] give [5,3].
            var selectedIds = view.GetSelectedIndices().Select(i => friends[i].Item1).ToList();
            // With nothing selected, the screen stays as it is and no request is sent.
            if (selectedIds.Count == 0)
            {
                return;
            }
            // Hidden while the request runs; the failure branch shows it again so the player can
            // retry.
            view.Visible = false;
            My.MasterServer.SerializeAndPost("api/Battlegrounds/Clan/SendInvites?clanID=" + parentController.membershipStatus.ClanID, selectedIds, task =>
            {
                if (!task.Response.IsSuccessStatusCode)
                {
                    parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.ClanInviteFailed));
                    view.Visible = true;
                    return;
                }
                infoView.Visible = true;
                // A successful HTTP reply carries a StringDto whose Id picks the SENT or ERROR
                // heading and which also supplies the message text.
                var returnedData = Newtonsoft.Json.JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);
                parentController.notification.ShowNotification(returnedData.Id == StringID.Success ? "SENT" : "ERROR", StringLookup.GetString(returnedData));
                parentController.RefreshMemberList();
            });
        }

        public void Open()
        {
            // Hides the other right-side views now and again when the reply arrives, because the
            // callback runs later.
            parentController.HideAllRightViews();

            // Emptied before the request; it is filled only inside the callback.
            friends.Clear();
            int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagAll);
            // Keyed by the 64-bit ID so IDs coming back from the server can be turned back into
            // CSteamID values for name lookup; assigning by key also drops duplicates.
            Dictionary<ulong, CSteamID> potentialSteamIDs = new Dictionary<ulong, CSteamID>();
            for (int i = 0; i < friendCount; i++)
            {
                CSteamID steamId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagAll);
                potentialSteamIDs[steamId.m_SteamID] = steamId;
            }
            My.MasterServer.SerializeAndPost("api/Battlegrounds/Clan/GetInviteableFriends?clanID=" + parentController.membershipStatus.ClanID, potentialSteamIDs.Keys.ToList(),
                task =>
                {
                    parentController.HideAllRightViews();

                    if (!task.Response.IsSuccessStatusCode)
                    {
                        parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.ClanFriendsLoadFailed));
                        OnCancel(null);
                        return;
                    }

                    var availableFriends = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ulong>>(task.Response.Content.ReadAsStringAsync().Result);
                    // A null result, such as a JSON body of null, backs out without a message.
                    if (availableFriends == null)
                    {
                        OnCancel(null);
                        return;
                    }
                    // The no-inviteable-friends notice appears only when at least one friend was
                    // sent; with no friends at all, the view opens with an empty list.
                    if (availableFriends.Count == 0 && potentialSteamIDs.Count > 0)
                    {
                        parentController.notification.ShowNotification("INFO", StringLookup.GetString(StringID.ClanNoInviteableFriends));
                        OnCancel(null);
                        return;
                    }
                    view.Visible = true;
                    foreach (ulong id in availableFriends)
                    {
                        // Assumes every returned ID was among those sent; an ID not in the
                        // dictionary would throw here.
                        string name = SteamFriends.GetFriendPersonaName(potentialSteamIDs[id]);
                        friends.Add(new Tuple<ulong, string>(id, name));
                    }
                    // Sorted by name before being given to the view, so row indices and list
                    // positions agree.
                    friends.Sort((x, y) => x.Item2.CompareTo(y.Item2));
                    view.SetListItems(friends.Select(f => f.Item2));
                });

        }
    }
}
