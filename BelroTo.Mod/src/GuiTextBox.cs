/*
 * Wraps an engine text box widget as a GUI control with a value, state colors and a change
 * callback. ShowWidget creates or reuses the widget, converts percent-based position and size to
 * UI units and hooks the focus and per-frame events, and HideWidget removes the widget and unhooks
 * them. Each frame the text is compared with the last seen value to raise TextChanged, and Escape
 * or Enter drops focus. ActiveGuiTextBox tracks the focused box, and Refresh can pull text from
 * TextFunction.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class GuiTextBox : GuiControl
    {
        public delegate void TextChangedFunction(string value);
        protected TextBoxWidget Widget;
        protected ModelWidget ModelWidget;
        private string _value;
        private string _initialValue;
        private GuiColor _mouseDownColor;
        private GuiColor _mouseOverColor;
        private GuiColor _selectedColor;
        private bool _mouseDownColorSet;
        private bool _mouseOverColorSet;
        private bool _selected;
        private bool _selectedColorSet;

        /// <summary>
        /// Set on focus gain and cleared on focus loss only while it still points to this box, so
        /// one box losing focus does not clear another box that has just gained it.
        /// </summary>
        public static GuiTextBox ActiveGuiTextBox;

        public GuiColor ButtonBackColor
        {
            // The selected color shows only while focused and only if one was assigned; otherwise
            // BackColor is used.
            get { return _selected && _selectedColorSet ? _selectedColor : BackColor; }
        }

        public System.Func<object> TextFunction { get; set; }

        public TextChangedFunction TextChanged { get; set; }

        public override Widget ControlWidget
        {
            get { return ModelWidget; }
        }

        protected override void ShowWidget()
        {
            // The widget outlives HideWidget and is reused here; its text starts from the
            // constructor value and is replaced by the last seen text when there is one.
            if(Widget == null)
            Widget = new TextBoxWidget();
            Widget.Text = _initialValue;

            if (_lastValue != null)
                Widget.Text = _lastValue;
            
            
            Widget.TextHorizontalAlignment = HorizontalAlignment.ToTextAlignment();
            Widget.TextVerticalAlignment = VerticalAlignment.ToTextAlignment();
            Widget.TextSizing = TextSizing.Normal;


            // Position, size and text size are percentages of the UI size, so X 50 on a UI 1920
            // wide gives 960.
            Widget.Position = new Vector2(Position.X/100*UI.Size.X, Position.Y/100*UI.Size.Y);
            Widget.Size = new Vector2(Size.Width/100*UI.Size.X, Size.Height/100*UI.Size.Y);
            Widget.TextSize = new Vector2(TextSize/100 * UI.Size.X, TextSize / 100 * UI.Size.Y);
            Widget.SetBackgroundMaterial(Assets.Get<Material>("/core/default"));

            Widget.BackgroundTint = BackColor.Value;
            // Handlers are added on each show and removed in HideWidget, so each show needs a
            // matching hide to avoid duplicate handlers.
            Widget.Frame += Widget_CheckTextChanged;
            Widget.FocusGain += Widget_FocusGain;
            Widget.FocusLose += Widget_FocusLose;
            Owner.AddWidget(Widget);
        }

        private void Widget_FocusLose(Widget widget, ref bool handled)
        {
            _selected = false;
            DebugMessage.Add("UNfocus" + World.Time);
            if (ActiveGuiTextBox == this)
                ActiveGuiTextBox = null;
        }

        /// <summary>
        /// Set on focus gain so the per-frame check skips the frame in which focus arrived,
        /// including the Escape and Enter test.
        /// </summary>
        private bool _firstFrame = false;

        private void Widget_FocusGain(Widget widget, ref bool handled)
        {
            _selected = true;
            _firstFrame = true;
            DebugMessage.Add("Focus" + World.Time +", "+Widget.GetHashCode());
            ActiveGuiTextBox = this;
        }

        /// <summary>
        /// Null until the first frame check or a Value assignment; while it is null, the first text
        /// seen is recorded without raising TextChanged.
        /// </summary>
        private string _lastValue;

        private void Widget_CheckTextChanged(float time)
        {
            if (_firstFrame)
            {
                _firstFrame = false;
                return;
            }

            if (_selected)
            {
                if (Input.KeyClicked(KeyCode.Escape) || Input.KeyClicked(KeyCode.Enter))
                    ForceUnfocus();
            }


            if (_lastValue != Widget.Text)
            {
                // If _lastValue is "ab" and the widget now holds "abc", TextChanged receives "abc"
                // and _lastValue becomes "abc".
                if (TextChanged != null && _lastValue != null)
                {
                    TextChanged.Invoke(Widget.Text);
                }
                _lastValue = Widget.Text;
            }
        }

        public GuiTextBox(string text = "")
        {
            _value = text;
            _initialValue = text;
        }

        /// <summary>
        /// Each state color falls back to ButtonBackColor until it is assigned.
        /// </summary>
        public GuiColor MouseDownColor
        {
            get
            {
                if (_mouseDownColorSet)
                    return _mouseDownColor;
                return ButtonBackColor;
            }
            set
            {
                _mouseDownColorSet = true;
                _mouseDownColor = value;
            }
        }

        public GuiColor MouseOverColor
        {
            get
            {
                if (_mouseOverColorSet)
                    return _mouseOverColor;
                else
                    return ButtonBackColor;
            }
            set
            {
                _mouseOverColorSet = true;
                _mouseOverColor = value;
            }
        }

        public GuiColor SelectedColor
        {
            get
            {
                if (_selectedColorSet)
                    return _selectedColor;
                else
                    return ButtonBackColor;
            }
            set
            {
                _selectedColorSet = true;
                _selectedColor = value;
            }
        }

        /// <summary>
        /// ModelWidget is dropped, while Widget is kept for reuse by the next ShowWidget.
        /// </summary>
        protected override void HideWidget()
        {
            if (Widget != null)
            {
                Owner.RemoveWidget(Widget);
                Widget.FocusGain -= Widget_FocusGain;
                Widget.FocusLose -= Widget_FocusLose;
                Widget.Frame -= Widget_CheckTextChanged;
            }
            if (ModelWidget != null)
                Owner.RemoveWidget(ModelWidget);
            ModelWidget = null;
        }

        /// <summary>
        /// Works only after ShowWidget has created the widget.
        /// </summary>
        public void ForceFocus()
        {
            Widget.ObtainFocus();
        }

        public void ForceUnfocus()
        {
            Widget.LoseFocus();
        }

        public string Value
        {
            get
            {
                // While the widget exists, its text is read and cached; before that, the getter
                // returns the constructor text rather than _value.
                if (Widget != null)
                {
                    _value = Widget.Text;
                    return _value;
                }
                else
                    return _initialValue;
            }
            set
            {
                // Updating _lastValue as well keeps the per-frame check from reporting this
                // assignment through TextChanged.
                if (!value.Equals(_value))
                {
                    _value = value;
                    _lastValue = _value;
                    if (Widget != null)
                        Widget.Text = value;
                    Invalidate(false, false);
                }
            }
        }

        public override void Refresh()
        {
            base.Refresh();
            if (TextFunction != null)
            {
                var value = TextFunction.Invoke();
                // Floats get at most two decimals, e.g. 3.14159f becomes "3.14" and 2f becomes
                // "2".
                if (value is float)
                {
                    value = ((float) value).ToString("0.##");
                }
                Value = value.ToString();
            }
        }

        /// <summary>
        /// True only when this control and all its ancestors are visible and the mouse lies
        /// strictly inside the widget's screen rectangle.
        /// </summary>
        public bool isMouseOnField()
        {
            if (Widget != null)
            {
                ILayoutable child = this;
                while (child != null)
                {
                    if (child.Visible == false)
                        return false;
                    child = child.Parent;
                }
                var screenPosition = Widget.ScreenPosition;
                return (UI.MousePosition.X > screenPosition.X
                        && UI.MousePosition.X < screenPosition.X + Widget.Size.X
                        && UI.MousePosition.Y > screenPosition.Y
                        && UI.MousePosition.Y < screenPosition.Y + Widget.Size.Y);
            }
            return false;
        }
    }
}
