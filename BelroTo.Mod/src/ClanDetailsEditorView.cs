/*
 * Builds a fixed-layout clan editing form and moves its values to and from a ClanDetailsDto. The
 * constructor creates, positions and attaches every child control. SetFromDetails copies a DTO
 * into the controls, and PopulateDetails writes the trimmed control values back into a DTO the
 * caller supplies. Click handlers for the two buttons are kept in lists so they can be swapped
 * later. Length limits apply only after SetTextLimits is called; the trimming then runs from a
 * callback passed to BattleEvent.BattleFrameStarted, not inside the TextChanged handler.
 */
using System.Collections.Generic;
using System;
using BelroTo.Sdk.Internals;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common;

namespace BelroTo.Mod
{
    using Sdk = global::BelroTo.Sdk.Gui;

    /// <summary>
    /// A form control with fourteen private child controls. Callers reach them only through the
    /// public setters and the two DTO methods.
    /// </summary>
    public class ClanDetailsEditorView : Sdk.Control
    {
        /// <summary>
        /// Lays out a 1024.176 by 576 form. Rows sit at y values 543 (name), 502 and 438
        /// (description), 399 and 395 (privacy), 368 and 359 (tag), and 325 (server). The error
        /// label is at 95 and the buttons at 10. Every input's right edge lands at 214 + 791.176 =
        /// 1005.176, which matches the disband button's 859.176 + 146.
        /// </summary>
        public ClanDetailsEditorView()
        {
            this.ControlStyle = null;
            this.Size = new Sdk.Size(1024.176f, 576f);
            this.ContentMargin = new Sdk.Padding(0f);
            this.Anchor = Sdk.AnchorStyle.LeftRightBottom;
            ClanNameLabel = new Sdk.Label();
            this.ClanNameLabel.Size = new Sdk.Size(108f, 23f);
            this.ClanNameLabel.Position = new Sdk.Point(10f, 543f);
            this.ClanNameLabel.Anchor = Sdk.AnchorStyle.TopLeft;
            this.ClanNameLabel.Text = "NAME";
            this.ClanNameLabel.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.ClanNameLabel.ForeColor = new Color(255, 255, 255, 255);
            this.ClanNameLabel.BackColor = new Color(0, 255, 255, 255);
            this.ClanNameLabel.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Fit;
            this.ClanNameLabel.TextAlign = Sdk.Alignment.BottomLeft;

            Children.Add(ClanNameLabel);
            // The name box is single-line and starts empty. It only gets a length cap if
            // SetTextLimits is called.
            ClanName = new Sdk.TextBox(Gui1.Appearances.TextBox);
            this.ClanName.Size = new Sdk.Size(791.176f, 23f);
            this.ClanName.Position = new Sdk.Point(214f, 543f);
            this.ClanName.Anchor = Sdk.AnchorStyle.LeftRightTop;
            this.ClanName.Text = "";
            this.ClanName.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.ClanName.ForeColor = new Color(255, 255, 255, 255);
            this.ClanName.Multiline = false;
            this.ClanName.TextAlign = Sdk.Alignment.BottomLeft;
            Children.Add(ClanName);
            ClanDescriptionLabel = new Sdk.Label();
            this.ClanDescriptionLabel.Size = new Sdk.Size(134f, 23f);
            this.ClanDescriptionLabel.Position = new Sdk.Point(10f, 502f);
            this.ClanDescriptionLabel.Anchor = Sdk.AnchorStyle.TopLeft;
            this.ClanDescriptionLabel.Text = "DESCRIPTION";
            this.ClanDescriptionLabel.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.ClanDescriptionLabel.ForeColor = new Color(255, 255, 255, 255);
            this.ClanDescriptionLabel.BackColor = new Color(0, 255, 255, 255);
            this.ClanDescriptionLabel.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Fit;
            this.ClanDescriptionLabel.TextAlign = Sdk.Alignment.BottomLeft;

            Children.Add(ClanDescriptionLabel);
            // The description is the only multiline box, which is why it is 87 high while the
            // other inputs are 23.
            ClanDescription = new Sdk.TextBox(Gui1.Appearances.TextBox);
            this.ClanDescription.Size = new Sdk.Size(791.176f, 87f);
            this.ClanDescription.Position = new Sdk.Point(214f, 438f);
            this.ClanDescription.Anchor = Sdk.AnchorStyle.LeftRightTop;
            this.ClanDescription.Text = "";
            this.ClanDescription.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.ClanDescription.ForeColor = new Color(255, 255, 255, 255);
            this.ClanDescription.BackColor = new Color(0, 0, 0, 0);
            this.ClanDescription.Multiline = true;
            this.ClanDescription.TextAlign = Sdk.Alignment.BottomLeft;
            Children.Add(ClanDescription);
            ClanPrivacyLabel = new Sdk.Label();
            this.ClanPrivacyLabel.Size = new Sdk.Size(117f, 32f);
            this.ClanPrivacyLabel.Position = new Sdk.Point(10f, 395f);
            this.ClanPrivacyLabel.Anchor = Sdk.AnchorStyle.TopLeft;
            this.ClanPrivacyLabel.Text = "PRIVACY";
            this.ClanPrivacyLabel.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.ClanPrivacyLabel.ForeColor = new Color(255, 255, 255, 255);
            this.ClanPrivacyLabel.BackColor = new Color(0, 255, 255, 255);
            this.ClanPrivacyLabel.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Fit;
            this.ClanPrivacyLabel.TextAlign = Sdk.Alignment.BottomLeft;

            Children.Add(ClanPrivacyLabel);
            ClanTagLabel = new Sdk.Label();
            this.ClanTagLabel.Size = new Sdk.Size(117f, 32f);
            this.ClanTagLabel.Position = new Sdk.Point(10f, 359f);
            this.ClanTagLabel.Anchor = Sdk.AnchorStyle.TopLeft;
            this.ClanTagLabel.Text = "CLAN TAG";
            this.ClanTagLabel.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.ClanTagLabel.ForeColor = new Color(255, 255, 255, 255);
            this.ClanTagLabel.BackColor = new Color(0, 255, 255, 255);
            this.ClanTagLabel.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Fit;
            this.ClanTagLabel.TextAlign = Sdk.Alignment.BottomLeft;

            Children.Add(ClanTagLabel);
            ClanTag = new Sdk.TextBox(Gui1.Appearances.TextBox);
            this.ClanTag.Size = new Sdk.Size(83f, 23f);
            this.ClanTag.Position = new Sdk.Point(214f, 368f);
            this.ClanTag.Anchor = Sdk.AnchorStyle.TopLeft;
            this.ClanTag.Text = "";
            this.ClanTag.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.ClanTag.ForeColor = new Color(255, 255, 255, 255);
            this.ClanTag.BackColor = new Color(0, 0, 0, 0);
            this.ClanTag.Multiline = false;
            this.ClanTag.TextAlign = Sdk.Alignment.BottomLeft;
            Children.Add(ClanTag);
            // "CREATE" is only the initial caption. SetActionButtonText replaces it and hides the
            // button when the new text is empty.
            ActionButton = new Sdk.Button(Gui1.Appearances.HudButtonSmall);
            this.ActionButton.Size = new Sdk.Size(239f, 60f);
            this.ActionButton.Position = new Sdk.Point(391.088f, 10f);
            this.ActionButton.Anchor = Sdk.AnchorStyle.BottomCenter;
            this.ActionButton.Text = "CREATE";
            this.ActionButton.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.ActionButton.ForeColor = new Color(255, 255, 255, 255);
            this.ActionButton.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Fit;
            this.ActionButton.TextAlign = Sdk.Alignment.MiddleCenter;

            Children.Add(ActionButton);
            // Open and InviteOnly share the group name "Privacy". Open starts checked, so a new
            // form defaults to an open clan.
            Open = new Sdk.RadioBox(Gui1.Appearances.RadioBox);
            this.Open.Size = new Sdk.Size(287f, 34f);
            this.Open.Position = new Sdk.Point(214f, 399f);
            this.Open.Anchor = Sdk.AnchorStyle.TopLeft;
            this.Open.Text = "OPEN - ANYONE CAN JOIN";
            this.Open.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.Open.ForeColor = new Color(255, 255, 255, 255);
            this.Open.Group = "Privacy";
            this.Open.Checked = true;
            Children.Add(Open);
            InviteOnly = new Sdk.RadioBox(Gui1.Appearances.RadioBox);
            this.InviteOnly.Size = new Sdk.Size(257f, 34f);
            this.InviteOnly.Position = new Sdk.Point(501f, 399f);
            this.InviteOnly.Anchor = Sdk.AnchorStyle.TopLeft;
            this.InviteOnly.Text = "PRIVATE - INVITE ONLY";
            this.InviteOnly.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.InviteOnly.ForeColor = new Color(255, 255, 255, 255);
            this.InviteOnly.Group = "Privacy";
            this.InviteOnly.Checked = false;
            Children.Add(InviteOnly);
            ServerLabel = new Sdk.Label();
            this.ServerLabel.Size = new Sdk.Size(186f, 24f);
            this.ServerLabel.Position = new Sdk.Point(10f, 325f);
            this.ServerLabel.Anchor = Sdk.AnchorStyle.TopLeft;
            this.ServerLabel.Text = "PREFERRED SERVER";
            this.ServerLabel.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.ServerLabel.ForeColor = new Color(255, 255, 255, 255);
            this.ServerLabel.BackColor = new Color(0, 255, 255, 255);
            this.ServerLabel.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Fit;
            this.ServerLabel.TextAlign = Sdk.Alignment.BottomLeft;

            Children.Add(ServerLabel);
            // The server list is read-only with a 150 drop-down height. Its entries come from
            // SetServers. PopulateDetails later reads the chosen entry back through Server.Text.
            Server = new Sdk.ComboBox(Gui1.Appearances.ComboBox);
            this.Server.Size = new Sdk.Size(791.176f, 22f);
            this.Server.Position = new Sdk.Point(214f, 325f);
            this.Server.Anchor = Sdk.AnchorStyle.LeftRightTop;
            this.Server.Text = "";
            this.Server.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.Server.ForeColor = new Color(255, 255, 255, 255);
            this.Server.BackColor = new Color(0, 0, 0, 0);
            Server.ReadOnly = true;
            Server.DropDownHeight = 150;
            Children.Add(Server);
            // Starts empty and is filled only by SetErrorMessage.
            ErrorMessage = new Sdk.Label();
            this.ErrorMessage.Size = new Sdk.Size(474f, 32f);
            this.ErrorMessage.Position = new Sdk.Point(267.088f, 95f);
            this.ErrorMessage.Anchor = Sdk.AnchorStyle.TopCenter;
            this.ErrorMessage.Text = "";
            this.ErrorMessage.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.ErrorMessage.ForeColor = new Color(255, 255, 0, 0);
            this.ErrorMessage.BackColor = new Color(0, 255, 255, 255);
            this.ErrorMessage.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Fit;
            this.ErrorMessage.TextAlign = Sdk.Alignment.MiddleLeft;

            Children.Add(ErrorMessage);
            DisbandButton = new Sdk.Button(Gui1.Appearances.HudButtonSmall);
            this.DisbandButton.Size = new Sdk.Size(146f, 41f);
            this.DisbandButton.Position = new Sdk.Point(859.176f, 10f);
            this.DisbandButton.Anchor = Sdk.AnchorStyle.BottomRight;
            this.DisbandButton.Text = "DISBAND";
            this.DisbandButton.Font = Gui1.Appearances.SongStd.Regular(20f);
            this.DisbandButton.ForeColor = new Color(255, 255, 255, 255);
            this.DisbandButton.TextSizing = global::BelroTo.Sdk.Internals.TextSizing.Fit;
            this.DisbandButton.TextAlign = Sdk.Alignment.MiddleCenter;

            Children.Add(DisbandButton);
        }

        /// <summary>
        /// Records the handlers attached through SetOnActionButtonClicked, so they can be detached
        /// later. Handlers attached to ActionButton.Click in any other way are not in this list.
        /// </summary>
        List<Sdk.ControlEventHandler> ActionButtonEventHandlers = new List<Sdk.ControlEventHandler>();

        /// <summary>
        /// With removeAllExisting true (the default), every tracked handler is detached and the
        /// list cleared before the new one is added, so passing null just clears the button. With
        /// false, other handlers stay attached. A handler that is already tracked is detached and
        /// removed once, then re-added, so repeating a call with the same handler keeps a single
        /// subscription. Example: set A, then B with false, then A with false again: A and B each
        /// fire once per click.
        /// </summary>
        public void SetOnActionButtonClicked(Sdk.ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach(var toRemove in ActionButtonEventHandlers)
                {
                    ActionButton.Click -= toRemove;
                }
                ActionButtonEventHandlers.Clear();
            }
            else if (ActionButtonEventHandlers.Contains(handler))
            {
                ActionButton.Click -= handler;
                ActionButtonEventHandlers.Remove(handler);
            }
            // Null is never attached or stored, so the list holds only real delegates.
            if (handler != null)
            {
                ActionButton.Click += handler;
                ActionButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same role as ActionButtonEventHandlers, for the disband button.
        /// </summary>
        List<Sdk.ControlEventHandler> DisbandButtonEventHandlers = new List<Sdk.ControlEventHandler>();

        /// <summary>
        /// Same rules as SetOnActionButtonClicked, applied to DisbandButton.
        /// </summary>
        public void SetOnDisbandButtonClicked(Sdk.ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var toRemove in DisbandButtonEventHandlers)
                {
                    DisbandButton.Click -= toRemove;
                }
                DisbandButtonEventHandlers.Clear();
            }
            else if (DisbandButtonEventHandlers.Contains(handler))
            {
                DisbandButton.Click -= handler;
                DisbandButtonEventHandlers.Remove(handler);
            }
            if (handler != null)
            {
                DisbandButton.Click += handler;
                DisbandButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Assigned once in the constructor and never replaced, so the methods below can use them
        /// without null checks.
        /// </summary>
        private Sdk.Label ClanNameLabel;
        private Sdk.TextBox ClanName;
        private Sdk.Label ClanDescriptionLabel;
        private Sdk.TextBox ClanDescription;
        private Sdk.Label ClanPrivacyLabel;
        private Sdk.Label ClanTagLabel;
        private Sdk.TextBox ClanTag;
        private Sdk.Button ActionButton;
        private Sdk.RadioBox Open;
        private Sdk.RadioBox InviteOnly;
        private Sdk.Label ServerLabel;
        private Sdk.ComboBox Server;
        private Sdk.Label ErrorMessage;
        private Sdk.Button DisbandButton;
        /// <summary>
        /// Replaces the drop-down entries wholesale. The strings are matched later by SetServer,
        /// SetFromDetails and PopulateDetails.
        /// </summary>
        public void SetServers(List<string> servers)
        {
            Server.Items = servers;          
        }
        /// <summary>
        /// Selects an entry by its display string.
        /// </summary>
        public void SetServer(string server)
        {
            Server.SelectedItem = server;
        }
        /// <summary>
        /// Writes into the caller's DTO, so details must not be null. Name, description and tag are
        /// trimmed of surrounding whitespace. The displayed server string goes through
        /// My.MasterServer.GetDataCenterNameFromRegionDisplay with "" as the second argument.
        /// Privacy is Open only when the Open radio is checked and InviteOnly otherwise.
        /// </summary>
        public void PopulateDetails(ClanDetailsDto details)
        {
            details.Description = ClanDescription.Text.Trim();
            details.Name = ClanName.Text.Trim();
            details.PreferredDataCenter = My.MasterServer.GetDataCenterNameFromRegionDisplay(Server.Text, "");
            details.Privacy = Open.Checked ? ClanPrivacy.Open : ClanPrivacy.InviteOnly;
            details.Tag = ClanTag.Text.Trim();
        }
        /// <summary>
        /// A null DTO leaves the form unchanged. Otherwise it is the inverse of PopulateDetails:
        /// the data center name is converted to a display string before it is selected.
        /// </summary>
        public void SetFromDetails(ClanDetailsDto details)
        {
            if (details != null)
            {
                ClanDescription.Text = details.Description;
                ClanName.Text = details.Name;
                var regionName = My.MasterServer.GetRegionNameForDisplay(details.PreferredDataCenter);
                // If no display name comes back, the current server selection is kept rather than
                // cleared.
                if (!string.IsNullOrEmpty(regionName))
                {
                    Server.SelectedItem = regionName;
                }
                // Both radios are set from the DTO, so a Privacy value that is neither Open nor
                // InviteOnly leaves both unchecked.
                Open.Checked = (details.Privacy == ClanPrivacy.Open);
                InviteOnly.Checked = (details.Privacy == ClanPrivacy.InviteOnly);
                ClanTag.Text = details.Tag;
            }
        }
        /// <summary>
        /// Attaches the length-check handlers. Each call attaches another set, and nothing here
        /// detaches the two lambdas.
        /// </summary>
        public void SetTextLimits()
        {
            ClanDescription.TextChanged += OnDescriptionChanged;
            ClanName.TextChanged += (Sdk.Control c) =>
            {
                // Example: typing a 31st character gives length 31 > 30, so ValidateText is passed
                // to BattleFrameStarted. At 30 or fewer, nothing happens.
                if (ClanName.Text.Length > 30)
                {
                    BattleEvent.BattleFrameStarted(ValidateText, true);
                }
            };

            ClanTag.TextChanged += (Sdk.Control c) =>
            {
                // The tag cap is 5 characters. Crossing it schedules the same ValidateText as the
                // name, so both fields are trimmed together.
                if (ClanTag.Text.Length > 5)
                {
                    BattleEvent.BattleFrameStarted(ValidateText, true);
                }
            };
        }

        /// <summary>
        /// Runs on every description change and hands ValidateDescription to BattleFrameStarted
        /// with true.
        /// </summary>
        private void OnDescriptionChanged(Sdk.Control sender)
        {
            BattleEvent.BattleFrameStarted(ValidateDescription, true);
        }

        /// <summary>
        /// Passes itself to BattleFrameStarted with false, the counterpart of the true call in
        /// OnDescriptionChanged. OnDescriptionChanged is detached while LimitWordSize(100, 30)
        /// changes the text, so that change cannot pass ValidateDescription back with true. The
        /// handler is then reattached for later edits.
        /// </summary>
        private void ValidateDescription(float time)
        {
            BattleEvent.BattleFrameStarted(ValidateDescription, false);
            ClanDescription.TextChanged -= OnDescriptionChanged;
            ClanDescription.LimitWordSize(100, 30);
            ClanDescription.TextChanged += OnDescriptionChanged;
        }

        /// <summary>
        /// Also passes itself to BattleFrameStarted with false. It then keeps the first 30 name
        /// characters and the first 5 tag characters. Take returns the whole string when it is
        /// shorter, so the field that did not overflow is unchanged. The assignments raise
        /// TextChanged again, but the lengths are now within the caps, so nothing is rescheduled.
        /// </summary>
        private void ValidateText(float time)
        {
            BattleEvent.BattleFrameStarted(ValidateText, false);
            ClanName.Text = new string(ClanName.Text.Take(30).ToArray());
            ClanTag.Text = new string(ClanTag.Text.Take(5).ToArray());
        }

        /// <summary>
        /// Sets the label text as given. An empty string clears the message.
        /// </summary>
        public void SetErrorMessage(string text)
        {
            ErrorMessage.Text = text;
        }

        /// <summary>
        /// Example: "SAVE" shows the button with that caption, while "" or null hides it.
        /// </summary>
        public void SetActionButtonText(string text)
        {
            ActionButton.Text = text;
            ActionButton.Visible = !string.IsNullOrEmpty(text);
        }

        /// <summary>
        /// Only the name and tag are locked outside create mode. Description, privacy and server
        /// stay editable.
        /// </summary>
        public void SetCreateMode(bool isInCreateMode)
        {
            ClanName.Enabled = isInCreateMode;
            ClanTag.Enabled = isInCreateMode;
        }

        /// <summary>
        /// Called with no argument it shows the button. Pass false to hide it.
        /// </summary>
        public void ShowDisband(bool show = true)
        {
            DisbandButton.Visible = show;
        }

        /// <summary>
        /// Returns privacy to the constructor's default choice.
        /// </summary>
        public void SetOpenChecked()
        {
            Open.Checked = true;
        }
    }
}
