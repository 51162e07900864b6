/*
 * Shows the squad list on the left and the selected squad's settings and members on the right,
 * plus Join and Leave buttons in the screen's button bar. UpdateData is the entry point: it stores
 * the player's squad, rebuilds the list buttons, keeps the selection only if that squad is still
 * listed (otherwise it falls back to the player's own squad), then redraws the details. Clicks
 * change _selectedSquad and redraw through DisplaySquadDetails or DisplaySquadCreation. Create,
 * join, leave, kick and ban only send requests or call the squads controller; none of them edits
 * the squad data shown here. UpdateData uses controls built in Init, so Init must run before it.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.Network.Client;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.GameModes.ConquestBattle.Client.Gui
{
    internal class SquadScreen : ScreenBase
    {
        Panel _panelList;
        FlowLayoutPanel _panelSquadList;
        Button _buttonPlayerSquad;

        Panel _panelDetails;
        Panel _panelSettings;
        TextBox _textboxName;
        CheckBox _checkboxInviteOnly;
        Button _buttonCreate;
        Button _buttonUpdate;
        Panel _panelMemberList;
        Button _buttonJoin;
        Button _buttonLeave;

        /// <summary>
        /// The player's own squad, or null when the player is in none.
        /// </summary>
        ConquestSquad _playerSquad;
        /// <summary>
        /// The squad shown in the details panel. Null shows either nothing or the creation form.
        /// </summary>
        ConquestSquad _selectedSquad = null;

        public void UpdateData(ConquestSquad playerSquad, List<ConquestSquad> squads)
        {
            _playerSquad = playerSquad;
            // The list is rebuilt first because it can clear a selection that no longer exists.
            // Only then does the fallback below choose the player's squad.
            UpdateData_SquadList(squads);
            _buttonPlayerSquad.Text = _playerSquad != null ? "My Squad" : "Create squad";

            if (_selectedSquad == null)
            {
                _selectedSquad = _playerSquad;
            }


            // Also reapplies the list highlight for whatever selection survived.
            DisplaySquadDetails();
        }


        protected override void Init()
        {
            base.Init();
            Title = "Squad";
            Description = "Join an existing squad or create your own.";

            Init_SquadList();
            Init_SquadDetails();

            // Join and Leave go into the shared button bar, docked right. DisplaySquadDetails
            // decides which of them is shown.
            _buttonJoin = new Button(DefaultAppearances.Button)
            {
                Text = "Join",
                Size = new Size(100, 40),
                Margin = new Padding(10, 10, 0, 0),
                Dock = DockStyle.Right
            };

            _buttonLeave = new Button(DefaultAppearances.Button)
            {
                Text = "Leave",
                Size = new Size(100, 40),
                Margin = new Padding(10, 10, 0, 0),
                Dock = DockStyle.Right
            };

            _buttonJoin.Click += JoinSquad;
            _buttonLeave.Click += LeaveSquad;


            Buttons.Children.Add(_buttonJoin, _buttonLeave);
        }


        void Init_SquadList()
        {
            _panelList = new Panel
            {
                BackColor = new Color(NamedColor.White, 64),
                Size = new Size(250, 100),
                Dock = DockStyle.Left
            };

            _buttonPlayerSquad = new Button(DefaultAppearances.Button)
            {
                Size = new Size(250, 40),
                Dock = DockStyle.Top
            };
            _buttonPlayerSquad.Click += SelectOwnSquad;

            _panelSquadList = new FlowLayoutPanel
            {
                Size = new Size(250, 100),
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 10, 0, 0),
                FlowDirection = FlowDirection.Down
            };

            _panelList.Children.Add(_buttonPlayerSquad, _panelSquadList);
            Content.Children.Add(_panelList);
        }

        void Init_SquadDetails()
        {
            _panelDetails = new Panel
            {
                BackColor = new Color(NamedColor.White, 64),
                Size = new Size(250, 100),
                Dock = DockStyle.Fill,
                Margin = new Padding(10, 0, 0, 0)
            };


            _panelSettings = new Panel
            {
                Size = new Size(600, 40),
                Dock = DockStyle.Top,
                Margin = new Padding(0, 0, 0, 10)
            };

            _textboxName = new TextBox(DefaultAppearances.TextBox)
            {
                Size = new Size(200, 30),
                Position = new Point(0, 5)
            };

            _checkboxInviteOnly = new CheckBox(DefaultAppearances.CheckBox)
            {
                Text = "Invite only",
                Size = new Size(150, 30),
                Position = new Point(210, 5)
            };

            // Create and Update share the same position; each display method makes only one of
            // them visible.
            _buttonCreate = new Button(DefaultAppearances.Button)
            {
                Text = "Create",
                Size = new Size(100, 40),
                Position = new Point(370, 0)
            };

            _buttonUpdate = new Button(DefaultAppearances.Button)
            {
                Text = "Update",
                Size = new Size(100, 40),
                Position = new Point(370, 0)
            };

            _buttonCreate.Click += CreateSquad;
            _buttonUpdate.Click += UpdateSquad;


            _panelSettings.Children.Add(_textboxName, _checkboxInviteOnly, _buttonCreate, _buttonUpdate);


            _panelMemberList = new Panel
            {
                Size = new Size(250, 100),
                Dock = DockStyle.Fill
            };


            _panelDetails.Children.Add(_panelSettings, _panelMemberList);
            Content.Children.Add(_panelDetails);
        }

        void UpdateData_SquadList(List<ConquestSquad> squads)
        {
            // Old list buttons are discarded on every update. A null list leaves the list empty
            // and clears the selection.
            _panelSquadList.Children.Clear();

            if (squads == null)
            {
                _selectedSquad = null;
                return;
            }

            foreach (var squad in squads)
            {
                // The squad is kept in Tag so the click handlers and UpdateSquadListSelection can
                // recover it from the button.
                var button = new Button(DefaultAppearances.Button)
                {
                    Text = squad.Name,
                    Size = new Size(250, 50),
                    Margin = new Padding(0, 0, 0, 5),
                    Tag = squad
                };

                button.Click += SelectSquadFromList;

                if (squad == _selectedSquad)
                {
                    button.Appearance = DefaultAppearances.ButtonSelected;
                }

                _panelSquadList.Children.Add(button);
            }


            // A selected squad missing from the new list is dropped, so the details never show a
            // squad that has disappeared.
            if (_selectedSquad != null && !squads.Contains(_selectedSquad))
            {
                _selectedSquad = null;
            }
        }


        /// <summary>
        /// Shows an empty, editable form with only Create visible, and hides the member list and
        /// Join.
        /// </summary>
        void DisplaySquadCreation()
        {
            _panelMemberList.Children.Clear();

            // SelectOwnSquad has already set the selection to null, so this call removes the
            // highlight from every list button.
            UpdateSquadListSelection();
            _panelSettings.Enabled = true;
            _textboxName.Text = "";
            _checkboxInviteOnly.Checked = false;
            _buttonCreate.Visible = true;
            _buttonUpdate.Visible = false;
            _buttonJoin.Visible = false;
            _panelSettings.Visible = true;
            _panelMemberList.Visible = false;
        }

        void DisplaySquadDetails()
        {
            _panelMemberList.Children.Clear();
            UpdateSquadListSelection();

            // With nothing selected, the settings, the members, Join and Leave are all hidden.
            if (_selectedSquad == null)
            {
                _panelSettings.Visible = false;
                _panelMemberList.Visible = false;
                _buttonJoin.Visible = false;
                _buttonLeave.Visible = false;
                return;
            }


            // The player counts as owner only if their own squad is the selected one and they are
            // its leader. This reads SquadLeader on the player's squad.
            bool isOwner =
                _playerSquad != null &&
                _playerSquad == _selectedSquad &&
                _playerSquad.SquadLeader.PlayerId == Network.MyPlayer.Id;

            // Non-owners still see the name and invite-only flag, but the disabled panel makes
            // them read-only.
            _panelSettings.Enabled = isOwner;
            _textboxName.Text = _selectedSquad.Name;
            _checkboxInviteOnly.Checked = _selectedSquad.PrivateSquad;
            _buttonCreate.Visible = false;
            _buttonUpdate.Visible = isOwner;
            // Squads are compared by Id here. Exactly one of Join or Leave is visible: with no
            // squad Join shows, on your own squad Leave shows, and on any other squad Join shows.
            _buttonJoin.Visible = _playerSquad == null || (_playerSquad.Id != _selectedSquad.Id);
            _buttonLeave.Visible = _playerSquad != null && _playerSquad.Id == _selectedSquad.Id;

            foreach (var member in _selectedSquad.Members)
            {
                var panel = new Panel
                {
                    BackColor = new Color(NamedColor.Black, 64),
                    Size = new Size(250, 30),
                    Dock = DockStyle.Top,
                    Margin = new Padding(5, 0, 5, 5)
                };

                var label = new Label
                {
                    Text = member.PlayerName,
                    TextAlign = Alignment.Left | Alignment.Middle,
                    Size = new Size(250, 30),
                    Dock = DockStyle.Fill
                };

                // Kick and Ban appear only when the owner is viewing a member other than
                // themselves.
                if (isOwner && member.PlayerId != Network.MyPlayer.Id)
                {
                    var buttonKick = new Button(DefaultAppearances.Button)
                    {
                        Text = "Kick",
                        Size = new Size(50, 30),
                        Dock = DockStyle.Right,
                        Margin = new Padding(5, 0, 0, 0),
                        Tag = member
                    };

                    var buttonBan = new Button(DefaultAppearances.Button)
                    {
                        Text = "Ban",
                        Size = new Size(50, 30),
                        Dock = DockStyle.Right,
                        Margin = new Padding(5, 0, 0, 0),
                        Tag = member
                    };

                    buttonKick.Click += KickMember;
                    buttonBan.Click += BanMember;
                    panel.Children.Add(buttonBan, buttonKick);
                }

                panel.Children.Add(label);
                _panelMemberList.Children.Add(panel);
            }

            _panelSettings.Visible = true;
            _panelMemberList.Visible = true;
        }

        private void UpdateSquadListSelection()
        {
            // Every child of the list is a Button created by UpdateData_SquadList with a squad in
            // its Tag, so this cast holds.
            foreach (Button button in _panelSquadList.Children)
            {
                var squad = (ConquestSquad)button.Tag;
                button.Appearance = squad == _selectedSquad ? DefaultAppearances.ButtonSelected : DefaultAppearances.Button;
            }
        }

        void SelectSquadFromList(Control sender)
        {
            _selectedSquad = (ConquestSquad)sender.Tag;
            DisplaySquadDetails();
        }

        /// <summary>
        /// The top button shows the player's squad if they have one. Otherwise it clears the
        /// selection and opens the creation form.
        /// </summary>
        void SelectOwnSquad(Control sender)
        {
            if (_playerSquad != null)
            {
                _selectedSquad = _playerSquad;
                DisplaySquadDetails();
            }
            else
            {
                _selectedSquad = null;
                DisplaySquadCreation();
            }
        }

        void CreateSquad(Control sender)
        {
            // An empty or null name is rejected with a message and no request is sent.
            if (string.IsNullOrEmpty(_textboxName.Text))
            {
                global::BelroTo.Sdk.Internals.Game.Message("Squad name is mandatory.", uint.MaxValue);
                return;
            }

            // Sends the name and invite-only flag. The list is not changed locally and only
            // reflects the new squad on a later UpdateData.
            ConquestBattleNetworkSquads.CreateSquadRequest.SendToServer(
                _textboxName.Text,
                _checkboxInviteOnly.Checked);
            // Refreshes the control registered under "strategicMapPanel" after the request is
            // sent.
            BelroTo.Game.GuiManager.GetControl<StrategicMapActionsPanel>("strategicMapPanel").Update();
        }

        void UpdateSquad(Control sender)
        {

        }

        void LeaveSquad(Control sender)
        {
            ConquestControllers.Squads.LeaveSquad();
        }

        /// <summary>
        /// Leaves the current squad before asking to join the selected one by Id. Join is visible
        /// only while a squad is selected, so _selectedSquad is set here.
        /// </summary>
        void JoinSquad(Control sender)
        {
            ConquestControllers.Squads.LeaveSquad();
            ConquestBattleNetworkSquads.JoinSquadRequest.SendToServer(
                _selectedSquad.Id);
            BelroTo.Game.GuiManager.GetControl<StrategicMapActionsPanel>("strategicMapPanel").Update();
        }

        /// <summary>
        /// The member comes from the button's Tag. Kick buttons exist only for the owner viewing
        /// their own squad, so _selectedSquad is the player's squad.
        /// </summary>
        void KickMember(Control sender)
        {
            var member = (MemberSquadInfo)sender.Tag;
            ConquestBattleNetworkSquads.KickPlayer.SendToServer(
                _selectedSquad.Id,
                member.PlayerId);
            BelroTo.Game.GuiManager.GetControl<StrategicMapActionsPanel>("strategicMapPanel").Update();
        }

        /// <summary>
        /// Mirrors KickMember, sending a ban request for the tagged member of the selected squad
        /// instead.
        /// </summary>
        void BanMember(Control sender)
        {
            var member = (MemberSquadInfo)sender.Tag;
            ConquestBattleNetworkSquads.BanPlayer.SendToServer(
                _selectedSquad.Id,
                member.PlayerId);
            BelroTo.Game.GuiManager.GetControl<StrategicMapActionsPanel>("strategicMapPanel").Update();
        }
    }
}
