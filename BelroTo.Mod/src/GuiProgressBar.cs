/*
 * Draws a horizontal bar for Value between Minimum and Maximum and turns mouse input on it into
 * new values, with optional right-button zooming onto a sub-range. OnClick runs on the widget's
 * KeyDown event: a button pressed inside the bar captures it in the static ActiveProgressBar, so
 * only one bar tracks a drag at a time. Left drags set Value and report it through OnMouseDown,
 * and a right drag with zooming enabled selects a range that is shown by bar color and applied on
 * release.
 */
using BelroTo.Sdk.Internals;

using System;

namespace BelroTo.Mod
{
    using System.Linq;

    class GuiProgressBar : GuiControl
    {
        private ProgressBarWidget _widget;
        private float _maximum = 100;
        public static GuiProgressBar ActiveProgressBar;

        private float _minimum;


        /// <summary>
        /// float.MinValue means unset: no zoom window and no pending zoom start point.
        /// </summary>
        private float _zoomMinimum = float.MinValue;
        private float _zoomMinimumSelected = float.MinValue;
        private float _zoomMaximum = float.MinValue;

        private float _value;

        private GuiColor _barColor;

        private readonly bool _canZoom;

        public GuiProgressBar(Func<float, float> onMouseDown = null, bool canZoom = false)
        {
            OnMouseDown = onMouseDown;
            _canZoom = canZoom;
        }

        public override Widget ControlWidget => _widget;

        /// <summary>
        /// While zoomed, Minimum and Maximum report the zoom window; the setters always change the
        /// full range held in _minimum and _maximum.
        /// </summary>
        public float Minimum
        {
            get => _zoomMinimum == float.MinValue ? _minimum : _zoomMinimum;
            set
            {
                _minimum = value;
                Invalidate();
            }
        }

        public float Maximum
        {
            get => _zoomMinimum == float.MinValue ? _maximum : _zoomMaximum;
            set
            {
                _maximum = value;
                Invalidate();
            }
        }

        public float Value
        {
            get => _value;
            set
            {
                // Changes of 1e-7 or less are ignored and do not invalidate.
                if (Math.Abs(value - _value) > 0.0000001)
                {
                    this._value = value;
                    Invalidate();
                }
            }
        }

        public GuiColor BarColor
        {
            get => _barColor;
            set
            {
                if (_barColor != value)
                {
                    _barColor = value;
                    Invalidate(true);
                }
            }
        }

        protected override void HideWidget()
        {
            if (_widget != null)
            {
                Owner.RemoveWidget(_widget);
                _widget.KeyDown -= OnClick;
            }

            _widget = null;
        }

        protected override void ShowWidget()
        {
            _widget = new ProgressBarWidget();
            _widget.Position = new Vector2(Position.X / 100 * UI.Size.X, Position.Y / 100 * UI.Size.Y);
            _widget.Size = new Vector2(Size.Width / 100 * UI.Size.X, Size.Height / 100 * UI.Size.Y);
            _widget.Direction = ProgressBarDirection.Right;
            _widget.BackgroundTint = BackColor.Value;
            _widget.BarTint = BarColor.Value;
            _widget.KeyDown += OnClick;
            Owner.AddWidget(_widget);

            // Uses the full range, clamped to 0..1: minimum 0, maximum 200 and value 50 give 0.25.
            float percentage = Math.Max(0, Math.Min(1, (this._value - this._minimum) / (this._maximum - this._minimum)));
            _widget.Value = percentage;
        }

        public Func<float, float> OnMouseDown;

        private void OnClick(Widget widget, KeyCode key, ref bool handled)
        {
            if (OnMouseDown == null)
            {
                return;
            }

            // Drops a capture left by a bar whose widget has since been hidden, so it cannot block
            // other bars.
            if (ActiveProgressBar != null && ActiveProgressBar._widget == null)
            {
                ActiveProgressBar = null;
            }

            if (Input.KeyDown(KeyCode.MouseButton0) || Input.KeyDown(KeyCode.MouseButton1))
            {
                if (_widget != null && ActiveProgressBar == null)
                {
                    Vector2 realScreenPosition = _widget.ScreenPosition;
                    // Capture starts only from a point strictly inside the widget rectangle.
                    if (UI.MousePosition.X > realScreenPosition.X && UI.MousePosition.X < realScreenPosition.X + _widget.Size.X
                                                                  && UI.MousePosition.Y > realScreenPosition.Y && UI.MousePosition.Y < realScreenPosition.Y + _widget.Size.Y)
                    {
                        ActiveProgressBar = this;
                        // Example: left edge 100, width 400, mouse at 300 gives 0.5; over a range
                        // of 0..200 that maps to 100, which becomes Value and is passed to
                        // OnMouseDown, whose return value is unused.
                        float barPercentage = Mathf.Saturate((UI.MousePosition.X - realScreenPosition.X) / _widget.Size.X);
                        if (Input.KeyDown(KeyCode.MouseButton0))
                        {
                            OnMouseDown(Value = (Maximum - Minimum) * barPercentage + Minimum);
                        }

                        if (Input.KeyClicked(KeyCode.MouseButton1))
                        {
                            // Records where a zoom selection starts; without canZoom a right click
                            // only captures the bar.
                            if (_canZoom)
                                _zoomMinimumSelected = (Maximum - Minimum) * barPercentage + Minimum;
                        }
                    }
                }
            }

            if (ActiveProgressBar == this && _widget != null)
            {

                // While captured, movement keeps updating even outside the bar, since the fraction
                // is clamped.
                if (Input.KeyDown(KeyCode.MouseButton0) || Input.KeyDown(KeyCode.MouseButton1))
                {
                    float barPercentage = Mathf.Saturate((UI.MousePosition.X - _widget.ScreenPosition.X) / _widget.Size.X);

                    if (Input.KeyDown(KeyCode.MouseButton0))
                    {
                        OnMouseDown(Value = (Maximum - Minimum) * barPercentage + Minimum);
                    }
                    else if (Input.KeyDown(KeyCode.MouseButton1))
                    {
                        float val = (Maximum - Minimum) * barPercentage + Minimum;

                        // A zero-width selection paints the bar black; otherwise the color comes
                        // from MarkersHelper.GetHeatMapColor for the length of the selected span,
                        // clamped to the full range and measured against _minimum.._maximum.
                        if (Math.Abs(val - _zoomMinimumSelected) < 0.0001f)
                            BarColor = GuiColor.Black;
                        else
                        {
                            var segmentMin = Mathf.Clamp(Math.Min(_zoomMinimumSelected, val), _minimum, _maximum);
                            val = Mathf.Clamp(Math.Max(_zoomMinimumSelected, val), _minimum, _maximum);
                            BarColor = new GuiColor(MarkersHelper.GetHeatMapColor(val - segmentMin, _minimum, _maximum, false));
                        }

                    }
                }
                
            }

            // Runs once the right button is up after a zoom start was recorded; the end point is
            // mapped through the current Minimum and Maximum.
            if (ActiveProgressBar == this && _widget != null && !Input.KeyDown(KeyCode.MouseButton1) && _zoomMinimumSelected != float.MinValue)
            {
                float barPercentage = Mathf.Saturate((UI.MousePosition.X - _widget.ScreenPosition.X) / _widget.Size.X);

                _zoomMaximum = (Maximum - Minimum) * barPercentage + Minimum;
                // Releasing on the start point resets to the full range; otherwise the two points
                // are sorted and clamped, so a start of 150 and an end of 50 on 0..200 give a
                // window of 50..150.
                if (Math.Abs(_zoomMaximum - _zoomMinimumSelected) < 0.0001f)
                {
                    _zoomMinimum = float.MinValue;
                    _zoomMaximum = float.MinValue;
                    _zoomMinimumSelected = float.MinValue;
                }
                else
                {
                    _zoomMinimum = Mathf.Clamp(Math.Min(_zoomMinimumSelected, _zoomMaximum), _minimum, _maximum);
                    _zoomMaximum = Mathf.Clamp(Math.Max(_zoomMinimumSelected, _zoomMaximum), _minimum, _maximum);
                    _zoomMinimumSelected = float.MinValue;
                }

                UpdateWidget();

            }

            // Capture is released only when both buttons are up.
            if (ActiveProgressBar == this && !Input.KeyDown(KeyCode.MouseButton0) && !Input.KeyDown(KeyCode.MouseButton1))
            {
                ActiveProgressBar = null;
            }

        }

        

        protected override void UpdateWidget()
        {
            // Uses Minimum and Maximum, so a zoomed bar shows where Value falls inside the window:
            // in a window of 50..150, a value of 100 shows as 0.5.
            float percentage = Math.Max(0, Math.Min(1, (this._value - Minimum) / (Maximum - Minimum)));
            _widget.Value = percentage;
        }
    }
}
