/*
 * Common frame for the tutorial menus: a 700 by 400 rounded window with a top navigation bar
 * holding back, title and close labels, and a content panel below for each subclass to fill. The
 * constructor builds this frame and then calls the abstract Init, where subclasses add their own
 * controls to Content and set Title. Back and Close fire from clicks on their labels or from
 * Escape, and ShowBack and ShowClose toggle those labels' visibility.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod.GameModes.Tutorial
{
    internal abstract class ScreenBase : Control
    {
        private Panel _navPanel;
        private Panel _contentPanel;

        private Label _title, _back, _close;

        public ScreenBase()
        {
            ControlStyle = new Style
            {
                Skin = Skin.CreateSlicedSimple(16, 16, "/mod/ui/windows/round/", true),
            };
            this.Anchor = AnchorStyle.None;
            Size = new Size(700, 400);
            _navPanel = new Panel
            {
                Size = new Size(100, 50),
                Dock = DockStyle.Top,
                ControlStyle = new Style
                {
                    Skin = new Skin
                    {
                        Type = SkinType.SolidBackground,
                        Bottom = new SkinPart(Colors.White, 2, 2),
                    },
                },
            };
            _back = new Label
            {
                Text = "<",
                Font = Appearances.GondolaFontType.Regular(30),
                HACK_FontOffset = Appearances.HACK_GondolaRegularFontOffset30,
                ForeColor = Colors.White,
                Size = new Size(50, 50),
                Dock = DockStyle.Left,
            };
            _back.Click += sender => Back?.Invoke(this);
            _close = new Label
            {
                Text = "x",
                Font = Appearances.GondolaFontType.Regular(30),
                HACK_FontOffset = Appearances.HACK_GondolaRegularFontOffset30,
                ForeColor = Colors.White,
                Size = new Size(50, 50),
                Dock = DockStyle.Right,
            };
            _close.Click += sender => Close?.Invoke(this);
            _title = new Label
            {
                Text = "TITLE",
                Font = Appearances.GondolaFontType.Regular(30),
                HACK_FontOffset = Appearances.HACK_GondolaRegularFontOffset30,
                ForeColor = Colors.White,
                Size = new Size(50, 50),
                TextAlign = Alignment.Center,
                Dock = DockStyle.Fill,
            };
            _navPanel.Children.Add(_back, _close, _title);
            _contentPanel = new Panel
            {
                Margin = new Padding(0, 16, 0, 0),
                Dock = DockStyle.Fill,
            };
            Children.Add(_navPanel, _contentPanel);
            // Init runs last in the base constructor, so a subclass's Init sees the finished frame
            // but runs before that subclass's own constructor body.
            Init();
        }

        protected abstract void Init();

        public event ControlEventHandler Back;

        public event ControlEventHandler Close;

        /// <summary>
        /// These properties keep no state of their own; they read and write the navigation labels
        /// directly.
        /// </summary>
        public string Title { get { return _title.Text; } set { _title.Text = value; } }
        public bool ShowBack { get { return _back.Visible; } set { _back.Visible = value; } }
        public bool ShowClose { get { return _close.Visible; } set { _close.Visible = value; } }
        public Panel Content { get { return _contentPanel; } }

        protected override void OnKeyDown(KeyCode key)
        {
            base.OnKeyDown(key);

            if(key == KeyCode.Escape)
            {
                // Escape closes when the close label is shown or when there is no back label to
                // fall back to; only back shown with close hidden goes back. E.g. ShowBack true,
                // ShowClose false raises Back, while ShowBack false, ShowClose false still raises
                // Close.
                if (ShowClose || !ShowBack)
                {
                    Close?.Invoke(this);
                }
                else
                {
                    Back?.Invoke(this);
                }
            }
        }
    }
}
