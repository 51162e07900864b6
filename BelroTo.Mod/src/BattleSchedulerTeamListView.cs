/*
 * Builds a fixed-layout window that shows a battle's attacker and defender player lists side by
 * side, with two message boxes whose roles change with the viewer's approver rights. The
 * constructor creates every control once. Callers then drive it through SetHeaders, SetMessages
 * and SetPlayers, and attach click handlers through the SetOn... methods, which track their own
 * handlers so they can be replaced. SetMessages decides which box holds which message, makes
 * approver boxes editable and hooks OnTextChanged. OnTextChanged enables the matching SAVE button
 * and defers a length check to a frame callback. HasUnsavedMessageChanges reads that enabled
 * state, and ClearMessages resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Implements AbstractPlayerListView through the SetOnOKButton override at the end. All other
    /// state lives in the controls and fields below.
    /// </summary>
    public class BattleSchedulerTeamListView : AbstractPlayerListView
    {
        /// <summary>
        /// Signature of the per-player accept and decline callbacks. ListDrawItem passes the
        /// clicked row's control and the DTO that row was built from.
        /// </summary>
        public delegate void ButtonCallbackForPlayer(Control sender, BattleSchedulerPlayerDto player);

        /// <summary>
        /// Child controls, created once in the constructor and never replaced afterwards.
        /// </summary>
        private Button OKButton;
        private Label Title;
        private ListBox AttackerList;
        private ListBox DefenderList;
        private Label AttackersLabel;
        private Label DefendersLabel;
        private TextBox AttackerMessageBox;
        private TextBox DefenderMessageBox;
        private Label AttackerMessageLabel;
        private Label DefenderMessageLabel;
        private Button SignUpMessageSaveButton;
        private Button TeamMessageSaveButton;

        private Label AttackerNameLabel;
        private Label AttackerAttendanceLabel;
        private Label DefenderNameLabel;
        private Label DefenderAttendanceLabel;

        /// <summary>
        /// The lambdas built in ListDrawItem read these fields when a button is clicked, rather
        /// than copying them. Assigning a new callback therefore also affects rows already drawn,
        /// and a callback must be set before a row's button is clicked.
        /// </summary>
        public ButtonCallbackForPlayer OnAcceptButtonClickedForPlayer;
        public ButtonCallbackForPlayer OnDeclineButtonClickedForPlayer;
        /// <summary>
        /// Copied onto each player row view every time ListDrawItem draws a row.
        /// </summary>
        public CanApproveForTeam PlayerCanApprove;
        public IsApproverDelegate IsApprover;

        /// <summary>
        /// These limits are passed to LimitWordSize and stay 0 until SetMessages makes the matching
        /// box editable. Each branch that subscribes a box to OnTextChanged also sets that box's
        /// limit to 140, so the limit is set before a validator can be scheduled for that box.
        /// </summary>
        private int maxAttackerMessageLength;
        private int maxDefenderMessageLength;

        /// <summary>
        /// Each list mirrors what this view has attached to one button's Click event, because the
        /// event itself cannot be enumerated here. The SetOn...Clicked methods keep each list and
        /// its event in step.
        /// </summary>
        private List<ControlEventHandler> OKButtonEventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> SignUpMessageSaveButtonEventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> TeamMessageSaveButtonEventHandlers = new List<ControlEventHandler>();

        /// <summary>
        /// Set by SetMessages to 1 for the attacker side, 2 for the defender side, or -1 when the
        /// viewer cannot edit that message. When several messages of one kind arrive, the last one
        /// processed decides.
        /// </summary>
        public int TeamForSignUpMessageSave;
        public int TeamForTeamMessageSave;

        /// <summary>
        /// Nothing is rebuilt later. The Set... methods only change the text, visibility,
        /// appearance and items of the instances made here.
        /// </summary>
        public BattleSchedulerTeamListView()
        {
            this.ControlStyle = Appearances.WindowThinBorderWithBar;
            // All positions below are in this 1000 by 670.883 frame. The Title at y 633.383 is
            // anchored Top and the OK button at y 17 is anchored Bottom, which matches y growing
            // toward the top edge.
            this.Size = new Size(1000f, 670.883f);
            this.ContentMargin = new Padding(0f);
            this.Anchor = AnchorStyle.None;

            // Controls Initializations
            this.OKButton = new Button(Appearances.HudButtonSmall);
            OKButton.Size = new Size(212f, 39f);
            OKButton.Position = new Point(396.25f, 17f);
            OKButton.Anchor = AnchorStyle.Bottom;
            OKButton.Text = "OK";
            OKButton.Font = Appearances.SongStd.Regular(20f);
            OKButton.ForeColor = new Color(255, 255, 255, 255);
            OKButton.TextSizing = TextSizing.Scale;
            OKButton.TextAlign = Alignment.TopCenter;
            this.Children.Add(OKButton);

            this.Title = new Label();
            Title.Size = new Size(212f, 23f);
            Title.Position = new Point(396.25f, 633.383f);
            Title.Anchor = AnchorStyle.Top;
            Title.Text = "PLAYERS";
            Title.Font = Appearances.SongStd.Regular(20f);
            Title.ForeColor = new Color(255, 255, 255, 255);
            Title.TextSizing = TextSizing.Scale;
            Title.TextAlign = Alignment.MiddleCenter;
            this.Children.Add(Title);

            // The two lists split the width: attackers span x 17.5 to 495.5 and defenders x 511 to
            // 987. Both start at y 193 with a height of 358.
            this.AttackerList = new ListBox(Appearances.ListBox);
            AttackerList.Size = new Size(478f, 358f);
            AttackerList.Position = new Point(17.5f, 193f);
            AttackerList.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
            AttackerList.Text = "";
            AttackerList.Font = Appearances.SongStd.Regular(30f);
            AttackerList.ForeColor = new Color(255, 255, 255, 255);
            AttackerList.SelectionMode = SelectionMode.One;
            this.Children.Add(AttackerList);

            this.DefenderList = new ListBox(Appearances.ListBox);
            DefenderList.Size = new Size(476f, 358f);
            DefenderList.Position = new Point(511f, 193f);
            DefenderList.Anchor = AnchorStyle.Bottom | AnchorStyle.Right;
            DefenderList.Text = "";
            DefenderList.Font = Appearances.SongStd.Regular(30f);
            DefenderList.ForeColor = new Color(255, 255, 255, 255);
            DefenderList.BackColor = new Color(0, 0, 0, 0);
            DefenderList.SelectionMode = SelectionMode.One;
            this.Children.Add(DefenderList);

            this.AttackersLabel = new Label();
            AttackersLabel.Size = new Size(212f, 23f);
            AttackersLabel.Position = new Point(138.5f, 580.383f);
            AttackersLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            AttackersLabel.Text = "ATTACKERS";
            AttackersLabel.Font = Appearances.SongStd.Regular(20f);
            AttackersLabel.ForeColor = new Color(255, 255, 255, 255);
            AttackersLabel.BackColor = new Color(0, 255, 255, 255);
            AttackersLabel.TextSizing = TextSizing.Scale;
            AttackersLabel.TextAlign = Alignment.MiddleCenter;
            this.Children.Add(AttackersLabel);

            this.DefendersLabel = new Label();
            DefendersLabel.Size = new Size(212f, 23f);
            DefendersLabel.Position = new Point(646f, 580.383f);
            DefendersLabel.Anchor = AnchorStyle.Top | AnchorStyle.Right;
            DefendersLabel.Text = "DEFENDERS";
            DefendersLabel.Font = Appearances.SongStd.Regular(20f);
            DefendersLabel.ForeColor = new Color(255, 255, 255, 255);
            DefendersLabel.BackColor = new Color(0, 255, 255, 255);
            DefendersLabel.TextSizing = TextSizing.Scale;
            DefendersLabel.TextAlign = Alignment.MiddleCenter;
            this.Children.Add(DefendersLabel);

            // Message boxes start empty. SetMessages later decides their text, ReadOnly state,
            // appearance and visibility.
            this.AttackerMessageBox = new TextBox(Appearances.TextBox);
            AttackerMessageBox.Size = new Size(480.5f, 93f);
            AttackerMessageBox.Position = new Point(14.5f, 62f);
            AttackerMessageBox.Anchor = AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right;
            AttackerMessageBox.Text = "";
            AttackerMessageBox.Font = Appearances.SongStd.Regular(20f);
            AttackerMessageBox.ForeColor = new Color(255, 255, 255, 255);
            AttackerMessageBox.BackColor = new Color(0, 0, 0, 0);
            AttackerMessageBox.Multiline = true;
            AttackerMessageBox.TextAlign = Alignment.TopLeft;
            this.Children.Add(AttackerMessageBox);

            this.DefenderMessageBox = new TextBox(Appearances.TextBox);
            DefenderMessageBox.Size = new Size(476f, 93f);
            DefenderMessageBox.Position = new Point(507f, 62f);
            DefenderMessageBox.Anchor = AnchorStyle.Bottom | AnchorStyle.Right;
            DefenderMessageBox.Text = "";
            DefenderMessageBox.Font = Appearances.SongStd.Regular(20f);
            DefenderMessageBox.ForeColor = new Color(255, 255, 255, 255);
            DefenderMessageBox.BackColor = new Color(0, 0, 0, 0);
            DefenderMessageBox.Multiline = true;
            DefenderMessageBox.TextAlign = Alignment.TopLeft;
            this.Children.Add(DefenderMessageBox);

            this.AttackerMessageLabel = new Label();
            AttackerMessageLabel.Size = new Size(272f, 23f);
            AttackerMessageLabel.Position = new Point(114.5f, 163f);
            AttackerMessageLabel.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
            AttackerMessageLabel.Text = "TEAM MESSAGE";
            AttackerMessageLabel.Font = Appearances.SongStd.Regular(20f);
            AttackerMessageLabel.ForeColor = new Color(255, 255, 255, 255);
            AttackerMessageLabel.BackColor = new Color(0, 255, 255, 255);
            AttackerMessageLabel.TextSizing = TextSizing.Scale;
            AttackerMessageLabel.TextAlign = Alignment.MiddleCenter;
            this.Children.Add(AttackerMessageLabel);

            this.DefenderMessageLabel = new Label();
            DefenderMessageLabel.Size = new Size(272f, 23f);
            DefenderMessageLabel.Position = new Point(618.5f, 163f);
            DefenderMessageLabel.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
            DefenderMessageLabel.Text = "TEAM MESSAGE";
            DefenderMessageLabel.Font = Appearances.SongStd.Regular(20f);
            DefenderMessageLabel.ForeColor = new Color(255, 255, 255, 255);
            DefenderMessageLabel.BackColor = new Color(0, 255, 255, 255);
            DefenderMessageLabel.TextSizing = TextSizing.Scale;
            DefenderMessageLabel.TextAlign = Alignment.MiddleCenter;
            this.Children.Add(DefenderMessageLabel);

            // Sits at the right edge of the left message box (412.25 + 83 = 495.25). OnTextChanged
            // enables it when AttackerMessageBox changes.
            this.SignUpMessageSaveButton = new Button(Appearances.HudButtonSmall);
            SignUpMessageSaveButton.Size = new Size(83f, 34f);
            SignUpMessageSaveButton.Position = new Point(412.25f, 64f);
            SignUpMessageSaveButton.Anchor = AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right;
            SignUpMessageSaveButton.Text = "SAVE";
            SignUpMessageSaveButton.Font = Appearances.SongStd.Regular(16f);
            SignUpMessageSaveButton.ForeColor = new Color(255, 255, 255, 255);
            SignUpMessageSaveButton.TextSizing = TextSizing.Scale;
            SignUpMessageSaveButton.TextAlign = Alignment.TopCenter;
            this.Children.Add(SignUpMessageSaveButton);

            // Sits at the right edge of the right message box (904 + 83 = 987). OnTextChanged
            // enables it when DefenderMessageBox changes.
            this.TeamMessageSaveButton = new Button(Appearances.HudButtonSmall);
            TeamMessageSaveButton.Size = new Size(83f, 34f);
            TeamMessageSaveButton.Position = new Point(904f, 64f);
            TeamMessageSaveButton.Anchor = AnchorStyle.Bottom | AnchorStyle.Right;
            TeamMessageSaveButton.Text = "SAVE";
            TeamMessageSaveButton.Font = Appearances.SongStd.Regular(16f);
            TeamMessageSaveButton.ForeColor = new Color(255, 255, 255, 255);
            TeamMessageSaveButton.TextSizing = TextSizing.Scale;
            TeamMessageSaveButton.TextAlign = Alignment.TopCenter;
            this.Children.Add(TeamMessageSaveButton);

            this.AttackerNameLabel = new Label();
            AttackerNameLabel.Size = new Size(161f, 22f);
            AttackerNameLabel.Position = new Point(37.5f, 548f);
            AttackerNameLabel.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
            AttackerNameLabel.Text = "NAME";
            AttackerNameLabel.Font = Appearances.SongStd.Regular(14f);
            AttackerNameLabel.ForeColor = new Color(255, 255, 255, 255);
            AttackerNameLabel.BackColor = new Color(0, 255, 255, 255);
            AttackerNameLabel.TextSizing = TextSizing.Scale;
            AttackerNameLabel.TextAlign = Alignment.TopLeft;
            this.Children.Add(AttackerNameLabel);

            // SetHeaders shows or hides the attendance headers for each side.
            this.AttackerAttendanceLabel = new Label();
            AttackerAttendanceLabel.Size = new Size(161f, 22f);
            AttackerAttendanceLabel.Position = new Point(257.5f, 548f);
            AttackerAttendanceLabel.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
            AttackerAttendanceLabel.Text = "ATTENDANCE";
            AttackerAttendanceLabel.Font = Appearances.SongStd.Regular(14f);
            AttackerAttendanceLabel.ForeColor = new Color(255, 255, 255, 255);
            AttackerAttendanceLabel.BackColor = new Color(0, 255, 255, 255);
            AttackerAttendanceLabel.TextSizing = TextSizing.Scale;
            AttackerAttendanceLabel.TextAlign = Alignment.TopLeft;
            this.Children.Add(AttackerAttendanceLabel);


            this.DefenderNameLabel = new Label();
            DefenderNameLabel.Size = new Size(161f, 22f);
            DefenderNameLabel.Position = new Point(530.5f, 548f);
            DefenderNameLabel.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
            DefenderNameLabel.Text = "NAME";
            DefenderNameLabel.Font = Appearances.SongStd.Regular(14f);
            DefenderNameLabel.ForeColor = new Color(255, 255, 255, 255);
            DefenderNameLabel.BackColor = new Color(0, 255, 255, 255);
            DefenderNameLabel.TextSizing = TextSizing.Scale;
            DefenderNameLabel.TextAlign = Alignment.TopLeft;
            this.Children.Add(DefenderNameLabel);

            this.DefenderAttendanceLabel = new Label();
            DefenderAttendanceLabel.Size = new Size(161f, 22f);
            DefenderAttendanceLabel.Position = new Point(750.5f, 548f);
            DefenderAttendanceLabel.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
            DefenderAttendanceLabel.Text = "ATTENDANCE";
            DefenderAttendanceLabel.Font = Appearances.SongStd.Regular(14f);
            DefenderAttendanceLabel.ForeColor = new Color(255, 255, 255, 255);
            DefenderAttendanceLabel.BackColor = new Color(0, 255, 255, 255);
            DefenderAttendanceLabel.TextSizing = TextSizing.Scale;
            DefenderAttendanceLabel.TextAlign = Alignment.TopLeft;
            this.Children.Add(DefenderAttendanceLabel);

        } // end BattleSchedulerTeamListView constructor

        /// <summary>
        /// With removeAllExisting true, every handler previously attached here is detached first,
        /// so the button ends with at most the new one. With false, the given handler is detached
        /// only if already tracked and then reattached, so repeated calls never stack duplicates
        /// while other handlers stay. A null handler only performs the removal.
        /// </summary>
        public void SetOnOKButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in OKButtonEventHandlers)
                {
                    OKButton.Click -= h;
                }
                OKButtonEventHandlers.Clear();
            }
            else if (OKButtonEventHandlers.Contains(handler))
            {
                OKButton.Click -= handler;
                OKButtonEventHandlers.Remove(handler);
            }
            // Null is never added, so the tracking list holds only attached handlers and the
            // Contains check above is false for a null handler.
            if (handler != null)
            {
                OKButton.Click += handler;
                OKButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same replace and add rules as SetOnOKButtonClicked, applied to the sign-up SAVE button
        /// and its tracking list.
        /// </summary>
        public void SetOnSignUpMessageSaveButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in SignUpMessageSaveButtonEventHandlers)
                {
                    SignUpMessageSaveButton.Click -= h;
                }
                SignUpMessageSaveButtonEventHandlers.Clear();
            }
            else if (SignUpMessageSaveButtonEventHandlers.Contains(handler))
            {
                SignUpMessageSaveButton.Click -= handler;
                SignUpMessageSaveButtonEventHandlers.Remove(handler);
            }
            if (handler != null)
            {
                SignUpMessageSaveButton.Click += handler;
                SignUpMessageSaveButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same replace and add rules as SetOnOKButtonClicked, applied to the team SAVE button and
        /// its tracking list.
        /// </summary>
        public void SetOnTeamMessageSaveButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in TeamMessageSaveButtonEventHandlers)
                {
                    TeamMessageSaveButton.Click -= h;
                }
                TeamMessageSaveButtonEventHandlers.Clear();
            }
            else if (TeamMessageSaveButtonEventHandlers.Contains(handler))
            {
                TeamMessageSaveButton.Click -= handler;
                TeamMessageSaveButtonEventHandlers.Remove(handler);
            }
            if (handler != null)
            {
                TeamMessageSaveButton.Click += handler;
                TeamMessageSaveButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Checks whether either message has unsaved changes
        /// </summary>
        public bool HasUnsavedMessageChanges()
        {
            // Sign-up message
            if(SignUpMessageSaveButton.Visible && SignUpMessageSaveButton.Enabled)
            {
                // A SAVE button counts as pending only while it is both shown and enabled.
                // SetMessages hides buttons the viewer may not use, OnTextChanged enables a shown
                // one after an edit, and ClearMessages disables both.
                return true;
            }
            // Team message
            if (TeamMessageSaveButton.Visible && TeamMessageSaveButton.Enabled)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the left box's text. For a defender approver this box holds the defender sign-up
        /// message, because SetMessages routes it there.
        /// </summary>
        public string GetAttackerMessageText()
        {
            return AttackerMessageBox.Text;
        }

        /// <summary>
        /// Returns the right box's text. For an attack approver this box holds the attacker team
        /// message (OneAttacker), routed there by SetMessages.
        /// </summary>
        public string GetDefenderMessageText()
        {
            return DefenderMessageBox.Text;
        }

        /// <summary>
        /// Marks both messages as having no pending change by disabling their SAVE buttons; the box
        /// texts are left as they are. HasUnsavedMessageChanges then returns false until the next
        /// edit.
        /// </summary>
        public void ClearMessages()
        {
            EnableTeamMessageSaveButton(false);
            EnableSignUpMessageSaveButton(false);
        }

        /// <summary>
        /// Captures Size and Font before toggling Enabled and writes them back afterwards, so the
        /// button keeps its constructor layout whatever the Enabled change does to them.
        /// </summary>
        public void EnableTeamMessageSaveButton(bool enabled)
        {
            var tempSize = TeamMessageSaveButton.Size;
            var tempFont = TeamMessageSaveButton.Font;
            TeamMessageSaveButton.Enabled = enabled;
            TeamMessageSaveButton.Size = tempSize;
            TeamMessageSaveButton.Font = tempFont;
        }

        /// <summary>
        /// Same Size and Font preservation as EnableTeamMessageSaveButton, applied to the sign-up
        /// button.
        /// </summary>
        public void EnableSignUpMessageSaveButton(bool enabled)
        {
            var tempSize = SignUpMessageSaveButton.Size;
            var tempFont = SignUpMessageSaveButton.Font;
            SignUpMessageSaveButton.Enabled = enabled;
            SignUpMessageSaveButton.Size = tempSize;
            SignUpMessageSaveButton.Font = tempFont;
        }

        /// <summary>
        /// Shows each side's ATTENDANCE header only to an approver of that side. The NAME headers
        /// are not touched.
        /// </summary>
        public void SetHeaders(bool isAttackApprover, bool isDefendApprover)
        {
            AttackerAttendanceLabel.Visible = isAttackApprover;
            DefenderAttendanceLabel.Visible = isDefendApprover;
        }

        /// <summary>
        /// Rebuilds the message area from the given list, with each message type picking a box and
        /// a label. For non-approvers, attacker messages go left and defender messages go right. An
        /// approver gets the sign-up message on the left beside its SAVE button and the team
        /// message on the right beside the other. Boxes and labels that receive no message end up
        /// hidden.
        /// </summary>
        public void SetMessages(List<BattleSchedulerEventMessageDto> messages, bool isAttackApprover, bool isDefendApprover)
        {
            bool attackMessageSetup = false;
            bool defendMessageSetup = false;
            // Detaches OnTextChanged from both boxes before any Text assignment, so the loop sets
            // message text without this view's handler attached. The handler is reattached only to
            // boxes the viewer may edit.
            AttackerMessageBox.TextChanged -= OnTextChanged;
            DefenderMessageBox.TextChanged -= OnTextChanged;
            // Both SAVE buttons start hidden, and a branch shows one only for an approver; the
            // last matching message decides. For example, an EventOwnerAttacker message with
            // isAttackApprover true shows the sign-up button, but a later EventOwnerDefender
            // message with isDefendApprover false hides it again.
            this.SignUpMessageSaveButton.Visible = false;
            this.TeamMessageSaveButton.Visible = false;
            foreach (var message in messages)
            {
                TextBox textbox = null;
                Control label = null;
                switch (message.Type)
                {
                    case BattleSchedulerEventMessageDto.MessageType.EventOwnerAttacker:
                        textbox = this.AttackerMessageBox;
                        label = this.AttackerMessageLabel;
                        // Given text replaces the box only when there is no pending edit. If the
                        // sign-up SAVE button is still enabled and the viewer can edit, the typed
                        // text is kept. Enabled is tested rather than Visible because Visible was
                        // just reset above.
                        if (!(this.SignUpMessageSaveButton.Enabled && isAttackApprover))
                        {
                            textbox.Text = message.Message;
                        }
                        label.Text = isAttackApprover ? "ATTACKER SIGN UP MESSAGE" : "ATTACKER MESSAGE";
                        textbox.ReadOnly = !isAttackApprover;
                        if (isAttackApprover)
                        {
                            // Set together with the subscription so that ValidateAttackMessage has
                            // a limit when it runs for this box.
                            this.maxAttackerMessageLength = 140;
                            textbox.TextChanged += OnTextChanged;
                        }
                        {
                            // Size is captured and restored around the Appearance change so the
                            // box keeps its constructor layout. Editable boxes use the TextBox
                            // look and read-only boxes the transparent look.
                            var tempSize = textbox.Size;
                            textbox.Appearance = isAttackApprover ? Appearances.TextBox : Appearances.TextBoxTransparent;
                            textbox.Size = tempSize;
                        }
                        this.SignUpMessageSaveButton.Visible = isAttackApprover;
                        TeamForSignUpMessageSave = isAttackApprover ? 1 : -1;
                        break;
                    case BattleSchedulerEventMessageDto.MessageType.EventOwnerDefender:
                        // A defender approver edits the sign-up message in the left box beside the
                        // sign-up SAVE button, so the target box flips on isDefendApprover.
                        textbox = isDefendApprover ? this.AttackerMessageBox : this.DefenderMessageBox;
                        label = isDefendApprover ? this.AttackerMessageLabel : this.DefenderMessageLabel;
                        if (!(SignUpMessageSaveButton.Enabled && isDefendApprover))
                        {
                            textbox.Text = message.Message;
                        }
                        label.Text = isDefendApprover ? "DEFENDER SIGN UP MESSAGE" : "DEFENDER MESSAGE";
                        textbox.ReadOnly = !isDefendApprover;
                        if (isDefendApprover)
                        {
                            // In this branch the box is the left one, so it sets the attacker-side
                            // limit that ValidateAttackMessage reads for that box.
                            this.maxAttackerMessageLength = 140;
                            textbox.TextChanged += OnTextChanged;
                        }
                        {
                            var tempSize = textbox.Size;
                            textbox.Appearance = isDefendApprover ? Appearances.TextBox : Appearances.TextBoxTransparent;
                            textbox.Size = tempSize;
                        }
                        this.SignUpMessageSaveButton.Visible = isDefendApprover;
                        // 2 marks the defender side; -1 leaves the sign-up save without a team.
                        TeamForSignUpMessageSave = isDefendApprover ? 2 : -1;
                        break;
                    case BattleSchedulerEventMessageDto.MessageType.OneAttacker:
                        // An attack approver edits the team message in the right box beside the
                        // team SAVE button. Other viewers see it on the left, attacker side.
                        textbox = isAttackApprover ? this.DefenderMessageBox : this.AttackerMessageBox;
                        label = isAttackApprover ? this.DefenderMessageLabel : this.AttackerMessageLabel;
                        // Same pending-edit guard as the sign-up cases, tested against the team
                        // SAVE button.
                        if (!(TeamMessageSaveButton.Enabled && isAttackApprover))
                        {
                            textbox.Text = message.Message;
                        }
                        label.Text = isAttackApprover ? "ATTACKER TEAM MESSAGE" : "TEAM MESSAGE";
                        textbox.ReadOnly = !isAttackApprover;
                        if (isAttackApprover)
                        {
                            // In this branch the box is the right one, so it sets the
                            // defender-side limit that ValidateDefendMessage reads.
                            this.maxDefenderMessageLength = 140;
                            textbox.TextChanged += OnTextChanged;
                        }
                        {
                            var tempSize = textbox.Size;
                            textbox.Appearance = isAttackApprover ? Appearances.TextBox : Appearances.TextBoxTransparent;
                            textbox.Size = tempSize;
                        }
                        this.TeamMessageSaveButton.Visible = isAttackApprover;
                        TeamForTeamMessageSave = isAttackApprover ? 1 : -1;
                        break;
                    case BattleSchedulerEventMessageDto.MessageType.OneDefender:
                        textbox = this.DefenderMessageBox;
                        label = this.DefenderMessageLabel;
                        if (!(TeamMessageSaveButton.Enabled && isDefendApprover))
                        {
                            textbox.Text = message.Message;
                        }
                        label.Text = isDefendApprover ? "DEFENDER TEAM MESSAGE" : "TEAM MESSAGE";
                        textbox.ReadOnly = !isDefendApprover;
                        if (isDefendApprover)
                        {
                            this.maxDefenderMessageLength = 140;
                            textbox.TextChanged += OnTextChanged;
                        }
                        {
                            var tempSize = textbox.Size;
                            textbox.Appearance = isDefendApprover ? Appearances.TextBox : Appearances.TextBoxTransparent;
                            textbox.Size = tempSize;
                        }
                        this.TeamMessageSaveButton.Visible = isDefendApprover;
                        TeamForTeamMessageSave = isDefendApprover ? 2 : -1;
                        break;
                }
                // Records which box was filled, whichever message type filled it, so boxes no
                // message used can be hidden after the loop.
                if(textbox != null)
                {
                    if(textbox == this.AttackerMessageBox)
                    {
                        attackMessageSetup = true;
                    }
                    if(textbox == this.DefenderMessageBox)
                    {
                        defendMessageSetup = true;
                    }
                    textbox.Visible = true;
                }
                if(label != null)
                {
                    label.Visible = true;
                }
            }
            // With an empty list, both boxes and both labels end hidden, and both SAVE buttons
            // stay hidden from the reset above.
            if (!attackMessageSetup)
            {
                AttackerMessageBox.Visible = false;
                AttackerMessageLabel.Visible = false;
            }
            if (!defendMessageSetup)
            {
                DefenderMessageBox.Visible = false;
                DefenderMessageLabel.Visible = false;
            }
        }

        /// <summary>
        /// Runs only for boxes the viewer may edit, since SetMessages subscribes no others. It
        /// enables a SAVE button only if SetMessages showed it, so HasUnsavedMessageChanges ignores
        /// hidden buttons.
        /// </summary>
        private void OnTextChanged(Control sender)
        {
            if (sender == this.AttackerMessageBox)
            {
                // The length check is not run inside the event. ValidateAttackMessage is handed to
                // BattleEvent.BattleFrameStarted with true, and the validator passes itself with
                // false as its first step.
                BattleEvent.BattleFrameStarted(ValidateAttackMessage, true);
                if (SignUpMessageSaveButton.Visible)
                {
                    EnableSignUpMessageSaveButton(true);
                }
            }
            if (sender == this.DefenderMessageBox)
            {
                BattleEvent.BattleFrameStarted(ValidateDefendMessage, true);
                if (TeamMessageSaveButton.Visible)
                {
                    EnableTeamMessageSaveButton(true);
                }
            }
        }

        /// <summary>
        /// Trims the left box through LimitWordSize with maxAttackerMessageLength and 25.
        /// OnTextChanged is detached around the call so the validator's own edits do not re-enter
        /// it, re-enabling SAVE and scheduling this check again. The handler is reattached
        /// afterwards.
        /// </summary>
        private void ValidateAttackMessage(float time)
        {
            BattleEvent.BattleFrameStarted(ValidateAttackMessage, false);
            AttackerMessageBox.TextChanged -= OnTextChanged;
            AttackerMessageBox.LimitWordSize(maxAttackerMessageLength, 25);
            AttackerMessageBox.TextChanged += OnTextChanged;
        }

        /// <summary>
        /// Right-box counterpart of ValidateAttackMessage, using maxDefenderMessageLength with the
        /// same detach and reattach around LimitWordSize.
        /// </summary>
        private void ValidateDefendMessage(float time)
        {
            BattleEvent.BattleFrameStarted(ValidateDefendMessage, false);
            DefenderMessageBox.TextChanged -= OnTextChanged;
            DefenderMessageBox.LimitWordSize(maxDefenderMessageLength, 25);
            DefenderMessageBox.TextChanged += OnTextChanged;
        }

        /// <summary>
        /// Fills one list: attackers true selects the left list and false the right. Removing and
        /// then adding ListDrawItem keeps one subscription from this method however often it is
        /// called.
        /// </summary>
        public void SetPlayers(IList<BattleSchedulerPlayerDto> data, bool attackers, int playersIncludingUnapproved)
        {
            var list = attackers ? AttackerList : DefenderList;
            list.DrawMode = DrawMode.OwnerDrawVariable;
            list.DrawItem -= this.ListDrawItem;
            list.DrawItem += this.ListDrawItem;
            // Player DTOs are held as objects so that a plain string row can follow them.
            var items = data.ToList<object>();
            // Adds a summary row when more players exist than were passed in. For example, 3 DTOs
            // with playersIncludingUnapproved 5 add "+ 2 more awaiting approval", while a count of
            // 3 or less adds nothing.
            if (playersIncludingUnapproved > data.Count)
            {
                items.Add("+ " +((playersIncludingUnapproved - data.Count).ToString() + " more awaiting approval"));
            }
            // A new collection replaces the previous items on every call instead of updating them.
            list.Items = new System.Collections.ObjectModel.ObservableCollection<object>(items);
            list.SelectionMode = SelectionMode.One;
        }

        /// <summary>
        /// Builds a fresh row view on every draw request and returns it through e.Control. DTO rows
        /// get the approval delegates and accept and decline callbacks bound to that DTO. Any other
        /// item goes to Setup as a string; an item that is not a string arrives there as null.
        /// </summary>
        protected virtual void ListDrawItem(Control sender, DrawItemEventArgs<object> e)
        {
            var item = new BattleSchedulerPlayerItemView();
            if(e.Item is BattleSchedulerPlayerDto)
            {
                var data = (BattleSchedulerPlayerDto)e.Item;
                item.PlayerCanApprove = this.PlayerCanApprove;
                item.IsApprover = this.IsApprover;
                // The lambdas capture data, so each row reports its own player. They read the
                // callback fields only when clicked.
                item.SetOnAcceptButtonClicked(c => { OnAcceptButtonClickedForPlayer(c, data); }, true);
                item.SetOnDeclineButtonClicked(c => { OnDeclineButtonClickedForPlayer(c, data); }, true);
                item.Setup(data);
            }
            else
            {
                item.Setup(e.Item as string);
            }
            e.Control = item;
        }

        // From AbstractPlayerListView
        override public void SetOnOKButton(ControlEventHandler handler)
        {
            // Uses replace-all mode, so this base-class entry point leaves the OK button with one
            // tracked handler, or none for null.
            SetOnOKButtonClicked(handler, true);
        }
    } // end BattleSchedulerTeamListView

}
