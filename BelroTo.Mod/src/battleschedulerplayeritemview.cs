/*
 * Displays one row of a battle scheduler player list: an online indicator, a name label, an
 * attendance label, and accept and decline buttons, all placed at fixed positions in the
 * constructor. Callers attach click handlers through the two SetOn…Clicked methods, which keep
 * their own list of attached handlers so they can detach them later. Setup(string) shows a row
 * with only a name. Setup(dto) reads the player's approval status and online flag and calls the
 * two delegate fields to choose colours, visibility and button state. PlayerCanApprove is invoked
 * without a null check, so it must be assigned before Setup(dto).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk;
using BelroTo.Mod.Gui1;
using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Mod
{
    public class BattleSchedulerPlayerItemView : Control
    {
        private Label PlayerName;
        private Button AcceptButton;
        private Button DeclineButton;
        private Label PlayerOnline;
        private Label Attendance;
        /// <summary>
        /// Called with the row's player in Setup(dto). A true result shows both buttons and the
        /// attendance count, and false hides the accept button.
        /// </summary>
        public CanApproveForTeam PlayerCanApprove;
        /// <summary>
        /// Called with no argument. Only a true result shows the online indicator, and a null
        /// delegate counts the same as false.
        /// </summary>
        public IsApproverDelegate IsApprover;

        /// <summary>
        /// Holds exactly the handlers added to AcceptButton.Click by SetOnAcceptButtonClicked, so a
        /// removal only touches handlers this class added.
        /// </summary>
        private List<ControlEventHandler> AcceptButtonEventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> DeclineButtonEventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// Static, so every row shares these two styles. They are created on the first Setup(dto)
        /// call in which IsApprover returns true.
        /// </summary>
        private static Style playerOfflineStyle = null;
        private static Style playerOnlineStyle = null;

        public BattleSchedulerPlayerItemView()
            : base()
        {
            ControlStyle = null;
            // The height is fixed and the anchors let the row stretch with its parent's width.
            Size = new Size(466.957f, 25f);
            ContentMargin = new Padding(0f);
            Anchor = AnchorStyle.Left|AnchorStyle.Right|AnchorStyle.Top;

            PlayerName = new Label();
            PlayerName.Size = new Size(221f, 23f);
            PlayerName.Position = new Point(18f, 3f);
            PlayerName.Anchor = AnchorStyle.Left|AnchorStyle.Top;
            // Placeholder text, which both Setup overloads replace.
            PlayerName.Text = "Player Name Goes Here";
            PlayerName.Font = Appearances.SongStd.Regular(20);
            PlayerName.ForeColor = new Color(255, 255, 255, 255);
            PlayerName.BackColor = new Color(0, 255, 255, 255);
            PlayerName.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Auto;
            PlayerName.TextAlign = Alignment.MiddleLeft;
            Children.Add(PlayerName);

            // The accept button sits at x 283 and is 93 wide, so it ends at 376, where the decline
            // button starts.
            AcceptButton = new Button(global::BelroTo.Mod.Gui1.Appearances.HudButtonSmallNoContentMargin);
            AcceptButton.Size = new Size(93f, 23f);
            AcceptButton.Position = new Point(283f, 2f);
            AcceptButton.Anchor = AnchorStyle.Left|AnchorStyle.Top;
            AcceptButton.Text = "ACCEPT";
            AcceptButton.Font = Appearances.SongStd.Regular(18);
            AcceptButton.ForeColor = new Color(255, 255, 255, 255);
            AcceptButton.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Auto;
            AcceptButton.TextAlign = Alignment.MiddleCenter;
            Children.Add(AcceptButton);

            DeclineButton = new Button(global::BelroTo.Mod.Gui1.Appearances.HudButtonSmallNoContentMargin);
            DeclineButton.Size = new Size(93f, 23f);
            DeclineButton.Position = new Point(376f, 2f);
            DeclineButton.Anchor = AnchorStyle.Left|AnchorStyle.Top;
            DeclineButton.Text = "DECLINE";
            DeclineButton.Font = Appearances.SongStd.Regular(18);
            DeclineButton.ForeColor = new Color(255, 255, 255, 255);
            DeclineButton.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Auto;
            DeclineButton.TextAlign = Alignment.MiddleCenter;
            Children.Add(DeclineButton);

            PlayerOnline = new Label();
            PlayerOnline.Size = new Size(14f, 14f);
            PlayerOnline.Position = new Point(2f, 9f);
            PlayerOnline.Anchor = AnchorStyle.Left|AnchorStyle.Top;
            // Initial indicator skin. Setup(dto) swaps it for one of the shared styles.
            PlayerOnline.ControlStyle = new Style()
            {
                Skin = Skin.CreateSimple("/mod/ui/misc/playeronline")
            };
            Children.Add(PlayerOnline);

            Attendance = new Label();
            Attendance.Size = new Size(52f, 23f);
            Attendance.Position = new Point(239f, 0f);
            Attendance.Anchor = AnchorStyle.Left|AnchorStyle.Top;
            // Placeholder shown until Setup(dto) writes the real attended/signed-up count.
            Attendance.Text = "100/200";
            Attendance.Font = Appearances.SongStd.Regular(16);
            Attendance.ForeColor = new Color(255, 255, 255, 255);
            Attendance.BackColor = new Color(0, 255, 255, 255);
            Attendance.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Auto;
            Attendance.TextAlign = Alignment.MiddleLeft;
            Children.Add(Attendance);
        }

        /// <summary>
        /// With removeAllExisting true (the default), every tracked handler is detached first, so
        /// after the call only the new handler is attached. With false, the same handler is
        /// detached and re-added, so it is never attached twice and other handlers stay. A null
        /// handler with true clears all handlers. A null handler with false changes nothing.
        /// </summary>
        public void SetOnAcceptButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var existing in AcceptButtonEventHandlers)
                {
                    AcceptButton.Click -= existing;
                }
                AcceptButtonEventHandlers.Clear();
            }
            else if (AcceptButtonEventHandlers.Contains(handler))
            {
                AcceptButton.Click -= handler;
                AcceptButtonEventHandlers.Remove(handler);
            }
            if (handler != null)
            {
                AcceptButton.Click += handler;
                AcceptButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Works the same way as SetOnAcceptButtonClicked, but for DeclineButton and its own
        /// handler list.
        /// </summary>
        public void SetOnDeclineButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var existing in DeclineButtonEventHandlers)
                {
                    DeclineButton.Click -= existing;
                }
                DeclineButtonEventHandlers.Clear();
            }
            else if (DeclineButtonEventHandlers.Contains(handler))
            {
                DeclineButton.Click -= handler;
                DeclineButtonEventHandlers.Remove(handler);
            }
            if (handler != null)
            {
                DeclineButton.Click += handler;
                DeclineButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Shows a bare name row with every other control hidden. The name uses the same colour
        /// Setup(dto) gives accepted players.
        /// </summary>
        public void Setup(string playerName)
        {
            PlayerOnline.Visible = false;
            PlayerName.Text = playerName;
            PlayerName.ForeColor = new Color(0xffb08888);
            AcceptButton.Visible = false;
            DeclineButton.Visible = false;
            Attendance.Visible = false;
        }

        public void Setup(BattleSchedulerPlayerDto player)
        {
            // Comparing to true makes a null IsApprover delegate count as a non-approver.
            if (IsApprover?.Invoke() == true)
            {
                if (playerOfflineStyle == null)
                {
                    playerOfflineStyle = new Style()
                    {
                        Skin = Skin.CreateSimple("/mod/ui/misc/playeroffline")
                    };
                }
                if (playerOnlineStyle == null)
                {
                    playerOnlineStyle = new Style()
                    {
                        Skin = Skin.CreateSimple("/mod/ui/misc/playeronline")
                    };
                }
                // Both styles are non-null at this point because the two checks above create any
                // that are missing.
                PlayerOnline.ControlStyle = player.Online ? playerOnlineStyle : playerOfflineStyle;
                PlayerOnline.Visible = true;
            }
            else
            {
                PlayerOnline.Visible = false;
            }   

            // The colour is chosen before the name is formatted, because the call below reads
            // PlayerName.ForeColor. Declined gives dark red, Accepted gives the same colour as
            // Setup(string), and any other status gives white.
            if (player.ApprovalStatus == ScheduledEventPlayerStatus.Declined)
            {
                PlayerName.ForeColor = Color.DarkRed;
            }
            else if (player.ApprovalStatus == ScheduledEventPlayerStatus.Accepted)
            {
                PlayerName.ForeColor = new Color(0xffb08888);
            }
            else
            {
                PlayerName.ForeColor = Color.White;
            }
            // A null clan tag is passed as an empty string.
            PlayerName.Text = PlayerData.GetTitlesPlayerName(null, player.PlayerName, PlayerName.ForeColor, player.ClanTag ?? "", false);

            if (PlayerCanApprove(player))
            {
                // Font and sizes are captured here and written back below, so the buttons end with
                // the same font and size they had on entry.
                var acceptButtonSize = AcceptButton.Size;
                var declineButtonSize = DeclineButton.Size;
                var buttonFont = AcceptButton.Font;
                // Only Unconfirmed disables Accept. Accepted, Declined and any other status leave
                // it enabled.
                AcceptButton.Enabled = !(player.ApprovalStatus == ScheduledEventPlayerStatus.Unconfirmed);
                // The approver check comes before the Declined check, so an approver whose status
                // is Declined still shows "(Commander)".
                if (player.IsApprover)
                {
                    DeclineButton.Enabled = false;
                    DeclineButton.ForeColor = new Color(150, 150, 150);
                    DeclineButton.Text = "(Commander)";
                }
                else if (player.ApprovalStatus == ScheduledEventPlayerStatus.Declined)
                {
                    DeclineButton.Enabled = false;
                    DeclineButton.ForeColor = new Color(150, 0, 0);
                    DeclineButton.Text = "(Declined)";

                }
                else
                {
                    // Restores the constructor's text and colour, undoing a label such as
                    // "(Declined)" set by an earlier call on this same control.
                    DeclineButton.Enabled = true;
                    DeclineButton.ForeColor = Color.White;
                    DeclineButton.Text = "DECLINE";
                }                
                AcceptButton.Font = buttonFont;
                DeclineButton.Font = buttonFont;
                AcceptButton.Size = acceptButtonSize;
                DeclineButton.Size = declineButtonSize;
                AcceptButton.Visible = true;
                DeclineButton.Visible = true;
                Attendance.Visible = true;
                // For example, 3 attended and 5 signed up display as "3/5".
                Attendance.Text = player.NumAttended + "/" + player.NumSignedUp;
            }
            else
            {
                // Viewers who cannot approve never see Accept. An approver's row still shows a
                // disabled, grey "(Commander)" decline button as a label.
                AcceptButton.Visible = false;
                if (player.IsApprover)
                {
                    DeclineButton.Visible = true;
                    // The size is captured before the change and set back at once, so the button
                    // keeps its current size.
                    var decButtonSize = DeclineButton.Size;
                    DeclineButton.Enabled = false;
                    DeclineButton.Size = decButtonSize;
                    DeclineButton.ForeColor = new Color(150, 150, 150);
                    DeclineButton.Text = "(Commander)";
                    
                }
                else
                {
                    DeclineButton.Visible = false;
                }
                // Attendance is shown only in the approving view above.
                Attendance.Visible = false;
            }
        }
    }
}
