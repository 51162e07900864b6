/*
 * Lays its visible children side by side, rightwards from its Position, with Spacing between them,
 * and aligns each one vertically inside the row height. Separators are stretched to that height
 * before placement. Each nested layout is laid out right after it gets its place.
 */
using System;
using System.Linq;

namespace BelroTo.Mod
{
    /// <summary>
    /// Row of children from left to right (the same placement as GuiSubMenu).
    /// </summary>
    internal class GuiHBoxLayout : GuiAbstractBoxLayout
    {
        public override void LayoutChildrens()
        {
            foreach (var separator in SeparatorsList)
            {
                // Size is recomputed on every read. Separators start with height 0, so the row
                // height comes from the other children and the separators do not raise it.
                separator.Size = new GuiSize(separator.Size.Width, Size.Height);
            }
            var startX = Position.X;
            foreach (var child in ChildrenList)
            {
                if (!child.Visible)
                    continue;
                child.Position = new GuiPoint(startX, CalculateYPosForElement(child));
                // Widths 10 and 20 with Spacing 0.5 place the children at Position.X and
                // Position.X + 10.5; hidden children leave no gap.
                startX += child.Size.Width + Spacing;
                (child as GuiAbstractLayout)?.LayoutChildrens();
            }
            RelayoutingNeeded = false;
        }

        /// <summary>
        /// Sum of the visible widths with Spacing between them; the height of the highest child.
        /// </summary>
        protected override GuiSize CalculateSize()
        {
            var visibleChildren = ChildrenList.Where(child => child.Visible).ToList();
            // With no visible children the row is 0 by 0; the Size getter then still applies
            // MinSize.
            if (visibleChildren.Count == 0)
                return new GuiSize(0, 0);
            var width = visibleChildren.Sum(child => child.Size.Width) + Spacing * (visibleChildren.Count - 1);
            var height = visibleChildren.Max(child => child.Size.Height);
            return new GuiSize(width, height);
        }

        private float CalculateYPosForElement(ILayoutable element)
        {
            switch (element.VerticalAlignment)
            {
                case GuiVerticalAlignment.Bottom:
                    return Position.Y;
                case GuiVerticalAlignment.Disabled:
                case GuiVerticalAlignment.Center:
                    // Y grows upwards. For a row height of 10 and a child height of 4, Center
                    // gives Position.Y + 3, Top gives Position.Y + 6 and Bottom gives Position.Y.
                    // A value outside the enum throws below.
                    return Position.Y + (Size.Height - element.Size.Height) / 2;
                case GuiVerticalAlignment.Top:
                    return Position.Y + Size.Height - element.Size.Height;
            }
            throw new Exception("Wrong vertical alignment type " + element.VerticalAlignment);
        }

        /// <summary>
        /// A separator of the given width, stretched to the row height.
        /// </summary>
        public override GuiControl AddSeparator(float size, GuiColor color)
        {
            var separator = new GuiLabel
            {
                BackColor = color,
                Size = new GuiSize(size, 0)
            };
            AddChild(separator);
            SeparatorsList.Add(separator);
            return separator;
        }
    }
}
