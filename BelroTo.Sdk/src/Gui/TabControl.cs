/*
 * Shows one of several child pages at a time, with a strip of generated buttons for switching
 * between them: one button for each enabled page, or for every page when ShowDisabledTab is set.
 * Pages live in an inner panel exposed as Children, and the buttons live in a second panel placed
 * along the edge chosen by TabAlignment; a page's Visible flag is what marks it as active. Each
 * page's VisibleChanged, EnabledChanged and TextChanged events are handled so that showing a page
 * hides the others, records it as the active page and rebuilds the strip. Clicking a button simply
 * shows its page. The strip is cleared and rebuilt from scratch on each change, and a re-entrancy
 * flag keeps the control's own visibility writes from being handled as new selections.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Data;

namespace BelroTo.Sdk.Gui
{
    public class TabControl : Control
    {
        /// <summary>
        /// Set at the end of Init; until then OnAppearanceChanged only computes the appearances and
        /// leaves the not yet created panels alone.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// While true, PageVisibleChanged returns at once, so visibility writes made by this class,
        /// or cascaded from the control itself, do not change the active page.
        /// </summary>
        private bool _ignorePageVisibleChanged;
        /// <summary>
        /// Holds the page controls; Children and HasChildren forward to it.
        /// </summary>
        private Panel _pages;
        /// <summary>
        /// Holds only generated buttons; each button's Tag is the page it selects.
        /// </summary>
        private Panel _strip;
        private Appearance _pagesAppearance;
        private Appearance _stripAppearance;
        private TypedBindingCollection<TabControl> _typedDataBinding;
        private TabAlignment _tabAlignment;
        /// <summary>
        /// The one visible page, or null; it is assigned only in PageVisibleChanged and
        /// PagesChildRemoved.
        /// </summary>
        private Control _activePage;
        private bool _hideSingleTab;
        private bool _showDisabledTab;
        private DrawMode _drawMode;

        public TabControl()
        {
            Init();
        }

        public TabControl(Appearance appearance) : base(appearance)
        {
            Init();
        }

        private void Init()
        {
            Size = new Size(100, 100);
            // _pagesAppearance is whatever OnAppearanceChanged has set by now; later appearance
            // changes reassign it to the panel.
            _pages = new Panel(_pagesAppearance);
            _strip = new Panel();

            _pages.ChildAdded += PagesChildAdded;
            _pages.ChildRemoved += PagesChildRemoved;

            // Children on this class refers to the pages panel, so base.Children is needed to put
            // the two internal panels on the control itself.
            base.Children.Add(_pages, _strip);

            _initialized = true;

            // SetupLayout reads _stripAppearance, so an appearance must already have been applied
            // through OnAppearanceChanged.
            SetupLayout();
        }

        public new TypedBindingCollection<TabControl> DataBinding
        {
            // Created lazily on first access, wrapping the base binding collection.
            get { return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<TabControl>(base.DataBinding)); }
        }

        public TabAlignment TabAlignment
        {
            get { return _tabAlignment; }
            set
            {
                if (_tabAlignment == value)
                    return;

                _tabAlignment = value;
                OnTabAlignmentChanged();
            }
        }

        /// <summary>
        /// Reading returns the active page's position among all pages, disabled ones included, or
        /// -1 when no page is active.
        /// </summary>
        public int ActiveTabIndex
        {
            get { return _activePage == null ? -1 : _pages.Children.IndexOf(_activePage); }
            set
            {
                // Accepts -1 through Count - 1; with no pages, only -1 passes.
                if (value < -1 || value > _pages.Children.Count - 1)
                    throw new ArgumentOutOfRangeException(nameof(value));

                if (value == -1)
                {
                    if (_activePage != null)
                        _activePage.Visible = false;
                }
                else
                {
                    // Only makes the page visible; PageVisibleChanged then hides the others and
                    // updates _activePage, so the getter reflects the change only if that handler
                    // ran.
                    _pages.Children[value].Visible = true;
                }
            }
        }

        public Control ActiveTabPage
        {
            get { return _activePage; }
            set
            {
                if (_activePage == value)
                    return;

                // The page must already be one of Children; null is allowed and means no active
                // page.
                if (value != null && !_pages.Children.Contains(value))
                    throw new ArgumentOutOfRangeException(nameof(value));

                if (value == null)
                {
                    if (_activePage != null)
                        _activePage.Visible = false;
                }
                else
                {
                    // As with ActiveTabIndex, the switch itself happens in PageVisibleChanged.
                    value.Visible = true;
                }
            }
        }

        public bool HideSingleTab
        {
            get { return _hideSingleTab; }
            set
            {
                if (_hideSingleTab == value)
                    return;

                _hideSingleTab = value;
                OnHideSingleTabChanged();
            }
        }

        public bool ShowDisabledTab
        {
            get { return _showDisabledTab; }
            set
            {
                if (_showDisabledTab == value)
                    return;

                _showDisabledTab = value;
                OnShowDisabledTabChanged();
            }
        }

        public DrawMode DrawMode
        {
            get { return _drawMode; }
            set
            {
                if (_drawMode == value)
                    return;

                _drawMode = value;
                OnDrawModeChanged();
            }
        }

        /// <summary>
        /// Raised from PageVisibleChanged when the active page actually changes, and from
        /// PagesChildRemoved when the active page is removed.
        /// </summary>
        public event ControlEventHandler ActiveTabChanged;

        protected virtual void OnTabAlignmentChanged()
        {
            SetupLayout();
            DrawTabStrip();
        }

        protected virtual void OnHideSingleTabChanged()
        {
            DrawTabStrip();
        }

        protected virtual void OnShowDisabledTabChanged()
        {
            DrawTabStrip();

            // Once disabled pages no longer get tabs, a disabled active page is hidden, which
            // leaves no page active.
            if (!ShowDisabledTab && _activePage != null && !_activePage.Enabled)
                _activePage.Visible = false;
        }

        protected virtual void OnDrawModeChanged()
        {
            DrawTabStrip();
        }

        protected override void OnAppearanceChanged()
        {
            base.OnAppearanceChanged();

            // Falls back to the default tab appearance; Item.Default.Size is required because
            // layout and button placement read it with Value.
            var appearance = Appearance ?? DefaultAppearances.TabControl;
            if (appearance.Item == null || appearance.Item.Default == null || appearance.Item.Default.Size == null)
                throw new InvalidOperationException("Apperance.Item.Default.Size is not set.");

            // Pages are styled from the container part of the appearance, and tab buttons from the
            // item part.
            _pagesAppearance = new Appearance
            {
                Control = appearance.Container,
            };

            _stripAppearance = new Appearance
            {
                Control = appearance.Item,
            };

            if (_initialized)
            {
                _pages.Appearance = _pagesAppearance;
                SetupLayout();
                DrawTabStrip();
            }
        }

        protected override void OnPaddingChanged()
        {
            // Layout is rebuilt from DisplayRect before the base handler runs.
            SetupLayout();
            base.OnPaddingChanged();
        }

        protected override void OnVisibleChanged(bool causedByParent)
        {
            try
            {
                // Page visibility changes raised while the control's own visibility changes are
                // ignored, so they neither alter the active page nor redraw the strip; finally
                // clears the flag even if the base call throws.
                _ignorePageVisibleChanged = true;
                base.OnVisibleChanged(causedByParent);
            }
            finally
            {
                _ignorePageVisibleChanged = false;
            }
        }

        public bool HasChildren { get { return _pages.HasChildren; } }
        public ControlCollection Children { get { return _pages.Children; } }

        public event DrawItemEventHandler DrawTab;

        private void PagesChildAdded(Control sender, ControlCollectionEventArgs e)
        {
            // Every page fills the pages panel; only visibility decides which one is seen.
            e.Affected.Dock = DockStyle.Fill;
            // The count includes the new page when it qualifies, so only the first page that can
            // have a tab starts shown; later pages, and one that can have no tab, start hidden.
            e.Affected.Visible = (ShowDisabledTab || e.Affected.Enabled) && _pages.Children.Where(f => ShowDisabledTab || f.Enabled).Count() == 1;

            // Handlers are attached only after Visible is set above, so that assignment does not
            // reach PageVisibleChanged.
            e.Affected.VisibleChanged += PageVisibleChanged;
            e.Affected.EnabledChanged += PageEnabledChanged;
            e.Affected.TextChanged += PageTextChanged;

            // A page that starts visible is passed to PageVisibleChanged directly to make it
            // active; otherwise only the strip needs its new button.
            if (e.Affected.Visible)
                PageVisibleChanged(e.Affected);
            else
                DrawTabStrip();
        }

        private void PagesChildRemoved(Control sender, ControlCollectionEventArgs e)
        {
            e.Affected.VisibleChanged -= PageVisibleChanged;
            e.Affected.EnabledChanged -= PageEnabledChanged;
            e.Affected.TextChanged -= PageTextChanged;

            // The strip is redrawn before the active-page check below, so the check sees whatever
            // _activePage holds after the redraw.
            DrawTabStrip();

            if (e.Affected == _activePage)
            {
                _activePage = null;
                ActiveTabChanged?.Invoke(this);
            }
        }

        private void PageVisibleChanged(Control sender)
        {
            // Ignores the change while this class is itself setting page visibility.
            if (_ignorePageVisibleChanged)
                return;

            var previousTab = _activePage;

            try
            {
                _ignorePageVisibleChanged = true;

                // With the flag set, hiding the other pages does not re-enter this handler,
                // leaving at most one visible page.
                foreach (var child in _pages.Children)
                    if (sender != child && child.Visible)
                        child.Visible = false;

                // Hiding a page leaves no active page, since every other page was just hidden too.
                _activePage = sender.Visible ? sender : null;
            }
            finally
            {
                _ignorePageVisibleChanged = false;
            }

            DrawTabStrip();

            // The event fires only on a real change, so showing the page that is already active
            // raises nothing.
            if (_activePage != previousTab)
                ActiveTabChanged?.Invoke(this);
        }

        private void PageEnabledChanged(Control sender)
        {
            // When disabled pages keep their tabs, enabling or disabling a page changes nothing
            // here.
            if (ShowDisabledTab)
                return;

            // Hiding the disabled active page goes through PageVisibleChanged, which redraws the
            // strip; otherwise the strip is redrawn directly to add or remove the page's button.
            if (_activePage == sender && !_activePage.Enabled)
                sender.Visible = false;
            else
                DrawTabStrip();
        }

        private void PageTextChanged(Control sender)
        {
            DrawTabStrip();
        }

        private void SetupLayout()
        {
            // Any value other than the four alignments throws, both here and in DrawTabStrip.
            switch (TabAlignment)
            {
                case TabAlignment.Top:
                    SetupLayout_Top();
                    break;

                case TabAlignment.Bottom:
                    SetupLayout_Bottom();
                    break;

                case TabAlignment.Left:
                    SetupLayout_Left();
                    break;

                case TabAlignment.Right:
                    SetupLayout_Right();
                    break;

                default:
                    throw new InvalidOperationException($"Unknown tab alignment {TabAlignment}.");
            }
        }

        private void SetupLayout_Top()
        {

            try
            {
                // Layout is suspended while both panels are moved and resized, and finally resumes
                // it even if reading the appearance throws.
                SuspendLayout();

                // Strip height is the item height scaled by ScaleFactor; the margin is scaled the
                // same way, or empty when none is set.
                var height = _stripAppearance.Control.Default.Size.Value.Height * ScaleFactor;
                var margin = (_stripAppearance.Control.Default.Margin * ScaleFactor) ?? new Padding();
                var rect = DisplayRect;

                // Pages take the rest of the area below the strip and its margins. Example at
                // ScaleFactor 1: DisplayRect 200x150 at 0,0, height 24, Top 2, Bottom 2 gives the
                // strip 200x24 at 0,0 and pages 200x122 at 0,28.
                _pages.Size = new Size(rect.Width, rect.Height - height - margin.TopBottom);
                _pages.Position = new Point(rect.X, rect.Y + height + margin.TopBottom);
                // Pages stretch with the control, while the strip stays pinned to its edge and
                // keeps its thickness.
                _pages.Anchor = AnchorStyle.All;

                _strip.Size = new Size(rect.Width, height);
                _strip.Position = new Point(rect.X, rect.Y);
                _strip.Anchor = AnchorStyle.Top | AnchorStyle.Left | AnchorStyle.Right;
            }
            finally
            {
                ResumeLayout();
            }
        }

        private void SetupLayout_Bottom()
        {
            try
            {
                SuspendLayout();

                var height = _stripAppearance.Control.Default.Size.Value.Height * ScaleFactor;
                var margin = (_stripAppearance.Control.Default.Margin * ScaleFactor) ?? new Padding();
                var rect = DisplayRect;

                // Same sizes as for Top, but pages start at the top and the strip sits flush with
                // the bottom edge, so the margin becomes the gap between them.
                _pages.Size = new Size(rect.Width, rect.Height - height - margin.TopBottom);
                _pages.Position = new Point(rect.X, rect.Y);
                _pages.Anchor = AnchorStyle.All;

                _strip.Size = new Size(rect.Width, height);
                _strip.Position = new Point(rect.X, rect.Y2 - height);
                _strip.Anchor = AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right;
            }
            finally
            {
                ResumeLayout();
            }
        }

        private void SetupLayout_Left()
        {
            try
            {
                SuspendLayout();

                // Side strips use the item width, not its height, as their thickness.
                var width = _stripAppearance.Control.Default.Size.Value.Width * ScaleFactor;
                var margin = (_stripAppearance.Control.Default.Margin * ScaleFactor) ?? new Padding();
                var rect = DisplayRect;

                // Example at ScaleFactor 1: DisplayRect 300x150 at 0,0, width 80, Left 2, Right 2
                // gives the strip 80x150 at 0,0 and pages 216x150 at 84,0.
                _pages.Size = new Size(rect.Width - width - margin.LeftRight, rect.Height);
                _pages.Position = new Point(rect.X + width + margin.LeftRight, rect.Y);
                _pages.Anchor = AnchorStyle.All;

                _strip.Size = new Size(width, rect.Height);
                _strip.Position = new Point(rect.X, rect.Y);
                _strip.Anchor = AnchorStyle.Top | AnchorStyle.Bottom | AnchorStyle.Left;
            }
            finally
            {
                ResumeLayout();
            }
        }

        private void SetupLayout_Right()
        {
            try
            {
                SuspendLayout();

                var width = _stripAppearance.Control.Default.Size.Value.Width * ScaleFactor;
                var margin = (_stripAppearance.Control.Default.Margin * ScaleFactor) ?? new Padding();
                var rect = DisplayRect;

                _pages.Size = new Size(rect.Width - width - margin.LeftRight, rect.Height);
                _pages.Position = new Point(rect.X, rect.Y);
                _pages.Anchor = AnchorStyle.All;

                _strip.Size = new Size(width, rect.Height);
                // The strip sits flush with the right edge, and pages fill the left part.
                _strip.Position = new Point(rect.X2 - width, rect.Y);
                _strip.Anchor = AnchorStyle.Top | AnchorStyle.Bottom | AnchorStyle.Right;
            }
            finally
            {
                ResumeLayout();
            }
        }

        private void DrawTabStrip()
        {
            switch (TabAlignment)
            {
                case TabAlignment.Top:
                    DrawTabStrip_Horizontal();
                    break;

                case TabAlignment.Bottom:
                    DrawTabStrip_Horizontal();
                    break;

                case TabAlignment.Left:
                    DrawTabStrip_Vertical();
                    break;

                case TabAlignment.Right:
                    DrawTabStrip_Vertical();
                    break;

                default:
                    throw new InvalidOperationException($"Unknown tab alignment {TabAlignment}.");
            }

            // The strip is hidden only when HideSingleTab is set and it holds exactly one button.
            _strip.Visible = !HideSingleTab || !(_strip.Children.Count == 1);

            // With the strip hidden, nothing can be clicked, so the only page is shown to keep a
            // page active.
            if (_activePage == null && !_strip.Visible && _strip.Children.Count >= 1)
                ((Control)_strip.Children[0].Tag).Visible = true;
        }

        private void DrawTabStrip_Horizontal()
        {
            try
            {
                _strip.SuspendLayout();
                // All buttons are rebuilt from the current page list each time.
                _strip.Children.Clear();

                // Only pages that can have a tab are listed, and the indexes below refer to this
                // list, not to Children.
                var pagesChildren = _pages.Children.Where(e => ShowDisabledTab || e.Enabled).ToList();
                var lastPageIndex = pagesChildren.Count - 1;

                // Int32.MaxValue marks that none of the listed pages is visible.
                var currentPageIndex = Int32.MaxValue;
                for (var i = 0; i < pagesChildren.Count; i++)
                {
                    if (pagesChildren[i].Visible)
                    {
                        currentPageIndex = i;
                        break;
                    }
                }

                if (currentPageIndex == Int32.MaxValue && pagesChildren.Count > 0)
                {
                    // The first listed page is forced enabled, selected and visible so that a page
                    // is always shown when any can have a tab.
                    pagesChildren[0].Enabled = true;
                    pagesChildren[0].Selected = true;
                    pagesChildren[0].Visible = true;
                    currentPageIndex = 0;
                    // Showing the page redraws the strip through PageVisibleChanged; those buttons
                    // are replaced by the ones added below.
                    _strip.Children.Clear();
                }

                // Buttons before the current one are added in ascending order. With an empty list
                // the sentinel stays and the i <= lastPageIndex bound stops this loop at once.
                if (currentPageIndex > 0)
                {
                    for (var i = 0; i < currentPageIndex && i <= lastPageIndex; i++)
                        AddTabStripButton_Horizontal(i, pagesChildren[i]);
                }

                // Buttons after the current one are added from the last downward, and the current
                // page's button is added last of all.
                if (currentPageIndex < lastPageIndex)
                {
                    for (var i = lastPageIndex; i > currentPageIndex && i >= 0; i--)
                        AddTabStripButton_Horizontal(i, pagesChildren[i]);
                }

                if (currentPageIndex != Int32.MaxValue)
                    AddTabStripButton_Horizontal(currentPageIndex, pagesChildren[currentPageIndex], true);

                // With an item width of 0, buttons get their widths from their text, so the
                // pageIndex spacing used when adding them is replaced by packing each tab after
                // the previous one. Example: tab 0 at x 2, width 40, right margin 3 puts tab 1 at
                // 45; if tab 1 is 60 wide, tab 2 goes to 108.
                if (_stripAppearance.Control.Default.Size.Value.Width == 0 && lastPageIndex >= 1)
                {
                    var margin = (_stripAppearance.Control.Default.Margin * ScaleFactor) ?? new Padding();
                    // Each listed page has exactly one button, so Single finds it through its Tag.
                    var tab0 = _strip.Children.Single(e => e.Tag == pagesChildren[0]);
                    var x = tab0.Position.X + tab0.Size.Width + margin.Right;

                    for (var i = 1; i <= lastPageIndex; i++)
                    {
                        var tab = _strip.Children.Single(e => e.Tag == pagesChildren[i]);
                        tab.X = x;
                        x = tab.Position.X + tab.Size.Width + margin.Right;
                    }
                }
            }
            finally
            {
                _strip.ResumeLayout();
            }
        }

        private void DrawTabStrip_Vertical()
        {
            try
            {
                _strip.SuspendLayout();
                _strip.Children.Clear();

                var pagesChildren = _pages.Children.Where(e => ShowDisabledTab || e.Enabled).ToList();
                var lastPageIndex = pagesChildren.Count - 1;

                var currentPageIndex = Int32.MaxValue;
                for (var i = 0; i < pagesChildren.Count; i++)
                {
                    if (pagesChildren[i].Visible)
                    {
                        currentPageIndex = i;
                        break;
                    }
                }

                if (currentPageIndex == Int32.MaxValue && pagesChildren.Count > 0)
                {
                    pagesChildren[0].Enabled = true;
                    pagesChildren[0].Selected = true;
                    pagesChildren[0].Visible = true;
                    currentPageIndex = 0;
                    // By now the Visible change has usually made this page active, so the setter
                    // returns at once; if it has not, the setter shows the page again.
                    ActiveTabPage = pagesChildren[0];
                    _strip.Children.Clear();
                }

                if (currentPageIndex > 0)
                {
                    for (var i = 0; i < currentPageIndex && i <= lastPageIndex; i++)
                        AddTabStripButton_Vertical(i, pagesChildren[i]);
                }

                if (currentPageIndex < lastPageIndex)
                {
                    for (var i = lastPageIndex; i > currentPageIndex && i >= 0; i--)
                        AddTabStripButton_Vertical(i, pagesChildren[i]);
                }

                if (currentPageIndex != Int32.MaxValue)
                    AddTabStripButton_Vertical(currentPageIndex, pagesChildren[currentPageIndex], true);
            }
            finally
            {
                _strip.ResumeLayout();
            }
        }

        private void AddTabStripButton_Horizontal(int pageIndex, Control pageControl, bool tab_selected=false)
        {
            // Size and margin here are the unscaled appearance values.
            var size = _stripAppearance.Control.Default.Size.Value;
            var margin = _stripAppearance.Control.Default.Margin ?? new Padding();
            var button = new Button(_stripAppearance);
            button.Text = pageControl.Text;
            // The Tag links the button back to its page for clicks, for the hidden-strip fallback
            // and for the width repacking.
            button.Tag = pageControl;
            button.Selected = pageControl.Visible; // we'll ensure no more than one is visible - but we know what the current state is
            if (tab_selected)
                button.Selected = true;

            // An item width of 0 means width is measured from the text plus the button's content
            // margin and padding.
            if (size.Width == 0)
                button.Width = button.Font.MeasureText(button.Text) + button.ContentMargin.LeftRight + button.Padding.LeftRight;

            // Fixed-width example: left margin 2, right margin 3, width 80 places indexes 0, 1 and
            // 2 at x 2, 85 and 168.
            button.Position = new Point(margin.Left + pageIndex * (button.Width + margin.Right), 0);
            button.Click += TabStripButtonClick;
            // A button is visible only when its page is enabled, so a disabled page listed through
            // ShowDisabledTab gets a hidden button.
            button.Visible = pageControl.Enabled;
            _strip.Children.Add(button);
        }

        private void AddTabStripButton_Vertical(int pageIndex, Control pageControl, bool tab_selected=false)
        {
            var size = _stripAppearance.Control.Default.Size.Value;
            var margin = _stripAppearance.Control.Default.Margin ?? new Padding();
            var rect = _strip.DisplayRect;
            var button = new Button(_stripAppearance);
            button.Text = pageControl.Text;
            button.Tag = pageControl;
            button.Selected = pageControl.Visible; // we'll ensure no more than one is visible - but we know what the current state is
            if (tab_selected)
                button.Selected = true;

            // Buttons stack downward from the top of the strip. Example: top margin 2, bottom
            // margin 2, height 24 puts index 0 at y 2 and index 1 at y 28.
            button.Position = new Point(rect.X, rect.Y + margin.Top + pageIndex * (button.Height + margin.Bottom));
            button.Click += TabStripButtonClick;
            button.Visible = pageControl.Enabled;
            _strip.Children.Add(button);
        }

        /// <summary>
        /// Clicking shows the page; PageVisibleChanged then hides the others and makes it active.
        /// </summary>
        private void TabStripButtonClick(Control sender)
        {
            var tab = (Control)sender.Tag;
            tab.Visible = true;
            // The strip is rebuilt here as well, so the buttons' Selected states are refreshed
            // even if the visibility change did not reach PageVisibleChanged.
            DrawTabStrip();
        }
    }
}
