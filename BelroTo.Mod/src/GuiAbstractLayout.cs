using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    /// <summary>
    /// Element that places its children inside a panel. Sizes and positions are in percent of the
    /// screen, with Y growing upwards as in AbstractGuiPanel. LayoutChildrens runs when the panel
    /// shows its widget, and again on Render after a child asked for a redraw.
    /// </summary>
    internal abstract class GuiAbstractLayout : ILayoutable
    {
        /// <summary>
        /// While set, the layout and its children are shown only when it returns true.
        /// </summary>
        public Func<bool> VisibleFunc;

        private AbstractGuiRenderer _owner;

        public abstract IEnumerable<ILayoutable> Children { get; }

        public ILayoutable Parent { get; set; }

        /// <summary>
        /// Passed on to every child, so their widgets go to the same renderer.
        /// </summary>
        public AbstractGuiRenderer Owner
        {
            get => _owner;
            set
            {
                _owner = value;
                foreach (var child in Children)
                {
                    child.Owner = value;
                }
            }
        }

        /// <summary>
        /// Limits of Size; a negative value means no limit, as for AbstractGuiPanel.
        /// </summary>
        public GuiSize MinSize { get; set; } = new GuiSize(-1, -1);
        public GuiSize MaxSize { get; set; } = new GuiSize(-1, -1);

        public GuiSize Size
        {
            get
            {
                var size = CalculateSize();
                var width = Math.Max(MinSize.Width, size.Width);
                if (MaxSize.Width > 0)
                    width = Math.Min(MaxSize.Width, width);
                var height = Math.Max(MinSize.Height, size.Height);
                if (MaxSize.Height > 0)
                    height = Math.Min(MaxSize.Height, height);
                return new GuiSize(width, height);
            }
        }

        public GuiPoint Position { get; set; }

        public GuiHorizontalAlignment HorizontalAlignment { get; set; } = GuiHorizontalAlignment.Center;

        public GuiVerticalAlignment VerticalAlignment { get; set; } = GuiVerticalAlignment.Center;

        private bool _visible = true;

        /// <summary>
        /// VisibleFunc, while set, decides; otherwise the value last set.
        /// </summary>
        public bool Visible
        {
            get => VisibleFunc != null ? VisibleFunc() : _visible;
            set => _visible = value;
        }

        protected bool RelayoutingNeeded = true;

        public abstract void LayoutChildrens();

        protected abstract GuiSize CalculateSize();

        public void Invalidate(bool requiresRedraw = false, bool invalidateParent = false)
        {
            if (requiresRedraw)
            {
                RelayoutingNeeded = true;
            }
            if (invalidateParent && Parent != null)
            {
                Parent.Invalidate(requiresRedraw, true);
            }
        }

        public void Hide()
        {
            HideLayout();
        }

        /// <summary>
        /// Removes the widgets of all children, e.g. when the panel hides its own widget.
        /// </summary>
        public void HideLayout()
        {
            foreach (var child in Children)
            {
                child.Hide();
            }
        }

        public void Render()
        {
            if (!Visible)
            {
                HideLayout();
                return;
            }
            if (RelayoutingNeeded)
            {
                LayoutChildrens();
            }
            foreach (var child in Children)
            {
                child.Render();
            }
        }

        public void Refresh()
        {
            foreach (var child in Children)
            {
                child.Refresh();
            }
            RelayoutingNeeded = true;
        }
    }
}
