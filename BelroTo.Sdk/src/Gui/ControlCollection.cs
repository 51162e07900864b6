using System;
using System.Collections;
using System.Collections.Generic;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// The children of a control, in drawing and docking order. An added control takes on the
    /// owner's scale factor and manager and is laid out with the other children; a removed one
    /// loses its widgets and its manager.
    /// </summary>
    public class ControlCollection : IEnumerable<Control>
    {
        private readonly Control _owner;
        private readonly List<Control> _items = new List<Control>();

        internal ControlCollection(Control owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public Control this[int index]
        {
            get { return _items[index]; }
        }

        public bool Contains(Control control)
        {
            return _items.Contains(control);
        }

        public int IndexOf(Control control)
        {
            return _items.IndexOf(control);
        }

        public void Add(Control control)
        {
            // A control has one parent, so it leaves the one it had.
            control.Parent?.Children.Remove(control);

            _items.Add(control);
            control.Parent = _owner;
            control.Scale(_owner.ScaleFactor);
            control.Manager = _owner.Manager;

            _owner.PerformLayout();
            control.Invalidate();
            _owner.OnChildAdded(control);
        }

        public void Add(params Control[] controls)
        {
            AddRange(controls);
        }

        public void Add(Control control, Alignment align)
        {
            Add(control, align, Padding.None);
        }

        /// <summary>
        /// Adds the control and places it in the owner's display area by the alignment, kept
        /// away from the edges it is aligned to by the spacing. An axis without a flag in the
        /// alignment keeps the control's own position on that axis; without a vertical flag, a
        /// top spacing places it that far below the top (menu buttons at given offsets).
        /// </summary>
        public void Add(Control control, Alignment align, Padding spacing)
        {
            Add(control);

            var rect = _owner.DisplayRect;
            float? x = null;
            float? y = null;

            if ((align & Alignment.Left) != 0)
                x = rect.X + spacing.Left;
            else if ((align & Alignment.Right) != 0)
                x = rect.X2 - spacing.Right - control.Width;
            else if ((align & Alignment.Center) != 0)
                x = rect.X + (rect.Width - control.Width) / 2 + spacing.Left - spacing.Right;

            if ((align & Alignment.Top) != 0)
                y = rect.Y + spacing.Top;
            else if ((align & Alignment.Bottom) != 0)
                y = rect.Y2 - spacing.Bottom - control.Height;
            else if ((align & Alignment.Middle) != 0)
                y = rect.Y + (rect.Height - control.Height) / 2 + spacing.Top - spacing.Bottom;
            else if (spacing.Top != 0)
                y = rect.Y + spacing.Top;

            control.SetBounds(x, y, null, null);
        }

        public void Add(Alignment align, Padding spacing, params Control[] controls)
        {
            foreach (var control in controls)
                Add(control, align, spacing);
        }

        public void AddRange(IEnumerable<Control> controls)
        {
            foreach (var control in controls)
                Add(control);
        }

        public void Remove(Control control)
        {
            if (!_items.Remove(control))
                return;

            control.DestroyWidgets();
            control.Manager = null;
            control.Parent = null;

            _owner.PerformLayout();
            _owner.OnChildRemoved(control);
        }

        public void Clear()
        {
            while (_items.Count > 0)
                Remove(_items[0]);
        }

        public IEnumerator<Control> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
