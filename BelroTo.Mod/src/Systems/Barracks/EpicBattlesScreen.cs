/*
 * Shows a full-screen, dimmed overlay that lists the epic battles the master server offers to
 * join. From the list, the player opens one battle's details, picks a side and can type a code,
 * and then sends a join request. When the request succeeds, the client connects using the string
 * the server returns. Control runs from Open to PopupControl.Open, which fills the list, then
 * through each row's Details button to PanelOnShowDetailsClicked, and from a kingdom panel's Join
 * button to JoinTeam and then PanelOnJoinTeam. The screen keeps the chosen battle in _battleDto
 * and uses _sentJoinTeamRequest to block a second request while one is pending.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common.EpicBattle;
using BelroTo.Mod.Utils;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Systems.Barracks
{
    internal class EpicBattlesScreen : Control
    {
        /// <summary>
        /// Read on every access, so centering uses the screen size at the moment it is computed.
        /// </summary>
        private static global::BelroTo.Sdk.Internals.Vector2Int ScreenSize => global::BelroTo.Sdk.Internals.UI.Size;
        /// <summary>
        /// Set when a join request goes out and cleared in its response callback, whether the
        /// request succeeded or not.
        /// </summary>
        private bool _sentJoinTeamRequest;
        private PopupControl _panel;
        private Panel _detailsPanel;
        /// <summary>
        /// Holds the battle whose details are showing. It is set when details open and cleared when
        /// they close, and PanelOnJoinTeam reads its Id.
        /// </summary>
        private EpicBattleShortInformationDto _battleDto;

        public EpicBattlesScreen()
        {
            Size = new Size(ScreenSize.X, ScreenSize.Y);
            Anchor = AnchorStyle.Left | AnchorStyle.Right | AnchorStyle.Top | AnchorStyle.Bottom;
            // Builds a chain of ten Fill-docked panels, each inside the previous one, so the
            // innermost panel covers the whole screen and hosts the backdrop, the list and the
            // details.
            Control parent = this;
            for (int i = 0; i < 10; i++)
            {
                var layer = new Panel();
                layer.Dock = DockStyle.Fill;
                parent.Children.Add(layer);
                parent = layer;
            }
            _panel = new PopupControl();
            // Closing the popup hides the whole screen, not only the popup.
            _panel.Closing += (sender, args) => Visible = false;
            _panel.ShowDetailsClicked += PanelOnShowDetailsClicked;

            // A half-transparent black backdrop (alpha 128) on the innermost layer dims whatever
            // lies behind the screen.
            parent.BackColor = Color.Black.Alpha(128);
            parent.Children.Add(_panel, Alignment.MiddleCenter);

            // Starts hidden, and its single child is rebuilt each time a battle's details are
            // opened.
            _detailsPanel = new Panel()
            {
                Size = new Size(1000, 900),
                Visible = false
            };

            parent.Children.Add(_detailsPanel, Alignment.MiddleCenter);
        }

        /// <summary>
        /// Swaps the list for a new details view of the chosen battle and remembers the battle so a
        /// later join request can send its Id.
        /// </summary>
        private void PanelOnShowDetailsClicked(EpicBattleShortInformationDto dto)
        {
            _battleDto = dto;
            _panel.Visible = false;
            // Removing the earlier details panel keeps exactly one details view hosted.
            _detailsPanel.Children.Clear();
            var detailsPanel = new EpicBattleDetailsPanel(dto);
            detailsPanel.CloseClicked += PanelOnCloseClicked;
            detailsPanel.JoinTeam += PanelOnJoinTeam;
            _detailsPanel.Children.Add(detailsPanel);
            _detailsPanel.Visible = true;
            // Centers the host on screen. With a 1920x1080 screen and the 1000x900 panel, the
            // position is (460, 90).
            _detailsPanel.Position = new Point((ScreenSize.X - _detailsPanel.Size.Width) / 2, (ScreenSize.Y - _detailsPanel.Size.Height) / 2);
        }

        private void PanelOnJoinTeam(long id, string joinCode)
        {
            // Ignores further Join clicks until the pending request has answered.
            if (_sentJoinTeamRequest)
                return;
            _sentJoinTeamRequest = true;
            // Sends the current battle's Id, the Id of the chosen side and the code from that
            // side's text box, and asks for a string reply.
            My.MasterServer.Get($"api/EpicBattles/SelectBattle?battleId={_battleDto.Id}&teamId={id}&joinCode={joinCode}", typeof(string), task =>
            {
                // The flag is reset before the status check, so a failed request allows another
                // try while the screen stays open.
                _sentJoinTeamRequest = false;
                if (task.Response.IsSuccessStatusCode)
                {
                    // On success, the string reply is passed to ConnectToServer and the overlay
                    // hides.
                    BelroTo.ConnectToServer((string)task.Data);
                    Visible = false;
                }
            });
        }

        private void PanelOnCloseClicked()
        {
            // Returns to the list as it was, without fetching it again.
            _detailsPanel.Visible = false;
            _panel.Visible = true;
            _battleDto = null;
        }

        /// <summary>
        /// Shows the screen right away while the popup displays its loading label until the battle
        /// list arrives.
        /// </summary>
        public void Open()
        {
            _panel.Open();
            Visible = true;
        }

        /// <summary>
        /// Places the attacker and defender panels side by side with a VS label between them. It
        /// turns each panel's code-only join click into JoinTeam, adding that side's team Id.
        /// </summary>
        public class EpicBattleDetailsPanel : Panel
        {
            public event TeamJoinEventHandler JoinTeam;

            public event VoidEventHandler CloseClicked;

            public delegate void TeamJoinEventHandler(long id, string joinCode);

            private Label _vsLabel;
            private EpicBattleKingdomDetailsPanel _attackersPanel;
            private EpicBattleKingdomDetailsPanel _defendersPanel;
            private Label _closeButton;

            public EpicBattleDetailsPanel(EpicBattleShortInformationDto info)
            {
                Size = new Size(1000, 900);
                ControlStyle = Appearances.WindowThinBorderWithBar;
                var header = new Label(Appearances.WindowHeader)
                {
                    Text = (info.AttackersName + " vs " + info.DefendersName),
                    Dock = DockStyle.Top
                };
                _attackersPanel =
                    new EpicBattleKingdomDetailsPanel(info, 0);
                // Index 0 shows the attackers' name, and any other index shows the defenders'
                // name.
                _defendersPanel =
                    new EpicBattleKingdomDetailsPanel(info, 1);
                // The lambda's sound parameter carries the code box text, which is forwarded as
                // the join code together with info.Attacker.
                _attackersPanel.TeamJoinClicked += sound =>
                {
                    JoinTeam?.Invoke(info.Attacker, sound);
                };
                _defendersPanel.TeamJoinClicked += sound =>
                {
                    JoinTeam?.Invoke(info.Defender, sound);

                };
                // Docking both panels Left lines them up left to right in the order they are
                // added: attackers, VS, defenders.
                _attackersPanel.Dock = _defendersPanel.Dock = DockStyle.Left;
                _closeButton = new Label(Appearances.HudButtonSmall)
                {
                    Text = "Close",
                    Size = new Size(130, 50),
                    Position = new Point(0, 0)
                };
                _closeButton.Click +=
                    delegate (Control sender)
                    {
                        // An in-game message is shown before CloseClicked is raised.
                        Game.Message($"Close clicked");
                        CloseClicked?.Invoke();
                    };

                _vsLabel = new Label()
                {
                    Text = "VS",
                    Font = Appearances.SongStd.Regular(48),
                    Size = new Size(100, 100),
                    Dock = DockStyle.Left
                };

                Children.Add(header, _attackersPanel, _vsLabel, _defendersPanel);
                // The close button is aligned to the bottom left on its own, apart from the docked
                // children.
                Children.Add(_closeButton, Alignment.BottomLeft);
            }
        }

        /// <summary>
        /// Shows one side's name, an optional code box and a Join button. Clicking Join raises
        /// TeamJoinClicked with whatever text the box holds.
        /// </summary>
        public class EpicBattleKingdomDetailsPanel : Panel
        {
            public event StringEventHandler TeamJoinClicked;

            private Label _nameTicketsLabel;
            private Label _codeLabel;
            private TextBox _codeBox;
            private Label _joinLabel;

            public EpicBattleKingdomDetailsPanel(EpicBattleShortInformationDto info, int teamIndex)
            {
                Size = new Size(400, 700);
                ControlStyle = Appearances.WindowThinBorderWithBar;
                Margin = new Padding(20);
                var header = new Label(Appearances.WindowHeader)
                {
                    Text = teamIndex == 0 ? info.AttackersName : info.DefendersName,
                    Dock = DockStyle.Top
                };
                _nameTicketsLabel = new Label()
                {
                    Size = new Size(350, 60),
                    Font = Appearances.SongStd.Regular(26),
                    Dock = DockStyle.Top,
                };
                _codeLabel = new Label()
                {
                    Size = new Size(110, 40),
                    Position = new Point(10, 200),
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(36),
                    Text = "Code(optional):"
                };
                // The box starts with the text JoinCode, and whatever it holds at click time is
                // sent, including that text if the player leaves it unchanged.
                _codeBox = new TextBox(Appearances.HudButtonSmall)
                {
                    Text = "JoinCode",
                    Position = new Point(120, 200),
                    Size = new Size(150, 40)
                };
                _joinLabel = new Label(Appearances.StandardButton)
                {
                    Size = new Size(250, 60),
                    Text = "Join",
                };
                _joinLabel.Click += JoinLabelOnClick;
                Children.Add(header, _nameTicketsLabel, _codeLabel, _codeBox);
                Children.Add(_joinLabel, Alignment.BottomLeft);
            }

            private void JoinLabelOnClick(Control sender)
            {
                // Reads the box at click time, so edits made after the panel was built are
                // included.
                TeamJoinClicked?.Invoke(_codeBox.Text);
            }
        }

        /// <summary>
        /// Shows one battle as a row: each side's name and troop count, its status and a Details
        /// button. DetailsClicked is a public delegate field rather than an event.
        /// </summary>
        public class EpicBattlePanel : Panel
        {
            public EpicBattleShortInformationDto Battle;
            private Label _attackersLabel;
            private Label _statusLabel;
            private Label _vsLabel;
            private Label _defendersLabel;
            private Label _detailsButton;
            public VoidEventHandler DetailsClicked;

            public EpicBattlePanel(EpicBattleShortInformationDto dto)
            {
                Battle = dto;
                ControlStyle = Appearances.WindowThinBorderWithBar;
                Size = new Size(500, 120);
                Margin = new Padding(10);
                _attackersLabel = new Label()
                {
                    Size = new Size(120, 40),
                    Font = Appearances.SongStd.Regular(19),
                    Text = dto.AttackersName + ": " + dto.AttackersTroopsCount,
                    Position = new Point(20, 10),
                    Margin = new Padding(10),
                    ForeColor = Color.White
                };
                _defendersLabel = new Label()
                {
                    Size = new Size(120, 40),
                    Font = Appearances.SongStd.Regular(19),
                    Text = dto.DefendersName + ": " + dto.DefendersTroopsCount,
                    Position = new Point(200, 10),
                    Margin = new Padding(10),
                    ForeColor = Color.White
                };
                _statusLabel = new Label()
                {
                    Size = new Size(100, 40),
                    Font = Appearances.SongStd.Regular(22),
                    Text = Battle.Status.ToString(),
                    Position = new Point(220, 75),
                    ForeColor = Color.White
                };
                _vsLabel = new Label()
                {
                    Size = new Size(40, 40),
                    Font = Appearances.SongStd.Regular(22),
                    Text = "VS",
                    Position = new Point(170, 10),
                    Margin = new Padding(10),
                    ForeColor = Color.White
                };
                _detailsButton = new Label(Appearances.HudButtonSmall)
                {
                    Size = new Size(100, 70),
                    Text = "Details",
                    Position = new Point(400, 0),
                };
                _detailsButton.Click += sender => DetailsClicked?.Invoke();
                Children.Add(_attackersLabel, _defendersLabel,_statusLabel,_vsLabel,_detailsButton);
            }
        }

        /// <summary>
        /// Shows the scrolling battle list with a header, a loading label and a close button. Open
        /// fetches the list and rebuilds the rows, and ShowDetailsClicked passes on the battle of
        /// the row whose Details button was clicked.
        /// </summary>
        private class PopupControl : Panel
        {
            private Label _header;
            private FlowLayoutPanel _content;
            private Label _loadingLabel;
            private Label _closeButton;

            public delegate void EpicBattleDtoEventHandler(EpicBattleShortInformationDto dto);

            public event EpicBattleDtoEventHandler ShowDetailsClicked;

            public PopupControl()
            {
                ControlStyle = Appearances.WindowThinBorderWithBar;
                Size = new Size(700, 800);
                // Clears every anchor flag, so the popup keeps its fixed 700x800 size and is
                // placed by its middle-center alignment.
                Anchor = 0;
                _header = new Label(Appearances.WindowHeader);
                _header.Text = "Epic Battles";
                _header.Dock = DockStyle.Top;
                _content = new FlowLayoutPanel();
                _content.Size = new Size(650, 650);
                _content.Dock = DockStyle.Top;
                _content.Margin = new Padding(30);
                // A top-down flow that fills the width and scrolls, so a long list stays inside
                // the 650-pixel-high area.
                _content.FlowDirection = FlowDirection.TopDown;
                _content.WidthTransform = DimensionTransform.Fill;
                _content.AutoScroll = true;
                _loadingLabel = new Label();
                _loadingLabel.Size = new Size(480, 280);
                _loadingLabel.Dock = DockStyle.Bottom;
                _loadingLabel.Visible = false;
                _loadingLabel.Text = "Loading...";
                _loadingLabel.Font = Appearances.SongStd.Regular(22);
                _closeButton = new Label(Appearances.HudButtonSmall);
                _closeButton.Text = "Close";
                _closeButton.Click += CloseButtonOnClick;

                Children.Add(_header, _content, _loadingLabel);
                Children.Add(_closeButton, Alignment.BottomCenter);
            }

            private void CloseButtonOnClick(Control sender)
            {
                // Raised with null event arguments, and the screen's handler ignores them.
                Closing?.Invoke(this, null);
            }

            public void Open()
            {
                // Hides the list while the loading label shows, until the callback swaps them
                // back.
                _content.Visible = false;
                _loadingLabel.Visible = true;
                My.MasterServer.Get("api/EpicBattles/GetBattlesToJoinList", typeof(List<EpicBattleShortInformationDto>), task =>
                {
                    // The list from the master server is used as it arrives, and a null list is
                    // treated as empty. An empty list leaves the content area blank, with no
                    // message.
                    var battles = (List<EpicBattleShortInformationDto>)task.Data;
                    // Clearing first stops a repeated Open from stacking rows from earlier
                    // fetches.
                    _content.Children.Clear();
                    foreach (var dto in battles ?? new List<EpicBattleShortInformationDto>())
                    {
                        // Each row's handler captures its own battle, so clicking Details reports
                        // the battle of that row.
                        var dto1 = dto;
                        var panel = new EpicBattlePanel(dto1);
                        panel.DetailsClicked += () =>
                        {
                            ShowDetailsClicked?.Invoke(dto1);
                        };
                        _content.Children.Add(panel);
                    }

                    _content.Visible = true;
                    _loadingLabel.Visible = false;
                    // Lays the popup out again now that its rows and the visibility of its
                    // children have changed.
                    PerformLayout();
                });
            }

            /// <summary>
            /// The screen's constructor subscribes to this to hide the whole overlay.
            /// </summary>
            public event EventHandler Closing;
        }
    }
}
