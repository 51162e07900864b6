/*
 * Builds a full-screen options window that starts hidden, with a header, a Back label, an Apply
 * label and a top-down panel of option rows that a subclass fills in AddOptions. The base
 * constructor creates the nav labels and the panel before adding them as children, so AddOptions
 * already runs during construction. Rows pair a label with a checkbox or a slider and read their
 * values from getter delegates each time they are built. Slider changes go straight to their
 * setters, while a checkbox change clears the panel and rebuilds every row through InitOptions.
 * Back and Apply clicks go to abstract handlers in the subclass.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Systems.MainMenu;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod
{
    /// <summary>
    /// Base for option screens: title, back and apply buttons above a scrolling column of option
    /// rows built by AddOptions.
    /// </summary>
    internal abstract class BaseOptionsScreen : Control
    {
        /// <summary>
        /// Width of the option panel and of each row, also used to centre the panel: with a screen
        /// width of 1920 the panel starts at x = (1920 - 900) / 2 = 510.
        /// </summary>
        protected const float OPTIONS_CONTAINER_WIDTH = 900;
        /// <summary>
        /// Height of every row and of the label, checkbox, slider and value label inside it; rows
        /// are spaced a further 5 apart by their bottom margin.
        /// </summary>
        protected const float OPTION_HEIGHT = 30;

        private readonly string _name;

        private readonly MainMenuSystem _system;

        protected MainMenuSystem System => _system;

        private Label _title;
        private Label _back;
        private Label _apply;
        private FlowLayoutPanel _options;

        protected FlowLayoutPanel Panel => _options;

        public BaseOptionsScreen(MainMenuSystem system, string name)
        {
            _system = system;
            _name = name;
            // Runs before the subclass constructor, so AddOptions and ApplyVisible must not rely
            // on subclass fields set there.
            InitNav();
            InitOptions();
            ControlStyle = Appearances.WindowThinBorderWithBarAndRivets;
            Size = new Size(UI.Size.X, UI.Size.Y);
            Margin = new Padding(0, 65, 75, 65);
            Dock = DockStyle.Fill;
            Visible = false;
            // _options is added here only once, so InitOptions must keep reusing this same panel
            // for rebuilt rows to appear.
            Children.Add(_title, _back, _options, _apply);
        }

        #region Nav
        private void InitNav()
        {
            _title = new Label(Appearances.WindowHeader);
            _title.Text = _name;
            _title.Dock = DockStyle.Top;
            _back = new Label(Appearances.MediumCornerIndicatorSelection);
            _back.ForeColor = Color.White;
            _back.Text = "Back";
            _back.Font = Appearances.SongStd.Regular(30);
            _back.Size = new Size(100, 50);
            // Back sits at the horizontal centre of the screen, 50 from the top.
            _back.Position = new Point(UI.Size.X / 2, 50);
            _back.Anchor = AnchorStyle.Top;
            _back.Click += BackClick;

            _apply = new Label(Appearances.MediumCornerIndicatorSelection);
            _apply.ForeColor = Color.White;
            _apply.Text = "Apply";
            _apply.Visible = ApplyVisible();
            _apply.Font = Appearances.SongStd.Regular(30);
            _apply.Size = new Size(100, 50);
            // Offset 220 from the centre, which puts Apply left of Back.
            _apply.Position = new Point((UI.Size.X - 220) / 2, 50);
            _apply.Anchor = AnchorStyle.Top;
            _apply.Click += ApplyClick;
        }

        /// <summary>
        /// The handler receives the Back label as the sender.
        /// </summary>
        protected abstract void BackClick(Control sender);
        #endregion



        #region Options

        /// <summary>
        /// Rebuilds all option rows; called again after a checkbox change so rows can depend on
        /// other options.
        /// </summary>
        protected void InitOptions()
        {
            // A new panel would not be among the children added in the constructor, so later calls
            // only clear and refill the existing one.
            if (_options == null)
            {
                _options = new FlowLayoutPanel();
                // Leaves 300 of the screen height for the header and buttons: at a height of 1080
                // the panel is 780 tall and starts at y 150.
                _options.Size = new Size(OPTIONS_CONTAINER_WIDTH, UI.Size.Y - 300);
                _options.Position = new Point((UI.Size.X - OPTIONS_CONTAINER_WIDTH) / 2, 150);
                _options.Anchor = AnchorStyle.Top | AnchorStyle.Left;
                _options.FlowDirection = FlowDirection.TopDown;
            }
            else
            {
                // Re-enables the panel that the checkbox handler disabled during the rebuild.
                _options.Children.Clear();
                _options.Enabled = true;
            }

            AddOptions();
        }

        protected abstract void AddOptions();

        /// <summary>
        /// The row's label sits at x 0 and its checkbox at x 250.
        /// </summary>
        protected Panel CreateBoolOptionPanel(string text, Action<bool> setter, Func<bool> getter)
        {
            var panel = CreateOptionPanel(text);

            var checkbox = CreateCheckBox(setter, getter);
            panel.Children.Add(checkbox);

            return panel;
        }

        /// <summary>
        /// defaultVal is only displayed; it is neither applied nor used as the slider's start
        /// value.
        /// </summary>
        protected Panel CreateFloatSliderPanel(string text, float min, float max, float defaultVal, Action<float> setter, Func<float> getter, float step = 1)
        {
            var panel = CreateOptionPanel(text);

            var slider = CreateFloatSlider(min, max, setter, getter, step);
            panel.Children.Add(slider);

            // Placed at x 500, right of the slider, which spans x 250 to 450.
            Label valueLabel = new Label()
            {
                Font = DefaultAppearances.FontType.Regular(20),
                ForeColor = Color.White,
                Size = new Size(200, OPTION_HEIGHT),
                Position = new Point(500, 0),
                Text = $"{slider.Value} (default: {defaultVal})"
            };

            // Keeps the shown value current on every change, with the default text kept unchanged.
            slider.ValueChanged += delegate (Control sender)
            {
                valueLabel.Text = $"{slider.Value} (default: {defaultVal})";
            };

            panel.Children.Add(valueLabel);

            return panel;
        }

        /// <summary>
        /// Callers place their own controls at x 250 or beyond so they do not overlap the 200-wide
        /// label.
        /// </summary>
        protected Panel CreateOptionPanel(string text)
        {
            var panel = new Panel()
            {
                Size = new Size(OPTIONS_CONTAINER_WIDTH, OPTION_HEIGHT),
                Margin = new Padding(0, 0, 0, 5),
            };

            Label label = new Label()
            {
                Text = text,
                Size = new Size(200, OPTION_HEIGHT),
                ForeColor = Color.White,
                Position = new Point(0, 0),
                TextSizing = TextSizing.Automatic,
                TextAlign = Alignment.Left | Alignment.VAlignCenter
            };

            panel.Children.Add(label);

            return panel;
        }

        protected CheckBox CreateCheckBox(Action<bool> setter, Func<bool> getter)
        {
            // The getter is read at build time, so after a rebuild the box shows whatever the
            // setter stored.
            var checkbox = new CheckBox(Appearances.CheckBox)
            {
                Text = "Enabled",
                Size = new Size(120, OPTION_HEIGHT),
                Position = new Point(250, 0),
                Checked = getter()
            };

            checkbox.CheckedChanged += delegate (Control sender)
            {
                // Disables input until InitOptions has rebuilt the rows with the new value.
                _options.Enabled = false;
                var check = ((CheckBox)sender).Checked;
                setter(check);
                // Replaces this checkbox and its siblings, so nothing after this may use them.
                InitOptions();
            };
            return checkbox;
        }

        protected Slider CreateFloatSlider(float min, float max, Action<float> setter, Func<float> getter, float step = 1)
        {
            // SmallChange and Snap both take the step, so with min 0, max 2 and step 0.5 the
            // slider moves in steps of 0.5.
            var slider = new Slider(DefaultAppearances.Slider)
            {
                Size = new Size(200, OPTION_HEIGHT),
                Position = new Point(250, 0),
                Minimum = min,
                Maximum = max,
                Value = getter(),
                SmallChange = step,
                Snap = step,
            };

            // Unlike a checkbox change, a slider change calls the setter without rebuilding the
            // rows, so other rows do not update until something else triggers InitOptions.
            slider.ValueChanged += delegate (Control sender)
            {
                var value = ((Slider)sender).Value;
                setter(value);
            };
            return slider;
        }
        #endregion

        /// <summary>
        /// Evaluated once during construction; changing the result later does not update the
        /// button.
        /// </summary>
        protected virtual bool ApplyVisible() => true;
        /// <summary>
        /// The handler receives the Apply label as the sender; it runs only if the label was made
        /// visible by ApplyVisible.
        /// </summary>
        protected abstract void ApplyClick(Control sender);
    }
}
