/*
 * Extends the player list into a two-team view in which team admins approve or decline sign-ups
 * and edit the sign-up and team messages. Each reply is split into team 1 and team 2 lists ordered
 * by approval status. The querying player's ADMIN status on each team decides who gets approve
 * buttons, which headers and messages are editable, and whether a required-approval count is
 * shown. Accepting, declining and saving a message each post to the master server, and on success
 * the code updates the row or cached message in place instead of refetching. Closing with OK runs
 * the approve/decline callback when an admin clicked accept or decline since the last open.
 */
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Utils;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using System;
using System.Linq;
using static BelroTo.Mod.AbstractPlayerListView;
using static BelroTo.Mod.Systems.BattleScheduler.BattleSchedulerController;

namespace BelroTo.Mod.Systems.BattleScheduler
{
    public class BattleSchedulerTeamListController : AbstractPlayerListController
    {
        /// <summary>
        /// Counts accept and decline clicks since the last OpenForEvent, whether or not the post
        /// succeeded.
        /// </summary>
        private int numActions;
        private Action<long> _onApproveOrDecline;
        public ShowConfirmationDelegate ShowConfirmation;

        public BattleSchedulerTeamListController(GuiManager gui, PlayersUpdateDelegate onUpdate, NotificationDelegate onNotification, Action<long> onApproveOrDecline, ShowConfirmationDelegate onConfirm = null) : base(gui, onUpdate, onNotification)
        {
            _onApproveOrDecline = onApproveOrDecline;
            ShowConfirmation = onConfirm;
        }
        protected override void OnOKButtonPressed(Control sender)
        {
            if ((view as BattleSchedulerTeamListView).HasUnsavedMessageChanges() && ShowConfirmation != null)
            {
                // Choosing YES drops this event's cached players, so the next open fetches fresh
                // messages, and then closes. Choosing NO leaves the panel open with the edits
                // intact.
                ShowConfirmation.Invoke("CONFIRM", StringLookup.GetString(StringID.BATTLE_SCHEDULER_DISCATED_CHANGED_MESSAGE), () =>
                {
                    RemoveEventFromCache(eventOpenedFor.Id);
                    OKPressedConfirmed(sender);
                }, () =>
                {
                    // no-op
                }, "YES", "NO");
            }
            else
            {
                OKPressedConfirmed(sender);
            }
        }
        protected void OKPressedConfirmed(Control sender)
        {
            // Hides the panel first. The callback below then runs only for an admin of either team
            // who clicked at least one accept or decline.
            base.OnOKButtonPressed(sender);
            if (eventOpenedFor.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.ADMIN ||
                eventOpenedFor.QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.ADMIN)
            {
                // If we've done any actions relating to players, potentially
                // refresh the queue if their status has changed
                if (numActions > 0)
                {
                    _onApproveOrDecline?.Invoke(eventOpenedFor.Id);
                }
            }
        }

        public override void OpenForEvent(BattleSchedulerEventDto ev)
        {
            // Reset before the base open, which on a cache hit draws the list at once: edits left
            // unsaved by an earlier close would otherwise keep their text over the cached messages.
            numActions = 0;
            (view as BattleSchedulerTeamListView).ClearMessages();

            base.OpenForEvent(ev);
        }

        protected override void UpdatePlayersList(BattleSchedulerEventPlayersDto players)
        {
            base.UpdatePlayersList(players);

            // OrderBy sorts by the enum's underlying value and is stable, so players with equal
            // status keep the server's order.
            var attackPlayers = players.Players.Where(p => p.Team == 1).OrderBy(p => p.ApprovalStatus).ToList();
            // Each team gets its required-approval count only when that team requires approval and
            // the querying player is not its admin. Otherwise 0 is passed.
            var defendPlayers = players.Players.Where(p => p.Team == 2).OrderBy(p => p.ApprovalStatus).ToList();

            (view as BattleSchedulerTeamListView).SetPlayers(attackPlayers, true, eventOpenedFor.AttackRequiresApproval && eventOpenedFor.QueryingPlayerTeam1Status != ScheduledEventPlayerTeamStatus.ADMIN ? players.AttackPlayerCount : 0);
            (view as BattleSchedulerTeamListView).SetPlayers(defendPlayers, false, eventOpenedFor.DefendRequiresApproval && eventOpenedFor.QueryingPlayerTeam2Status != ScheduledEventPlayerTeamStatus.ADMIN ? players.DefendPlayerCount : 0);
            (view as BattleSchedulerTeamListView).SetMessages(players.Messages, eventOpenedFor.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.ADMIN, eventOpenedFor.QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.ADMIN);
            (view as BattleSchedulerTeamListView).SetHeaders(eventOpenedFor.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.ADMIN, eventOpenedFor.QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.ADMIN);
        }

        protected override AbstractPlayerListView CreateView()
        {
            // These lambdas read eventOpenedFor when they are called, so they follow whichever
            // event is currently open.
            var view = new BattleSchedulerTeamListView()
            {
                PlayerCanApprove = (player) =>
                {
                    // An admin of team 1 only can approve team 1 players but not team 2 players.
                    return ((eventOpenedFor.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.ADMIN) && (player.Team == 1)) ||
                        ((eventOpenedFor.QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.ADMIN) && (player.Team == 2));
                },
                IsApprover = () =>
                {
                    return (eventOpenedFor.QueryingPlayerTeam1Status == ScheduledEventPlayerTeamStatus.ADMIN) ||
                        (eventOpenedFor.QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.ADMIN);
                },

                OnAcceptButtonClickedForPlayer = OnAcceptPlayer,
                OnDeclineButtonClickedForPlayer = OnDeclinePlayer
            };
            view.SetOnSignUpMessageSaveButtonClicked(OnSignUpMessageSave, true);
            view.SetOnTeamMessageSaveButtonClicked(OnTeamMessageSave, true);
            return view;
        }

        private void OnSignUpMessageSave(Control sender)
        {
            // Ignores the save while a player fetch is in flight, and the button stays enabled.
            if(getPlayersPending)
            {
                return;
            }
            (view as BattleSchedulerTeamListView).EnableSignUpMessageSaveButton(false);
            int team = (view as BattleSchedulerTeamListView).TeamForSignUpMessageSave;
            string message = (view as BattleSchedulerTeamListView).GetAttackerMessageText();

            My.MasterServer.SerializeAndPost("api/Battlegrounds/BattleScheduler/UpdateSignUpMessage?eventID=" +
                currentEventID + "&team=" + team, message, (task) =>
                {
                    if (!task.Response.IsSuccessStatusCode)
                    {
                        OnNotification.Invoke("ERROR", StringLookup.GetString(StringID.BATTLE_SCHEDULER_NOTIF_ERROR_UPDATE_SIGNUP_MESSAGE), null);
                        (view as BattleSchedulerTeamListView).EnableSignUpMessageSaveButton(true);
                    }
                    else
                    {
                        // On success the cached message is changed in place, so a later open
                        // served from the cache shows the saved text. If the entry or a message of
                        // that type is missing, nothing changes.
                        var messages = FindEventPlayers(eventOpenedFor.Id)?.Messages;
                        // Team 1 maps to AttackSignUp, and any other team value maps to
                        // DefendSignUp.
                        messages?.FirstOrDefault(m => m.Type == (team == 1 ? BattleSchedulerEventMessageDto.MessageType.AttackSignUp : BattleSchedulerEventMessageDto.MessageType.DefendSignUp))?.SetMessage(message);
                    }
                });
        }

        private void OnTeamMessageSave(Control sender)
        {
            if (getPlayersPending)
            {
                return;
            }
            (view as BattleSchedulerTeamListView).EnableTeamMessageSaveButton(false);
            int team = (view as BattleSchedulerTeamListView).TeamForTeamMessageSave;
            string message = (view as BattleSchedulerTeamListView).GetDefenderMessageText();

            My.MasterServer.SerializeAndPost("api/Battlegrounds/BattleScheduler/UpdateTeamMessage?eventID=" +
                currentEventID + "&team=" + team, message, (task) =>
                {
                    if (!task.Response.IsSuccessStatusCode)
                    {
                        OnNotification.Invoke("ERROR", StringLookup.GetString(StringID.BATTLE_SCHEDULER_NOTIF_ERROR_UPDATE_TEAM_MESSAGE), null);
                        (view as BattleSchedulerTeamListView).EnableTeamMessageSaveButton(true);
                    }
                    else
                    {
                        var messages = FindEventPlayers(eventOpenedFor.Id)?.Messages;
                        // Team 1 maps to AttackTeam, and any other team value maps to DefendTeam,
                        // updating the cached copy only.
                        messages?.FirstOrDefault(m => m.Type == (team == 1 ? BattleSchedulerEventMessageDto.MessageType.AttackTeam : BattleSchedulerEventMessageDto.MessageType.DefendTeam))?.SetMessage(message);
                    }
                });
        }

        public void OnAcceptPlayer(Control sender, BattleSchedulerPlayerDto player)
        {
            // Counted before posting, so a failed or refused accept still makes OK run the
            // approve/decline callback.
            numActions++;
            My.MasterServer.SerializeAndPost("api/Battlegrounds/BattleScheduler/AcceptPlayer?eventID=" +
                currentEventID + "&playerID=" + player.PlayerId, null, (task) =>
                    {
                        if (!task.Response.IsSuccessStatusCode)
                        {
                            OnNotification.Invoke("ERROR", StringLookup.GetString(StringID.BATTLE_SCHEDULER_NOTIF_ERROR_ACCEPT_PLAYER_FAILED), null);
                        }
                        else
                        {
                            // A successful HTTP reply still carries a StringDto. An Id of NONE
                            // means the change was applied, and any other Id is shown as an error
                            // text. The body is read by blocking on Result.
                            var response = Newtonsoft.Json.JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);

                            if (response.Id == StringID.NONE)
                            {
                                // Marks this DTO approved and redraws its row, which is the
                                // clicked button's parent item.
                                player.ApprovalStatus = ScheduledEventPlayerStatus.APPROVED;
                                (sender.Parent as BattleSchedulerPlayerItemView).Setup(player);
                            }
                            else
                            {
                                OnNotification.Invoke("ERROR", StringLookup.GetString(response), null);
                            }
                        }
                    });
        }

        public void OnDeclinePlayer(Control sender, BattleSchedulerPlayerDto player)
        {
            // Counted before posting, just like accepts.
            numActions++;
            My.MasterServer.SerializeAndPost("api/Battlegrounds/BattleScheduler/DeclinePlayer?eventID=" +
                currentEventID + "&playerID=" + player.PlayerId, null, (task) =>
                    {
                        if (!task.Response.IsSuccessStatusCode)
                        {
                            OnNotification.Invoke("ERROR", StringLookup.GetString(StringID.BATTLE_SCHEDULER_NOTIF_ERROR_DECLINE_PLAYER_FAILED), null);
                        }
                        else
                        {
                            var response = Newtonsoft.Json.JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);

                            if (response.Id == StringID.NONE)
                            {
                                // Marks this DTO declined and redraws the clicked button's parent
                                // row. Other failures go through the notification delegate.
                                player.ApprovalStatus = ScheduledEventPlayerStatus.DECLINED;
                                (sender.Parent as BattleSchedulerPlayerItemView).Setup(player);
                            }
                            else
                            {
                                OnNotification.Invoke("ERROR", StringLookup.GetString(response), null);
                            }
                        }
                    });
        }
    }
}
