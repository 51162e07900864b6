/*
 * Shows the clan's member list and carries out the leader's actions on members. Open fetches the
 * members from the master server, including pending entries only when the local player is the
 * leader, then shows the list view, opens the clan info panel and keeps the list for name lookups.
 * An action click is turned into a server action name from the member's join message and rank, and
 * ExecuteAction posts it and then reloads through Open. RefreshIfOpen reloads only while the view
 * is visible.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Systems.Clan
{
    public class ClanMemberListController
    {
        private ClanMemberListView view;
        private ClanViewController parentController;

        /// <summary>
        /// The one member last selected in the list; only OnSelectionChanged sets it.
        /// </summary>
        private ClanMemberDto currentMember;
        /// <summary>
        /// Null until the first successful Open, so name lookups return -1 until then.
        /// </summary>
        private List<ClanMemberDto> members;
        private ClanInfoController infoController;

        public ClanMemberListController(ClanViewController parent, ClanMemberListView v, ClanInfoController info)
        {
            parentController = parent;
            view = v;
            infoController = info;
            view.SetSelectionChanged(OnSelectionChanged);
        }

        public void OnSelectionChanged(Control sender)
        {
            // Updated only when exactly one item is selected, it is a ClanMemberDto and it differs
            // from the current one; clearing the selection or selecting several keeps the previous
            // member.
            if (sender is ListBox && ((ListBox<object>)sender).SelectedItems.Count == 1 && ((ListBox<object>)sender).SelectedItems[0] is ClanMemberDto && (ClanMemberDto)((ListBox<object>)sender).SelectedItems[0] != currentMember)
            {
                currentMember = (ClanMemberDto)((ListBox<object>)sender).SelectedItems[0];
            }
        }

        /// <summary>
        /// Matches PlayerName ignoring case under the invariant culture, so "PLAYER1" finds
        /// "player1"; the first match wins, and -1 means no list loaded yet or no match.
        /// </summary>
        public int GetPlayerIDForMemberName(string name)
        {
            if (members == null)
            {
                return -1;
            }
            Sdk.Internals.Game.Message("GetPlayerIDForMemberName " + name);
            var member = members.FirstOrDefault(m => m.PlayerName.Equals(name, System.StringComparison.InvariantCultureIgnoreCase));
            return member?.PlayerId ?? -1;
        }

        public void Open()
        {
            // Only a leader asks for pending entries; every other rank sends includePending=false.
            My.MasterServer.Get("api/Battlegrounds/Clan/GetClanMembers?includePending=" + (parentController.membershipStatus.Rank == ClanRank.Leader ? "true" : "false"), task =>
            {
                if (!task.Response.IsSuccessStatusCode)
                {
                    parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.ClanMembersLoadFailed));
                    return;
                }

                // Views change only after a successful reply; on failure the current screen stays
                // as it was.
                parentController.HideAllChildViews();
                view.Visible = true;
                infoController.Open(parentController.membershipStatus.ClanID);

                view.OnActionButtonClickedForMember = OnActionClickedForMember;
                view.LocalPlayerRank = parentController.membershipStatus.Rank;
                // Replaces the stored list so later name lookups see the latest members.
                members = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ClanMemberDto>>(task.Response.Content.ReadAsStringAsync().Result);
                view.SetListItems(members);
            });
        }

        public void RefreshIfOpen()
        {
            if (view.Visible)
            {
                Open();
            }
        }

        /// <summary>
        /// Checks run in order: a pending outgoing invite is cancelled whatever the button; an
        /// incoming request is rejected for action 1 and accepted for any other number; a plain
        /// member or officer is removed after confirmation; any other case does nothing.
        /// </summary>
        private void OnActionClickedForMember(ClanMemberDto data, int actionNumber)
        {
            if (data.JoinMessage == ClanMessageType.RequestToMember)
            {
                ExecuteAction(data, "CancelInvite");
            }
            else if (data.JoinMessage == ClanMessageType.MemberToLeader)
            {
                ExecuteAction(data, actionNumber == 1 ? "RejectRequest" : "AcceptRequest");
            }
            else if (data.Rank == ClanRank.Member || data.Rank == ClanRank.Officer)
            {
                parentController.ShowConfirmation("CONFIRM", StringLookup.GetString(StringID.ClanConfirmRemoveMember, 7, data.PlayerName), () =>
                {
                    ExecuteAction(data, "Remove");
                });
            }
        }

        private void ExecuteAction(ClanMemberDto data, string action)
        {
            // A null action sends no request.
            if (action == null)
            {
                return;
            }

            // All parameters travel in the query string; the body is an empty object.
            My.MasterServer.SerializeAndPost("api/Battlegrounds/Clan/LeaderActionForPlayer?clanID=" + parentController.membershipStatus.ClanID + "&playerID=" + data.PlayerId + "&action=" + action, new object(), task =>
            {
                if (!task.Response.IsSuccessStatusCode)
                {
                    parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.ClanActionFailed));
                    return;
                }

                var returnedData = Newtonsoft.Json.JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);
                // An HTTP success can still carry a non-success Id; its text is shown, and the
                // list reloads in either case.
                if (returnedData.Id != StringID.Success)
                {
                    parentController.notification.ShowNotification("ERROR", StringLookup.GetString(returnedData));
                }
                // Empties the list before Open reloads it, so old rows are not shown while the new
                // request runs.
                view.SetListItems(new List<ClanMemberDto>());
                Open();
            });
        }
    }
}
