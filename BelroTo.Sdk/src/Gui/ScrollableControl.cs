using System;
using System.Linq;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// A control whose children sit in a scroll area. The area is shown through a scrollable widget
    /// placed over the control's content area (ContentSize); children are placed in the area's
    /// coordinates, so DisplayRect starts at zero.
    /// </summary>
    public class ScrollableControl : Control
    {
        private TypedBindingCollection<ScrollableControl> _typedDataBinding;
        private bool _autoScroll;
        private Size? _scrollSize;
        private float _verticalScrolling;

        public ScrollableControl()
        {
        }

        public ScrollableControl(Appearance appearance)
            : base(appearance)
        {
        }

        public new TypedBindingCollection<ScrollableControl> DataBinding
        {
            get { return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<ScrollableControl>(base.DataBinding)); }
        }

        /// <summary>
        /// When false the scroll area is the content area and nothing scrolls.
        /// </summary>
        public bool AutoScroll
        {
            get { return _autoScroll; }
            set
            {
                if (_autoScroll == value)
                    return;

                _autoScroll = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The size of the scroll area; null lets the widget size it to its contents.
        /// </summary>
        public Size? ScrollSize
        {
            get { return _scrollSize; }
            set
            {
                _scrollSize = value;
                Invalidate();
            }
        }

        /// <summary>
        /// How far one mouse-wheel step scrolls, as a share of the scroll range (0 to 1); at 0 the
        /// control leaves the wheel to the scroll widget.
        /// </summary>
        public float ScrollSpeed { get; set; }

        /// <summary>
        /// The size of the visible content area: the control less its content margin and padding.
        /// </summary>
        public Size ContentSize
        {
            get
            {
                var rect = base.DisplayRect;
                return new Size(rect.Width, rect.Height);
            }
        }

        public override Rect DisplayRect
        {
            get
            {
                var size = ContentSize;
                return new Rect(0, 0, size.Width, size.Height);
            }
        }

        /// <summary>
        /// The vertical scroll level, from 0 to 1.
        /// </summary>
        public float VerticalScrolling
        {
            get
            {
                var widget = ContentContainer as ScrollableWidget;
                return widget != null ? widget.VerticalScrolling : _verticalScrolling;
            }
            set
            {
                _verticalScrolling = value;
                var widget = ContentContainer as ScrollableWidget;
                if (widget != null)
                    widget.VerticalScrolling = value;
            }
        }

        internal override Point ContentOrigin
        {
            get
            {
                var rect = base.DisplayRect;
                return new Point(rect.X, rect.Y);
            }
        }

        /// <summary>
        /// Sets ScrollSize to hold every visible child with its margin, on the axes asked for. The
        /// area starts at zero, so children that reach above or left of it are moved in by the
        /// overhang.
        /// </summary>
        protected void AdaptScrollSize(bool adaptWidth, bool adaptHeight)
        {
            var content = ContentSize;
            float minX = 0, minY = 0, maxX = content.Width, maxY = content.Height;

            foreach (var child in Children.Where(e => e.Visible))
            {
                var bounds = child.Bounds;
                var margin = child.Margin;
                minX = Math.Min(minX, bounds.X - margin.Left);
                minY = Math.Min(minY, bounds.Y - margin.Top);
                maxX = Math.Max(maxX, bounds.X2 + margin.Right);
                maxY = Math.Max(maxY, bounds.Y2 + margin.Bottom);
            }

            if (!adaptWidth)
            {
                minX = 0;
                maxX = content.Width;
            }

            if (!adaptHeight)
            {
                minY = 0;
                maxY = content.Height;
            }

            if (minX < 0 || minY < 0)
            {
                foreach (var child in Children.ToArray())
                    child.SetBounds(child.X - minX, child.Y - minY, null, null);
            }

            ScrollSize = new Size(maxX - minX, maxY - minY);
        }

        /// <summary>
        /// A positive delta scrolls up, towards 0.
        /// </summary>
        protected override void OnMouseWheel(int delta, Point position)
        {
            if (ScrollSpeed > 0)
                VerticalScrolling = Mathf.Clamp(VerticalScrolling - delta * ScrollSpeed, 0f, 1f);

            base.OnMouseWheel(delta, position);
        }

        internal override ContainerWidget CreateContentContainer()
        {
            return new ScrollableWidget { VerticalScrolling = _verticalScrolling };
        }

        internal override void PlaceWidgets()
        {
            base.PlaceWidgets();

            var rect = base.DisplayRect;
            var widget = (ScrollableWidget)ContentContainer;
            widget.Position = new Vector2(rect.X, Height - rect.Y2);
            widget.Size = new Vector2(rect.Width, rect.Height);

            if (!_autoScroll)
                widget.ScrollAreaSize = new Vector2(rect.Width, rect.Height);
            else if (_scrollSize.HasValue)
                widget.ScrollAreaSize = new Vector2(_scrollSize.Value.Width, _scrollSize.Value.Height);
            else
                widget.ScrollAreaSize = Vector2.Zero;
        }
    }
}
