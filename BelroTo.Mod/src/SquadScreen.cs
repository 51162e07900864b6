/*
 * Shows the player's party state and drives party actions through Steam lobbies and the master
 * server. Buttons call Steam and the squad endpoints, and server replies are pushed into the
 * SquadModel via UpdateWithSquadDto; the view reacts only when the assigned model raises Updated,
 * when UpdateStats picks the visible buttons and rebuilds the member list. Creating a party is a
 * two-step chain: a friends-only Steam lobby is created first, and only its success triggers the
 * CreateSquad request.
 */
using System;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Squads;
using BelroTo.Mod.GameModes.Barracks;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Steamworks;
using static BelroTo.Mod.Gui1.Appearances;

namespace BelroTo.Mod
{
    internal class SquadScreen : Panel
    {
        /// <summary>
        /// Every button except Create party starts hidden; the real visibility is set by
        /// UpdateStats once the model reports a squad.
        /// </summary>
        public SquadScreen()
        {
            Size = new Size(480, 550);
            ControlStyle = WindowThinBorderWithMinShadow;

            _createSquadLabel = new Label(HudButtonSmall)
            {
                Text = "Create party",
                Dock = DockStyle.Top
            };
            _createSquadLabel.Click += CreateSquad;

            _playersInSquad = new Panel
            {
                Dock = DockStyle.Top,
                Visible = false
            };

            _invitePlayers = new Label(HudButtonSmall)
            {
                Size = new Size(Size.Width, 50),
                Text = "Invite players",
                Dock = DockStyle.Top,
                Visible = false
            };
            _invitePlayers.Click += InvitePlayersOnClick;

            _removeSquad = new Label(HudButtonSmall)
            {
                Text = "Remove party",
                Dock = DockStyle.Top,
                Visible = false
            };
            _removeSquad.Click += RemoveSquadOnClick;

            _leaveSquad = new Label(HudButtonSmall)
            {
                Size = new Size(Size.Width, 50),
                Text = "Leave squad",
                Dock = DockStyle.Top,
                Visible = false
            };
            _leaveSquad.Click += LeaveSquadOnClick;

            _joinBattle = new Label(HudButtonSmall)
            {
                Size = new Size(Size.Width, 50),
                Text = "Join battle",
                Dock = DockStyle.Top,
                Visible = false
            };
            _joinBattle.Click += JoinBattleOnClick;

            // Every child docks to the top, so this order is the vertical order on screen.
            Children.Add(_createSquadLabel, _playersInSquad, _removeSquad, _leaveSquad, _invitePlayers, _joinBattle);
        }

        private void JoinBattleOnClick(Control sender)
        {
            // Uses the address the squad was assigned; the button is only shown when that string
            // is non-blank.
            BelroTo.ConnectToServer(_dataSource.Squad.AssignedServer, 0);
        }

        private void InvitePlayersOnClick(Control sender)
        {
            // Opens the Steam overlay so the leader can invite friends into the squad's lobby.
            SteamFriends.ActivateGameOverlayInviteDialog(new CSteamID((ulong) _dataSource.Squad.SteamLobbyId));
        }

        private void LeaveSquadOnClick(Control sender)
        {
            // The Steam lobby is left at once, regardless of the server's answer; the model is
            // then refreshed with whatever squad the server returns.
            SteamMatchmaking.LeaveLobby(new CSteamID((ulong) _dataSource.Squad.SteamLobbyId));
            My.MasterServer.Get("api/Squads/LeaveSquad", typeof(SquadDto), task =>
            {
                _dataSource.UpdateWithSquadDto((SquadDto) task.Data);
            });
        }

        private void RemoveSquadOnClick(Control sender)
        {
            // Disabled until the server replies so repeated clicks cannot send several deletes; it
            // is re-enabled on any reply, but the model changes only on a success status.
            _removeSquad.Enabled = false;
            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_lobby_squad_removed"].GetSound());
            SteamMatchmaking.LeaveLobby(new CSteamID((ulong) _dataSource.Squad.SteamLobbyId));

            My.MasterServer.Post("api/Squads/DeleteSquad", "", task =>
            {
                _removeSquad.Enabled = true;
                if (task.Response.IsSuccessStatusCode)
                {
                    _dataSource.UpdateWithSquadDto((SquadDto) task.Data);
                }
            }, typeof(SquadDto));
        }

        private void CreateSquad(Control sender)
        {
            // Stays disabled across the whole two-step chain and is re-enabled either on a failed
            // lobby creation or once the server answers CreateSquad.
            _createSquadLabel.Enabled = false;
            // The handler is attached before the call result is registered so it is in place when
            // Steam delivers it, and it removes itself on arrival so each click gets one response;
            // the lobby is friends-only with room for 8 members.
            SteamHelper.LobbyCreated += SteamHelperOnLobbyCreated;
            SteamHelper.SetLobbyCreatedHandler(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 8));
            Game.Message("Lobby create call");
        }

        private void SteamHelperOnLobbyCreated(LobbyCreated_t lobbyCreatedT, bool bIoFailure)
        {
            SteamHelper.LobbyCreated -= SteamHelperOnLobbyCreated;
            Game.Message("Lobby created call result");
            // An I/O failure or any result other than OK counts as failure: a sound plays, the
            // button comes back and no server request is made.
            if (bIoFailure || lobbyCreatedT.m_eResult != EResult.k_EResultOK)
            {
                SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_lobby_creation_failed"].GetSound());
                _createSquadLabel.Enabled = true;
                Game.Message("Failed to create squad");
                return;
            }

            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_lobby_created"].GetSound());
            Game.Message("Steam lobby id: " + lobbyCreatedT.m_ulSteamIDLobby);
            // The lobby id goes to the server after ProcessSteamId; on reply the model is updated
            // and the invite overlay opens for the new lobby.
            My.MasterServer.Post($"api/Squads/CreateSquad?steamId={lobbyCreatedT.m_ulSteamIDLobby.ProcessSteamId()}", "", task =>
            {
                _createSquadLabel.Enabled = true;
                _dataSource.UpdateWithSquadDto((SquadDto) task.Data);
                SteamFriends.ActivateGameOverlayInviteDialog(new CSteamID(lobbyCreatedT.m_ulSteamIDLobby));
            }, typeof(SquadDto));
        }


        private SquadModel _dataSource;
        private Label _createSquadLabel;
        private Panel _playersInSquad;
        private Label _removeSquad;
        private Label _leaveSquad;
        private Label _joinBattle;
        private Label _invitePlayers;

        /// <summary>
        /// Setting a model moves the Updated subscription from the previous model to the new one,
        /// so only the current model drives this view; nothing is redrawn until that model next
        /// raises Updated.
        /// </summary>
        public SquadModel DataSource
        {
            get { return _dataSource; }
            set
            {
                if (_dataSource != null)
                {
                    _dataSource.Updated -= UpdateStats;
                }

                _dataSource = value;
                _dataSource.Updated += UpdateStats;
            }
        }

        private void UpdateStats(SquadModel model)
        {
            SquadDto squad = _dataSource.Squad;

            // A null squad shows only Create party. In a squad the leader sees Remove and Invite,
            // other members see Leave, and Join battle also needs a non-blank assigned server and
            // the barracks game mode, so it stays hidden for a leader.
            _createSquadLabel.Visible = squad == null;
            _playersInSquad.Visible = squad != null;
            _removeSquad.Visible = squad != null && squad.PlayerIsLeader;
            _invitePlayers.Visible = squad != null && squad.PlayerIsLeader;
            _leaveSquad.Visible = squad != null && !squad.PlayerIsLeader;
            _joinBattle.Visible = squad != null && 
                                  !squad.PlayerIsLeader && 
                                  !string.IsNullOrWhiteSpace(squad.AssignedServer) && 
                                  My.Gamemode is BarracksGameMode;

            if (squad != null)
            {
                // The member list is rebuilt from scratch on each update so repeated updates do
                // not stack duplicate rows.
                _playersInSquad.Children.Clear();
                var header = new Label
                {
                    Size = new Size(400, 80),
                    Text = "Players:",
                    ForeColor = Color.White,
                    Dock = DockStyle.Top,
                };
                
                _playersInSquad.Children.Add(header);
                foreach (var player in squad.Players)
                {
                    var panel = new Panel
                    {
                        Size = new Size(400, 30), 
                        Dock = DockStyle.Top
                    };
                    var name = new Label()
                    {
                        Size = new Size(400, 30),
                        ForeColor = Color.White,
                        Text = player.Name,
                        Dock = DockStyle.Left
                };
                    // The leader flag wins over the accepted flag, so a leader always reads
                    // Leader; anyone else reads Accepted or Pending.
                    var status = new Label()
                    {
                        Size = new Size(100, 30),
                        ForeColor = Color.White,
                        Text = player.IsLeader ? "Leader" : player.IsAccepted ? "Accepted" : "Pending",
                        Dock = DockStyle.Left
                    };
                    panel.Children.Add(name, status);
                    // Kick and Make a leader are offered only to the leader and never on the
                    // leader's own row.
                    if (squad.PlayerIsLeader && !player.IsLeader)
                    {
                        var kick = new Label(HudButtonSmall)
                        {
                            Size = new Size(200, 30),
                            Text = "Kick",
                            Dock = DockStyle.Left,
                            Margin = new Padding(10, 0, 10, 0)
                        };
                        // Each lambda captures that iteration's player, so each row's button sends
                        // its own player's SteamId; the reply replaces the model's squad.
                        kick.Click += sender =>
                        {
                            My.MasterServer.Get($"api/Squads/KickPlayer?steamId={player.SteamId}", typeof(SquadDto), task =>
                            {
                                _dataSource.UpdateWithSquadDto((SquadDto) task.Data);
                            });
                        };
                        var makeLeader = new Label(HudButtonSmall)
                        {
                            Size = new Size(200, 30),
                            Text = "Make a leader",
                            Dock = DockStyle.Left,
                            Margin = new Padding(10, 0, 10, 0)
                        };
                        makeLeader.Click += sender =>
                        {
                            My.MasterServer.Get($"api/Squads/MakeLeader?steamId={player.SteamId}", typeof(SquadDto), task =>
                            {
                                _dataSource.UpdateWithSquadDto((SquadDto) task.Data);
                            });
                        };
                        panel.Children.Add(kick, makeLeader);
                    }

                    _playersInSquad.Children.Add(panel);
                }

                // Height is 100 plus 40 per player, e.g. 3 players give 220, leaving room for the
                // 80-high header and the 30-high rows.
                _playersInSquad.Size = new Size(Size.Width, 100 + 40 * squad.Players.Count);

                // Layout is rerun so the resized list pushes the buttons docked after it further
                // down.
                PerformLayout();
            }
        }
    }
}
