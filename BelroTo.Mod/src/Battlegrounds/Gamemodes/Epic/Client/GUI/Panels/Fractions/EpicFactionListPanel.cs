/*
 * Shows each faction the master server returns as a numbered row with a Join, Cancel or Leave
 * button, and lets the player send or withdraw membership requests. InitialFill fetches the list,
 * and RefreshFactionsLayout rebuilds the rows and records each row's button in _subscribeButtons
 * by faction id. The Join, Cancel and Leave handlers post to the server and then rewrite those
 * stored buttons in place instead of fetching the list again, so the map must match the rows on
 * screen. The Create button opens the creation control only for a player who has no faction.
 */
using System.Collections.Generic;
using BelroTo.Common;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Internals;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Fractions
{
    class EpicFactionListPanel : EpicFactionPanel
    {
        public const string Name = "FactionList";

        /// <summary>
        /// Holds only the faction rows. CreateElement places it between two separators, so a
        /// refresh replaces just this region.
        /// </summary>
        private readonly GuiVBoxLayout _factionsLayout = new GuiVBoxLayout();


        /// <summary>
        /// Button of each displayed row, keyed by faction id. It is cleared and refilled with the
        /// rows on every refresh and read by the click handlers.
        /// </summary>
        private readonly Dictionary<long, GuiButton> _subscribeButtons = new Dictionary<long, GuiButton>();

        public EpicFactionListPanel()
        {
            CreateElement();
        }

        protected override string PanelName => Name;

        /// <summary>
        /// The current faction passed on comes from FactionInfo, or 0 when that is unset, and the
        /// refresh treats 0 as having no faction.
        /// </summary>
        public void InitialFill()
        {
            Sdk.Internals.Game.Message("InitialFill " + EpicClientController.Self.MyPlayer.Faction?.Id);
            int playerId = EpicClientController.Self.MyPlayer.Id;

            My.MasterServer.Get($"Api/Faction/GetFactionsWithSubscriptions?id={playerId}", typeof(List<FactionSubscriptionDto>),
                task =>
                {
                    RefreshFactionsLayout((List<FactionSubscriptionDto>)task.Data, FactionInfo?.Id ?? 0);
                });
        }


        /// <summary>
        /// Both the layout and the button map are cleared first, so the handlers cannot reach
        /// buttons left over from an earlier fill.
        /// </summary>
        private void RefreshFactionsLayout(List<FactionSubscriptionDto> factions, long playerFaction)
        {
            _factionsLayout.Clear();
            _subscribeButtons.Clear();
            
            int count = 1;
            foreach (FactionSubscriptionDto faction in factions)
            {
                GuiHBoxLayout factionLayout = new GuiHBoxLayout();

                factionLayout.AddChild(
                    new GuiLabel
                    {
                        Text = count.ToString(),
                        Size = new GuiSize(5f, 5f),
                        TextSize = 1.5f,
                    });

                count++;

                factionLayout.AddChild(
                    new GuiLabel
                    {
                        Text = faction.Name,
                        Size = new GuiSize(5f, 5f),
                        TextSize = 1.5f,
                    });

                GuiButton button;

                // A subscribed row is either the player's own faction, which gets Leave, or a
                // pending request, which gets Cancel. An unsubscribed row gets Join.
                if (faction.PlayerSubscribed)
                {
                    if (faction.Id == playerFaction)
                    {
                        button = GuiDefaultStyle.CreateButton("Leave",
                            () => LeaveFaction(faction.Id), 12, 5);
                    }
                    else
                    {
                        button = GuiDefaultStyle.CreateButton("Cancel",
                            () => CancelJoinFactionRequest(faction.Id), 12, 5);
                    }

                    factionLayout.AddChild(button);
                }
                else
                {
                    button = GuiDefaultStyle.CreateButton("Join",
                        () => JoinFaction(faction.Id), 12, 5);
                    factionLayout.AddChild(button);
                }
                Sdk.Internals.Game.Message("playerFaction " + playerFaction);
                Sdk.Internals.Game.Message("factionId " + faction.Id);
                // With no faction (0) every button is shown; otherwise only the own faction's row
                // keeps its button. For example, with playerFaction 7 and rows for factions 3 and
                // 7, only row 7's button is visible.
                button.Visible = playerFaction == 0 || faction.Id == playerFaction;

                _factionsLayout.AddChild(factionLayout);
                // Dictionary.Add throws if the server lists the same faction id twice.
                _subscribeButtons.Add(faction.Id, button);
            }
        }

        /// <summary>
        /// Posts the request and, without checking any result of the post, turns this row's button
        /// into Cancel. It then hides every other button, so no second request can be started from
        /// this list.
        /// </summary>
        private void JoinFaction(long factionId)
        {
            int playerId = EpicClientController.Self.MyPlayer.Id;

            My.MasterServer.Post($"Api/Faction/JoinToFactionRequest?playerId={playerId}&factionId={factionId}", "", null, null);

            GuiButton button = _subscribeButtons[factionId];
            button.Text = "Cancel";
            button.LeftMouseButtonAction = () => CancelJoinFactionRequest(factionId);

            var otherButtons = _subscribeButtons.Where(i => i.Key != factionId);
            foreach (var otherButton in otherButtons)
            {
                otherButton.Value.Visible = false;
            }
        }
        /// <summary>
        /// Withdraws the pending request, turns the row back to Join and shows every button again.
        /// </summary>
        private void CancelJoinFactionRequest(long factionId)
        {
            int playerId = EpicClientController.Self.MyPlayer.Id;
            //managerId - For now can be -1

            My.MasterServer.Post($"Api/Faction/CancelJoinToFactionRequest?playerId={playerId}&factionId={factionId}&managerId=-1", "", null, null);

            GuiButton button = _subscribeButtons[factionId];
            button.Text = "Join";
            button.LeftMouseButtonAction = () => JoinFaction(factionId);

            foreach (var guiButton in _subscribeButtons)
            {
                guiButton.Value.Visible = true;
            }
        }
        /// <summary>
        /// Resets the list the same way as a cancelled request: this row gets Join and all buttons
        /// are shown.
        /// </summary>
        private void LeaveFaction(long factionId)
        {
            int playerId = EpicClientController.Self.MyPlayer.Id;

            My.MasterServer.Post($"Api/Faction/LeaveFaction?playerId={playerId}&factionId={factionId}", "", null, null);

            GuiButton button = _subscribeButtons[factionId];
            button.Text = "Join";
            button.LeftMouseButtonAction = () => JoinFaction(factionId);

            foreach (var guiButton in _subscribeButtons)
            {
                guiButton.Value.Visible = true;
            }
        }



        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            GuiVBoxLayout layout = new GuiVBoxLayout();

            layout.AddChild(
                new GuiLabel
                {
                    Text = "Factions List",
                    Size = new GuiSize(15, 5),
                    TextSize = 1.5f,
                });

            layout.AddSeparator(0.5f);

            layout.AddChild(_factionsLayout);

            layout.AddSeparator(0.5f);

            GuiHBoxLayout buttonsLayout = new GuiHBoxLayout();
            buttonsLayout.AddChild(GuiDefaultStyle.CreateButton("Create", Create, 12, 5));
            buttonsLayout.AddChild(GuiDefaultStyle.CreateButton("Close", Close, 12, 5));
            layout.AddChild(buttonsLayout);

            Layout = layout;

        }
        /// <summary>
        /// Refuses while the player already has a faction. Otherwise it closes this panel first,
        /// which also sets the client state to Spawned, and then shows the creation control.
        /// </summary>
        private void Create()
        {
            if(EpicClientController.Self.MyPlayer.Faction!=null)
            {
                Sdk.Internals.Game.Message("Player is already in faction!");
                return;
            }
            Close();
            GuiManager.ShowControl("FactionCreate");
        }
    }
}
