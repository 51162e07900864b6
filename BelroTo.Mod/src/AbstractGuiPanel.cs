/*
 * Builds a GUI panel whose size comes from its layout plus padding on each side, clamped by
 * optional minimum and maximum sizes. The size is computed on first read and cached until a redraw
 * invalidation or a Refresh clears it. The layout gets this panel as its parent and the panel's
 * own renderer as its owner, and a layout must be set before an external Owner. Root panels are
 * placed on a 0–100 percentage grid by alignment and margin. Subclasses supply widget add/remove
 * and call CalculatePosition when they show themselves.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    abstract class AbstractGuiPanel : GuiControl
    {
        protected AbstractGuiRenderer _owner;
        private GuiPanelRenderer _ownRenderer;
        private GuiAbstractLayout _layout;

        /// <summary>
        /// Added on every side of the layout, so the panel is 2 × Padding larger than its layout in
        /// each dimension.
        /// </summary>
        private float _padding = 1f;

        /// <summary>
        /// A bound of -1 means none: Max with -1 never raises a non-negative layout size, and the
        /// maximum is only applied when it is above 0.
        /// </summary>
        private GuiSize _minSize = new GuiSize(-1, -1);
        private GuiSize _maxSize = new GuiSize(-1, -1);
        private float _margin;
        /// <summary>
        /// Set once the clamped size is stored in base.Size, so later reads return the cached value
        /// without consulting the layout.
        /// </summary>
        private bool _sizeCalculated;

        public AbstractGuiPanel()
        {
            // Built here so the Layout setter can hand it to any layout as its owner; _owner is
            // the separate renderer assigned from outside.
            _ownRenderer = new GuiPanelRenderer(BelroTo.Game.GuiManager, this);
        }

        public GuiSize MinSize
        {
            get => _minSize;
            set => _minSize = value;
        }

        public GuiSize MaxSize
        {
            get => _maxSize;
            set => _maxSize = value;
        }

        public GuiAbstractLayout Layout
        {
            get => _layout;
            set
            {
                _layout = value;
                // The value must be non-null, because its Parent and Owner are set at once.
                _layout.Parent = this;
                _layout.Owner = _ownRenderer;
            }
        }

        public override AbstractGuiRenderer Owner
        {
            get => _owner;
            set
            {
                _owner = value;
                // The owner is stored before this check, so it stays assigned even when the
                // exception is thrown.
                if (Layout == null)
                {
                    throw new Exception("Panel has no Layout set!");
                }
            }
        }

        public override GuiSize Size
        {
            get
            {
                if (Layout != null && !_sizeCalculated)
                {
                    _sizeCalculated = true;
                    // Example: layout width 30 and padding 1 give 32, which a minimum of -1 leaves
                    // as is; a maximum width of 20 then clamps it to 20.
                    var width = System.Math.Max(_minSize.Width, Layout.Size.Width + Padding*2);
                    if (_maxSize.Width > 0)
                    {
                        width = System.Math.Min(_maxSize.Width, width);
                    }
                    var height = System.Math.Max(_minSize.Height, Layout.Size.Height + Padding*2);
                    if (_maxSize.Height > 0)
                    {
                        height = System.Math.Min(_maxSize.Height, height);
                    }
                    base.Size = new GuiSize(width, height);
                }

                return base.Size;
            }
            set => base.Size = value;
        }

        public override void Invalidate(bool requiresRedraw = false, bool requiresParentRedraw = false)
        {
            base.Invalidate(requiresRedraw, requiresParentRedraw);

            if (requiresRedraw)
            {
                // Only a redraw invalidation drops the cached size; other invalidations keep it.
                _sizeCalculated = false;
            }
        }

        public float Margin
        {
            get => _margin;
            set => _margin = value;
        }

        public float Padding
        {
            get => _padding;
            set => _padding = value;
        }

        public abstract void AddWidget(Widget widget);
        public abstract void RemoveWidget(Widget widget);

        public override void Render()
        {
            base.Render();

            if (Visible && IsShown)
            {
                Layout.Render();
            }
        }

        public override void Refresh()
        {
            base.Refresh();
            _sizeCalculated = false; //will recalculate panel size
            Layout.Refresh();
        }

        public override void Close()
        {
            base.Close();
        }

        protected void CalculatePosition()
        {
            // Only a panel without a parent positions itself by alignment; a nested panel keeps
            // the position its parent sets.
            if (Parent == null)
                Position = new GuiPoint(CalculatePositionX(), CalculatePositionY());

            // The layout is inset by the padding from the panel's own origin.
            Layout.Position = new GuiPoint(Padding, Padding);
        }

        private float CalculatePositionX()
        {
            switch (HorizontalAlignment)
            {
                case GuiHorizontalAlignment.Disabled:
                    return Position.X;
                case GuiHorizontalAlignment.Left:
                    return Margin;
                case GuiHorizontalAlignment.Center:
                    // Coordinates are percentages: a panel 20 wide is centred at (100 − 20) / 2 =
                    // 40.
                    return (100 - Size.Width) / 2;
                case GuiHorizontalAlignment.Right:
                    return 100 - Size.Width - Margin;
                default:
                    throw new Exception("Wrong horizontal alignment type");
            }
        }

        private float CalculatePositionY()
        {
            switch (VerticalAlignment)
            {
                case GuiVerticalAlignment.Disabled:
                    return Position.Y;
                // Bottom maps to Margin and Top to the far end, so Y grows upward: with height 30
                // and margin 2, Top gives 100 − 30 − 2 = 68.
                case GuiVerticalAlignment.Bottom:
                    return Margin;
                case GuiVerticalAlignment.Center:
                    return (100 - Size.Height) / 2;
                case GuiVerticalAlignment.Top:
                    return 100 - Size.Height - Margin;
                default:
                    throw new Exception("Wrong vertical alignment type");
            }
        }
    }
}
