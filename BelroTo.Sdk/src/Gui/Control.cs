using System;
using System.Linq;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Base of every GUI control. A control keeps its bounds, look and children in managed state and
    /// is drawn into engine widgets by <see cref="Render"/>: it owns a ControlContainer widget (its
    /// background and skin) holding a ContentContainer widget (its content and its children's
    /// widgets). A control's position is its top-left corner within its parent's content, with Y
    /// growing downward; its widgets are placed in the engine's coordinates, Y growing upward from
    /// the lower-left corner of the widget that holds them.
    /// Any change calls <see cref="Invalidate()"/>; the next render of the tree redraws only what
    /// was invalidated.
    /// </summary>
    public class Control
    {
        private static readonly StyleState[] _singleStates = { StyleState.Enabled, StyleState.Disabled, StyleState.Highlight, StyleState.Pressed, StyleState.Selected };

        private readonly ControlCollection _children;

        private Appearance _appearance;
        private Style _controlStyle;

        private float _x;
        private float _y;
        private float _width;
        private float _height;
        private float _scaleFactor = 1;

        private string _text;
        private Font? _font;
        private Color? _foreColor;
        private Color? _backColor;
        private Padding? _margin;
        private Padding? _padding;
        private Padding? _contentMargin;
        private AnchorStyle _anchor = AnchorStyle.Top | AnchorStyle.Left;
        private DockStyle _dock;

        private bool _visible = true;
        private bool _enabled = true;
        private bool _selected;
        private bool _mouseOver;
        private bool _pressed;
        private Point _lastMousePosition;

        private GuiManager _manager;
        private BindingCollection _dataBinding;

        private int _layoutSuspendCount;
        private bool _layoutPending;
        private Rect? _layoutRect;

        private ContainerWidget _controlContainer;
        private ContainerWidget _contentContainer;
        private ContainerWidget _parentContainer;
        private bool _invalidated = true;
        private bool _childInvalidated;
        private bool _redrawing;

        public Control()
            : this(null)
        {
        }

        /// <summary>
        /// The appearance is applied here, so <see cref="OnAppearanceChanged"/> runs once from this
        /// constructor even when it is null, before the constructor of a derived control.
        /// </summary>
        public Control(Appearance appearance)
        {
            _children = new ControlCollection(this);
            _appearance = appearance;
            OnAppearanceChanged();
        }

        public event ControlEventHandler Click;
        public event ControlMouseEventHandler MouseClick;
        public event ControlEventHandler MouseEnter;
        public event ControlEventHandler MouseLeave;
        public event ControlMouseEventHandler MouseDown;
        public event ControlMouseEventHandler MouseUp;
        public event ControlMouseEventHandler MouseMove;
        public event ControlMouseEventHandler MouseWheel;
        public event ControlKeyEventHandler KeyDown;
        public event ControlPreviewKeyDownEventHandler PreviewKeyDown;
        public event ControlEventHandler TextChanged;
        public event ControlEventHandler SizeChanged;
        public event ControlEventHandler VisibleChanged;
        public event ControlEventHandler EnabledChanged;
        public event ControlEventHandler SelectedChanged;
        public event ControlEventHandler ManagerChanged;
        public event ControlCollectionEventHandler ChildAdded;
        public event ControlCollectionEventHandler ChildRemoved;

        #region Look

        /// <summary>
        /// The styles of the control. The Control collection gives the control's own style for its
        /// current state, see <see cref="ControlStyle"/>.
        /// </summary>
        public Appearance Appearance
        {
            get { return _appearance; }
            set
            {
                if (_appearance == value)
                    return;

                _appearance = value;
                OnAppearanceChanged();
            }
        }

        /// <summary>
        /// The style in effect: font, colours, margin, padding and skin come from it unless set on
        /// the control. With an Appearance it is rebuilt on every state change (enabled, mouse over,
        /// pressed, selected) from Appearance.Control: the default style, then the style of each
        /// active state, then the style of the exact state combination. It can also be set directly.
        /// </summary>
        public Style ControlStyle
        {
            get { return _controlStyle; }
            set
            {
                if (_controlStyle == value)
                    return;

                var font = Font;
                var foreColor = ForeColor.Value;
                var margin = Margin;
                var padding = Padding;
                var contentMargin = ContentMargin;

                _controlStyle = value;

                if (Font != font)
                    OnFontChanged();
                if (ForeColor.Value != foreColor)
                    OnForeColorChanged();
                if (!AreEqual(Padding, padding))
                    OnPaddingChanged();
                if (!AreEqual(ContentMargin, contentMargin))
                    OnContentMarginChanged();
                if (!AreEqual(Margin, margin))
                    Parent?.PerformLayout();

                Invalidate();
            }
        }

        /// <summary>
        /// An unset font comes from the style, or else from DefaultAppearances, at the current
        /// ScaleFactor.
        /// </summary>
        public Font Font
        {
            get
            {
                if (_font.HasValue)
                    return _font.Value;

                var font = _controlStyle?.Font ?? DefaultAppearances.Font;
                return font.Resized(font.Size * _scaleFactor);
            }
            set
            {
                var before = Font;
                _font = value;
                if (before != value)
                    OnFontChanged();
            }
        }

        public Color ForeColor
        {
            get { return _foreColor ?? _controlStyle?.ForeColor ?? Color.Black; }
            set
            {
                var before = ForeColor.Value;
                _foreColor = value;
                if (before != value.Value)
                    OnForeColorChanged();
            }
        }

        public Color BackColor
        {
            get { return _backColor ?? _controlStyle?.BackColor ?? Color.Transparent; }
            set
            {
                _backColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Space kept around the control by docking and flow layouts.
        /// </summary>
        public Padding Margin
        {
            get { return _margin ?? (_controlStyle?.Margin * _scaleFactor) ?? Padding.None; }
            set
            {
                _margin = value;
                Parent?.PerformLayout();
                Invalidate();
            }
        }

        /// <summary>
        /// Space between the content margin and the display area.
        /// </summary>
        public Padding Padding
        {
            get { return _padding ?? (_controlStyle?.Padding * _scaleFactor) ?? Padding.None; }
            set
            {
                var before = Padding;
                _padding = value;
                if (!AreEqual(before, value))
                    OnPaddingChanged();
            }
        }

        /// <summary>
        /// Space taken by the border of the skin; unset, it is the skin's own content margin.
        /// </summary>
        public Padding ContentMargin
        {
            get { return _contentMargin ?? (_controlStyle?.Skin?.ContentMargin * _scaleFactor) ?? Padding.None; }
            set
            {
                var before = ContentMargin;
                _contentMargin = value;
                if (!AreEqual(before, value))
                    OnContentMarginChanged();
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value)
                    return;

                _text = value;
                OnTextChanged();
            }
        }

        public object Tag { get; set; }

        /// <summary>
        /// The sound a click on the control plays: handed to the manager's
        /// <see cref="GuiManager.OnButtonClickedHorriblehack"/>. Null plays none.
        /// </summary>
        public string ClickSound { get; set; }

        /// <summary>
        /// The factor every size of this control and its children is scaled by; the manager sets it
        /// from the screen size, see <see cref="Scale"/>.
        /// </summary>
        public float ScaleFactor
        {
            get { return _scaleFactor; }
            protected set
            {
                if (_scaleFactor == value)
                    return;

                _scaleFactor = value;
                OnScaleFactorChanged();
            }
        }

        #endregion

        #region Bounds and layout

        /// <summary>
        /// The top-left corner within the parent's content, in scaled units; Y grows downward.
        /// </summary>
        public Point Position
        {
            get { return new Point(_x, _y); }
            set { SetBounds(value.X, value.Y, null, null); }
        }

        public Size Size
        {
            get { return new Size(_width, _height); }
            set { SetBounds(null, null, value.Width, value.Height); }
        }

        public float X
        {
            get { return _x; }
            set { SetBounds(value, null, null, null); }
        }

        public float Y
        {
            get { return _y; }
            set { SetBounds(null, value, null, null); }
        }

        public float Width
        {
            get { return _width; }
            set { SetBounds(null, null, value, null); }
        }

        public float Height
        {
            get { return _height; }
            set { SetBounds(null, null, null, value); }
        }

        public Rect Bounds
        {
            get { return new Rect(_x, _y, _width, _height); }
        }

        /// <summary>
        /// The position relative to the root of the control tree (the manager's window).
        /// </summary>
        public Point ScreenPosition
        {
            get
            {
                float x = _x;
                float y = _y;
                for (var parent = Parent; parent != null; parent = parent.Parent)
                {
                    var origin = parent.ContentOrigin;
                    x += parent._x + origin.X;
                    y += parent._y + origin.Y;
                }
                return new Point(x, y);
            }
        }

        /// <summary>
        /// The area for content and children, in the coordinates children are placed in: the
        /// control's rectangle less the content margin and the padding.
        /// </summary>
        public virtual Rect DisplayRect
        {
            get { return new Rect(0, 0, _width, _height) - ContentMargin - Padding; }
        }

        /// <summary>
        /// Where the origin of the children's coordinates lies within the control.
        /// </summary>
        internal virtual Point ContentOrigin
        {
            get { return new Point(0, 0); }
        }

        public AnchorStyle Anchor
        {
            get { return _anchor; }
            set { _anchor = value; }
        }

        public DockStyle Dock
        {
            get { return _dock; }
            set
            {
                if (_dock == value)
                    return;

                _dock = value;
                OnDockChanged();
            }
        }

        public void SetBounds(Rect bounds)
        {
            SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

        /// <summary>
        /// Sets the values given and keeps the others.
        /// </summary>
        public void SetBounds(float? x, float? y, float? width, float? height)
        {
            float newX = x ?? _x;
            float newY = y ?? _y;
            float newWidth = width ?? _width;
            float newHeight = height ?? _height;

            bool resized = newWidth != _width || newHeight != _height;
            if (!resized && newX == _x && newY == _y)
                return;

            _x = newX;
            _y = newY;
            _width = newWidth;
            _height = newHeight;

            if (resized)
                OnSizeChanged();

            Invalidate();
        }

        /// <summary>
        /// Fits the height to the visible children, and the width too when width is true. Children
        /// docked to the top or bottom (left or right) stack; a filling child stacks in height at the
        /// size its own children give it; the others count from the top (left) edge of the display
        /// area to their far side, as the layout keeps them; margins included. An axis that no child
        /// sizes keeps its size.
        /// </summary>
        public void AutoSize(bool width = false)
        {
            var rect = DisplayRect;
            float stackedWidth = 0, stackedHeight = 0, freeWidth = 0, freeHeight = 0;
            bool sizesWidth = false, sizesHeight = false;

            foreach (var child in _children.Where(e => e.Visible))
            {
                var bounds = child.Bounds;
                var margin = child.Margin;
                switch (child.Dock)
                {
                    case DockStyle.Top:
                    case DockStyle.Bottom:
                        stackedHeight += bounds.Height + margin.TopBottom;
                        sizesHeight = true;
                        break;

                    case DockStyle.Fill:
                        child.AutoSize(width);
                        stackedHeight += child.Height + margin.TopBottom;
                        sizesHeight = true;
                        break;

                    case DockStyle.Left:
                    case DockStyle.Right:
                        stackedWidth += bounds.Width + margin.LeftRight;
                        sizesWidth = true;
                        break;

                    case DockStyle.None:
                        freeWidth = Math.Max(freeWidth, bounds.X2 + margin.Right - rect.X);
                        freeHeight = Math.Max(freeHeight, bounds.Y2 + margin.Bottom - rect.Y);
                        sizesWidth = sizesHeight = true;
                        break;
                }
            }

            SetBounds(null, null,
                width && sizesWidth ? Math.Max(stackedWidth, freeWidth) + _width - rect.Width : (float?)null,
                sizesHeight ? Math.Max(stackedHeight, freeHeight) + _height - rect.Height : (float?)null);
        }

        public void SuspendLayout()
        {
            _layoutSuspendCount++;
        }

        /// <summary>
        /// Runs a layout that was asked for while suspended once the last suspension ends.
        /// </summary>
        public void ResumeLayout()
        {
            if (_layoutSuspendCount > 0)
                _layoutSuspendCount--;

            if (_layoutSuspendCount == 0 && _layoutPending)
                PerformLayout();
        }

        /// <summary>
        /// Lays the children out again for the current display area.
        /// </summary>
        public void PerformLayout()
        {
            if (_layoutSuspendCount > 0)
            {
                _layoutPending = true;
                return;
            }

            _layoutPending = false;
            var current = DisplayRect;
            var previous = _layoutRect ?? current;
            if (current.Width > 0 && current.Height > 0)
                _layoutRect = current;
            LayoutChildren(previous);
            Invalidate();
        }

        /// <summary>
        /// Docked children take their place in child order from the area the earlier ones left;
        /// the others move with the edges they are anchored to, from the last area that was not
        /// empty. While the area is empty they stay put, and children placed before the control got
        /// its size stay put too.
        /// </summary>
        protected virtual void LayoutChildren(Rect previousDisplayRect)
        {
            var rect = DisplayRect;
            var remaining = rect;

            foreach (var child in _children.ToArray())
            {
                if (child.Dock != DockStyle.None)
                {
                    if (child.Visible)
                        remaining = DockChild(child, remaining);
                    continue;
                }

                var bounds = child.Bounds;
                var anchor = child.Anchor;

                if (rect.Width > 0 && rect.Height > 0)
                {
                    bool left = (anchor & AnchorStyle.Left) != 0;
                    bool right = (anchor & AnchorStyle.Right) != 0;
                    if (left && right)
                    {
                        bounds.X += rect.X - previousDisplayRect.X;
                        bounds.Width += rect.Width - previousDisplayRect.Width;
                    }
                    else if (left)
                        bounds.X += rect.X - previousDisplayRect.X;
                    else if (right)
                        bounds.X += rect.X2 - previousDisplayRect.X2;
                    else
                        bounds.X += (rect.X + rect.X2 - previousDisplayRect.X - previousDisplayRect.X2) / 2;
                }

                if (rect.Width > 0 && rect.Height > 0)
                {
                    bool bottom = (anchor & AnchorStyle.Bottom) != 0;
                    bool top = (anchor & AnchorStyle.Top) != 0;
                    if (bottom && top)
                    {
                        bounds.Y += rect.Y - previousDisplayRect.Y;
                        bounds.Height += rect.Height - previousDisplayRect.Height;
                    }
                    else if (top)
                        bounds.Y += rect.Y - previousDisplayRect.Y;
                    else if (bottom)
                        bounds.Y += rect.Y2 - previousDisplayRect.Y2;
                    else
                        bounds.Y += (rect.Y + rect.Y2 - previousDisplayRect.Y - previousDisplayRect.Y2) / 2;
                }

                child.SetBounds(bounds);
            }
        }

        private static Rect DockChild(Control child, Rect remaining)
        {
            var margin = child.Margin;
            switch (child.Dock)
            {
                case DockStyle.Fill:
                    // A filling child covers the area without taking it: later docked siblings lie
                    // over it (the main menu's fader panel covers the strip and screen area).
                    child.SetBounds(remaining - margin);
                    return remaining;

                case DockStyle.Top:
                    child.SetBounds(remaining.X + margin.Left, remaining.Y + margin.Top, remaining.Width - margin.LeftRight, null);
                    remaining.Y += child.Height + margin.TopBottom;
                    remaining.Height -= child.Height + margin.TopBottom;
                    return remaining;

                case DockStyle.Bottom:
                    child.SetBounds(remaining.X + margin.Left, remaining.Y2 - margin.Bottom - child.Height, remaining.Width - margin.LeftRight, null);
                    remaining.Height -= child.Height + margin.TopBottom;
                    return remaining;

                case DockStyle.Left:
                    child.SetBounds(remaining.X + margin.Left, remaining.Y + margin.Top, null, remaining.Height - margin.TopBottom);
                    remaining.X += child.Width + margin.LeftRight;
                    remaining.Width -= child.Width + margin.LeftRight;
                    return remaining;

                case DockStyle.Right:
                    child.SetBounds(remaining.X2 - margin.Right - child.Width, remaining.Y + margin.Top, null, remaining.Height - margin.TopBottom);
                    remaining.Width -= child.Width + margin.LeftRight;
                    return remaining;

                default:
                    throw new InvalidOperationException(string.Format("Unknown dock style {0}.", child.Dock));
            }
        }

        /// <summary>
        /// Brings this control and its children to the given scale factor: bounds, and the margins,
        /// paddings and fonts set on the controls, are multiplied by the ratio of the new factor to
        /// the old one; values from styles follow the factor by themselves.
        /// </summary>
        public void Scale(float factor)
        {
            if (factor <= 0 || factor == _scaleFactor)
                return;

            float ratio = factor / _scaleFactor;
            _scaleFactor = factor;

            if (_font.HasValue)
                _font = _font.Value.Resized(_font.Value.Size * ratio);
            if (_margin.HasValue)
                _margin = _margin.Value * ratio;
            if (_padding.HasValue)
                _padding = _padding.Value * ratio;
            if (_contentMargin.HasValue)
                _contentMargin = _contentMargin.Value * ratio;

            foreach (var child in _children.ToArray())
                child.Scale(factor);

            // The children have been scaled themselves, so the last layout area is scaled too and
            // the layout below does not move anchored children a second time.
            if (_layoutRect.HasValue)
            {
                var rect = _layoutRect.Value;
                _layoutRect = new Rect(rect.X * ratio, rect.Y * ratio, rect.Width * ratio, rect.Height * ratio);
            }

            SetBounds(_x * ratio, _y * ratio, _width * ratio, _height * ratio);
            OnScaleFactorChanged();
        }

        #endregion

        #region State

        /// <summary>
        /// Whether the control itself is shown; a hidden parent hides it as well.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                    return;

                _visible = value;
                OnVisibleChanged(false);
            }
        }

        /// <summary>
        /// False when the control or any of its parents is disabled.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled && (Parent == null || Parent.Enabled); }
            set
            {
                if (_enabled == value)
                    return;

                bool before = Enabled;
                _enabled = value;
                if (before != Enabled)
                    OnEnabledChanged(false);
            }
        }

        /// <summary>
        /// When true the control takes no mouse or key input: its widget leaves those events
        /// unhandled, for whatever lies under it.
        /// </summary>
        public bool SuppressedInput { get; set; }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected == value)
                    return;

                _selected = value;
                ApplyControlStyle();
                Invalidate();
                OnSelectedChanged();
            }
        }

        /// <summary>
        /// Whether the mouse is over the control.
        /// </summary>
        public bool MouseOver
        {
            get { return _mouseOver; }
        }

        public virtual bool Focused
        {
            get { return Manager != null && Manager.FocusedControl == this; }
        }

        public Control Parent { get; internal set; }

        public ControlCollection Children
        {
            get { return _children; }
        }

        public bool HasChildren
        {
            get { return _children.Count > 0; }
        }

        /// <summary>
        /// The manager at the root of the tree this control is in, or null.
        /// </summary>
        protected internal virtual GuiManager Manager
        {
            get { return _manager; }
            internal set
            {
                if (_manager == value)
                    return;

                var before = _manager;
                _manager = value;

                foreach (var child in _children.ToArray())
                    child.Manager = value;

                OnManagerChanged(before);
            }
        }

        public BindingCollection DataBinding
        {
            get { return _dataBinding ?? (_dataBinding = new BindingCollection(this)); }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// The control's own widget: it carries the background colour and the skin, and is null
        /// while the control is not rendered.
        /// </summary>
        public ContainerWidget ControlContainer
        {
            get { return _controlContainer; }
        }

        /// <summary>
        /// The widget that holds the content of the control and the widgets of its children; null
        /// while the control is not rendered.
        /// </summary>
        public ContainerWidget ContentContainer
        {
            get { return _contentContainer; }
        }

        public bool IsOrContainsInvalidated
        {
            get { return _invalidated || _childInvalidated; }
        }

        /// <summary>
        /// What the next render draws again: the control itself (Absolute, which it also is while
        /// OnCreate and OnUpdate run), only children, or nothing.
        /// </summary>
        public ControlInvalidationState InvalidationState
        {
            get
            {
                if (_invalidated || _redrawing)
                    return ControlInvalidationState.Absolute;

                return _childInvalidated ? ControlInvalidationState.Children : ControlInvalidationState.None;
            }
        }

        public void Invalidate()
        {
            Invalidate(false);
        }

        /// <summary>
        /// Marks the control to be redrawn on the next render, and its children too if asked.
        /// </summary>
        public void Invalidate(bool invalidateChildren)
        {
            // While its own OnCreate/OnUpdate runs the control is being redrawn already.
            if (!_redrawing)
                _invalidated = true;

            if (invalidateChildren)
            {
                foreach (var child in _children.ToArray())
                    child.Invalidate(true);
            }

            for (var parent = Parent; parent != null && !parent._childInvalidated; parent = parent.Parent)
                parent._childInvalidated = true;
        }

        /// <summary>
        /// Brings the widgets of this control and its children in the container up to date: a
        /// hidden control's widgets are destroyed, a shown one's are created if needed, and what
        /// was invalidated is drawn again.
        /// </summary>
        protected void Render(ContainerWidget container)
        {
            if (!Visible)
            {
                Destroy(container);
                _invalidated = false;
                _childInvalidated = false;
                return;
            }

            if (_controlContainer == null)
            {
                _controlContainer = new ContainerWidget();
                _controlContainer.MouseEnter += HandleWidgetMouseEnter;
                _controlContainer.MouseLeave += HandleWidgetMouseLeave;
                _controlContainer.KeyDown += HandleWidgetKeyDown;
                _controlContainer.KeyUp += HandleWidgetKeyUp;
                _controlContainer.KeyChar += HandleWidgetKeyChar;
                _controlContainer.MouseWheel += HandleWidgetMouseWheel;
                _controlContainer.Frame += HandleWidgetFrame;

                _contentContainer = CreateContentContainer();
                _controlContainer.AddWidget(_contentContainer);
                container.AddWidget(_controlContainer);
                _parentContainer = container;

                PlaceWidgets();
                _redrawing = true;
                OnCreate();
                _redrawing = false;

                _invalidated = true;
                _childInvalidated = true;
            }

            if (_invalidated)
            {
                _invalidated = false;

                PlaceWidgets();
                // The children's widgets count their Y up from the bottom of this control's content.
                foreach (var child in _children)
                    if (child._controlContainer != null)
                        child.PlaceWidgets();
                _controlContainer.ClearParts();
                _controlContainer.BackgroundTint = BackColor.Value;
                _controlContainer.AddSkinParts(_controlStyle?.Skin, scaleFactor: _scaleFactor);
                _contentContainer.ClearParts();
                _redrawing = true;
                OnUpdate();
                _redrawing = false;
            }

            if (_childInvalidated)
            {
                _childInvalidated = false;

                foreach (var child in _children.ToArray())
                {
                    if (child.IsOrContainsInvalidated || (child.Visible && child._controlContainer == null))
                        child.Render(_contentContainer);
                }
            }
        }

        /// <summary>
        /// Removes the widgets of this control and its children from the container they were
        /// rendered into; the next render creates them again.
        /// </summary>
        protected void Destroy(ContainerWidget container)
        {
            if (_controlContainer == null)
                return;

            foreach (var child in _children.ToArray())
                child.Destroy(_contentContainer);

            OnDestroy();

            _controlContainer.MouseEnter -= HandleWidgetMouseEnter;
            _controlContainer.MouseLeave -= HandleWidgetMouseLeave;
            _controlContainer.KeyDown -= HandleWidgetKeyDown;
            _controlContainer.KeyUp -= HandleWidgetKeyUp;
            _controlContainer.KeyChar -= HandleWidgetKeyChar;
            _controlContainer.MouseWheel -= HandleWidgetMouseWheel;
            _controlContainer.Frame -= HandleWidgetFrame;
            (container ?? _parentContainer).RemoveWidget(_controlContainer);

            _controlContainer = null;
            _contentContainer = null;
            _parentContainer = null;
            _mouseOver = false;
            _pressed = false;
            _invalidated = true;
        }

        /// <summary>
        /// Destroys the widgets of a child that leaves its parent.
        /// </summary>
        internal void DestroyWidgets()
        {
            Destroy(_parentContainer);
        }

        internal virtual ContainerWidget CreateContentContainer()
        {
            return new ContainerWidget();
        }

        /// <summary>
        /// Moves and sizes the widgets to the control's bounds: the engine counts a widget's Y upward
        /// from the bottom of the widget that holds it (the parent's content; the root stands at the
        /// bottom of its container, which may be larger than the screen).
        /// </summary>
        internal virtual void PlaceWidgets()
        {
            _controlContainer.Position = new Vector2(_x, (Parent != null ? _parentContainer.Size.Y : _height) - _y - _height);
            _controlContainer.Size = new Vector2(_width, _height);
            _contentContainer.Position = new Vector2(0, 0);
            _contentContainer.Size = new Vector2(_width, _height);
        }

        #endregion

        #region Input

        public void ObtainFocus()
        {
            _controlContainer?.ObtainFocus();
            OnFocusGot();
        }

        public void LoseFocus()
        {
            _controlContainer?.LoseFocus();
            OnFocusLost();
        }

        protected void RaiseClick()
        {
            Click?.Invoke(this);
        }

        /// <summary>
        /// The mouse position from the control's top-left corner.
        /// </summary>
        private Point MousePosition
        {
            get
            {
                if (_controlContainer == null)
                    return new Point(0, 0);

                var position = UI.MousePosition - _controlContainer.ScreenPosition;
                return new Point(position.X, _height - position.Y);
            }
        }

        private void HandleWidgetMouseEnter(Widget widget, ref bool handled)
        {
            if (!Enabled || SuppressedInput)
                return;

            _mouseOver = true;
            _lastMousePosition = MousePosition;
            ApplyControlStyle();
            OnMouseEnter();
        }

        private void HandleWidgetMouseLeave(Widget widget, ref bool handled)
        {
            if (!_mouseOver)
                return;

            _mouseOver = false;
            _pressed = false;
            ApplyControlStyle();
            OnMouseLeave();
        }

        private void HandleWidgetKeyDown(Widget widget, KeyCode key, ref bool handled)
        {
            if (!Enabled || SuppressedInput)
                return;

            if (!key.IsMouse())
            {
                handled = HandleKeyDown(key);
                return;
            }

            if (key == KeyCode.MouseLeft)
            {
                _pressed = true;
                ApplyControlStyle();
                if (Manager != null)
                    Manager.FocusedControl = this;
            }

            OnMouseDown(key, MousePosition);
            handled = true;
        }

        private void HandleWidgetKeyUp(Widget widget, KeyCode key, ref bool handled)
        {
            if (!key.IsMouse() || SuppressedInput)
                return;

            var args = new ControlMouseEventArgs(key, MousePosition, 0);
            MouseUp?.Invoke(this, args);

            // A click is a left press and release on the same control.
            if (key == KeyCode.MouseLeft && _pressed)
            {
                _pressed = false;
                ApplyControlStyle();
                if (Enabled)
                {
                    if (ClickSound != null)
                        Manager?.OnButtonClickedHorriblehack(ClickSound);
                    MouseClick?.Invoke(this, args);
                    OnClick();
                }
            }

            handled = true;
        }

        private void HandleWidgetKeyChar(Widget widget, char value, ref bool handled)
        {
            if (!Enabled || SuppressedInput)
                return;

            OnKeyPress(value);
            handled = true;
        }

        private void HandleWidgetMouseWheel(Widget widget, int amount, ref bool handled)
        {
            if (!Enabled || SuppressedInput)
                return;

            OnMouseWheel(amount, MousePosition);
            handled = true;
        }

        private void HandleWidgetFrame(float time)
        {
            if (_mouseOver && MouseMove != null)
            {
                var position = MousePosition;
                if (position.X != _lastMousePosition.X || position.Y != _lastMousePosition.Y)
                {
                    _lastMousePosition = position;
                    MouseMove(this, new ControlMouseEventArgs(KeyCode.None, position, 0));
                }
            }

            OnFrame(time);
        }

        /// <summary>
        /// A key the control does not take as input (see <see cref="IsInputKey"/>, which a
        /// PreviewKeyDown handler may overrule) goes on to the parent.
        /// </summary>
        private bool HandleKeyDown(KeyCode key)
        {
            var args = new ControlPreviewKeyDownEventArgs(key, IsInputKey(key));
            PreviewKeyDown?.Invoke(this, args);

            if (args.IsInputKey)
            {
                OnKeyDown(key);
                return true;
            }

            return Parent != null && Parent.HandleKeyDown(key);
        }

        #endregion

        #region Virtuals

        protected virtual void OnCreate()
        {
        }

        protected virtual void OnUpdate()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnFrame(float time)
        {
        }

        protected virtual void OnClick()
        {
            RaiseClick();
        }

        protected virtual void OnMouseEnter()
        {
            MouseEnter?.Invoke(this);
        }

        protected virtual void OnMouseLeave()
        {
            MouseLeave?.Invoke(this);
        }

        protected virtual void OnMouseDown(KeyCode button, Point position)
        {
            MouseDown?.Invoke(this, new ControlMouseEventArgs(button, position, 0));
        }

        protected virtual void OnMouseWheel(int delta, Point position)
        {
            MouseWheel?.Invoke(this, new ControlMouseEventArgs(KeyCode.None, position, delta));
        }

        protected virtual bool IsInputKey(KeyCode key)
        {
            return false;
        }

        protected virtual void OnKeyDown(KeyCode key)
        {
            KeyDown?.Invoke(this, new ControlKeyEventArgs(key));
        }

        protected virtual void OnKeyPress(char key)
        {
        }

        protected virtual void OnFocusGot()
        {
            Invalidate();
        }

        protected virtual void OnFocusLost()
        {
            Invalidate();
        }

        protected virtual void OnTextChanged()
        {
            Invalidate();
            TextChanged?.Invoke(this);
        }

        protected virtual void OnFontChanged()
        {
            Invalidate();
        }

        protected virtual void OnForeColorChanged()
        {
            Invalidate();
        }

        protected virtual void OnSizeChanged()
        {
            PerformLayout();
            SizeChanged?.Invoke(this);
        }

        protected virtual void OnPaddingChanged()
        {
            PerformLayout();
        }

        protected virtual void OnContentMarginChanged()
        {
            PerformLayout();
        }

        protected virtual void OnScaleFactorChanged()
        {
            Invalidate(true);
        }

        /// <summary>
        /// Applies Appearance.Control: the style for the current state, and the default style's
        /// size (each non-zero side of it).
        /// </summary>
        protected virtual void OnAppearanceChanged()
        {
            ApplyControlStyle();

            var size = _appearance?.Control?.Default?.Size;
            if (size.HasValue)
            {
                SetBounds(null, null,
                    size.Value.Width > 0 ? size.Value.Width * _scaleFactor : (float?)null,
                    size.Value.Height > 0 ? size.Value.Height * _scaleFactor : (float?)null);
            }

            Invalidate();
        }

        /// <param name="causedByParent">
        /// <c>true</c> if a parent's Enabled changed; <c>false</c> if the control's own did.
        /// </param>
        protected virtual void OnEnabledChanged(bool causedByParent)
        {
            if (!Enabled)
            {
                _mouseOver = false;
                _pressed = false;
            }

            ApplyControlStyle();
            Invalidate();
            EnabledChanged?.Invoke(this);

            foreach (var child in _children.ToArray())
            {
                if (child._enabled)
                    child.OnEnabledChanged(true);
            }
        }

        /// <param name="causedByParent">
        /// <c>true</c> if a parent's Visible changed; <c>false</c> if the control's own did.
        /// </param>
        protected virtual void OnVisibleChanged(bool causedByParent)
        {
            if (!causedByParent)
            {
                Invalidate();
                Parent?.PerformLayout();
            }

            VisibleChanged?.Invoke(this);

            foreach (var child in _children.ToArray())
            {
                if (child._visible)
                    child.OnVisibleChanged(true);
            }
        }

        protected virtual void OnManagerChanged(GuiManager before)
        {
            ManagerChanged?.Invoke(this);
        }

        protected virtual void OnSelectedChanged()
        {
            SelectedChanged?.Invoke(this);
        }

        /// <summary>
        /// Lays the parent out again, so the control takes its docked place.
        /// </summary>
        protected virtual void OnDockChanged()
        {
            Parent?.PerformLayout();
        }

        #endregion

        internal void OnChildAdded(Control child)
        {
            ChildAdded?.Invoke(this, new ControlCollectionEventArgs(child));
        }

        internal void OnChildRemoved(Control child)
        {
            ChildRemoved?.Invoke(this, new ControlCollectionEventArgs(child));
        }

        private void ApplyControlStyle()
        {
            var styles = _appearance?.Control;
            if (styles?.Default == null)
                return;

            var state = Enabled ? StyleState.Enabled : StyleState.Disabled;
            if (_mouseOver)
                state |= StyleState.Highlight;
            if (_pressed)
                state |= StyleState.Pressed;
            if (_selected)
                state |= StyleState.Selected;

            var style = styles.Default.Clone();
            foreach (var single in _singleStates)
            {
                if ((state & single) == single)
                    style.MergeWith(styles[single]);
            }
            style.MergeWith(styles[state]);

            ControlStyle = style;
        }

        private static bool AreEqual(Padding a, Padding b)
        {
            return a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom;
        }
    }
}
