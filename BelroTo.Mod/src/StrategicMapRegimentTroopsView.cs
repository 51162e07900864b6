/*
 * Builds a fixed-layout window for choosing how many troops to send and showing the target, with
 * previous/next stepper buttons around a troop-count text box and CREATE/CANCEL buttons. The
 * constructor creates and positions every child control; the owner then wires click handlers
 * through the SetOn…Clicked methods or SetButtonCallbacks. SetButtonCallbacks also hooks the troop
 * text box so that non-digit characters are stripped on a later battle frame. SetTroops clamps a
 * count into a min/max range and enables or disables the stepper buttons to match, and GetTroops
 * parses the box back into an int.
 */
using System.Collections.Generic;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Color = BelroTo.Sdk.Color;

    using System;
    using System.Linq;
    using BelroTo.Mod.Gui1;
namespace BelroTo.Mod
{

    /// <summary>
    /// Every child is created and added in the constructor, so all control fields are non-null once
    /// construction finishes and the methods below use them without checks.
    /// </summary>
    public class StrategicMapRegimentTroopsView : Control
    {
        #region Controls

        Label Title;

        Label TroopsLabel;
        /// <summary>
        /// Holds the count as text; GetTroops reads it and SetTroops writes it, so it is the only
        /// store of the selected number.
        /// </summary>
        TextBox Troops;
        /// <summary>
        /// Only the Enabled state and size of the stepper buttons are touched here; what a click
        /// does is left to handlers attached through SetOnTroopsPreviousButtonClicked and
        /// SetOnTroopsNextButtonClicked.
        /// </summary>
        Button TroopsPreviousButton;
        Button TroopsNextButton;

        Button OKButton;
        Button CancelButton;

        Label ObjectiveLabel;
        Label Objective;
        
        #endregion

        #region Constructors

        public StrategicMapRegimentTroopsView()
        {
            this.ControlStyle = Appearances.WindowThinBorderWithBar;
            
            this.Size = new Size(478.757f, 266.24f);
            this.ContentMargin = new Padding(0f);
            this.Anchor = AnchorStyle.None;

            {
                this.Title = new Label();
                this.Title.Size = new Size(240f, 23f);
                this.Title.Position = new Point(128.6285f, 228.74f);
                this.Title.Anchor = AnchorStyle.Top;
                this.Title.Text = "CREATE ARMY";
                this.Title.Font = Appearances.SongStd.Regular(20f);
                this.Title.ForeColor = new Color(255, 255, 255, 255);
                this.Title.BackColor = new Color(0, 255, 255, 255);
                this.Title.TextSizing = TextSizing.Proportional;
                this.Title.TextAlign = Alignment.CenterX | Alignment.Top;
                this.Children.Add(this.Title);
            }
            {
                this.TroopsLabel = new Label();
                this.TroopsLabel.Size = new Size(159f, 27f);
                this.TroopsLabel.Position = new Point(35.5f, 158.74f);
                this.TroopsLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
                this.TroopsLabel.Text = "TROOPS TO USE";
                this.TroopsLabel.Font = Appearances.SongStd.Regular(20f);
                this.TroopsLabel.ForeColor = new Color(255, 255, 255, 255);
                this.TroopsLabel.BackColor = new Color(0, 255, 255, 255);
                this.TroopsLabel.TextSizing = TextSizing.Proportional;
                this.TroopsLabel.TextAlign = Alignment.Left | Alignment.Top;
                this.Children.Add(this.TroopsLabel);
            }
            {
                // The three stepper controls sit edge to edge: the previous button spans x 201.5
                // to 241.5, this box spans 241.5 to 323.5, and the next button starts at 323.5.
                this.Troops = new TextBox(Appearances.TextBox);
                this.Troops.Size = new Size(82f, 50f);
                this.Troops.Position = new Point(241.5f, 146.74f);
                this.Troops.Anchor = AnchorStyle.Top | AnchorStyle.Left;
                this.Troops.Text = "";
                this.Troops.Font = Appearances.SongStd.Regular(20f);
                this.Troops.ForeColor = new Color(255, 255, 255, 255);
                this.Troops.Multiline = false;
                this.Troops.TextAlign = Alignment.CenterX | Alignment.CenterY;
                this.Children.Add(this.Troops);
            }
            {
                this.TroopsPreviousButton = new Button(Appearances.HudButtonSmall);
                this.TroopsPreviousButton.Size = new Size(40f, 50f);
                this.TroopsPreviousButton.Position = new Point(201.5f, 146.74f);
                this.TroopsPreviousButton.Anchor = AnchorStyle.Top | AnchorStyle.Left;
                this.TroopsPreviousButton.Text = "<";
                this.TroopsPreviousButton.Font = Appearances.SongStd.Regular(20f);
                this.TroopsPreviousButton.ForeColor = new Color(255, 255, 255, 255);
				this.TroopsPreviousButton.TextSizing = TextSizing.Proportional;
                this.TroopsPreviousButton.TextAlign = Alignment.CenterX | Alignment.CenterY;
                this.Children.Add(this.TroopsPreviousButton);
            }
            {
                this.TroopsNextButton = new Button(Appearances.HudButtonSmall);
                this.TroopsNextButton.Size = new Size(40f, 50f);
                this.TroopsNextButton.Position = new Point(323.5f, 146.74f);
                this.TroopsNextButton.Anchor = AnchorStyle.Top | AnchorStyle.Left;
                this.TroopsNextButton.Text = ">";
                this.TroopsNextButton.Font = Appearances.SongStd.Regular(20f);
                this.TroopsNextButton.ForeColor = new Color(255, 255, 255, 255);
				this.TroopsNextButton.TextSizing = TextSizing.Proportional;
                this.TroopsNextButton.TextAlign = Alignment.CenterX | Alignment.CenterY;
                this.Children.Add(this.TroopsNextButton);
            }
            {
                this.OKButton = new Button(Appearances.HudButtonSmall);
                this.OKButton.Size = new Size(134f, 54f);
                this.OKButton.Position = new Point(35.5f, 21f);
                this.OKButton.Anchor = AnchorStyle.BottomLeft;
                this.OKButton.Text = "CREATE";
                this.OKButton.Font = Appearances.SongStd.Regular(20f);
                this.OKButton.ForeColor = new Color(255, 255, 255, 255);
                this.OKButton.TextSizing = TextSizing.Proportional;
                this.OKButton.TextAlign = Alignment.CenterX | Alignment.CenterY;
                this.Children.Add(this.OKButton);
            }
            {
                this.CancelButton = new Button(Appearances.HudButtonSmall);
                this.CancelButton.Size = new Size(134f, 54f);
                // With a width of 134 this button ends at x 449.757, leaving 29 units to the
                // window's right edge at 478.757.
                this.CancelButton.Position = new Point(315.757f, 21f);
                this.CancelButton.Anchor = AnchorStyle.BottomRight;
                this.CancelButton.Text = "CANCEL";
                this.CancelButton.Font = Appearances.SongStd.Regular(20f);
                this.CancelButton.ForeColor = new Color(255, 255, 255, 255);
                this.CancelButton.TextSizing = TextSizing.Proportional;
                this.CancelButton.TextAlign = Alignment.CenterX | Alignment.CenterY;
                this.Children.Add(this.CancelButton);
            }
            { //objective label
                this.ObjectiveLabel = new Label();
                this.ObjectiveLabel.Size = new Size(134f, 27f);
                this.ObjectiveLabel.Position = new Point(35.5f, 107.74f);
                this.ObjectiveLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
                this.ObjectiveLabel.Text = "TARGET";
                this.ObjectiveLabel.Font = Appearances.SongStd.Regular(20f);
                this.ObjectiveLabel.ForeColor = new Color(255, 255, 255, 255);
                this.ObjectiveLabel.BackColor = new Color(0, 255, 255, 255);
                this.ObjectiveLabel.TextSizing = TextSizing.Proportional;
                this.ObjectiveLabel.TextAlign = Alignment.Left | Alignment.Top;
                this.Children.Add(this.ObjectiveLabel);
            }
            { //objective
                this.Objective = new Label();
                this.Objective.Size = new Size(248.257f, 27f);
                // The name label runs from x 200.5 to 448.757, and its Right anchor lets it
                // stretch with the window, unlike the fixed-width labels.
                this.Objective.Position = new Point(200.5f, 107.74f);
                this.Objective.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
                this.Objective.Text = "Objective Name";
                this.Objective.Font = Appearances.SongStd.Regular(20f);
                this.Objective.ForeColor = new Color(255, 255, 255, 255);
                this.Objective.BackColor = new Color(0, 0, 0, 0);
                this.Objective.TextSizing = TextSizing.Proportional;
                this.Objective.TextAlign = Alignment.Left | Alignment.Top;
                this.Children.Add(this.Objective);
            }
        }
        #endregion


        #region Callbacks

        #region TroopsPreviousButton
        /// <summary>
        /// Records only the handlers attached through the setter below, so a later call can detach
        /// exactly those and leave any handler attached to Click elsewhere in place.
        /// </summary>
        private List<ControlEventHandler> TroopsPreviousButtonEventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// With removeAllExisting true, every recorded handler is detached before the new one is
        /// added, so the button ends with at most this one handler from here. With false, only an
        /// earlier copy of the same handler is detached, so adding it twice still leaves one. A
        /// null handler with true just clears the list; with false it does nothing, because null is
        /// never added to the list.
        /// </summary>
        public void SetOnTroopsPreviousButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in TroopsPreviousButtonEventHandlers) { this.TroopsPreviousButton.Click -= h; }
                TroopsPreviousButtonEventHandlers.Clear();
            }
            else
            {
                if (TroopsPreviousButtonEventHandlers.Contains(handler))
                {
                    this.TroopsPreviousButton.Click -= handler;
                    TroopsPreviousButtonEventHandlers.Remove(handler);
                }
            }
            if (handler != null)
            {
                this.TroopsPreviousButton.Click += handler;
                TroopsPreviousButtonEventHandlers.Add(handler);
            }
        }
        #endregion

        #region TroopsNextButton
        private List<ControlEventHandler> TroopsNextButtonEventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// Works like SetOnTroopsPreviousButtonClicked, but for the next button and its own handler
        /// list.
        /// </summary>
        public void SetOnTroopsNextButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in TroopsNextButtonEventHandlers) { this.TroopsNextButton.Click -= h; }
                TroopsNextButtonEventHandlers.Clear();
            }
            else
            {
                if (TroopsNextButtonEventHandlers.Contains(handler))
                {
                    this.TroopsNextButton.Click -= handler;
                    TroopsNextButtonEventHandlers.Remove(handler);
                }
            }
            if (handler != null)
            {
                this.TroopsNextButton.Click += handler;
                TroopsNextButtonEventHandlers.Add(handler);
            }
        }
        #endregion

        #region OKButton
        private List<ControlEventHandler> OKButtonEventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// Works like SetOnTroopsPreviousButtonClicked, but for the OK button and its own handler
        /// list.
        /// </summary>
        public void SetOnOKButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in OKButtonEventHandlers) { this.OKButton.Click -= h; }
                OKButtonEventHandlers.Clear();
            }
            else
            {
                if (OKButtonEventHandlers.Contains(handler))
                {
                    this.OKButton.Click -= handler;
                    OKButtonEventHandlers.Remove(handler);
                }
            }
            if (handler != null)
            {
                this.OKButton.Click += handler;
                OKButtonEventHandlers.Add(handler);
            }
        }
        #endregion

        #region CancelButton
        private List<ControlEventHandler> CancelButtonEventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// Works like SetOnTroopsPreviousButtonClicked, but for the Cancel button and its own
        /// handler list.
        /// </summary>
        public void SetOnCancelButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var h in CancelButtonEventHandlers) { this.CancelButton.Click -= h; }
                CancelButtonEventHandlers.Clear();
            }
            else
            {
                if (CancelButtonEventHandlers.Contains(handler))
                {
                    this.CancelButton.Click -= handler;
                    CancelButtonEventHandlers.Remove(handler);
                }
            }
            if (handler != null)
            {
                this.CancelButton.Click += handler;
                CancelButtonEventHandlers.Add(handler);
            }
        }
        #endregion

        /// <summary>
        /// Replaces every OK and Cancel handler recorded by this class, because the default
        /// removeAllExisting is true. It is also the only place the digit filter is attached to the
        /// text box, so input stays unfiltered until this is called.
        /// </summary>
        public void SetButtonCallbacks(ControlEventHandler onOK, ControlEventHandler onCancel)
        {
            SetOnOKButtonClicked(onOK);
            SetOnCancelButtonClicked(onCancel);
            // Each call attaches TroopsTextChanged again without detaching an earlier copy.
            Troops.TextChanged += TroopsTextChanged;
        }
        
        /// <summary>
        /// Enforces that the input troops text contains only numeric characters. Active only for one frame.
        /// </summary>
        private void TroopsTextChanged(global::BelroTo.Sdk.Gui.Control sender) => 
            BattleEvent.BattleFrameStarted(ValidateTroopsText, true);

        /// <summary>
        /// Removes any non-numeric characters from the troops count TextBox input.
        /// </summary>
        private void ValidateTroopsText(float time)
        {
            // Passes this same method with false, the counterpart of the true passed in
            // TroopsTextChanged, before doing the work, so the registration lasts only for this
            // one run.
            BattleEvent.BattleFrameStarted(ValidateTroopsText, false);

            // remove any characters that are not numeric
            var newtext = new string(Troops.Text.Where(c => char.IsDigit(c)).ToArray());

            // if the text was changed, change it
            if (newtext != Troops.Text)
                Troops.Text = newtext;
        }

        #endregion //Callbacks

        /// <summary>
        /// Changes only the caption; handlers added through SetOnOKButtonClicked stay attached.
        /// </summary>
        public void SetOKButtonText(string text)
        {
            this.OKButton.Text = text;
        }

        public void SetTitle(string title)
        {
            this.Title.Text = title;
        }

        #region Objective

        public void SetObjective(MapObjectiveDto objective)
        {
            // A null objective or a null Name both show an empty label, not the constructor's
            // placeholder text.
            this.Objective.Text = objective?.Name ?? "";
        }

        public void SetAmbushTarget(string name)
        {
            // C# string concatenation treats null as empty, so a null name shows just "Ambushing
            // ".
            this.Objective.Text = "Ambushing " + name;
        }

        #endregion

        /// <summary>
        /// TryParse leaves troops at 0 when parsing fails, so empty text gives 0, "120" gives 120,
        /// and a digit string too large for int, such as "99999999999", also gives 0. No negative
        /// number can appear here once the filter has run, because it removes the minus sign.
        /// </summary>
        public int GetTroops()
        {
            var text = Troops.Text;
            int troops = 0;
            int.TryParse(text, out troops);
            return troops;
        }

        /// <summary>
        /// Clamps troops into the range and disables a stepper button when the value sits at that
        /// bound. For example, troops 5 with min 10 and max 50 shows "10" with previous disabled
        /// and next enabled; troops 10 also disables previous, because the test is &lt;=. If min is
        /// greater than max, say 10 and 8, a value of 5 is first raised to 10, then lowered to 8,
        /// and both buttons end up disabled.
        /// </summary>
        public void SetTroops(int troops, int minTroops, int maxTroops)
        {
            // The button sizes are read before Enabled is toggled and assigned back afterward, so
            // each button keeps the size it had before the toggle.
            var prevSize = TroopsPreviousButton.Size;
            var nextSize = TroopsNextButton.Size;

            if (troops <= minTroops)
            {
                troops = minTroops;
                TroopsPreviousButton.Enabled = false;

            }
            else
            {
                TroopsPreviousButton.Enabled = true;
            }
			TroopsPreviousButton.Size = prevSize;
            if (troops >= maxTroops)
            {
                troops = maxTroops;
                TroopsNextButton.Enabled = false;
            }
            else
            {
                TroopsNextButton.Enabled = true;
            }
			TroopsNextButton.Size = nextSize;
            // The clamped value is always written, even when it did not change, and this replaces
            // whatever text the user had typed.
            Troops.Text = troops.ToString();
        }

    }
}
