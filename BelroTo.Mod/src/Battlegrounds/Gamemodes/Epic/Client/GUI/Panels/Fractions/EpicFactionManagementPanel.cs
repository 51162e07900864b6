/*
 * Lists the members of the faction in FactionInfo, fetched from the master server, with each
 * member's rank. Other members also get Kick and Change Rank buttons when the viewer's own rank
 * allows them. Member data is kept in _players by player id: InitialFill replaces it,
 * KickFromFaction edits it locally, and RefreshPlayersLayout redraws the rows from it. Change Rank
 * and Applications close this panel, give the player's faction to another registered control, fill
 * that control and show it.
 */
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels.Fractions
{
    class EpicFactionManagementPanel : EpicFactionPanel
    {
        public const string Name = "FactionManagement";

        private readonly GuiVBoxLayout _playersLayout = new GuiVBoxLayout();

        /// <summary>
        /// Members by player id. The dictionary is replaced on each fill and is the source for
        /// every redraw.
        /// </summary>
        private Dictionary<long, PlayerBaseDto> _players = new Dictionary<long, PlayerBaseDto>();

        public EpicFactionManagementPanel()
        {
            CreateElement();
        }

        protected override string PanelName => Name;

        /// <summary>
        /// FactionInfo must be set before this is called, since its Id is read to build the
        /// request. ToDictionary throws if the returned list repeats a player id.
        /// </summary>
        public void InitialFill()
        {
            Sdk.Internals.Game.Message(" EpicFactionManagementPanel InitialFill " + FactionInfo);
            My.MasterServer.Get($"Api/Faction/GetFactionPlayersList?factionId={FactionInfo.Id}", typeof(List<PlayerBaseDto>),
                task =>
                {
                    _players = ((List<PlayerBaseDto>)task.Data).ToDictionary(i => i.Id, i => i);
                    RefreshPlayersLayout(_players);
                });
        }

        private void RefreshPlayersLayout(Dictionary<long,PlayerBaseDto> players)
        {
            _playersLayout.Clear();


            int count = 1;
            // Rows follow the dictionary's enumeration order and are numbered from 1.
            foreach (var player in players.Values)
            {
                bool isMe = EpicClientController.Self.MyPlayer.Id == player.Id;

                GuiHBoxLayout factionLayout = new GuiHBoxLayout();

                factionLayout.AddChild(
                    new GuiLabel
                    {
                        Text = count.ToString(),
                        Size = new GuiSize(5f, 5f),
                        TextSize = 1.5f,
                    });
                count++;
                factionLayout.AddSeparator(0.5f);

                factionLayout.AddChild(
                    new GuiLabel
                    {
                        Text = player.Name,
                        Size = new GuiSize(10f, 5f),
                        TextSize = 1.5f,
                    });
                factionLayout.AddSeparator(0.5f);

                factionLayout.AddChild(
                    new GuiLabel
                    {
                        Text = player.FactionInfo.Rank.ToString(),
                        Size = new GuiSize(10f, 5f),
                        TextSize = 1.5f,
                    });
                factionLayout.AddSeparator(0.5f);

                // The viewer never gets action buttons on their own row. Permissions are checked
                // against this panel's FactionInfo.Rank, which is the viewer's rank, not the rank
                // of the row's player.
                if (!isMe)
                {
                    if (FactionPermissionResolver.HasPermission(FactionInfo.Rank, FactionPermissions.KickMembers))
                    {
                        GuiButton kickButton = GuiDefaultStyle.CreateButton("Kick",
                            () => KickFromFaction(player.Id), 12, 5);
                        factionLayout.AddChild(kickButton);
                        factionLayout.AddSeparator(0.5f);
                    }

                    if (FactionPermissionResolver.HasPermission(FactionInfo.Rank, FactionPermissions.ChangeMemberRanks))
                    {
                        GuiButton changeRankButton = GuiDefaultStyle.CreateButton("Change Rank",
                            () => ChangeMemberRank(player.Id), 12, 5);
                        factionLayout.AddChild(changeRankButton);
                    }
                }

                _playersLayout.AddChild(factionLayout);
            }
        }

        /// <summary>
        /// Posts the kick and, without waiting for the server, removes the player from _players and
        /// redraws. Removing an id that is not present leaves the dictionary unchanged.
        /// </summary>
        private void KickFromFaction(long playerId)
        {
            My.MasterServer.Post($"Api/Faction/KickFromFaction?playerId={playerId}&factionId={FactionInfo.Id}&kickerId={EpicClientController.Self.MyPlayer.Id}", "", null, null);
            _players.Remove(playerId);
            RefreshPlayersLayout(_players);
        }
        /// <summary>
        /// Closes this panel first, then gives the rank panel the player's current faction and
        /// fills it for the chosen member before showing it.
        /// </summary>
        private void ChangeMemberRank(long playerId)
        {
            Close();
            EpicFactionChangeRankPanel changeRankPanel =
                GuiManager.GetControl<EpicFactionChangeRankPanel>("ChangeFactionRank");

            changeRankPanel.FactionInfo = EpicClientController.Self.MyPlayer.Faction;
            changeRankPanel.InitialFill(playerId);

            GuiManager.ShowControl("ChangeFactionRank");
        }

        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            GuiVBoxLayout layout = new GuiVBoxLayout();

            layout.AddChild(
                new GuiLabel
                {
                    Text = "Faction Management",
                    Size = new GuiSize(15, 5),
                    TextSize = 1.5f,
                });

            layout.AddSeparator(0.5f);

            layout.AddChild(_playersLayout);

            layout.AddSeparator(0.5f);

            GuiHBoxLayout buttonsLayout = new GuiHBoxLayout();
            buttonsLayout.AddChild(GuiDefaultStyle.CreateButton("Applications", Applications, 12, 5));
            buttonsLayout.AddChild(GuiDefaultStyle.CreateButton("Close", Close, 12, 5));
            layout.AddChild(buttonsLayout);

            Layout = layout;
        }

        /// <summary>
        /// Without the AcceptNewMembers permission, only a message is shown and this panel stays
        /// open. The control name used to fetch and show the applications panel must match the name
        /// it is registered under, spelling included.
        /// </summary>
        private void Applications()
        {
            if (!FactionPermissionResolver.HasPermission(FactionInfo.Rank, FactionPermissions.AcceptNewMembers))
            {
                Sdk.Internals.Game.Message("You have no permissions to accept new members");
                return;
            }
            Close();
            EpicFactionApplicationsPanel factionApllicationsPanel =
                GuiManager.GetControl<EpicFactionApplicationsPanel>("FactionApllications");

            factionApllicationsPanel.FactionInfo = EpicClientController.Self.MyPlayer.Faction;
            factionApllicationsPanel.InitialFill();

            GuiManager.ShowControl("FactionApllications");
        }
    }
}
