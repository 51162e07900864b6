/*
 * Arranges buttons on a circle around the point (50, 50) as a radial menu. A visible child that is
 * a button gets its click action wrapped so the GUI closes before the action runs. A child that is
 * a GuiSubMenu is represented by its first button, and clicking that button replaces this layout's
 * children with the submenu's other children and lays them out again. Entries right of the center
 * are left-aligned, and those left of it are shifted by their width, so their text extends away
 * from the center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class GuiRadialLayout : GuiAbstractLayout
    {
        private GuiSize _size;
        /// <summary>
        /// Called before a leaf button's own action, so the menu closes first.
        /// </summary>
        private readonly Action closeGui;

        public GuiRadialLayout(Action closeGui)
        {
            this.closeGui = closeGui;
            _size = new GuiSize(100, 100);
        }

        private readonly List<ILayoutable> _children = new List<ILayoutable>();

        public override IEnumerable<ILayoutable> Children
        {
            get { return _children; }
        }

        public void AddChild(ILayoutable child)
        {
            Invalidate(true, true);
            child.Parent = this;
            _children.Add(child);
            child.Owner = Owner;
        }

        public void Clear()
        {
            // Iterates over a copy because RemoveChild removes entries from _children.
            foreach (var guiControl in new List<ILayoutable>(_children))
            {
                RemoveChild(guiControl);
            }
        }

        public void SetSize(GuiSize size)
        {
            _size = size;
            Invalidate(true, true);
        }

        private readonly List<ILayoutable> _layoutedChildren = new List<ILayoutable>();

        public override void LayoutChildrens()
        {
            Sdk.Internals.Game.Message("Layout radial", uint.MaxValue);
            int i = 0;
            var center = new GuiPoint(50, 50);
            float width = 50;
            foreach (var child in _children)
            {
                if (!child.Visible)
                    continue;
                GuiButton button = child as GuiButton;
                if (button == null)
                {
                    // A non-button child is treated as a GuiSubMenu, whose first child is the
                    // title button made by its constructor.
                    button = (child as GuiSubMenu).Children.First() as GuiButton;
                    button.LeftMouseButtonAction = () => ShowSubMenu(child as GuiSubMenu);
                }
                else
                {
                    var oldAction = button.LeftMouseButtonAction;
                    button.LeftMouseButtonAction = () => CloseAndExecute(oldAction);
                }

                button.TextSize = 4;
                button.BackColor = GuiColor.Aquamarine;
                button.MouseOverColor = GuiColor.Red;
                // Width grows with text length: 6 characters give 6 * 1.5 + 2 = 11; height is 4
                // per text line, so one newline gives 8.
                width = button.Text.Length * 1.5f + 2;

                var height = (1 + button.Text.Count(c => c == '\n')) * 4;
                button.Size = new GuiSize(width, height);
                // The angle step divides by the total child count, hidden children included, while
                // i advances only for visible children.
                button.Position = GetCirclePoint(i++, _children.Count, 10, center);
                if (button.Position.X >= 50)
                {
                    button.HorizontalAlignment = GuiHorizontalAlignment.Left;
                }
                else
                {
                    button.HorizontalAlignment = GuiHorizontalAlignment.Right;
                    button.Position = new GuiPoint(button.Position.X - width, button.Position.Y);
                }
            }

            RelayoutingNeeded = false;
        }

        private void CloseAndExecute(Action action)
        {
            closeGui();
            action();
        }

        private void ShowSubMenu(GuiSubMenu menu)
        {
            Clear();
            // Starts at 1 to skip the submenu's own title button.
            for (int i = 1; i < menu.Children.Count(); i++)
            {
                AddChild(menu.Children.ToList()[i]);
            }
            LayoutChildrens();
        }

        private GuiPoint GetCirclePoint(int index, int points, float radius, GuiPoint center)
        {
            // With 4 points, index 1 gives an angle of π/2, and the point lies 10 units from the
            // center in that direction.
            var angle = 2 * (float) Math.PI / points * index;
            return new GuiPoint(center.Vector2 + Vector2.FromPolar(angle, radius));
        }

        protected override GuiSize CalculateSize()
        {
            return _size;
        }

        /// <summary>
        /// Hides the child and detaches its parent and owner, so it can be added to another layout
        /// afterwards.
        /// </summary>
        public void RemoveChild(ILayoutable child)
        {
            Invalidate(true, true);
            child.Invalidate(true, true);
            child.Hide();
            child.Parent = null;
            _children.Remove(child);
            child.Owner = null;
        }
    }
}
