/*
 * Stacks its visible children in a column, each below the previous one with Spacing between them,
 * and aligns each one horizontally within the column width. PositionCorner decides whether
 * Position marks the column's bottom edge or its top edge. Separators are widened to the column
 * width first, and nested layouts are laid out as soon as they are placed.
 */
using System;
using System.Linq;

namespace BelroTo.Mod
{
    /// <summary>
    /// Column of children from top to bottom; Y grows upwards, so the first child is placed
    /// highest.
    /// </summary>
    internal class GuiVBoxLayout : GuiAbstractBoxLayout
    {
        public GuiLayoutPositionCorner PositionCorner { get; set; }

        public override void LayoutChildrens()
        {
            foreach (var separator in SeparatorsList)
            {
                separator.Size = new GuiSize(Size.Width, separator.Size.Height);
            }
            // With BottomLeft, Position.Y 0, child heights 4 and 6 and Spacing 0.5 give a column
            // height of 10.5, so the first child goes to Y 6.5 and the second to Y 0. With TopLeft
            // the first child goes to Y -4, so the column hangs below Position.
            var top = PositionCorner == GuiLayoutPositionCorner.TopLeft ? Position.Y : Position.Y + Size.Height;
            foreach (var child in ChildrenList)
            {
                if (!child.Visible)
                    continue;
                top -= child.Size.Height;
                child.Position = new GuiPoint(CalculateXPosForElement(child), top);
                top -= Spacing;
                (child as GuiAbstractLayout)?.LayoutChildrens();
            }
            RelayoutingNeeded = false;
        }

        /// <summary>
        /// The width of the widest child; the sum of the visible heights with Spacing between them.
        /// </summary>
        protected override GuiSize CalculateSize()
        {
            // With no visible children the column is 0 by 0 before MinSize is applied in Size.
            var visibleChildren = ChildrenList.Where(child => child.Visible).ToList();
            if (visibleChildren.Count == 0)
                return new GuiSize(0, 0);
            var width = visibleChildren.Max(child => child.Size.Width);
            var height = visibleChildren.Sum(child => child.Size.Height) + Spacing * (visibleChildren.Count - 1);
            return new GuiSize(width, height);
        }

        private float CalculateXPosForElement(ILayoutable element)
        {
            switch (element.HorizontalAlignment)
            {
                case GuiHorizontalAlignment.Left:
                    return Position.X;
                case GuiHorizontalAlignment.Disabled:
                case GuiHorizontalAlignment.Center:
                    // For a column width of 10 and a child width of 4, Center gives Position.X + 3
                    // and Right gives Position.X + 6. A value outside the enum throws below.
                    return Position.X + (Size.Width - element.Size.Width) / 2;
                case GuiHorizontalAlignment.Right:
                    return Position.X + Size.Width - element.Size.Width;
            }
            throw new Exception("Wrong horizontal alignment type " + element.HorizontalAlignment);
        }

        /// <summary>
        /// A separator of the given height, stretched to the column width.
        /// </summary>
        public override GuiControl AddSeparator(float size, GuiColor color)
        {
            var separator = new GuiLabel
            {
                BackColor = color,
                Size = new GuiSize(0, size)
            };
            AddChild(separator);
            SeparatorsList.Add(separator);
            return separator;
        }
    }
}
