using System.Collections.Generic;

namespace BelroTo.Mod
{
    /// <summary>
    /// Layout of a fixed size whose children keep the position they were given, counted from the
    /// layout's own position.
    /// </summary>
    internal class GuiManualPlacingLayout : GuiAbstractLayout
    {
        private readonly List<ILayoutable> _children = new List<ILayoutable>();

        /// <summary>
        /// Each child's position inside the layout, as it was when added or last updated.
        /// </summary>
        private readonly Dictionary<ILayoutable, GuiPoint> _placements = new Dictionary<ILayoutable, GuiPoint>();

        private GuiSize _size;

        public override IEnumerable<ILayoutable> Children => _children;

        public void SetSize(GuiSize size)
        {
            _size = size;
            Invalidate(true, true);
        }

        public void AddChild(ILayoutable child)
        {
            Invalidate(true, true);
            child.Parent = this;
            _children.Add(child);
            _placements[child] = child.Position;
            child.Owner = Owner;
        }

        /// <summary>
        /// Hides and detaches every child, as GuiAbstractBoxLayout.Clear does.
        /// </summary>
        public void Clear()
        {
            Invalidate(true, true);
            foreach (var child in _children)
            {
                child.Hide();
                child.Parent = null;
                child.Owner = null;
            }
            _children.Clear();
            _placements.Clear();
        }

        /// <summary>
        /// Takes the child's current Position as its new place inside the layout.
        /// </summary>
        public void UpdateChildPosition(ILayoutable child)
        {
            _placements[child] = child.Position;
            child.Position = new GuiPoint(Position.X + child.Position.X, Position.Y + child.Position.Y);
            (child as GuiAbstractLayout)?.LayoutChildrens();
        }

        public override void LayoutChildrens()
        {
            foreach (var child in _children)
            {
                var placement = _placements[child];
                child.Position = new GuiPoint(Position.X + placement.X, Position.Y + placement.Y);
                (child as GuiAbstractLayout)?.LayoutChildrens();
            }
            RelayoutingNeeded = false;
        }

        protected override GuiSize CalculateSize()
        {
            return _size;
        }
    }
}
