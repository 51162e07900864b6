/*
 * A window-styled control showing scheduled battles: a row of column captions, a scrolling list of
 * events, region and battle-type pickers, a timezone caption and two buttons. Callers fill the
 * pickers with SetRegions and SetBattleTypes, then pass events to SetEvents. The list builds one
 * BattleSchedulerItemView per event in ListDrawItem and wires that row's three buttons to the
 * public ActionForEvent fields. UpdateEvent, RefreshTimes, SetupButtonAndStatus and HideButtons
 * find a row by taking the event's index in EventList.Items and reading EventList.Children at that
 * same index, so they rely on the two collections staying in step.
 */
using BelroTo.Sdk.Gui;
using System.Collections.Generic;
using BelroTo.Sdk;
using System.Collections.ObjectModel;
using System.Linq;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Fixed-layout panel of 1296 x 638 units. Every child control is created once in the
    /// constructor and later changed only through the public methods below.
    /// </summary>
    public class BattleSchedulerListView : Control
    {

        /// <summary>
        /// Callback signature for per-row actions: the control that raised the click and the event
        /// shown in that row.
        /// </summary>
        public delegate void ActionForEvent(Control sender, BattleSchedulerEventDto member);

        /// <summary>
        /// Top-right button. The handlers attached through SetOnScheduleButtonClicked are also
        /// recorded in ScheduleButtonEventHandlers so they can be detached later.
        /// </summary>
        private Button ScheduleButton;
        private Label Title;
        private Label BattleNameLabel;
        private Label PlayersLabel;
        private Label MaxTroopsLabel;
        private Label AttackTroopsLabel;
        private Label DefendTroopsLabel;
        private Label LootLabel;
        private Label MaxPlayersLabel;
        /// <summary>
        /// Owner-drawn once SetEvents runs. Items holds the event objects and Children is expected
        /// to hold the matching row views at the same indexes.
        /// </summary>
        private ListBox EventList;
        private Label TimeLabel;
        private Label RegionLabel;
        /// <summary>
        /// Read back through GetRegion as its Text. Its TextChanged subscribers are added by
        /// SetRegionSelected.
        /// </summary>
        private ComboBox Region;
        private Label BattleTypeLabel;
        private ComboBox BattleType;
        private Label TimeZoneInfoLabel;
        private Button NotificationsButton;
      
        /// <summary>
        /// Invoked with no null check when a row's action button is clicked. The field is read at
        /// click time, so it must be assigned before the user can click any row.
        /// </summary>
        public BattleSchedulerListView.ActionForEvent OnActionButtonClickedForEvent;
        public BattleSchedulerListView.ActionForEvent OnActionButton2ClickedForEvent;
        public BattleSchedulerListView.ActionForEvent OnPlayersClickedForEvent;

        /// <summary>
        /// Copied into each row view when ListDrawItem builds that row. Assigning this field later
        /// does not reach rows that were already built.
        /// </summary>
        public GetJoinStatusFunction GetJoinStatusForEvent;

        /// <summary>
        /// An event cannot be enumerated from outside its class, so this list keeps the handlers
        /// attached here to let SetOnScheduleButtonClicked remove them.
        /// </summary>
        private List<ControlEventHandler> ScheduleButtonEventHandlers = new List<ControlEventHandler>();

        /// <summary>
        /// Same bookkeeping as ScheduleButtonEventHandlers, for NotificationsButton.Click.
        /// </summary>
        private List<ControlEventHandler> NotificationsButtonEventHandlers = new List<ControlEventHandler>();

        /// <summary>
        /// Places every child at a fixed position. The anchors decide which edge each child follows
        /// on resize: the column captions and the list follow the top, the pickers and the timezone
        /// caption follow the bottom, and the schedule button follows the right.
        /// </summary>
        public BattleSchedulerListView()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(1296.176f, 637.816f);
            ContentMargin = new Padding(0f);
            Anchor = AnchorStyle.Left | AnchorStyle.Right | AnchorStyle.Top;

            ScheduleButton = new Button(Appearances.HudButtonSmall);

            ScheduleButton.Size = new Size(212f, 39f);
            // x 1074.176 plus the width of 212 ends at 1286.176, 10 units inside the 1296.176-wide
            // frame. The right anchor keeps that gap.
            ScheduleButton.Position = new Point(1074.176f, 14f);
            ScheduleButton.Anchor = AnchorStyle.Right | AnchorStyle.Top;
            ScheduleButton.Text = "+ NEW BATTLE ...";
            ScheduleButton.Font = Appearances.SongStd.Regular(20.0f);
            ScheduleButton.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            ScheduleButton.TextSizing = TextSizing.AutoSize;
            ScheduleButton.TextAlign = Alignment.MiddleCenter;
            Children.Add(ScheduleButton);

            Title = new Label();
            Title.Size = new Size(177.02f, 23f);
            Title.Position = new Point(561.828f, 598.316f);
            // Anchored only to the bottom, so the title keeps its distance from the bottom edge
            // and does not stretch sideways.
            Title.Anchor = AnchorStyle.Bottom;
            Title.Text = "BATTLE SCHEDULE";
            Title.Font = Appearances.SongStd.Regular(20.0f);
            Title.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            Title.BackColor = new Color(
                0,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            Title.TextSizing = TextSizing.AutoSize;
            Title.TextAlign = Alignment.MiddleLeft;
            Children.Add(Title);

            // The caption row sits at y 491, just under the list, which spans y 55 to 486 (55 +
            // 431).
            BattleNameLabel = new Label();
            BattleNameLabel.Size = new Size(161f, 23f);
            BattleNameLabel.Position = new Point(24.5f, 491f);
            BattleNameLabel.Anchor = AnchorStyle.Left | AnchorStyle.Top;
            BattleNameLabel.Text = "BATTLE";
            BattleNameLabel.Font = Appearances.SongStd.Regular(20.0f);
            BattleNameLabel.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            BattleNameLabel.BackColor = new Color(
                0,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            BattleNameLabel.TextSizing = TextSizing.AutoSize;
            BattleNameLabel.TextAlign = Alignment.TopLeft;
            Children.Add(BattleNameLabel);

            PlayersLabel = new Label();
            PlayersLabel.Size = new Size(90f, 23f);
            PlayersLabel.Position = new Point(352.5f, 491f);
            PlayersLabel.Anchor = AnchorStyle.Left | AnchorStyle.Top;
            PlayersLabel.Text = "PLAYERS";
            PlayersLabel.Font = Appearances.SongStd.Regular(20.0f);
            PlayersLabel.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            PlayersLabel.BackColor = new Color(
                0,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            PlayersLabel.TextSizing = TextSizing.AutoSize;
            PlayersLabel.TextAlign = Alignment.TopLeft;
            Children.Add(PlayersLabel);

            // At the same x as the ATK caption but at y 510, so it forms a second line beneath the
            // ATK and DEF captions.
            MaxTroopsLabel = new Label();
            MaxTroopsLabel.Size = new Size(124.44f, 23f);
            MaxTroopsLabel.Position = new Point(651.5f, 510f);
            MaxTroopsLabel.Anchor = AnchorStyle.Left | AnchorStyle.Top;
            MaxTroopsLabel.Text = "MAX TROOPS";
            MaxTroopsLabel.Font = Appearances.SongStd.Regular(20.0f);
            MaxTroopsLabel.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            MaxTroopsLabel.BackColor = new Color(
                0,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            MaxTroopsLabel.TextSizing = TextSizing.AutoSize;
            MaxTroopsLabel.TextAlign = Alignment.TopLeft;
            Children.Add(MaxTroopsLabel);

            AttackTroopsLabel = new Label();
            AttackTroopsLabel.Size = new Size(37f, 23f);
            AttackTroopsLabel.Position = new Point(651.5f, 491f);
            AttackTroopsLabel.Anchor = AnchorStyle.Left | AnchorStyle.Top;
            AttackTroopsLabel.Text = "ATK";
            AttackTroopsLabel.Font = Appearances.SongStd.Regular(20.0f);
            AttackTroopsLabel.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            AttackTroopsLabel.BackColor = new Color(
                0,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            AttackTroopsLabel.TextSizing = TextSizing.AutoSize;
            AttackTroopsLabel.TextAlign = Alignment.TopLeft;
            Children.Add(AttackTroopsLabel);

            DefendTroopsLabel = new Label();
            DefendTroopsLabel.Size = new Size(38f, 23f);
            DefendTroopsLabel.Position = new Point(724.5f, 491f);
            DefendTroopsLabel.Anchor = AnchorStyle.Left | AnchorStyle.Top;
            DefendTroopsLabel.Text = "DEF";
            DefendTroopsLabel.Font = Appearances.SongStd.Regular(20.0f);
            DefendTroopsLabel.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            DefendTroopsLabel.BackColor = new Color(
                0,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            DefendTroopsLabel.TextSizing = TextSizing.AutoSize;
            DefendTroopsLabel.TextAlign = Alignment.TopLeft;
            Children.Add(DefendTroopsLabel);

            LootLabel = new Label();
            LootLabel.Size = new Size(67f, 23f);
            LootLabel.Position = new Point(802.5f, 491f);
            LootLabel.Anchor = AnchorStyle.Left | AnchorStyle.Top;
            LootLabel.Text = "LOOT";
            LootLabel.Font = Appearances.SongStd.Regular(20.0f);
            LootLabel.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            LootLabel.BackColor = new Color(
                0,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            LootLabel.TextSizing = TextSizing.AutoSize;
            LootLabel.TextAlign = Alignment.TopLeft;
            Children.Add(LootLabel);

            MaxPlayersLabel = new Label();
            MaxPlayersLabel.Size = new Size(148f, 22f);
            MaxPlayersLabel.Position = new Point(874.5f, 492f);
            MaxPlayersLabel.Anchor = AnchorStyle.Left | AnchorStyle.Top;
            MaxPlayersLabel.Text = "MAX PLAYERS";
            MaxPlayersLabel.Font = Appearances.SongStd.Regular(20.0f);
            MaxPlayersLabel.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            MaxPlayersLabel.BackColor = new Color(
                0,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            MaxPlayersLabel.TextSizing = TextSizing.AutoSize;
            MaxPlayersLabel.TextAlign = Alignment.TopLeft;
            Children.Add(MaxPlayersLabel);

            // Starts at x 14.5 with width 1271.676, so it ends at 1286.176 like the schedule
            // button. The left and right anchors stretch it with the window.
            EventList = new ListBox(Appearances.ListBox);
            EventList.Size = new Size(1271.676f, 431f);
            EventList.Position = new Point(14.5f, 55f);
            EventList.Anchor = AnchorStyle.Left | AnchorStyle.Right | AnchorStyle.Top;
            EventList.Text = "";
            EventList.Font = Appearances.SongStd.Regular(12.0f);
            EventList.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            EventList.BackColor = new Color(
                0,
                0,
                0,
                0
            );
            // SelectionMode.None stops rows from being selected. SetEvents sets it again after it
            // replaces Items.
            EventList.SelectionMode = SelectionMode.None;
            Children.Add(EventList);

            // The TIME caption is created out of order but placed between the PLAYERS column (x
            // 352.5) and the ATK column (x 651.5).
            TimeLabel = new Label();
            TimeLabel.Size = new Size(209f, 23f);
            TimeLabel.Position = new Point(442.5f, 491f);
            TimeLabel.Anchor = AnchorStyle.Left | AnchorStyle.Top;
            TimeLabel.Text = "TIME";
            TimeLabel.Font = Appearances.SongStd.Regular(20.0f);
            TimeLabel.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            TimeLabel.BackColor = new Color(
                0,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            TimeLabel.TextSizing = TextSizing.AutoSize;
            TimeLabel.TextAlign = Alignment.TopLeft;
            Children.Add(TimeLabel);

            // The bottom bar runs left to right: battle-type caption, battle-type picker ending at
            // x 280.5 (148.5 + 132), then this caption at x 285.5 and the region picker.
            RegionLabel = new Label();
            RegionLabel.Size = new Size(80.12f, 23f);
            RegionLabel.Position = new Point(285.5f, 543.316f);
            RegionLabel.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            RegionLabel.Text = "REGION:";
            RegionLabel.Font = Appearances.SongStd.Regular(20.0f);
            RegionLabel.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            RegionLabel.BackColor = new Color(
                0,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            RegionLabel.TextSizing = TextSizing.AutoSize;
            RegionLabel.TextAlign = Alignment.TopLeft;
            Children.Add(RegionLabel);

            Region = new ComboBox(Appearances.ComboBox);
            Region.Size = new Size(204f, 27f);
            Region.Position = new Point(388.5f, 541.316f);
            Region.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            Region.Text = "";
            Region.Font = Appearances.SongStd.Regular(20.0f);
            Region.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            Region.BackColor = new Color(
                0,
                0,
                0,
                0
            );
            // GetRegion returns Region.Text, which stays the empty string set above until an item
            // is selected.
            Region.ReadOnly = true;
            Region.DropDownHeight = 150.0f;
            Children.Add(Region);

            BattleTypeLabel = new Label();
            BattleTypeLabel.Size = new Size(134f, 23f);
            BattleTypeLabel.Position = new Point(14.5f, 543.316f);
            BattleTypeLabel.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            BattleTypeLabel.Text = "BATTLE TYPE:";
            BattleTypeLabel.Font = Appearances.SongStd.Regular(20.0f);
            BattleTypeLabel.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            BattleTypeLabel.BackColor = new Color(
                0,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            BattleTypeLabel.TextSizing = TextSizing.AutoSize;
            BattleTypeLabel.TextAlign = Alignment.TopLeft;
            Children.Add(BattleTypeLabel);

            BattleType = new ComboBox(Appearances.ComboBox);
            BattleType.Size = new Size(132f, 27f);
            BattleType.Position = new Point(148.5f, 541.316f);
            BattleType.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            BattleType.Text = "";
            BattleType.Font = Appearances.SongStd.Regular(20.0f);
            BattleType.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            BattleType.BackColor = new Color(
                0,
                0,
                0,
                0
            );
            BattleType.ReadOnly = true;
            BattleType.DropDownHeight = 150.0f;
            Children.Add(BattleType);

            // Placeholder text. The caller replaces it through SetTimeZoneInfoLabel.
            TimeZoneInfoLabel = new Label();
            TimeZoneInfoLabel.Size = new Size(334f, 29f);
            TimeZoneInfoLabel.Position = new Point(651.5f, 537.316f);
            TimeZoneInfoLabel.Anchor = AnchorStyle.Left | AnchorStyle.Bottom;
            TimeZoneInfoLabel.Text = "CURRENT TIMEZONE:";
            TimeZoneInfoLabel.Font = Appearances.SongStd.Regular(20.0f);
            TimeZoneInfoLabel.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            TimeZoneInfoLabel.BackColor = new Color(
                0,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            TimeZoneInfoLabel.TextSizing = TextSizing.AutoSize;
            TimeZoneInfoLabel.TextAlign = Alignment.TopLeft;
            Children.Add(TimeZoneInfoLabel);

            // Mirrors the schedule button at the top-left corner. It is shown or hidden through
            // SetNotificationsButtonVisible.
            NotificationsButton = new Button(Appearances.HudButtonSmall);

            NotificationsButton.Size = new Size(212f, 39f);
            NotificationsButton.Position = new Point(14.5f, 14f);
            NotificationsButton.Anchor = AnchorStyle.Left | AnchorStyle.Top;
            NotificationsButton.Text = "NOTIFICATIONS ...";
            NotificationsButton.Font = Appearances.SongStd.Regular(20.0f);
            NotificationsButton.ForeColor = new Color(
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue
            );
            NotificationsButton.TextSizing = TextSizing.AutoSize;
            NotificationsButton.TextAlign = Alignment.MiddleCenter;
            Children.Add(NotificationsButton);

        }

        /// <summary>
        /// With removeAllExisting true (the default), every recorded handler is detached first,
        /// leaving only the new one. With false, only an earlier registration of the same delegate
        /// is removed before it is re-added, so no delegate is attached twice through this method.
        /// Example: calling with A, then B with false, leaves A and B attached; calling with C
        /// afterwards leaves only C. Passing null with the default clears every handler and
        /// attaches none.
        /// </summary>
        public void SetOnScheduleButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var existingHandler in ScheduleButtonEventHandlers)
                {
                    ScheduleButton.Click -= existingHandler;
                }
                // The record is cleared after the loop, because a List cannot be changed while it
                // is being enumerated.
                ScheduleButtonEventHandlers.Clear();
            }
            else if (ScheduleButtonEventHandlers.Contains(handler))
            {
                ScheduleButton.Click -= handler;
                ScheduleButtonEventHandlers.Remove(handler);
            }

            // A null handler is never attached or recorded, so the record holds only real
            // delegates.
            if (handler != null)
            {
                ScheduleButton.Click += handler;
                ScheduleButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Same replace-or-append rules as SetOnScheduleButtonClicked, applied to
        /// NotificationsButton and its own handler record.
        /// </summary>
        public void SetOnNotificationsButtonClicked(ControlEventHandler handler, bool removeAllExisting = true)
        {
            if (removeAllExisting)
            {
                foreach (var existingHandler in NotificationsButtonEventHandlers)
                {
                    NotificationsButton.Click -= existingHandler;
                }
                NotificationsButtonEventHandlers.Clear();
            }
            else if (NotificationsButtonEventHandlers.Contains(handler))
            {
                NotificationsButton.Click -= handler;
                NotificationsButtonEventHandlers.Remove(handler);
            }

            if (handler != null)
            {
                NotificationsButton.Click += handler;
                NotificationsButtonEventHandlers.Add(handler);
            }
        }

        /// <summary>
        /// Subscriptions made here are not tracked. Each call adds another TextChanged handler, and
        /// this class offers no way to remove them.
        /// </summary>
        public void SetRegionSelected(ControlEventHandler handler)
        {
            Region.TextChanged += handler;
        }

        /// <summary>
        /// Gives both pickers' dropdown lists the same child depth value of 3. Nothing else is
        /// changed.
        /// </summary>
        public void FixComboBoxDepths()
        {
            Region.ListBoxChildDepth = 3;
            BattleType.ListBoxChildDepth = 3;
        }

        /// <summary>
        /// Collapses both pickers' dropdowns in one call.
        /// </summary>
        public void CloseDropDowns()
        {
            Region.DroppedDown = false;
            BattleType.DroppedDown = false;
        }

        /// <summary>
        /// True only when this control is Visible and its manager's window reports OnTop. A null
        /// Manager or Window gives false through the ?? fallback.
        /// </summary>
        public bool IsVisible()
        {
            return Visible && (Manager?.Window?.OnTop ?? false);
        }

        /// <summary>
        /// Like SetRegionSelected, this adds an untracked TextChanged subscription on every call.
        /// </summary>
        public void SetBattleTypeSelected(ControlEventHandler handler)
        {
            BattleType.TextChanged += handler;
        }

        /// <summary>
        /// Unlike SetBattleTypes, this selects nothing. The caller picks the current value with
        /// SetRegion.
        /// </summary>
        public void SetRegions(List<string> regions)
        {
            Region.Items = regions;
        }

        /// <summary>
        /// The list must be non-empty, because the first entry is always selected. An empty list
        /// makes battleTypes[0] throw.
        /// </summary>
        public void SetBattleTypes(List<string> battleTypes)
        {
            BattleType.Items = battleTypes;
            BattleType.SelectedItem = battleTypes[0];
        }

        public void SetRegion(string region)
        {
            Region.SelectedItem = region;
        }

        /// <summary>
        /// Must run before the row-level methods below, which look up rows in EventList.Items.
        /// </summary>
        public void SetEvents(List<BattleSchedulerEventDto> data)
        {
            EventList.DrawMode = DrawMode.OwnerDrawFixed;

            // Removing the handler before adding it keeps exactly one ListDrawItem subscription,
            // however many times SetEvents is called.
            EventList.DrawItem -= ListDrawItem;
            EventList.DrawItem += ListDrawItem;

            // A new collection is built from a copy of the caller's list, so later changes to that
            // list are not seen. The event objects themselves are shared, and Contains/IndexOf
            // match them by Equals.
            EventList.Items = new ObservableCollection<object>(data.ToList<object>());
            EventList.SelectionMode = SelectionMode.None;
        }

        /// <summary>
        /// Does nothing when oldEvent is not in the list. Otherwise it swaps in newEvent at the
        /// same index and refreshes that row's existing view in place instead of rebuilding it.
        /// </summary>
        public void UpdateEvent(BattleSchedulerEventDto oldEvent, BattleSchedulerEventDto newEvent)
        {
            if (EventList.Items.Contains(oldEvent))
            {

                var index = EventList.Items.IndexOf(oldEvent);

                EventList.Items[index] = newEvent;
                // Relies on Children[index] being the view built for Items[index]. The as cast and
                // the ?. calls skip a child that is not a BattleSchedulerItemView.
                var itemView = EventList.Children[index] as BattleSchedulerItemView;
                itemView?.SetTimeRemaining(newEvent);
                itemView?.SetupButtonAndStatus(newEvent);

                // The row's callbacks are rebound because the lambdas made in ListDrawItem
                // captured the old event object. Without this, clicks would report oldEvent.
                itemView?.SetOnActionButtonClicked((Control c) => {

                    OnActionButtonClickedForEvent(c, newEvent);

                }, true);

                itemView?.SetOnActionButton2Clicked((Control c) => {

                    OnActionButton2ClickedForEvent(c, newEvent);

                }, true);
                itemView?.SetOnPlayersClicked((Control c) => {

                    OnPlayersClickedForEvent(c, newEvent);

                }, true);

            }
        }

        /// <summary>
        /// Refreshes every row's remaining time and button state, pairing each child with the item
        /// at the same index. It assumes every child is a BattleSchedulerItemView and that Children
        /// has no more entries than Items.
        /// </summary>
        public void RefreshTimes()
        {
            int index = 0;
            foreach (Control c in EventList.Children)
            {
                var evt = EventList.Items[index] as BattleSchedulerEventDto;

                var btv = (BattleSchedulerItemView)c;
                btv.SetTimeRemaining(evt);
                btv.SetupButtonAndStatus(evt);

                index++;
            }

        }

        /// <summary>
        /// Refreshes a single row. A null event or one not in the list is ignored.
        /// </summary>
        public void SetupButtonAndStatus(BattleSchedulerEventDto e)
        {
            if (e != null && EventList.Items.Contains(e))
            {
                var idx = EventList.Items.IndexOf(e);

                (EventList.Children[idx] as BattleSchedulerItemView)?.SetupButtonAndStatus(e);
            }
        }

        /// <summary>
        /// Hides the buttons of the row showing e, and only if e is in the list.
        /// </summary>
        public void HideButtons(BattleSchedulerEventDto e)
        {
            if (EventList.Items.Contains(e))
            {
                var idx = EventList.Items.IndexOf(e);

                (EventList.Children[idx] as BattleSchedulerItemView)?.HideButtons();
            }
        }

        /// <summary>
        /// Called by the owner-drawn list for each item: it builds a fresh row view, wires its
        /// three buttons to this control's callbacks with that item's event, and returns the view
        /// through e.Control. The cast assumes every item is a BattleSchedulerEventDto, which holds
        /// for lists set by SetEvents. It is virtual, so a subclass can build rows differently.
        /// </summary>
        protected virtual void ListDrawItem(Control sender, DrawItemEventArgs<object> e)
        {
            var data = (BattleSchedulerEventDto)e.Item;
            var btv = new BattleSchedulerItemView();

            // Copied when the row is built, before Setup runs. A later reassignment of this
            // control's field does not reach this row.
            btv.GetJoinStatusForEvent = this.GetJoinStatusForEvent;

            // Each lambda captures this row's data, so a click reports the event the row was built
            // for. It reads the callback field at click time.
            btv.SetOnActionButtonClicked((Control c) => {

                OnActionButtonClickedForEvent(c, data);

            }, true);

            btv.SetOnActionButton2Clicked((Control c) => {

                OnActionButton2ClickedForEvent(c, data);

            }, true);

            btv.SetOnPlayersClicked((Control c) => {

                OnPlayersClickedForEvent(c, data);

            }, true);

            btv.Setup(data);

            // The returned view becomes the row control. The index lookups into EventList.Children
            // elsewhere in this class expect these views.
            e.Control = btv;
        }

        public void EnableRegion(bool enabled)
        {
            Region.Enabled = enabled;
        }

        /// <summary>
        /// Reports the Enabled flag last set by EnableRegion.
        /// </summary>
        public bool IsRegionEnabled()
        {
            return Region.Enabled;
        }

        /// <summary>
        /// Returns the picker's current text. It is the empty string until a region is selected.
        /// </summary>
        public string GetRegion()
        {
            return Region.Text;
        }
        public string GetBattleType()
        {
            return BattleType.Text;
        }
        /// <summary>
        /// Toggles only ScheduleButton; NotificationsButton is left unchanged. The size is read
        /// before the Enabled change and written back after it, so the button keeps the size it had
        /// whatever the toggle does to it.
        /// </summary>
        public void EnableButtons(bool enabled = true)
        {
            var size = ScheduleButton.Size;
            ScheduleButton.Enabled = enabled;
            ScheduleButton.Size = size;
        }

        /// <summary>
        /// The parameter defaults to false, so calling this with no argument hides the button.
        /// </summary>
        public void SetNotificationsButtonVisible(bool visible = false)
        {
            NotificationsButton.Visible = visible;
        }

        /// <summary>
        /// Replaces the placeholder caption set in the constructor.
        /// </summary>
        public void SetTimeZoneInfoLabel(string text)
        {
            TimeZoneInfoLabel.Text = text;
        }

        /// <summary>
        /// Replaces the "REGION:" caption text. The region picker next to it is not changed.
        /// </summary>
        public void SetRegionLabel(string text)
        {
            RegionLabel.Text = text;
        }
    }
}
