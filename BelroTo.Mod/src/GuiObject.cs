/*
 * Drives one text widget on the game window, sized and placed in percentages of UI.Size and kept
 * in step with its public fields. Display creates the widget lazily, once World.Window exists and
 * Duration is not zero. The widget goes into the window's UserData when that is a ContainerWidget,
 * otherwise into the window itself. UpdateDuration, called each frame by Gui, creates the widget,
 * hides or reshows it per Show, refreshes its text per Interval and reports expiry from Duration.
 * Remove detaches the widget and zeroes Duration so Display will not build it again.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
    public class GuiObject {
        public float Interval;
        public Vector2 TextSize = new Vector2(3, 3);
        public uint BackgroundColor = 0xFFFFFFFF;
        /// <summary>
        /// Seconds of life counted from widget creation; a negative value never expires, and 0
        /// stops Display from creating the widget.
        /// </summary>
        public float Duration = -1;
        public Vector2 WidgetSize = new Vector2(100, 100);
        public Vector2 WidgetPosition = new Vector2(0, 0);
        public TextSizing TextSizing = TextSizing.Both;
        public TextHorizontalAlignment WidgetTextHorizontal;
        public TextVerticalAlignment WidgetTextVertical;
        public bool Show = true;
        public Func<string> MessageString;
        public uint TextColor;
        public string Content;
        /// <summary>
        /// These hold the colors last pushed to the widget; UpdateWidget compares against them so
        /// tint and text color are reassigned only when the public fields differ.
        /// </summary>
        private uint _widgetBackgroundColor = 0xFFFFFFFF;
        private uint _widgetTextColor = 0xFFFFFFFF;
        private bool _hidden;
        private float _lastUpdate;
        private float _startTime;
        private TextWidget _widget;
        public TextWidget widget => _widget;
        public Dictionary<KeyCode, Action> KeyInput = new Dictionary<KeyCode, Action>();
        public GuiObject(Func<string> messageString) {
            MessageString = messageString;
        }
        public GuiObject(string content) {
            Content = content;
        }
        public void Display() {
            if (_widget == null) {
                if (World.Window == null || Duration == 0) {
                    return;
                }
                _widget = new TextWidget();
                _lastUpdate = (float)World.Time;
                _startTime = (float)World.Time;
                // UpdateWidget runs before the widget is attached and calls Display itself; since
                // _widget is already set, that nested call only assigns the text.
                UpdateWidget();
                (World.Window.UserData as ContainerWidget ?? World.Window).AddWidget(_widget);
                // Only a non-white color is applied here; the 0xFFFFFFFF default is skipped.
                if (BackgroundColor != 0xFFFFFFFF) {
                    _widget.BackgroundTint = BackgroundColor;
                    _widgetBackgroundColor = BackgroundColor;
                }
                if (TextColor != 0xFFFFFFFF) {
                    _widget.TextColor = TextColor;
                    _widgetTextColor = TextColor;
                }
            }
            // A MessageString delegate, when set, takes precedence over Content and is
            // re-evaluated on every call.
            _widget.Text = MessageString == null ? Content : MessageString();
        }
        public void UpdatePosition() {
            if (_widget == null || _hidden) {
                return;
            }
            // Percent to pixels: WidgetPosition (50, 25) with UI.Size 1920x1080 gives (960, 270).
            _widget.Position = new Vector2(WidgetPosition.X / 100f * UI.Size.X,
                WidgetPosition.Y / 100f * UI.Size.Y);
        }
        public void UpdateSize() {
            if (_widget == null || _hidden) {
                return;
            }
            _widget.Size = new Vector2(WidgetSize.X / 100f * UI.Size.X, WidgetSize.Y / 100f * UI.Size.Y);
        }
        public void UpdateWidget() {
            if (_widget == null || _hidden) {
                return;
            }
            _widget.Size = new Vector2(WidgetSize.X / 100f * UI.Size.X, WidgetSize.Y / 100f * UI.Size.Y);
            _widget.Position = new Vector2(WidgetPosition.X / 100f * UI.Size.X, WidgetPosition.Y / 100f * UI.Size.Y);
            _widget.TextHorizontalAlignment = WidgetTextHorizontal;
            _widget.TextVerticalAlignment = WidgetTextVertical;
            _widget.TextSizing = TextSizing;
            // Both text size axes scale from UI.Size.X, so TextSize (3, 3) on a 1920-wide UI gives
            // (57.6, 57.6).
            _widget.TextSize = new Vector2(TextSize.X / 100f * UI.Size.X, TextSize.Y / 100f * UI.Size.X);
            if (_widgetBackgroundColor != BackgroundColor) {
                _widget.BackgroundTint = BackgroundColor;
                _widgetBackgroundColor = BackgroundColor;
            }
            if (_widgetTextColor != TextColor) {
                _widget.TextColor = TextColor;
                _widgetTextColor = TextColor;
            }
            Display();
        }
        public void AddKeyInput(KeyCode key, Action method) {
            KeyInput[key] = method;
        }
        public void Remove() {
            if (_widget != null && World.Window != null) {
                (World.Window.UserData as ContainerWidget ?? World.Window).RemoveWidget(_widget);
                // Zeroing Duration keeps a later Display from building a new widget; this happens
                // only when a widget was actually removed.
                Duration = 0;
                _widget = null;
            }
        }
        public void SetText(string text) {
            // The widget must already exist; the next Display overwrites this text with Content or
            // MessageString.
            _widget.Text = text;
        }
        /// <summary>
        /// Returns false only after a non-negative Duration has elapsed, which tells Gui to remove
        /// the object. A frame that creates, hides or reshows the widget returns early and skips
        /// the expiry check.
        /// </summary>
        internal bool UpdateDuration() {
            if (_widget == null) {
                Display();
                return true;
            }
            if (!Show && !_hidden) {
                // Hiding parks the widget off-screen at (-1000, -1000) instead of detaching it;
                // while _hidden is set, the Update methods leave it untouched.
                _widget.Position = new Vector2(-1000, -1000);
                _hidden = true;
                return true;
            }
            if (Show && _hidden) {
                _widget.Position = new Vector2(WidgetPosition.X / 100f * UI.Size.X,
                    WidgetPosition.Y / 100f * UI.Size.Y);
                _hidden = false;
                UpdateWidget();
                return true;
            }
            // An Interval of 0 refreshes the text every frame; otherwise the refresh waits until
            // Interval seconds have passed since _lastUpdate.
            if (Interval == 0 || World.Time > _lastUpdate + Interval) {
                Display();
            }
            if (Duration >= 0 && World.Time > _startTime + Duration) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The new color is stored and, if the widget exists, applied at once and recorded so
        /// UpdateWidget does not apply it again.
        /// </summary>
        public void UpdateBackgroundColor(uint color) {
            if (BackgroundColor == color) {
                return;
            }
            BackgroundColor = color;
            if (_widget == null) {
                return;
            }
            _widget.BackgroundTint = BackgroundColor;
            _widgetBackgroundColor = BackgroundColor;
        }
    }
}
