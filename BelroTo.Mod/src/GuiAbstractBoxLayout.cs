using System.Collections.Generic;

namespace BelroTo.Mod
{
    /// <summary>
    /// Layout that places its children one after the other with Spacing between them; separators
    /// are empty labels stretched across the layout.
    /// </summary>
    internal abstract class GuiAbstractBoxLayout : GuiAbstractLayout
    {
        protected readonly List<ILayoutable> ChildrenList = new List<ILayoutable>();
        protected readonly List<GuiLabel> SeparatorsList = new List<GuiLabel>();

        public float Spacing { get; set; } = 0.5f;

        public override IEnumerable<ILayoutable> Children => ChildrenList;

        public void AddChild(ILayoutable child)
        {
            Invalidate(true, true);
            child.Parent = this;
            ChildrenList.Add(child);
            child.Owner = Owner;
        }

        /// <summary>
        /// The child is hidden and detached, as in GuiRadialLayout.RemoveChild.
        /// </summary>
        public void RemoveChild(ILayoutable child)
        {
            Invalidate(true, true);
            child.Hide();
            child.Parent = null;
            ChildrenList.Remove(child);
            SeparatorsList.Remove(child as GuiLabel);
            child.Owner = null;
        }

        public void Clear()
        {
            foreach (var child in new List<ILayoutable>(ChildrenList))
            {
                RemoveChild(child);
            }
        }

        /// <summary>
        /// An empty gap of the given size.
        /// </summary>
        public GuiControl AddSeparator(float size = 0.5f)
        {
            return AddSeparator(size, GuiColor.Transparent);
        }

        public abstract GuiControl AddSeparator(float size, GuiColor color);
    }
}
