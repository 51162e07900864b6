/*
 * Horizontal box layout whose first child is a title button built from the constructor text; the
 * radial layout uses that button as the menu entry and the other children as submenu items. It
 * places visible children left to right from its own position and aligns each one vertically
 * within its height. It also runs the layout of nested layouts.
 */
using System;
using System.Linq;

namespace BelroTo.Mod
{
    internal class GuiSubMenu : GuiAbstractBoxLayout
    {
        public GuiSubMenu(string text)
        {
            AddChild(new GuiButton(text, null));
        }

        public override void LayoutChildrens()
        {
            foreach (var guiLabel in SeparatorsList)
            {
                // Separators are created with zero height and stretched here to the box's full
                // height.
                guiLabel.Size = new GuiSize(guiLabel.Size.Width, Size.Height);
            }
            var startX = Position.X;
            foreach (var child in ChildrenList)
            {
                if (!child.Visible)
                    continue;
                var y = CalculateYPosForElement(child);
                child.Position = new GuiPoint(startX, y);
                // With spacing 1, children 10 and 5 wide starting at X 0 are placed at 0 and 11.
                startX += child.Size.Width + Spacing;
                var abstractLayout = child as GuiAbstractLayout;
                if (abstractLayout != null)
                {
                    abstractLayout.LayoutChildrens();
                }
            }
            RelayoutingNeeded = false;
        }

        protected override GuiSize CalculateSize()
        {
            float width = 0;
            float height = 0;
            var visibleChildren = ChildrenList.Where(layoutable => layoutable.Visible).ToList();
            // With no visible children the size is zero, which also keeps the spacing subtraction
            // below from making the width negative.
            if (visibleChildren.Count() == 0)
                return new GuiSize(width, height);
            foreach (var child in visibleChildren)
            {
                if (child.Size.Height > height)
                    height = child.Size.Height;
                width += child.Size.Width + Spacing;
            }
            // Removes the spacing added after the last child: widths 10 and 5 with spacing 1 give
            // 16 - 1 = 15.
            return new GuiSize(width - Spacing, height);
        }

        private float CalculateYPosForElement(ILayoutable element)
        {
            var startY = Position.Y;
            switch (element.VerticalAlignment)
            {
                // Bottom keeps the element at the box's Y, Center adds half the unused height and
                // Top adds all of it; for a box 10 high and an element 4 high these give offsets
                // 0, 3 and 6.
                case GuiVerticalAlignment.Bottom:
                    return startY;
                case GuiVerticalAlignment.Disabled:
                case GuiVerticalAlignment.Center:
                    return startY + (Size.Height - element.Size.Height) / 2;
                case GuiVerticalAlignment.Top:
                    return startY + Size.Height - element.Size.Height;
            }
            // Any other alignment value throws.
            throw new Exception("Wrong vertical alignment type " + element.VerticalAlignment);
        }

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
