/*
 * A label that acts as a button: it tints its widget for normal, hovered, pressed and selected
 * states and runs a callback for the mouse button that was released. ShowWidget subscribes to the
 * widget's key and enter/leave events and registers the hotkey with the owner, and HideWidget
 * removes both. A press marks the button as down and records it on the owner as ButtonMouseDown.
 * The release clears both and picks the action, so a callback runs only after this button saw the
 * matching press. Refresh can pull the selected state from SelectedFunc.
 */
using System;
using BelroTo.Sdk.Internals;
using KeyCode = BelroTo.Sdk.Internals.KeyCode;

namespace BelroTo.Mod
{
	internal class GuiButton : GuiLabel
	{
		public System.Action LeftMouseButtonAction { get; set; }
		public System.Action RightMouseButtonAction { get; set; }

		public System.Action MiddleMouseButtonAction { get; set; }
		public System.Action DoubleLeftMouseButtonAction { get; set; }
		public System.Action MouseEnter { get; set; }
		public System.Action MouseLeave { get; set; }
		public KeyCode HotKey { get; set; }

		public bool Selected
		{
			get { return _selected; }
			set
			{
				_selected = value;
				ResetButtonStyle();
			}
		}
		
		public GuiColor ButtonBackColor
		{
			// The selected colour is used only when the button is selected and a colour was
			// actually assigned; otherwise the label's BackColor is used.
			get { return (_selected && _selectedColorSet) ? _selectedColor : BackColor; }
		}
		
		public GuiColor MouseDownColor
		{
			set
			{
				_mouseDownColorSet = true;
				_mouseDownColor = value;
			}
			get
			{
				// An unset press colour falls back to the current base colour, so pressing changes
				// nothing visible.
				return _mouseDownColorSet ? _mouseDownColor : ButtonBackColor;
			}
		}
		
		public GuiColor MouseOverColor
		{
			set
			{
				_mouseOverColorSet = true;
				_mouseOverColor = value;
			}
			get
			{
				return _mouseOverColorSet ? _mouseOverColor : ButtonBackColor;
			}
		}

		public GuiColor SelectedColor
		{
			set
			{
				_selectedColorSet = true;
				_selectedColor = value;
			}
			get
			{
				return _selectedColorSet ? _selectedColor : ButtonBackColor;
			}
		}

		/// <summary>
		/// When set, this is polled on every Refresh and overrides any value assigned through
		/// Selected.
		/// </summary>
		public Func<bool> SelectedFunc;

		/// <summary>
		/// Measured in World.Time units between two handled releases.
		/// </summary>
		private const float DoubleClickTime = 0.5f;

		private GuiColor _mouseDownColor;
		private GuiColor _mouseOverColor;
		private GuiColor _selectedColor;

		private bool _mouseDown;
		private bool _mouseDownColorSet;
		private bool _mouseOverColorSet;
		private bool _selected;
		private bool _selectedColorSet;
		/// <summary>
		/// Holds the World.Time of the last handled release of any mouse button.
		/// </summary>
		private double _doubleClickTimer;

		public GuiButton(string text, Action action = null)
		{
			Text = text;
			LeftMouseButtonAction = action;
			_doubleClickTimer = 0;
		}

		protected override void ShowWidget()
		{
			base.ShowWidget();
			Widget.KeyDown += OnKeyDown;
			Widget.MouseLeave += OnMouseLeave;
			Widget.KeyUp += OnKeyUp;
			Widget.MouseEnter += OnMouseEnter;
			ResetButtonStyle();

			if (HotKey != KeyCode.None)
			{
				// The delegate is captured now, so assigning LeftMouseButtonAction later has no
				// effect on the hotkey until the widget is shown again.
				Owner.RegisterHotkey(HotKey, LeftMouseButtonAction);
			}
		}
		
		protected override void HideWidget()
		{
			if (Widget != null)
			{
				Widget.KeyDown -= OnKeyDown;
				Widget.MouseLeave -= OnMouseLeave;
				Widget.KeyUp -= OnKeyUp;
				Widget.MouseEnter -= OnMouseEnter;
			}
			base.HideWidget();
			if (HotKey != KeyCode.None)
			{
				Owner.RemoveHotkey(HotKey);
			}
		}

		private void OnKeyDown(Widget widget, KeyCode key, ref bool val)
		{
			if (key == KeyCode.MouseLeft || key == KeyCode.MouseRight || key == KeyCode.MouseMiddle)
			{
				_mouseDown = true;
				Owner.ButtonMouseDown = this;
				// The pressed tint stays while the pointer is dragged out, because the enter and
				// leave handlers skip tinting while _mouseDown is set.
				Widget.BackgroundTint = MouseDownColor.Value;
			}
		}
		
		private void OnMouseLeave(Widget widget, ref bool val)
		{
			MouseLeave?.Invoke();
			if (!_mouseDown)
			{
				Widget.BackgroundTint = ButtonBackColor.Value;
			}
		}
		
		private void OnMouseEnter(Widget widget, ref bool val)
		{
			MouseEnter?.Invoke();
			if (!_mouseDown)
			{
				Widget.BackgroundTint = MouseOverColor.Value;
			}
		}
		
		private void OnKeyUp(Widget widget, KeyCode key, ref bool val)
		{
			if (key == KeyCode.MouseLeft || key == KeyCode.MouseRight || key == KeyCode.MouseMiddle)
			{
				if (_mouseDown)
				{
					_mouseDown = false;
					if (Widget != null)
					{
						Widget.BackgroundTint = MouseOverColor.Value;
					}

					val = false;
					if (Owner != null)
					{
						Owner.ButtonMouseDown = null;
					}
					// A left release within 0.5 of the previous handled release runs the double
					// action instead of the single one. For example, releases at 10.0 and 10.3
					// give a difference of 0.3, which counts as a double click. The timer is reset
					// after every release, so a third release at 10.6 also counts.
					if (key == KeyCode.MouseLeft && DoubleLeftMouseButtonAction != null && World.Time - _doubleClickTimer < DoubleClickTime)
					{
						DoubleLeftMouseButtonAction.Invoke();
					}
					else if (key == KeyCode.MouseLeft && LeftMouseButtonAction != null)
					{
						LeftMouseButtonAction.Invoke();
					}
					else if (key == KeyCode.MouseRight && RightMouseButtonAction != null)
					{
						RightMouseButtonAction.Invoke();
					}
					else if (key == KeyCode.MouseMiddle && MiddleMouseButtonAction != null)
					{
						MiddleMouseButtonAction.Invoke();
					}
					_doubleClickTimer = World.Time;
				}
			}
		}

		public override void Refresh()
		{
			if (SelectedFunc != null)
			{
				// Re-evaluated on each refresh; only a change goes through the Selected setter,
				// which also cancels any press in progress and resets the tint.
				bool selected = SelectedFunc();
				if (selected != _selected)
				{
					Selected = selected;
				}
			}
			base.Refresh();
		}
		
		public void ResetButtonStyle()
		{
			// Cancels any press in progress, so a later release on this button runs no action.
			_mouseDown = false;
			if (Widget != null)
			{
				Widget.BackgroundTint = ButtonBackColor.Value;
			}
		}
	}
}
