/*
 * A horizontal slider whose float Value is kept within Minimum to Maximum and can be snapped,
 * drawn as tick marks plus a draggable handle widget. OnCreate builds the handle and wires its
 * events. A left press on the handle hooks a per-frame handler that maps horizontal mouse movement
 * to Value until key up. Appearance and enabled changes rebuild TickStyle and HandleStyle. Draw
 * runs on create and on each update and places ticks and handle from those styles, so both need a
 * Size.
 */
using System;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui {
	public class Slider : Control {
		Widget _handleWidget;
		/// <summary>
		/// Mouse position and Value captured at drag start; each frame computes Value from the
		/// offset to this point rather than adding deltas.
		/// </summary>
		Vector2 _handleMousePosOnKeyDown;
		float _handleValueOnKeyDown;
		TypedBindingCollection<Slider> _typedDataBinding;
		Style _tickStyle;
		Style _handleStyle;
		bool _isHandleMouseOver;
		float _minimum;
		/// <summary>
		/// The defaults give a 0 to 1 range with no ticks and no snapping.
		/// </summary>
		float _maximum = 1;
		float _tickFrequency;
		float _snap;
		float _smallChange = 0.1f;
		float _largeChange = 0.2f;
		float _value;

		public Slider() : base(DefaultAppearances.Slider) { }
		public Slider(Appearance appearance) : base(appearance) { }

		public new TypedBindingCollection<Slider> DataBinding {
			get { return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<Slider>(base.DataBinding)); }
		}

		public float Minimum {
			get { return _minimum; }
			set {
				if(_minimum == value)
					return;

				_minimum = value;

				// Raising Minimum past Maximum drags Maximum up with it. A Value now below the
				// range is moved up to Minimum directly, without ValueChanged.
				if(_minimum > _maximum) {
					_maximum = _minimum;
				}

				if(_value < _minimum)
					_value = _minimum;

				Invalidate();
			}
		}

		public float Maximum {
			get { return _maximum; }
			set {
				if(_maximum == value)
					return;

				_maximum = value;

				// Lowering Maximum below Minimum drags Minimum down with it, and Value is clamped
				// down, again without ValueChanged.
				if(_maximum < _minimum) {
					_minimum = _maximum;
				}

				if(_value > _maximum)
					_value = _maximum;

				Invalidate();
			}
		}

		public float TickFrequency {
			get { return _tickFrequency; }
			set {
				if(_tickFrequency == value)
					return;

				// Zero is allowed and means no ticks are drawn.
				if(value < 0)
					throw new ArgumentOutOfRangeException(nameof(value), "TickFrequency must be greater than or equal to 0.");

				_tickFrequency = value;

				Invalidate();
			}
		}

		public float Snap {
			get { return _snap; }
			set {
				if(_snap == value)
					return;

				// Zero turns snapping off. Setting Snap does not re-snap the current Value.
				if(value < 0)
					throw new ArgumentOutOfRangeException(nameof(value), "Snap must be greater than or equal to 0.");

				_snap = value;
			}
		}

		public float SmallChange {
			get { return _smallChange; }
			set { _smallChange = value; }
		}

		public float LargeChange {
			get { return _largeChange; }
			set { _largeChange = value; }
		}

		public float Value {
			get { return _value; }
			set {
				// The guard compares the raw input, before clamping, with the stored value.
				if(_value == value)
					return;

				// Clamps first, then snaps to the nearest multiple of Snap using decimal
				// arithmetic, where Math.Round rounds halves to even. Example: Snap 0.25 and input
				// 0.6 give 0.6 / 0.25 = 2.4, which rounds to 2, so Value is 0.5.
				_value = Math.Min(Math.Max(value, _minimum), _maximum);

				if(Snap != 0)
					_value = (float)Math.Round((decimal)_value / (decimal)Snap) * Snap;

				// ValueChanged fires only while the control is enabled, but the repaint happens
				// either way.
				if(Enabled)
					OnValueChanged();

				Invalidate();
			}
		}

		public Style TickStyle {
			get { return _tickStyle; }
			set {
				if(_tickStyle == value)
					return;

				_tickStyle = value;
				Invalidate();
			}
		}

		public Style HandleStyle {
			get { return _handleStyle; }
			set {
				if(_handleStyle == value)
					return;

				_handleStyle = value;
				Invalidate();
			}
		}

		public event ControlEventHandler ValueChanged;

		protected override void OnCreate() {
			base.OnCreate();

			_handleWidget = new Widget();
			_handleWidget.KeyDown += HandleWidgetKeyDown;
			_handleWidget.KeyUp += HandleWidgetTrackKeyUp;
			_handleWidget.MouseEnter += _handleWidget_MouseEnter;
			_handleWidget.MouseLeave += _handleWidget_MouseLeave;
			ContentContainer.AddWidget(_handleWidget);

			Draw();
		}

		protected override void OnUpdate() {
			base.OnUpdate();
			Draw();
		}

		protected override void OnDestroy() {
			_handleWidget = null;
			base.OnDestroy();
		}

		/// <summary>
		/// Each wheel step moves Value by SmallChange through the Value setter, so clamping and
		/// snapping apply. Example: SmallChange 0.1 and delta -2 lower Value by 0.2.
		/// </summary>
		protected override void OnMouseWheel(int delta, Point position) {
			if(Enabled)
				Value += SmallChange * delta;
			base.OnMouseWheel(delta, position);
		}

		/// <summary>
		/// Both styles are rebuilt before the base handler runs.
		/// </summary>
		protected override void OnAppearanceChanged() {
			ApplyTickStyle();
			ApplyHandleStyle();

			base.OnAppearanceChanged();
		}

		protected override void OnEnabledChanged(bool causedByParent) {
			base.OnEnabledChanged(causedByParent);

			ApplyTickStyle();
			ApplyHandleStyle();
		}

		protected virtual void OnValueChanged() {
			ValueChanged?.Invoke(this);
		}

		/// <summary>
		/// Only a left press while enabled starts a drag: the handle takes focus and
		/// HandleWidgetTrackFrame is hooked to every frame.
		/// </summary>
		void HandleWidgetKeyDown(Widget widget, KeyCode key, ref bool handled) {
			if(key != KeyCode.MouseLeft || !Enabled)
				return;

			_handleWidget.ObtainFocus();
			_handleWidget.Frame += HandleWidgetTrackFrame;

			_handleMousePosOnKeyDown = UI.MousePosition;
			_handleValueOnKeyDown = Value;
			handled = true;
		}

		/// <summary>
		/// Any key up on the handle ends the drag and unhooks the frame handler.
		/// </summary>
		void HandleWidgetTrackKeyUp(Widget widget, KeyCode key, ref bool handled) {
			_handleWidget.LoseFocus();
			_handleWidget.Frame -= HandleWidgetTrackFrame;
			handled = true;
		}

		void HandleWidgetTrackFrame(float time) {
			var diff = UI.MousePosition - _handleMousePosOnKeyDown;
			// One pixel of horizontal movement changes Value by range / width. Example: range 0 to
			// 1, width 200 and the mouse 50 px right raise Value by 0.25.
			Value = _handleValueOnKeyDown + (_maximum - _minimum) / DisplayRect.Width * diff.X;
		}

		void _handleWidget_MouseLeave(Widget widget, ref bool handled) {
			_isHandleMouseOver = false;
			ApplyHandleStyle();
		}

		/// <summary>
		/// Hovering switches the handle to its Highlight style.
		/// </summary>
		void _handleWidget_MouseEnter(Widget widget, ref bool handled) {
			_isHandleMouseOver = true;
			ApplyHandleStyle();
		}

		private void Draw() {
			DrawTicks();

			if(HandleStyle == null || !HandleStyle.Size.HasValue)
				throw new InvalidOperationException("HandleStyle.Size is not set.");

			var handleSize = HandleStyle.Size.Value * ScaleFactor;
			// Centres the handle on the value's point along the width and centres it vertically.
			// Example: Value 0.5 in 0 to 1, width 200 and a handle 20 wide give 100 - 10 = 90.
			var handleOffsetX = (_value - _minimum) / (_maximum - _minimum) * DisplayRect.Width - (handleSize.Width / 2f);
			var handleOffsetY = (DisplayRect.Height - handleSize.Height) / 2f;

			_handleWidget.Position = new Vector2(DisplayRect.X + handleOffsetX, DisplayRect.Y + handleOffsetY);
			_handleWidget.Size = new Vector2(handleSize.Width, handleSize.Height);

			_handleWidget.AddSkinParts(HandleStyle.Skin, null, true, ScaleFactor);
		}

		private void DrawTicks() {
			if(_tickFrequency <= 0)
				return;

			if(TickStyle == null || !TickStyle.Size.HasValue)
				throw new InvalidOperationException("TickStyle.Size is not set.");

			var size = TickStyle.Size.Value * ScaleFactor;

			// ticks counts whole intervals, truncated, and ticks + 1 marks are drawn at
			// whole-pixel spacing from DisplayRect.X. Example: range 1, frequency 0.25 and width
			// 200 give 4 intervals, spacing 50, and marks at 0, 50, 100, 150 and 200, each centred
			// on its point.
			int ticks = (int)((_maximum - _minimum) / _tickFrequency);
			int spacing = (int)(DisplayRect.Width / ticks);

			for(int i = 0; i <= ticks; i++) {
				ContentContainer.AddSkinParts(TickStyle.Skin, new Rect(
					DisplayRect.X + (i * spacing) - (size.Width / 2f),
					DisplayRect.Y + (DisplayRect.Height - size.Height) / 2f,
					size.Width,
					size.Height), false, ScaleFactor);
			}
		}

		private void ApplyTickStyle() {
			var appearance = Appearance ?? DefaultAppearances.Slider;

			if(appearance.Tick == null || appearance.Tick.Default == null)
				throw new InvalidOperationException("Appearance.Tick.Default is not set.");

			// The state is Normal or Disabled, and the style for that state is merged over a clone
			// of the default style.
			var state = StyleState.None;
			state |= Enabled ? StyleState.Normal : StyleState.Disabled;

			var style = appearance.Tick.Default.Clone().MergeWith(appearance.Tick[state]);
			TickStyle = style;
		}

		private void ApplyHandleStyle() {
			var appearance = Appearance ?? DefaultAppearances.Slider;

			if(appearance.Handle == null || appearance.Handle.Default == null)
				throw new InvalidOperationException("Appearance.Handle.Default is not set.");

			var state = StyleState.None;
			state |= Enabled ? StyleState.Normal : StyleState.Disabled;

			// Hovering adds Highlight on top of Normal or Disabled.
			if(_isHandleMouseOver)
				state |= StyleState.Highlight;

			HandleStyle = appearance.Handle.Default.Clone().MergeWith(appearance.Handle[state]);
		}
	}
}
