/*
 * Hosts a control tree inside a native window and keeps it sized, scaled and redrawn. The
 * constructor subscribes to the window's events; opening and resizing set the control size, and
 * each size change derives a scale factor from the screen resolution that is pushed down to every
 * child before a layout pass. Each frame re-renders the top-level container only while something
 * is invalidated. The manager also tracks the single focused control, a mouse override that can
 * hold the window's mouse input on, and lazily created key-down and radio-group registries.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
	public class GuiManager: Control
	{
		private Internals.Window _window;
		private bool _fullscreen;
		private RadioBoxGroupCollection _radioBoxGroups;
		private KeyDownControlCollection _keyDownControls;
		private Control _focusedControl;

		private bool disableMouseAfterOverride;
		private bool mouseOverridenEnabled;

		public event StringEventHandler OnButtonClickedHACK;

		public GuiManager(Internals.Window window)
			: this(window, false)
		{
		}

		/// <summary>
		/// A null window throws; in fullscreen mode the window is pinned at the origin and
		/// stretched to the screen size.
		/// </summary>
		public GuiManager(Internals.Window window, bool fullscreen)
		{
			if(window == null)
				throw new ArgumentNullException("window");

			_window = window;
			_fullscreen = fullscreen;

			_window.Opened += OnWindowOpened;
			_window.Closed += OnWindowClosed;
			_window.Frame += OnWindowFrame;
			_window.Resized += OnWindowResized;

			if(_fullscreen)
			{
				_window.Position = new Vector2(0, 0);
				_window.Size = new Vector2(UI.Size.X, UI.Size.Y);
			}

			Size = new Size(UI.Size.X, UI.Size.Y);
		}

		public Internals.Window Window { get { return _window; } }
		/// <summary>
		/// Uses the window's UserData when it is a container widget, otherwise falls back to the
		/// window itself.
		/// </summary>
		public ContainerWidget TopLevelContainer { get { return _window.UserData as Internals.ContainerWidget ?? _window; } }

		protected internal override GuiManager Manager
		{
			get { return this; }
			internal set { throw new InvalidOperationException("Cannot change Manager on GuiManager."); }
		}

		public new float ScaleFactor
		{
			get { return base.ScaleFactor; }
			private set
			{
				// Returning on an equal value avoids rescaling every child and re-running layout
				// for nothing.
				if(ScaleFactor == value)
					return;

				base.ScaleFactor = value;
				if(HasChildren)
				{
					foreach(Control control in Children)
					{
						control.Scale(ScaleFactor);
					}

					PerformLayout();
				}
			}
		}

		private void OnWindowOpened()
		{
			// Removing before adding means a reopen does not attach a second copy of each handler.
			_window.Frame -= OnWindowFrame;
			_window.Resized -= OnWindowResized;
			_window.Frame += OnWindowFrame;
			_window.Resized += OnWindowResized;

			if(_fullscreen)
			{
				_window.Position = new Vector2(0, 0);
				_window.Size = new Vector2(UI.Size.X, UI.Size.Y);
			}

			Size = new Size(_window.Size.X, _window.Size.Y);
		}

		private void OnWindowClosed()
		{
			_window.Frame -= OnWindowFrame;
		}

		private void OnWindowFrame(float time)
		{
			if(IsOrContainsInvalidated)
			{
				Render(TopLevelContainer);
			}
		}

		private void OnWindowResized()
		{
			_window.Size = new Vector2(UI.Size.X, UI.Size.Y);
			Size = new Size(_window.Size);
		}

		/// <summary>
		/// Scale grows with resolution: for example 1352 wide gives 0.7 + 0.3 × (328 / 656) = 0.85,
		/// and 1920×1620 gives 1 + 0.5 × (540 / 1080) = 1.25.
		/// </summary>
		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();

			Vector2Int res = UI.Size;

			if(res.X <= 1024)
			{
				ScaleFactor = 0.7f;
			}
			else if(res.X < 1680)
			{
				ScaleFactor = 0.7f + 0.3f * ((res.X - 1024f) / 656);
			}
			else if(res.Y <= 1080)
			{
				ScaleFactor = 1;
			}
			else
			{
				ScaleFactor = 1 + 0.5f * ((res.Y - 1080f) / 1080);
			}
		}

		/// <summary>
		/// Adds the specified control.
		/// </summary>
		/// <param name="control">Control to add.</param>
		/// <seealso cref="GuiManager.Add(Control,BelroTo.Sdk.Gui.Alignment,BelroTo.Sdk.Gui.Padding)"/>
		public void Add(Control control)
		{
			Add(control, Alignment.None, Padding.None);
		}

		public void Add(Control control, Alignment align)
		{
			Add(control, align, Padding.None);
		}

		public void Add(Control control, Alignment align, Padding spacing)
		{
			Children.Add(control, align, spacing);
		}

		public void Add(params Control[] controls)
		{
			Add(Alignment.None, Padding.None, controls);
		}

		public void Add(Alignment align, params Control[] controls)
		{
			Add(align, Padding.None, controls);
		}

		public void Add(Alignment align, Padding spacing, params Control[] controls)
		{
			Children.Add(align, spacing, controls);
		}

		/// <summary>
		/// Hides first, then drops the children, then destroys the native container.
		/// </summary>
		public void Destroy()
		{
			Visible = false;
			Children.Clear();
			Destroy(TopLevelContainer);
		}

		public bool MousePermanentlyEnabled
		{
			get { return mouseOverridenEnabled; }
			// Turning the override on forces the window's mouse on and arms a pending disable, so
			// turning it off later switches the mouse off unless MouseEnabled was set true in
			// between.
			set
			{
				if(!value && disableMouseAfterOverride)
				{
					mouseOverridenEnabled = false;
					MouseEnabled = false;
				}

				if(value)
				{
					_window.MouseEnabled = true;
					disableMouseAfterOverride = true;
				}

				mouseOverridenEnabled = value;
			}
		}

		public bool MouseEnabled
		{
			get { return _window.MouseEnabled; }
			set
			{
				// While the override is on, a disable request is only remembered and the window's
				// mouse state is left unchanged.
				if(!value && mouseOverridenEnabled)
				{
					disableMouseAfterOverride = true;
					return;
				}

				if(value)
				{
					disableMouseAfterOverride = false;
				}

				_window.MouseEnabled = value;
			}
		}

		/// <summary>
		/// The manager counts as focused when no control, or the manager itself, holds focus.
		/// </summary>
		public override bool Focused { get { return FocusedControl == null || FocusedControl == this; } }

		public Control FocusedControl
		{
			get { return _focusedControl; }
			set
			{
				if(_focusedControl == value)
					return;

				// Only controls whose Manager is this instance can take focus.
				if(value != null && value.Manager != this)
					throw new InvalidOperationException("Control does not belong to this GuiManager.");

				if(_focusedControl != null)
				{
					// The old control is detached and told to lose focus before the new one is
					// stored and told to gain it.
					_focusedControl.ManagerChanged -= FocusedControlManagerChanged;
					_focusedControl.LoseFocus();
				}

				_focusedControl = value;

				if(_focusedControl != null)
				{
					_focusedControl.ManagerChanged += FocusedControlManagerChanged;
					_focusedControl.ObtainFocus();
				}
			}
		}

		private void FocusedControlManagerChanged(Control sender)
		{
			// Clears focus directly when the focused control moves to another manager.
			_focusedControl = null;
		}

		internal KeyDownControlCollection KeyDownControls
		{
			get { return _keyDownControls ?? (_keyDownControls = new KeyDownControlCollection()); }
		}

		internal RadioBoxGroupCollection RadioBoxGroups
		{
			get { return _radioBoxGroups ?? (_radioBoxGroups = new RadioBoxGroupCollection()); }
		}

		protected override bool IsInputKey(KeyCode key)
		{
			// Every key is treated as input for the manager.
			return true;
		}

		protected override void OnKeyDown(KeyCode key)
		{
			base.OnKeyDown(key);
		}

		[Obsolete("Use Children.Add overload with alignment.")]
		public Point CenterHorizontal(Control control, float y)
		{
			return CenterHorizontal(control.Size, y);
		}

		[Obsolete("Use Children.Add overload with alignment.")]
		public Point CenterHorizontal(Size size, float y)
		{
			// Example: a width of 1000 and a control 200 wide gives x = 400.
			return new Point((Size.Width - size.Width) / 2f, y);
		}

		public virtual void OnButtonClickedHorriblehack(string sound)
		{
			OnButtonClickedHACK?.Invoke(sound);
		}
	}
}
