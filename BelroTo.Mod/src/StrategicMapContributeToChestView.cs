/*
 * Builds a fixed-layout dialog for contributing gold to a clan treasury. It holds an amount box
 * between "<" and ">" buttons, display rows for clan name, treasury total and upkeep, and
 * Contribute and Cancel buttons. The constructor creates and places every child control. Callers
 * then fill the rows from an IClanChestInterface with SetDetails, push a clamped amount with
 * SetAmount and read the typed value back with GetAmount. The class attaches no click logic of its
 * own: each SetOn...Clicked method hooks a caller's handler onto one button's Click and records it
 * in that button's list so it can later be detached.
 */
namespace BelroTo.Mod
{
    using global::BelroTo.Mod.Systems.Clan;
    using global::BelroTo.Sdk;
    using global::BelroTo.Sdk.Gui;
    using global::BelroTo.Sdk.Internals;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Each caption label shares a row position with a value label or control, so the two stay side
    /// by side.
    /// </summary>
    public class StrategicMapContributeToChestView : Control
    {
        private Label Title;
        private Label AmountLabel;
        private TextBox Amount;
        private Button AmountPreviousButton;
        private Button AmountNextButton;
        private Button ContribueButton;
        private Button CancelButton;
        private Label ClanLabel;
        private Label Clan;
        private Label ChestLabel;
        private Label Chest;
        private Label UpkeepLabel;
        private Label Upkeep;

        /* Event handler fields: */
        private List<ControlEventHandler> AmountPreviousButtonEventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> AmountNextButtonEventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> ContribueButtonEventHandlers = new List<ControlEventHandler>();
        private List<ControlEventHandler> CancelButtonEventHandlers = new List<ControlEventHandler>();

        /// <summary>
        /// Sets every size, position, anchor and text by hand, in the same units as the window's
        /// 445.656 by 333.179 size.
        /// </summary>
        public StrategicMapContributeToChestView()
        {
            this.ControlStyle = Gui1.Appearances.WindowThinBorderWithBar;
            this.Size = new Size(445.656f, 333.179f);
            this.ContentMargin = new Padding(0f);
            this.Anchor = AnchorStyle.None;
            /*
             * Label Title
             */
            this.Title = new Label();
            // Title is the only control anchored to the top alone, so it is not tied to either
            // side edge.
            this.Title.Size = new Size(340f, 23f);
            this.Title.Position = new Point(55.078f, 295.679f);
            this.Title.Anchor = AnchorStyle.Top;
            this.Title.Text = "CONTRIBUTE TO CLAN TREASURY";
            this.Title.Font = Gui1.Appearances.SongStd.Regular(20);
            this.Title.ForeColor = new Color(255, 255, 255, 255);
            this.Title.BackColor = new Color(0, 255, 255, 255);
            this.Title.TextSizing = TextSizing.Fit;
            this.Title.TextAlign = Alignment.CenterLeft;
            this.Children.Add(Title);
            /*
             * Label AmountLabel
             */
            this.AmountLabel = new Label();
            // Each caption label starts near x 45 and each value starts at x 220.5, so captions
            // and values form two columns.
            this.AmountLabel.Size = new Size(159f, 27f);
            this.AmountLabel.Position = new Point(46.5f, 101.679f);
            this.AmountLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            this.AmountLabel.Text = "GOLD AMOUNT";
            this.AmountLabel.Font = Gui1.Appearances.SongStd.Regular(20);
            this.AmountLabel.ForeColor = new Color(255, 255, 255, 255);
            this.AmountLabel.BackColor = new Color(0, 255, 255, 255);
            this.AmountLabel.TextSizing = TextSizing.Fit;
            this.AmountLabel.TextAlign = Alignment.TopLeft;
            this.Children.Add(AmountLabel);
            /*
             * TextBox Amount
             */
            this.Amount = new TextBox(Gui1.Appearances.TextBox);
            this.Amount.Size = new Size(82f, 50f);
            this.Amount.Position = new Point(250.5f, 89.679f);
            this.Amount.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            this.Amount.Text = "";
            this.Amount.Font = Gui1.Appearances.SongStd.Regular(20);
            this.Amount.ForeColor = new Color(255, 255, 255, 255);
            this.Amount.Multiline = false;
            this.Amount.TextAlign = Alignment.Center;
            this.Children.Add(Amount);
            /*
             * Button AmountPreviousButton
             */
            this.AmountPreviousButton = new Button(Gui1.Appearances.HudButtonSmall);
            this.AmountPreviousButton.Size = new Size(40f, 50f);
            // The step buttons sit flush against the amount box. The "<" button runs from 210.5 to
            // 250.5, where the box starts, and the 82-wide box ends at 332.5, where ">" begins.
            this.AmountPreviousButton.Position = new Point(210.5f, 89.679f);
            this.AmountPreviousButton.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            this.AmountPreviousButton.Text = "<";
            this.AmountPreviousButton.Font = Gui1.Appearances.SongStd.Regular(20);
            this.AmountPreviousButton.ForeColor = new Color(255, 255, 255, 255);
            this.AmountPreviousButton.TextSizing = TextSizing.Fit;
            this.AmountPreviousButton.TextAlign = Alignment.Center;
            this.Children.Add(AmountPreviousButton);
            /*
             * Button AmountNextButton
             */
            this.AmountNextButton = new Button(Gui1.Appearances.HudButtonSmall);
            this.AmountNextButton.Size = new Size(40f, 50f);
            this.AmountNextButton.Position = new Point(332.5f, 89.679f);
            this.AmountNextButton.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            this.AmountNextButton.Text = ">";
            this.AmountNextButton.Font = Gui1.Appearances.SongStd.Regular(20);
            this.AmountNextButton.ForeColor = new Color(255, 255, 255, 255);
            this.AmountNextButton.TextSizing = TextSizing.Fit;
            this.AmountNextButton.TextAlign = Alignment.Center;
            this.Children.Add(AmountNextButton);
            /*
             * Button ContribueButton
             */
            this.ContribueButton = new Button(Gui1.Appearances.HudButtonSmall);
            // Both action buttons share the same size and row. Contribute is anchored to the
            // bottom-left corner and Cancel to the bottom-right, so a resize keeps each one in its
            // own corner.
            this.ContribueButton.Size = new Size(134f, 54f);
            this.ContribueButton.Position = new Point(35.5f, 21f);
            this.ContribueButton.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
            this.ContribueButton.Text = "CONTRIBUTE";
            this.ContribueButton.Font = Gui1.Appearances.SongStd.Regular(20);
            this.ContribueButton.ForeColor = new Color(255, 255, 255, 255);
            this.ContribueButton.TextSizing = TextSizing.Fit;
            this.ContribueButton.TextAlign = Alignment.Center;
            this.Children.Add(ContribueButton);
            /*
             * Button CancelButton
             */
            this.CancelButton = new Button(Gui1.Appearances.HudButtonSmall);
            this.CancelButton.Size = new Size(134f, 54f);
            this.CancelButton.Position = new Point(282.656f, 21f);
            this.CancelButton.Anchor = AnchorStyle.Bottom | AnchorStyle.Right;
            this.CancelButton.Text = "CANCEL";
            this.CancelButton.Font = Gui1.Appearances.SongStd.Regular(20);
            this.CancelButton.ForeColor = new Color(255, 255, 255, 255);
            this.CancelButton.TextSizing = TextSizing.Fit;
            this.CancelButton.TextAlign = Alignment.Center;
            this.Children.Add(CancelButton);
            /*
             * Label ClanLabel
             */
            this.ClanLabel = new Label();
            this.ClanLabel.Size = new Size(134f, 27f);
            this.ClanLabel.Position = new Point(44.5f, 229.679f);
            this.ClanLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            this.ClanLabel.Text = "CLAN";
            this.ClanLabel.Font = Gui1.Appearances.SongStd.Regular(20);
            this.ClanLabel.ForeColor = new Color(255, 255, 255, 255);
            this.ClanLabel.BackColor = new Color(0, 255, 255, 255);
            this.ClanLabel.TextSizing = TextSizing.Fit;
            this.ClanLabel.TextAlign = Alignment.TopLeft;
            this.Children.Add(ClanLabel);
            /*
             * Label Clan
             */
            this.Clan = new Label();
            // The value labels are anchored left and right, so they stretch with the window. This
            // one's right edge is 220.5 + 215.156 = 435.656, which is 10 short of the window
            // width.
            this.Clan.Size = new Size(215.156f, 27f);
            this.Clan.Position = new Point(220.5f, 229.679f);
            this.Clan.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
            // Placeholder text; SetDetails replaces it with the real clan name.
            this.Clan.Text = "Clan Name";
            this.Clan.Font = Gui1.Appearances.SongStd.Regular(20);
            this.Clan.ForeColor = new Color(255, 255, 255, 255);
            this.Clan.BackColor = new Color(0, 0, 0, 0);
            this.Clan.TextSizing = TextSizing.Fit;
            this.Clan.TextAlign = Alignment.TopLeft;
            this.Children.Add(Clan);
            /*
             * Label ChestLabel
             */
            this.ChestLabel = new Label();
            this.ChestLabel.Size = new Size(171f, 27f);
            this.ChestLabel.Position = new Point(44.5f, 144.679f);
            this.ChestLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            this.ChestLabel.Text = "TREASURY TOTAL";
            this.ChestLabel.Font = Gui1.Appearances.SongStd.Regular(20);
            this.ChestLabel.ForeColor = new Color(255, 255, 255, 255);
            this.ChestLabel.BackColor = new Color(0, 255, 255, 255);
            this.ChestLabel.TextSizing = TextSizing.Fit;
            this.ChestLabel.TextAlign = Alignment.TopLeft;
            this.Children.Add(ChestLabel);
            /*
             * Label Chest
             */
            this.Chest = new Label();
            this.Chest.Size = new Size(151.156f, 27f);
            this.Chest.Position = new Point(220.5f, 144.679f);
            this.Chest.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
            // Placeholder in the same "<number>c" form that SetDetails writes.
            this.Chest.Text = "30c";
            this.Chest.Font = Gui1.Appearances.SongStd.Regular(20);
            this.Chest.ForeColor = new Color(255, 255, 255, 255);
            this.Chest.BackColor = new Color(0, 0, 0, 0);
            this.Chest.TextSizing = TextSizing.Fit;
            this.Chest.TextAlign = Alignment.TopLeft;
            this.Children.Add(Chest);
            /*
             * Label UpkeepLabel
             */
            this.UpkeepLabel = new Label();
            this.UpkeepLabel.Size = new Size(159f, 27f);
            this.UpkeepLabel.Position = new Point(46.5f, 185.679f);
            this.UpkeepLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            this.UpkeepLabel.Text = "UPKEEP";
            this.UpkeepLabel.Font = Gui1.Appearances.SongStd.Regular(20);
            this.UpkeepLabel.ForeColor = new Color(255, 255, 255, 255);
            this.UpkeepLabel.BackColor = new Color(0, 255, 255, 255);
            this.UpkeepLabel.TextSizing = TextSizing.Fit;
            this.UpkeepLabel.TextAlign = Alignment.TopLeft;
            this.Children.Add(UpkeepLabel);
            /*
             * Label Upkeep
             */
            this.Upkeep = new Label();
            this.Upkeep.Size = new Size(194.156f, 27f);
            this.Upkeep.Position = new Point(220.5f, 185.679f);
            this.Upkeep.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
            // Placeholder in the same "<number>c per week" form that SetDetails writes.
            this.Upkeep.Text = "3c per week";
            this.Upkeep.Font = Gui1.Appearances.SongStd.Regular(20);
            this.Upkeep.ForeColor = new Color(255, 255, 255, 255);
            this.Upkeep.BackColor = new Color(0, 0, 0, 0);
            this.Upkeep.TextSizing = TextSizing.Fit;
            this.Upkeep.TextAlign = Alignment.TopLeft;
            this.Children.Add(Upkeep);

        }

        /* Event handler methods: */
        public void SetOnAmountPreviousButtonClicked(ControlEventHandler handler,
                                                     bool removeAllExisting = true)
        {
            // Replace mode. Every recorded handler is detached and the record emptied, so
            // afterwards the new handler is the only one this method tracks. Passing null here
            // just clears the button.
            if (removeAllExisting)
            {
                foreach (ControlEventHandler controlEventHandler in AmountPreviousButtonEventHandlers)
                {
                    this.AmountPreviousButton.Click -= controlEventHandler;
                }
                AmountPreviousButtonEventHandlers.Clear();
            }
            else if (AmountPreviousButtonEventHandlers.Contains(handler))
            {
                this.AmountPreviousButton.Click -= handler;
                AmountPreviousButtonEventHandlers.Remove(handler);
            }

            // Null is never attached or recorded, so the list never holds null. A null handler in
            // add mode therefore changes nothing.
            if (handler != null)
            {
                this.AmountPreviousButton.Click += handler;
                AmountPreviousButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same replace-or-add logic as SetOnAmountPreviousButtonClicked, applied to the "&gt;"
        /// button.
        /// </summary>
        public void SetOnAmountNextButtonClicked(ControlEventHandler handler,
                                                 bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (ControlEventHandler controlEventHandler in AmountNextButtonEventHandlers)
                {
                    this.AmountNextButton.Click -= controlEventHandler;
                }
                AmountNextButtonEventHandlers.Clear();
            }
            else if (AmountNextButtonEventHandlers.Contains(handler))
            {
                this.AmountNextButton.Click -= handler;
                AmountNextButtonEventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                this.AmountNextButton.Click += handler;
                AmountNextButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same replace-or-add logic as SetOnAmountPreviousButtonClicked, applied to the Contribute
        /// button.
        /// </summary>
        public void SetOnContribueButtonClicked(ControlEventHandler handler,
                                                bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (ControlEventHandler controlEventHandler in ContribueButtonEventHandlers)
                {
                    this.ContribueButton.Click -= controlEventHandler;
                }
                ContribueButtonEventHandlers.Clear();
            }
            else if (ContribueButtonEventHandlers.Contains(handler))
            {
                this.ContribueButton.Click -= handler;
                ContribueButtonEventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                this.ContribueButton.Click += handler;
                ContribueButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same replace-or-add logic as SetOnAmountPreviousButtonClicked, applied to the Cancel
        /// button.
        /// </summary>
        public void SetOnCancelButtonClicked(ControlEventHandler handler,
                                             bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (ControlEventHandler controlEventHandler in CancelButtonEventHandlers)
                {
                    this.CancelButton.Click -= controlEventHandler;
                }
                CancelButtonEventHandlers.Clear();
            }
            else if (CancelButtonEventHandlers.Contains(handler))
            {
                this.CancelButton.Click -= handler;
                CancelButtonEventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                this.CancelButton.Click += handler;
                CancelButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Does not filter the text right away. It registers ValidateAmountText with
        /// BattleEvent.BattleFrameStarted using true, and the filtering runs when that call invokes
        /// it.
        /// </summary>
        private void AmountTextChanged(Control sender)
        {
            BattleEvent.BattleFrameStarted(ValidateAmountText, true);
        }
        /// <summary>
        /// Unregisters itself by passing false, then strips the box down to digits.
        /// </summary>
        private void ValidateAmountText(float time)
        {
            // we only care for the one call
            BattleEvent.BattleFrameStarted(ValidateAmountText, false);

            // only allow digits
            string newText = new string(
                Amount.Text.Where(c => char.IsDigit(c)).ToArray()
            );

            // Writes back only when something was removed. For example, "12a3" becomes "123",
            // while text that is already all digits is not assigned again.
            if (newText != Amount.Text)
            {
                Amount.Text = newText;
            }
        }

        /// <summary>
        /// Reads the clan name, treasury amount and upkeep from the interface and formats the last
        /// two with a "c" suffix, e.g. 30 becomes "30c" and 3 becomes "3c per week". The chest
        /// argument is used without a null check.
        /// </summary>
        public void SetDetails(IClanChestInterface chest)
        {
            Clan.Text = chest.GetClanName();
            Chest.Text = chest.GetChestCurrency().ToString() + "c";
            Upkeep.Text = chest.GetUpkeep().ToString() + "c per week";
        }

        /// <summary>
        /// int.TryParse sets amount to 0 whenever parsing fails. So an empty box gives 0, and so
        /// does a digit string too large for an int, such as "99999999999".
        /// </summary>
        public int GetAmount()
        {
            int amount = 0;
            int.TryParse(
                Amount.Text,
                out amount);
            return amount;
        }

        /// <summary>
        /// Clamps amount into [minAmount, maxAmount], shows it, and disables a step button when the
        /// value sits at that end. Example: amount 0 with min 1 and max 100 shows "1", disables
        /// "&lt;" and enables "&gt;". If min is above max, both branches fire and the result is
        /// maxAmount with both buttons disabled. For amount 5, min 10 and max 3: 5 is raised to 10,
        /// then cut to 3.
        /// </summary>
        public void SetAmount(int amount, int minAmount, int maxAmount)
        {
            // The sizes are captured before Enabled changes and written back after it. Each step
            // button therefore leaves this method with the size it had on entry.
            Size aPreviousSize = AmountPreviousButton.Size;
            Size aNextSize = AmountNextButton.Size;

            // The check uses <= rather than <, so an amount exactly at the minimum also disables
            // "<".
            if (amount <= minAmount)
            {
                amount = minAmount;
                AmountPreviousButton.Enabled = false;
            }
            else
            {
                AmountPreviousButton.Enabled = true;
            }

            AmountPreviousButton.Size = aPreviousSize;

            // The minimum check runs before this one, so when the two conflict the maximum wins.
            if (amount >= maxAmount)
            {
                amount = maxAmount;
                AmountNextButton.Enabled = false;
            }
            else
            {
                AmountNextButton.Enabled = true;
            }

            AmountNextButton.Size = aNextSize;

            // This assignment replaces whatever the user had typed, including text not yet
            // filtered.
            Amount.Text = amount.ToString();
        }
    }

}
