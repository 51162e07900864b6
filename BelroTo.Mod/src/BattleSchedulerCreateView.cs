/*
 * Builds a fixed-layout window for scheduling a battle and exposes its controls to callers. The
 * window holds a title, a two-way mode choice, region, date and time combo boxes, a time-zone
 * label and Schedule and Cancel buttons, all created, placed and added to Children in the
 * constructor. Callers attach behaviour afterwards through SetButtonCallbacks or the two
 * SetOn…Clicked methods, which record each attached handler so that later calls can detach it. The
 * base-class overrides hand the date and time combo boxes to shared code, and GetRegion and
 * IsConquestChecked read the user's choices back.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    /// <summary>
    /// Interface that allows editing the date, time and options of a battle. 
    /// </summary> 
    public class BattleSchedulerCreateView : AbstractBattleCreateView
    {
        /// <summary>
        /// Child controls of the window. Each one is created, laid out and added to Children
        /// exactly once in the constructor, so none is null once construction finishes.
        /// </summary>
        Label Title;
        Label ServerTypeLabel;
        Label RegionLabel;
        ComboBox Region;
        Label DateLabel;
        ComboBox Date;
        Label TimeLabel;
        ComboBox Time;
        Button ScheduleButton;
        Button CancelButton;
        RadioBox Skirmish;
        RadioBox Conquest;
        Label TimeZoneLabel;

        /// <summary>
        /// Handlers attached to ScheduleButton.Click through SetOnScheduleButtonClicked. Code
        /// outside the declaring class can only add or remove on an event and cannot list its
        /// handlers, so this list is the only record that lets them be detached later. Handlers
        /// added to Click directly are not recorded here.
        /// </summary>
        private List<ControlEventHandler> ScheduleButtonEventHandlers = new List<ControlEventHandler>();
        /// <summary>
        /// Same record for CancelButton.Click, kept by SetOnCancelButtonClicked.
        /// </summary>
        private List<ControlEventHandler> CancelButtonEventHandlers = new List<ControlEventHandler>();

        public BattleSchedulerCreateView()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            // The height works out to 720 − 340 = 380. With this width, the combo boxes end at
            // 201.5 + 267.176 = 468.676 and CancelButton ends at 334.676 + 134 = 468.676, which
            // leaves a matching 29-unit right margin.
            Size = new Size(497.676f, 720f - 340f);
            ContentMargin = new Padding(0);
            Anchor = AnchorStyle.None;

            Title = new Label();
            Title.Size = new Size(240, 23);
            // Rows are placed in descending Y order below the title at 342.5: mode at 272.5,
            // region at 224.5, date at 177.5, time at 126.5 and time zone at 94.5, with the
            // buttons at 21. The buttons are anchored Bottom and the other controls Top.
            Title.Position = new Point(138.088f, 342.5f);
            Title.Anchor = AnchorStyle.Top;
            Title.Text = "SCHEDULE A BATTLE";
            Title.Font = Appearances.SongStd.Regular(20);
            Title.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            Title.BackColor = new Color(0x0, 0xFF, 0xFF, 0xFF);
            Title.TextSizing = Sdk.Internals.TextSizing.Fixed;
            Title.TextAlign = Alignment.Bottom | Alignment.Left;
            Children.Add(Title);

            ServerTypeLabel = new Label();
            ServerTypeLabel.Size = new Size(134, 27);
            ServerTypeLabel.Position = new Point(35.5f, 272.5f);
            ServerTypeLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            ServerTypeLabel.Text = "SERVER TYPE";
            ServerTypeLabel.Font = Appearances.SongStd.Regular(20);
            ServerTypeLabel.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            ServerTypeLabel.BackColor = new Color(0x0, 0xFF, 0xFF, 0xFF);
            ServerTypeLabel.TextSizing = Sdk.Internals.TextSizing.Fixed;
            ServerTypeLabel.TextAlign = Alignment.Middle | Alignment.Left;
            Children.Add(ServerTypeLabel);

            RegionLabel = new Label();
            RegionLabel.Size = new Size(134, 27);
            RegionLabel.Position = new Point(35.5f, 224.5f);
            RegionLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            RegionLabel.Text = "REGION";
            RegionLabel.Font = Appearances.SongStd.Regular(20);
            RegionLabel.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            RegionLabel.BackColor = new Color(0x0, 0xFF, 0xFF, 0xFF);
            RegionLabel.TextSizing = Sdk.Internals.TextSizing.Fixed;
            RegionLabel.TextAlign = Alignment.Middle | Alignment.Left;
            Children.Add(RegionLabel);

            Region = new ComboBox(Appearances.ComboBox);
            Region.Size = new Size(267.176f, 27);
            Region.Position = new Point(201.5f, 224.5f);
            // Each combo box is anchored to both Left and Right, so it stretches with the window
            // width while its label stays fixed at the left.
            Region.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
            Region.Text = "";
            Region.Font = Appearances.SongStd.Regular(20);
            Region.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            Region.BackColor = new Color(0x0, 0x0, 0x0, 0x0);
            Region.ReadOnly = true;
            Region.DropDownHeight = 150;
            Children.Add(Region);

            DateLabel = new Label();
            DateLabel.Size = new Size(134, 27);
            DateLabel.Position = new Point(35.5f, 177.5f);
            DateLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            DateLabel.Text = "DATE";
            DateLabel.Font = Appearances.SongStd.Regular(20);
            DateLabel.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            DateLabel.BackColor = new Color(0x0, 0xFF, 0xFF, 0xFF);
            DateLabel.TextSizing = Sdk.Internals.TextSizing.Fixed;
            DateLabel.TextAlign = Alignment.Middle | Alignment.Left;
            Children.Add(DateLabel);

            Date = new ComboBox(Appearances.ComboBox);
            Date.Size = new Size(267.176f, 27);
            Date.Position = new Point(201.5f, 177.5f);
            Date.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
            Date.Text = "";
            Date.Font = Appearances.SongStd.Regular(20);
            Date.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            Date.BackColor = new Color(0x0, 0x0, 0x0, 0x0);
            Date.ReadOnly = true;
            // The date and time lists get a taller drop-down (220) than the region list (150).
            Date.DropDownHeight = 220;
            Children.Add(Date);

            TimeLabel = new Label();
            TimeLabel.Size = new Size(134, 27);
            TimeLabel.Position = new Point(35.5f, 126.5f);
            TimeLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            TimeLabel.Text = "LOCAL TIME";
            TimeLabel.Font = Appearances.SongStd.Regular(20);
            TimeLabel.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            TimeLabel.BackColor = new Color(0x0, 0xFF, 0xFF, 0xFF);
            TimeLabel.TextSizing = Sdk.Internals.TextSizing.Fixed;
            TimeLabel.TextAlign = Alignment.Middle | Alignment.Left;
            Children.Add(TimeLabel);

            Time = new ComboBox(Appearances.ComboBox);
            Time.Size = new Size(267.176f, 27);
            Time.Position = new Point(201.5f, 126.5f);
            Time.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
            Time.Text = "";
            Time.Font = Appearances.SongStd.Regular(20);
            Time.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            Time.BackColor = new Color(0x0, 0x0, 0x0, 0x0);
            Time.ReadOnly = true;
            Time.DropDownHeight = 220;
            Children.Add(Time);

            ScheduleButton = new Button(Appearances.HudButtonSmall);
            ScheduleButton.Size = new Size(134, 54);
            ScheduleButton.Position = new Point(35.5f, 21.0f);
            ScheduleButton.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
            ScheduleButton.Text = "SCHEDULE";
            ScheduleButton.Font = Appearances.SongStd.Regular(20);
            ScheduleButton.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            ScheduleButton.TextSizing = Sdk.Internals.TextSizing.Fixed;
            ScheduleButton.TextAlign = Alignment.Bottom | Alignment.Center;
            Children.Add(ScheduleButton);

            CancelButton = new Button(Appearances.HudButtonSmall);
            CancelButton.Size = new Size(134, 54);
            CancelButton.Position = new Point(334.676f, 21.0f);
            CancelButton.Anchor = AnchorStyle.Bottom | AnchorStyle.Right;
            CancelButton.Text = "CANCEL";
            CancelButton.Font = Appearances.SongStd.Regular(20);
            CancelButton.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            CancelButton.TextSizing = Sdk.Internals.TextSizing.Fixed;
            CancelButton.TextAlign = Alignment.Bottom | Alignment.Center;
            Children.Add(CancelButton);

            // Skirmish starts checked here, but SetDefaults reverses this so that Conquest is
            // checked.
            Skirmish = new RadioBox(Appearances.RadioBox);
            Skirmish.Size = new Size(110, 34);
            Skirmish.Position = new Point(359.5f, 272.5f);
            Skirmish.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            Skirmish.Text = "SKIRMISH";
            Skirmish.Font = Appearances.SongStd.Regular(20);
            Skirmish.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            // Both radio boxes use the same Group string, so they form a single set of choices.
            Skirmish.Group = "Privacy";
            Skirmish.Checked = true;
            Children.Add(Skirmish);

            Conquest = new RadioBox(Appearances.RadioBox);
            Conquest.Size = new Size(134, 34);
            // Conquest sits at x 201.5, to the left of Skirmish at 359.5, which lines it up with
            // the left edge of the combo boxes.
            Conquest.Position = new Point(201.5f, 272.5f);
            Conquest.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            Conquest.Text = "CONQUEST";
            Conquest.Font = Appearances.SongStd.Regular(20);
            Conquest.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            Conquest.Group = "Privacy";
            Conquest.Checked = false;
            Children.Add(Conquest);

            TimeZoneLabel = new Label();
            TimeZoneLabel.Size = new Size(268, 27);
            // Placed one row below the time box, at 126.5 − 32 = 94.5, in the same column. Its
            // text is a placeholder until SetTimeZone replaces it.
            TimeZoneLabel.Position = new Point(201.5f, 126.5f - 32f);
            TimeZoneLabel.Anchor = AnchorStyle.Top | AnchorStyle.Left;
            TimeZoneLabel.Text = "Timezone";
            TimeZoneLabel.Font = Appearances.SongStd.Regular(20);
            TimeZoneLabel.ForeColor = new Color(0xFF, 0xFF, 0xFF, 0xFF);
            TimeZoneLabel.BackColor = new Color(0x0, 0xFF, 0xFF, 0xFF);
            TimeZoneLabel.TextSizing = Sdk.Internals.TextSizing.Fixed;
            TimeZoneLabel.TextAlign = Alignment.Middle | Alignment.Left;
            Children.Add(TimeZoneLabel);

        }

        /// <summary>
        /// When removeAllExisting is true (the default), every recorded handler is detached and the
        /// list is cleared before the new one is attached. When it is false, only an earlier
        /// registration of this same handler is removed, so it is never attached twice. Example:
        /// attach A, then B with false, and both fire; then attach C with the default, and only C
        /// fires.
        /// </summary>
        public void SetOnScheduleButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var e in ScheduleButtonEventHandlers)
                {
                    ScheduleButton.Click -= e;
                }

                ScheduleButtonEventHandlers.Clear();
            }

            else if (ScheduleButtonEventHandlers.Contains(handler))
            {
                // Delegates compare equal when they share a target and method, so a freshly
                // created delegate for the same method also matches here.
                ScheduleButton.Click -= handler;
                ScheduleButtonEventHandlers.Remove(handler);
            }

            // A null handler skips the attach step, so calling with null and the default flag
            // simply clears the button.
            if (handler != null)
            {
                ScheduleButton.Click += handler;
                ScheduleButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Follows exactly the same replace-or-append rules as SetOnScheduleButtonClicked, but for
        /// CancelButton.
        /// </summary>
        public void SetOnCancelButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var e in CancelButtonEventHandlers)
                {
                    CancelButton.Click -= e;
                }

                CancelButtonEventHandlers.Clear();
            }

            else if (CancelButtonEventHandlers.Contains(handler))
            {
                CancelButton.Click -= handler;
                CancelButtonEventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                CancelButton.Click += handler;
                CancelButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Both calls replace any earlier handlers, so this fully rewires the two buttons. Passing
        /// null for either one leaves that button with no recorded handler.
        /// </summary>
        public override void SetButtonCallbacks(ControlEventHandler onSchedule, ControlEventHandler onCancel)
        {
            SetOnScheduleButtonClicked(onSchedule, true);
            SetOnCancelButtonClicked(onCancel, true);
        }

        /// <summary>
        /// Returns the control itself, so the caller fills its items and reads its selection
        /// directly.
        /// </summary>
        public override ComboBox GetDateField()
        {
            return Date;
        }

        public override ComboBox GetTimeField()
        {
            return Time;
        }

        public override void SetRegion(string region)
        {
            // Selects by item value, while GetRegion reads the box's Text rather than its
            // SelectedItem.
            Region.SelectedItem = region;
        }

        public override void SetTimeZone(string zone)
        {
            // Also makes the label visible again after DisableDateAndTime has hidden it. The date
            // and time boxes stay disabled.
            TimeZoneLabel.Text = zone;
            TimeZoneLabel.Visible = true;
        }

        public override void DisableDateAndTime()
        {
            // Locks the date and time choices and hides the zone label. Nothing in this class sets
            // Enabled back to true on these two boxes.
            Time.Enabled = false;
            Date.Enabled = false;
            TimeZoneLabel.Visible = false;
        }

        public override string GetRegion()
        {
            return Region.Text;
        }

        public override void SetDefaults()
        {
            // The base defaults run first, and the lines after them then set the mode to Conquest,
            // so this choice holds whatever the base sets.
            base.SetDefaults();
            Conquest.Checked = true;
            Skirmish.Checked = false;
        }

        public void SetRegionSelected(ControlEventHandler handler)
        {
            // Each call adds another handler and nothing here removes one, so repeated calls make
            // several handlers fire on each text change.
            Region.TextChanged += handler;
        }

        public void SetRegions(List<string> regions)
        {
            // Replaces the region choices with the given list.
            Region.Items = regions;
        }

        public void EnableRegion(bool enabled)
        {
            // EnableRegion and IsRegionEnabled set and read the same Enabled flag on the region
            // box.
            Region.Enabled = enabled;
        }

        public bool IsRegionEnabled()
        {
            return Region.Enabled;
        }

        public bool IsConquestChecked()
        {
            // Only Conquest is read, so false covers every state in which Conquest is unchecked.
            return Conquest.Checked;
        }
    }
}
