/*
 * Layout and sizing both compute the same cell size, the largest visible child's width and height,
 * and the same rows and columns, so the size this box reports fits the grid it lays out. Hidden
 * children take no cell and add nothing to the size. Each child that is itself a layout gets its
 * own children laid out once it has its position.
 */
using System;
using System.Linq;

namespace BelroTo.Mod
{
    /// <summary>
    /// Lays its children out in rows of a set number of columns (SetColumnsNumber), filled left to
    /// right from the top row down. Every cell is as large as the largest visible child.
    /// </summary>
    internal class GuiGridBoxLayout : GuiAbstractBoxLayout
    {
        private int _columns = 1;

        public void SetColumnsNumber(int columns)
        {
            // At least one column, so the division and remainder by _columns in layout and sizing
            // never divide by zero.
            _columns = Math.Max(1, columns);
            Invalidate(true, true);
        }

        public override void LayoutChildrens()
        {
            var visibleChildren = ChildrenList.Where(child => child.Visible).ToList();
            if (visibleChildren.Count > 0)
            {
                var cellWidth = visibleChildren.Max(child => child.Size.Width);
                var cellHeight = visibleChildren.Max(child => child.Size.Height);
                // Rows go downward from the top edge, so Y grows upward here; row 0 sits one cell
                // height below the top.
                var top = Position.Y + Size.Height;
                for (int i = 0; i < visibleChildren.Count; i++)
                {
                    // With 3 columns, the fifth child (i = 4) lands in row 1, column 1.
                    int row = i / _columns;
                    int column = i % _columns;
                    var child = visibleChildren[i];
                    child.Position = new GuiPoint(
                        Position.X + column * (cellWidth + Spacing),
                        top - (row + 1) * cellHeight - row * Spacing);
                    (child as GuiAbstractLayout)?.LayoutChildrens();
                }
            }
            RelayoutingNeeded = false;
        }

        protected override GuiSize CalculateSize()
        {
            var visibleChildren = ChildrenList.Where(child => child.Visible).ToList();
            if (visibleChildren.Count == 0)
                return new GuiSize(0, 0);
            // With 5 children and 3 columns this gives 3 columns and 2 rows, so the width is 3
            // cell widths plus 2 spacings; fewer children than columns narrow the box.
            int columns = Math.Min(_columns, visibleChildren.Count);
            int rows = (visibleChildren.Count + _columns - 1) / _columns;
            var cellWidth = visibleChildren.Max(child => child.Size.Width);
            var cellHeight = visibleChildren.Max(child => child.Size.Height);
            return new GuiSize(columns * cellWidth + Spacing * (columns - 1), rows * cellHeight + Spacing * (rows - 1));
        }

        public override GuiControl AddSeparator(float size, GuiColor color)
        {
            // A square label whose side is the given size, also kept in SeparatorsList.
            var separator = new GuiLabel
            {
                BackColor = color,
                Size = new GuiSize(size, size)
            };
            AddChild(separator);
            SeparatorsList.Add(separator);
            return separator;
        }
    }
}
