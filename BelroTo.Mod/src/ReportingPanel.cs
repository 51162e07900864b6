/*
 * Shows a pop-up window of actions against one chosen player: proposing a ban, kick or mute vote,
 * toggling a local-only chat mute, or closing. Callers assign TargetPlayerId to pick who the
 * buttons act on; the setter also refreshes the title and rewires the local-mute button. While the
 * panel is visible, OnFrame turns the GUI mouse on and player control off each frame. Hide turns
 * them back, except in SequentialBattle, where both steps are skipped. Every button ends by hiding
 * the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo;
using BelroTo.Common.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class ReportingPanel : Control
    {
        #region size
        public const float WIDTH = 250;
        public const float HEIGHT = 480;
        #endregion

        const float CONTENT_MARGIN = 20;

        #region controls
        FlowLayoutPanel mainLayout;
        readonly Label title;
        #endregion

        #region player
        /// <summary>
        /// Id that the vote and mute buttons act on; it stays 0 until first assigned.
        /// </summary>
        int _targetPlayerId;

        public int TargetPlayerId
        {
            get { return _targetPlayerId; }
            set
            {
                // Assigning -1 changes nothing, so the title, the target and the mute button keep
                // the state from the previous assignment.
                if (value == -1) return;
                _targetPlayerId = value;
                Player target = Network.GetPlayerById(_targetPlayerId);
                // If the lookup gives null, targetName is null and concatenation turns it into an
                // empty string, so the title reads "Choose action for ".
                string targetName = target?.Name;
                title.Text = "Choose action for " + targetName;


                // Local muting is hidden when there is no chat automute or when the target is the
                // local player; the early return leaves any earlier click handler attached to the
                // hidden button.
                if (BelroTo.Game.ChatAutomute == null || value == Network.MyPlayer.Id)
                {
                    _autoMuteButton.Visible = false;
                    return;
                }
                _autoMuteButton.Visible = true;
                bool isAlreadyMuted = BelroTo.Game.ChatAutomute.MutedPlayers.Contains(_targetPlayerId);
                _autoMuteButton.Text = isAlreadyMuted ? "Unmute for me" : "Mute for me only";
                // Both handlers are removed before one is added, so repeated assignments never
                // stack handlers; removing a handler that is not attached does nothing.
                _autoMuteButton.Click -= MutePlayer;
                _autoMuteButton.Click -= UnMutePlayer;
                // The wiring reflects the mute state at assignment time only, and it is not
                // re-evaluated after a click until TargetPlayerId is assigned again.
                if (isAlreadyMuted)
                    _autoMuteButton.Click += UnMutePlayer;
                else
                    _autoMuteButton.Click += MutePlayer;
            }
        }
        #endregion

        #region callbacks
        /// <summary>
        /// Adds the current target to the local mute set, then closes the panel and restores input
        /// through Hide.
        /// </summary>
        private void MutePlayer(Control sender)
        {
            BelroTo.Game.ChatAutomute.MutedPlayers.Add(_targetPlayerId);
            Hide();
        }

        private void UnMutePlayer(Control sender)
        {
            BelroTo.Game.ChatAutomute.MutedPlayers.Remove(_targetPlayerId);
            Hide();
        }
        #endregion

        #region ctor
        /// <summary>
        /// The size adds 40 to each constant, giving 290 by 520; the header is docked at the top
        /// and a top-down flow layout fills the rest.
        /// </summary>
        public ReportingPanel()
        {
            ControlStyle = Gui1.Appearances.WindowThinBorderWithBar;
            Size = new Size(WIDTH + 40, HEIGHT + 40);
            Anchor = AnchorStyle.None;

            title = new Label(Gui1.Appearances.WindowHeader);
            title.Text = "Choose action";
            title.Dock = DockStyle.Top;
            Children.Add(title);

            mainLayout = new FlowLayoutPanel();
            mainLayout.Margin = new Padding(25, CONTENT_MARGIN, 25, 25);
            mainLayout.Dock = DockStyle.Fill;
            mainLayout.FlowDirection = FlowDirection.TopDown;
            mainLayout.WidthTransform = DimensionTransform.Distribute;
            Children.Add(mainLayout);

            Button banVote = new Button(Gui1.Appearances.HudButtonSmall);
            banVote.Text = "Vote for ban";
            banVote.Anchor = AnchorStyle.None;
            banVote.Margin = new Padding(0, 10, 0, 10);
            banVote.Click += (sender) =>
            {
                // When no voting system exists, the null-conditional call skips the proposal
                // silently, yet the panel still hides.
                BelroTo.Game.VotingSystem?.SendVoteProposal(_targetPlayerId, VotingReason.BAN);
                Hide();
            };

            Button kickVote = new Button(Gui1.Appearances.HudButtonSmall);
            kickVote.Text = "Vote for kick";
            kickVote.Anchor = AnchorStyle.None;
            kickVote.Margin = new Padding(0, 10, 0, 10);
            kickVote.Click += (sender) =>
            {
                BelroTo.Game.VotingSystem?.SendVoteProposal(_targetPlayerId, VotingReason.KICK);
                Hide();
            };

            Button muteVote = new Button(Gui1.Appearances.HudButtonSmall);
            muteVote.Text = "Vote for mute";
            muteVote.Anchor = AnchorStyle.None;
            muteVote.Margin = new Padding(0, 10, 0, 10);
            muteVote.Click += (sender) =>
            {
                BelroTo.Game.VotingSystem?.SendVoteProposal(_targetPlayerId, VotingReason.MUTE);
                Hide();
            };

            // No Click handler is attached here; the TargetPlayerId setter adds one, so clicking
            // before any target is set does nothing.
            _autoMuteButton = new Button(Gui1.Appearances.HudButtonSmall);
            _autoMuteButton.Text = "Mute for me only";
            _autoMuteButton.Anchor = AnchorStyle.None;
            _autoMuteButton.Margin = new Padding(0, 10, 0, 10);

            Button closeButton = new Button(Gui1.Appearances.HudButtonSmall);
            closeButton.Text = "Close";
            closeButton.Anchor = AnchorStyle.None;
            closeButton.Margin = new Padding(0, 10, 0, 10);
            closeButton.Click += (sender) =>
            {
                Hide();
            };

            // The array order is the top-to-bottom order of the buttons in the flow layout.
            mainLayout.Children.Add(new Control[] { banVote, kickVote, muteVote, _autoMuteButton, closeButton });
        }
        #endregion

        /// <summary>
        /// Only sets Visible; the switch of mouse and player control happens on the next OnFrame.
        /// </summary>
        public void Show()
        {
            Visible = true;
        }

        /// <summary>
        /// The type check compares exact types, so a subclass of SequentialBattle is treated like
        /// any other mode.
        /// </summary>
        public void Hide()
        {
            Visible = false;

            // when in seq battle the control gui is already disabled so no need to do anything
            if (BelroTo.Game.GetType() != typeof(GameModes.SequentialBattle.SequentialBattle))
            {
                BelroTo.Game.NewGui.MouseEnabled = false;
                PlayerControl.EnableControl = true;
            }
        }

        /// <summary>
        /// Local-only mute toggle; the constructor creates it, and TargetPlayerId sets its text,
        /// visibility and handler.
        /// </summary>
        Button _autoMuteButton;

        /// <summary>
        /// Repeating the input switch on every visible frame reasserts it even if something else
        /// changes it while the panel is open.
        /// </summary>
        protected override void OnFrame(float time)
        {
            base.OnFrame(time);
            if (Visible)
            {
                // when in seq battle the control gui is already disabled so no need to do anything
                if (BelroTo.Game.GetType() != typeof(GameModes.SequentialBattle.SequentialBattle))
                {
                    BelroTo.Game.NewGui.MouseEnabled = true;
                    PlayerControl.EnableControl = false;
                }
            }
        }
    }
}
