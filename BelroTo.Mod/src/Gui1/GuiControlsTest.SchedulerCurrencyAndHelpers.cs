/*
 * Part of the GUI test class that builds demo screens on the shared _gui root. ShowBattleSchedule
 * and ShowCurrencyLabel each first clear _gui.Children and reset _showingSelection, then add their
 * own controls, so only one screen is shown at a time. The currency screen wires sliders, check
 * boxes, radio boxes and a button straight to one CurrencyLabel's properties through closures. The
 * resize helpers place four sliders around a control and recompute its size and position from all
 * four values whenever any of them changes. A nested DataSource raises PropertyChanged when either
 * of its two properties is set.
 */
using BelroTo.Mod.Systems.BattleScheduler;
using System;
using BelroTo.Common;
using BelroTo.Sdk.Gui;
using System.ComponentModel;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk;
using BelroTo.Mod.Systems.Barracks;

namespace BelroTo.Mod.Gui1
{
    partial class GuiControlsTest
    {
        private void ShowBattleSchedule() {
            _gui.Children.Clear();
            _showingSelection = false;
            BattleSchedulerController scheduler = new BattleSchedulerController(_gui, -1);
            // The label below is added after Open is called, so it is added after anything the
            // scheduler puts into _gui.
            scheduler.Open(false);

            Label faction = new Label()
            {
                Font = Appearances.SongStd.Regular(20),
                TextSizing = TextSizing.TrimExceededWithEllipsis,
                Size = new Size(400, 60),
                Dock = DockStyle.None,
                Anchor = AnchorStyle.Right,
                Position = new Point(global::BelroTo.Sdk.Internals.UI.Size.X - 400, global::BelroTo.Sdk.Internals.UI.Size.Y - 60),
                TextAlign = Alignment.MiddleCenter,
                ForeColor = Colors.DimWhite,
                ControlStyle = Appearances.WindowThinBorderWithMinShadow
            };
            _gui.Add(faction);
        }

        private void ShowCurrencyLabel() {
            _gui.Children.Clear();
            _showingSelection = false;
            CurrencyLabel currencyLabel = new CurrencyLabel();
            currencyLabel.Size = new Size(200, 100);
            // A translucent white background makes the label's 200 by 100 bounds visible while its
            // options are toggled.
            currencyLabel.BackColor = Color.White.Alpha(128);
            currencyLabel.Anchor = AnchorStyle.None;

            // Placed by alignment rather than by a Position, unlike the option controls, which use
            // fixed offsets.
            _gui.Add(currencyLabel, Alignment.BottomCenter);

            // The range runs from -100 to 100, so negative values can be tried as well. Snap 1
            // keeps values whole, so the int cast in the handler loses nothing.
            var slider = new Slider(DefaultAppearances.Slider)
            {
                Size = new Size(200, 25f),
                Position = new Point(50f, UI.Size.Y - 80f),
                BackColor = Color.Gold,
                Anchor = AnchorStyle.Left | AnchorStyle.Top,
                Value = 0,
                Minimum = -100,
                Maximum = 100,
                Snap = 1
            };
            slider.ValueChanged += (Control sender) => {
                currencyLabel.Value = (int)(sender as Slider).Value;
            };
            _gui.Add(slider);

            // The option controls stack upward from UI.Size.Y - 80 in 30-unit steps: 110, 140 and
            // 170 for the check boxes, then 200 and 230 for the radio rows.
            var hideZero = new CheckBox(DefaultAppearances.CheckBox)
            {
                Size = new Size(200, 25f),
                Position = new Point(50f, UI.Size.Y - 110f),
                Text = "Hide Zero Value"
            };
            hideZero.CheckedChanged += (Control sender) => {
                currencyLabel.HideZeroValue = (sender as CheckBox).Checked;
            };
            _gui.Add(hideZero);

            var largeIcon = new CheckBox(DefaultAppearances.CheckBox)
            {
                Size = new Size(200, 25f),
                Position = new Point(50f, UI.Size.Y - 140f),
                Text = "Large Icon"
            };
            largeIcon.CheckedChanged += (Control sender) => {
                currencyLabel.LargeIcon = (sender as CheckBox).Checked;
            };
            _gui.Add(largeIcon);

            var signedIcon = new CheckBox(DefaultAppearances.CheckBox)
            {
                Size = new Size(200, 25f),
                Position = new Point(50f, UI.Size.Y - 170f),
                Text = "Signed Icon"
            };
            signedIcon.CheckedChanged += (Control sender) => {
                currencyLabel.SignedIcon = (sender as CheckBox).Checked;
            };
            _gui.Add(signedIcon);

            // RadioBoxes that share a Group string are exclusive. Checked is set in the
            // initializer before the handler is attached, so the label's IconAlign is not set from
            // this box at start.
            var iconAlignLeft = new RadioBox(DefaultAppearances.CheckBox)
            {
                Size = new Size(200, 25f),
                Position = new Point(50f, UI.Size.Y - 200f),
                Text = "Icon Align Left",
                Checked = true,
                Group = "iconalign"
            };
            iconAlignLeft.CheckedChanged += (Control sender) => {
                // The handler reacts only when its own box becomes checked, so an event for a box
                // being cleared leaves the label unchanged.
                if ((sender as RadioBox).Checked) {
                    currencyLabel.IconAlign = Alignment.MiddleLeft;
                }
            };
            _gui.Add(iconAlignLeft);

            var iconAlignRight = new RadioBox(DefaultAppearances.CheckBox)
            {
                Size = new Size(100, 25f),
                Position = new Point(250f, UI.Size.Y - 200f),
                Text = "Right",
                Group = "iconalign"
            };
            iconAlignRight.CheckedChanged += (Control sender) => {
                if ((sender as RadioBox).Checked) {
                    currencyLabel.IconAlign = Alignment.MiddleRight;
                }
            };
            _gui.Add(iconAlignRight);

            // No box in the "textalign" group starts checked, so the label keeps its own TextAlign
            // until one is chosen.
            var textAlignLeft = new RadioBox(DefaultAppearances.CheckBox)
            {
                Size = new Size(200, 25f),
                Position = new Point(50f, UI.Size.Y - 230f),
                Text = "Text Align Left",
                Group = "textalign"
            };
            textAlignLeft.CheckedChanged += (Control sender) => {
                if ((sender as RadioBox).Checked) {
                    currencyLabel.TextAlign = Alignment.BottomLeft;
                }
            };
            _gui.Add(textAlignLeft);

            var textAlignCenter = new RadioBox(DefaultAppearances.CheckBox)
            {
                Size = new Size(100, 25f),
                Position = new Point(250f, UI.Size.Y - 230f),
                Text = "Center",
                Group = "textalign"
            };
            textAlignCenter.CheckedChanged += (Control sender) => {
                if ((sender as RadioBox).Checked) {
                    currencyLabel.TextAlign = Alignment.BottomCenter;
                }
            };
            _gui.Add(textAlignCenter);

            var textalignRight = new RadioBox(DefaultAppearances.CheckBox)
            {
                Size = new Size(100, 25f),
                Position = new Point(350f, UI.Size.Y - 230f),
                Text = "Right",
                Group = "textalign"
            };
            textalignRight.CheckedChanged += (Control sender) => {
                if ((sender as RadioBox).Checked) {
                    currencyLabel.TextAlign = Alignment.BottomRight;
                }
            };
            _gui.Add(textalignRight);

            var toggleLabel = new Button(DefaultAppearances.Button)
            {
                Size = new Size(150, 30),
                Position = new Point(50, UI.Size.Y - 270),
                Text = "Toggle Text"
            };
            toggleLabel.Click += (Control sender) => {
                // An empty Text becomes "Some Text"; any other value, including null, becomes "".
                currencyLabel.Text = (currencyLabel.Text == "" ? "Some Text" : "");
            };
            _gui.Add(toggleLabel);
        }

        /// <summary>
        /// Sets up the panel that is resizable
        /// </summary>
        private ScrollableControl SetupResizablePanel(ScrollableControl panelToUse = null) {
            // With no argument a new Panel is used; a caller can pass its own ScrollableControl to
            // have it styled and made resizable in the same way.
            ScrollableControl panel = panelToUse ?? new Panel();
            panel.BackColor = Color.White;
            SetupResizableControl(panel);
            return panel;
        }

        private FlowLayoutPanel SetupResizableFlowLayoutPanel(FlowDirection flowDirection) {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.FlowDirection = flowDirection;
            panel.BackColor = Color.White;
            SetupResizableControl(panel);
            return panel;
        }

        /// <summary>
        /// Each slider's Value is multiplied by maxSizeChange to give the extra extent on its side,
        /// on top of a 200 by 200 base. The sliders must exist before the closure below, which
        /// reads all four of them.
        /// </summary>
        private void SetupResizableControl(Control control, float maxSizeChange = 100f) {
            float minWidth = 200;
            float minHeight = 200;

            Slider sizeTop = new Slider();
            Slider sizeBottom = new Slider();
            Slider sizeLeft = new Slider();
            Slider sizeRight = new Slider();

            // Worked example with every slider at 0.5, maxSizeChange 100, ScaleFactor 1 and
            // UI.Size.X 1000: width = 200 + 50 + 50 = 300, and x = (1000 - 200) / 2 - 50 = 350, so
            // the control spans 350 to 650 around the screen centre. The left slider moves x as
            // well as adding width, so that side grows leftward, while the right slider only adds
            // width. Vertically, sizeBottom shifts the position and sizeTop only adds height.
            Action adjustControlSize = () => {
                control.Size = new Size(
                    (minWidth + sizeLeft.Value * maxSizeChange + sizeRight.Value * maxSizeChange) * control.ScaleFactor,
                    (minHeight + sizeTop.Value * maxSizeChange + sizeBottom.Value * maxSizeChange) * control.ScaleFactor);
            
                control.Position = new Point(
                    (UI.Size.X - minWidth * control.ScaleFactor) / 2 - sizeLeft.Value * maxSizeChange * control.ScaleFactor,
                    (UI.Size.Y - minHeight * control.ScaleFactor) / 2 - sizeBottom.Value * maxSizeChange * control.ScaleFactor);
            };

            // The top slider sits near UI.Size.Y with Anchor Top and the bottom one sits at 50
            // with Anchor Bottom, matching the sides they resize.
            sizeTop.Size = new Size(200, 30);
            sizeTop.Position = new Point((UI.Size.X - sizeTop.Size.Width) / 2, UI.Size.Y - 80);
            sizeTop.Anchor = AnchorStyle.Top;
            // The value is set before the handler is attached, so this assignment does not call
            // adjustControlSize.
            sizeTop.Value = 0.5f;
            sizeTop.ValueChanged += (Control sender) => {
                adjustControlSize();
            };
            _gui.Add(sizeTop);

            sizeBottom.Size = new Size(200, 30);
            sizeBottom.Position = new Point((UI.Size.X - sizeBottom.Size.Width) / 2, 50);
            sizeBottom.Anchor = AnchorStyle.Bottom;
            sizeBottom.Value = 0.5f;
            sizeBottom.ValueChanged += (Control sender) => {
                adjustControlSize();
            };
            _gui.Add(sizeBottom);

            sizeLeft.Size = new Size(200, 30);
            sizeLeft.Position = new Point(50, (UI.Size.Y - sizeLeft.Size.Height) / 2);
            sizeLeft.Anchor = AnchorStyle.Left;
            sizeLeft.Value = 0.5f;
            sizeLeft.ValueChanged += (Control sender) => {
                adjustControlSize();
            };
            _gui.Add(sizeLeft);

            sizeRight.Size = new Size(200, 30);
            sizeRight.Position = new Point(UI.Size.X - sizeRight.Size.Width - 50, (UI.Size.Y - sizeRight.Size.Height) / 2);
            sizeRight.Anchor = AnchorStyle.Right;
            sizeRight.Value = 0.5f;
            sizeRight.ValueChanged += (Control sender) => {
                adjustControlSize();
            };
            _gui.Add(sizeRight);

            // Gives the control its first size and position, because no handler has run yet.
            adjustControlSize();

            control.Anchor = AnchorStyle.None;
            // The control is added after its four sliders.
            _gui.Add(control);
        }

        private string GetRandomName() {
            // Random.Next(n) returns 0 to n - 1, so any index is valid; an empty _names makes the
            // indexing throw.
            return _names[_random.Next(_names.Length)];
        }

        /// <summary>
        /// Implements INotifyPropertyChanged so that controls bound to it can follow changes to
        /// StringValue and BoolValue.
        /// </summary>
        class DataSource : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// BoolValue starts true and StringValue starts null.
            /// </summary>
            private bool _boolValue = true;
            private string _stringValue;

            public string StringValue
            {
                get { return _stringValue; }
                set
                {
                    _stringValue = value;
                    // Raised on every set, even if the value is unchanged; the ?. skips the call
                    // when nothing has subscribed.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StringValue"));
                }
            }

            public bool BoolValue
            {
                get { return _boolValue; }
                set
                {
                    _boolValue = value;
                    // The property name string must match the property for listeners to recognise
                    // it; renaming BoolValue would require changing this literal.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BoolValue"));
                }
            }
        }
    }
}
