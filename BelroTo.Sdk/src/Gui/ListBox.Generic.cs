/*
 * Shows the items of an observable collection as a vertical, scrollable stack of controls and
 * tracks which of them are selected. Changes to Items arrive in ItemsCollectionChanged, which
 * adds, removes or rebuilds item controls, keeps ItemsTotalHeight as the sum of their heights and
 * shifts the stored selected indices to match. Selection goes through the item controls:
 * SetSelected only sets a control's Selected flag, and the control's SelectedChanged event reaches
 * ItemSelectedChanged, which applies the SelectionMode and edits _selected. The item controls in
 * _controls line up by index with Items, and _selected holds indices into both. LayoutChildren
 * then stacks the item controls top-down inside a scroll area at least as tall as the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using BelroTo.Sdk.Data;

namespace BelroTo.Sdk.Gui
{
    public class ListBox<TItem> : ScrollableControl
    {
        /// <summary>
        /// Null until Items is first read or set.
        /// </summary>
        ObservableCollection<TItem> _items;
        /// <summary>
        /// Indices into Items and _controls, in the order they were selected rather than in item
        /// order.
        /// </summary>
        List<int> _selected = new List<int>();

        /// <summary>
        /// One control per item, kept in the same order as Items.
        /// </summary>
        public List<Control> _controls = new List<Control>();

        /// <summary>
        /// Built on first access of DataBinding.
        /// </summary>
        private TypedBindingCollection<ListBox<TItem>> _typedDataBinding;

        private SelectionMode _selectionMode = SelectionMode.One;
        /// <summary>
        /// Allow unselecting the currently selected item by clicking it again.
        /// </summary>
        public bool AllowUnselect = true;

        /// <summary>
        /// Built in OnAppearanceChanged from the list's Item style and shared by every default item
        /// label.
        /// </summary>
        private Appearance _itemApperance;

        /// <summary>
        /// Taken from the item style's default size and used as the height of each default label.
        /// </summary>
        private float _itemHeight;

        private DrawMode _drawMode;


        public ListBox()
        {
            AutoScroll = true;
        }

        public ListBox(Appearance appearance)
            : base(appearance)
        {
            AutoScroll = true;
        }

        public TypedBindingCollection<ListBox<TItem>> DataBinding
        {
            get
            {
                // The typed wrapper is built over the collection of the base DataBinding.
                return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<ListBox<TItem>>(base.DataBinding.Collection));
            }
        }

        public SelectionMode SelectionMode
        {
            get
            {
                return _selectionMode;
            }

            set
            {
                if (_selectionMode == value)
                    return;

                _selectionMode = value;
                // OnSelectionModeChanged trims the current selection to fit the new mode.
                OnSelectionModeChanged();
            }
        }

        public DrawMode DrawMode
        {
            get
            {
                return _drawMode;
            }


            set
            {
                if (_drawMode == value)
                    return;

                _drawMode = value;
                // Every item control is rebuilt through ItemsCollectionReset, which also drops any
                // selection.
                OnDrawModeChanged();
            }
        }

        public int SelectedIndex
        {
            get
            {
                if (_selected.Count == 0)
                    return -1;

                // Under MultiSimple this is the earliest selection still held, not the lowest
                // index.
                return _selected[0];
            }

            set
            {
                // -1 clears the selection. Anything else has to be a valid item index.
                if ((value < -1) || (value > (_items.Count - 1)))
                    throw new ArgumentOutOfRangeException("value");

                if (value == -1)
                {
                    ClearSelected();
                }
                else
                {
                    // In One mode the previous selection is dropped through ItemSelectedChanged;
                    // in None mode the new flag is reset straight away.
                    SetSelected(value, true);
                }
            }
        }

        public List<int> SelectedIndices
        {
            get
            {
                // Returns a copy, so callers cannot change the internal selection.
                return new List<int>(_selected);
            }
        }

        public TItem SelectedItem
        {
            get
            {
                if (_selected.Count == 0)
                    return default(TItem);

                // SelectedItem follows the same first-entry rule as SelectedIndex.
                return _items[_selected[0]];
            }

            set
            {
                // Null clears the selection. An item that is not in Items throws.
                if (value == null)
                {
                    ClearSelected();
                }
                else
                {
                    // IndexOf uses default equality, so when Items holds equal items the first
                    // match is selected.
                    var index = _items.IndexOf(value);
                    if (index == -1)
                        throw new ArgumentException("Item not found.", "value");

                    SetSelected(index, true);
                }
            }
        }

        public List<TItem> SelectedItems
        {
            get
            {
                var list = new List<TItem>();

                // Items come out in selection order, matching _selected.
                foreach (var index in _selected)
                {
                    list.Add(_items[index]);
                }

                return list;
            }
        }

        public ObservableCollection<TItem> Items
        {
            get
            {
                // Created on first access. OnItemsChanged subscribes to change notifications on
                // the new collection.
                if (_items == null)
                {
                    _items = new ObservableCollection<TItem>();
                    // Null is passed as the previous collection, so nothing is unhooked, and the
                    // new one is subscribed.
                    OnItemsChanged(null);
                }

                return _items;
            }

            set
            {
                // Setting the same collection again does nothing. A different one unhooks the old
                // collection and rebuilds every item control.
                if (_items == value)
                    return;

                var before = _items;
                _items = value;
                OnItemsChanged(before);
            }
        }

        public void ClearSelected()
        {
            while (_selected.Count > 0)
            {
                // Each deselection removes index 0 from _selected through ItemSelectedChanged, so
                // the loop ends when the list is empty. Only one SelectionChanged is raised, after
                // the loop.
                SetSelected(_selected[0], false, false);
            }

            // Raised even when nothing was selected beforehand.
            RaiseSelectionChanged();
        }

        public void SetSelected(int index, bool selected)
        {
            SetSelected(index, selected, true);
        }

        protected void SetSelected(int index, bool selected, bool raiseEvent)
        {
            // The range is checked against Items, and the same index is then used on _controls.
            if ((index < 0) || (index > (_items.Count - 1)))
                throw new ArgumentOutOfRangeException("index");

            // Only the item control's flag is set here. _selected is updated through
            // ItemSelectedChanged when the control raises SelectedChanged.
            _controls[index].Selected = selected;

            if (raiseEvent)
            {
                // ItemSelectedChanged also raises SelectionChanged when the control reports its
                // flag change, so one call can raise the event more than once.
                RaiseSelectionChanged();
            }
        }

        public event ControlEventHandler SelectionChanged;

        public event DrawItemEventHandler<TItem> DrawItem;

        protected void RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                // The list box itself is passed as sender.
                SelectionChanged(this);
            }
        }

        protected float ItemHeight
        {
            get
            {
                return _itemHeight;
            }

            set
            {
                if (_itemHeight == value)
                    return;

                _itemHeight = value;
                // The base OnItemHeightChanged does nothing, so labels already built keep their
                // earlier height.
                OnItemHeightChanged();
            }
        }

        /// <summary>
        /// Sum of the current item control heights. The add, remove and reset paths adjust it, and
        /// ItemSizeChanged recomputes it.
        /// </summary>
        protected float ItemsTotalHeight
        {
            get;
            private set;
        }

        protected override void LayoutChildren(Rect previousDisplayRect)
        {
            var width = ContentSize.Width;
            // The scroll area is never shorter than the view; e.g. a view 100 high holding 60
            // units of items gives a scroll height of 100.
            var height = Math.Max(ContentSize.Height, ItemsTotalHeight);
            ScrollSize = new Size(width, height);

            // Items are laid out from the top of the scroll area downwards. When the content is
            // shorter than the view, the items sit at the top. Example: two 20-high items are
            // placed at 0 and 20.
            var top = 0f;
            for (int i = 0; i < _controls.Count; i++)
            {
                var control = _controls[i];
                // Each control is stretched to the content width, and the next one starts below it
                // by that control's own height.
                control.SetBounds(0, top, width, null);
                top += control.Height;
            }
        }

        protected virtual void OnSelectionModeChanged()
        {
            // None empties the selection, One keeps only the first recorded index, MultiSimple
            // keeps everything.
            switch (SelectionMode)
            {
                case SelectionMode.None:

                    ClearSelected();
                    break;

                case SelectionMode.One:

                    while (_selected.Count > 1)
                    {
                        // Deselecting removes _selected[1] through ItemSelectedChanged, so the
                        // list shrinks until one index remains; each call also raises
                        // SelectionChanged.
                        SetSelected(_selected[1], false);
                    }
                    break;

                case SelectionMode.MultiSimple:
                    break;

                default:
                    throw new InvalidOperationException(string.Format("Unknown selection mode {0}.", SelectionMode));
            }
        }

        protected virtual void OnDrawModeChanged()
        {
            ItemsCollectionReset();
        }

        protected virtual void OnItemsChanged(ObservableCollection<TItem> before)
        {
            if (before != null)
            {
                // The old collection is unhooked, so its later changes no longer touch this list.
                before.CollectionChanged -= ItemsCollectionChanged;
            }

            if (Items != null)
            {
                Items.CollectionChanged += ItemsCollectionChanged;
            }

            // The item controls are rebuilt for the new collection's contents.
            ItemsCollectionReset();
        }

        protected virtual void OnItemHeightChanged()
        {

        }

        protected override void OnAppearanceChanged()
        {
            base.OnAppearanceChanged();

            // Falls back to the default list box appearance when none is set.
            var appearance = Appearance ?? DefaultAppearances.ListBox;

            if (appearance.Item == null || appearance.Item.Default == null || !appearance.Item.Default.Size.HasValue)
            {
                throw new InvalidOperationException("Apperance.Item.Default.Size is not set.");
            }

            // Item controls get an appearance whose control style is the list's Item style.
            _itemApperance = new Appearance() { Control = appearance.Item };

            foreach (var item in _controls)
            {
                // Item controls that already exist are restyled straight away.
                item.Appearance = _itemApperance;
            }

            // Item height comes from the item style's default size, which the check above
            // requires.
            ItemHeight = _itemApperance.Control.Default.Size.Value.Height;
        }

        private void ItemSelectedChanged(Control sender)
        {
            // The sender is looked up by reference in _controls; a control not owned by this list
            // throws.
            var index = _controls.IndexOf(sender);
            if (index < 0)
                throw new ArgumentException("Item not found.", "sender");

            if (sender.Selected)
            {
                switch (SelectionMode)
                {
                    case SelectionMode.None:

                        // With no selection allowed, the flag is reset straight away. That
                        // re-enters this handler, which removes the index.
                        sender.Selected = false;
                        break;

                    case SelectionMode.One:

                        // For single selection, everything else is deselected before the new index
                        // is recorded, so at most one index remains.
                        while (_selected.Count > 0)
                        {
                            // Each call resets that control's flag, which re-enters this handler
                            // in the else branch and removes the index, so the loop ends once the
                            // old selection is gone.
                            SetSelected(_selected[0], false);
                        }

                        _selected.Add(index);
                        break;

                    case SelectionMode.MultiSimple:

                        _selected.Add(index);
                        break;

                    default:
                        throw new InvalidOperationException(string.Format("Unknown selection mode {0}.", SelectionMode));
                }
            }
            else
            {
                // Removes the first matching entry and does nothing if the index was not recorded.
                _selected.Remove(index);
            }

            RaiseSelectionChanged();
        }

        /// <summary>
        /// The sender is not used; every item's height is summed again.
        /// </summary>
        private void ItemSizeChanged(Control sender)
        {
            // The total is recomputed in full whenever any item changes size.
            ItemsTotalHeight = 0;
            for (int i = 0; i < _controls.Count; i++)
            {
                ItemsTotalHeight += _controls[i].Height;
            }

            // The new total changes the scroll size, so layout runs again.
            PerformLayout();
        }

        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    // Single items and ranges take separate paths; the range path creates every
                    // control before touching the selection or the children.
                    if (e.NewItems.Count == 1)
                    {
                        ItemsCollectionAdd(e.NewStartingIndex, (TItem)e.NewItems[0]);
                    }
                    else
                    {
                        // Cast throws if any new item is not a TItem.
                        ItemsCollectionAdd(e.NewStartingIndex, e.NewItems.Cast<TItem>().ToList());
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:

                    if (e.OldItems.Count == 1)
                    {
                        ItemsCollectionRemove(e.OldStartingIndex, (TItem)e.OldItems[0]);
                    }
                    else
                    {
                        ItemsCollectionRemove(e.OldStartingIndex, e.OldItems.Cast<TItem>().ToList());
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:

                    ItemsCollectionReset();
                    break;

                // A replaced item rebuilds the item controls as a reset does, so Children keeps the
                // order of Items.
                case NotifyCollectionChangedAction.Replace:

                    ItemsCollectionReset();
                    break;

                default:
                    // Move, the one NotifyCollectionChangedAction not handled above, ends up here.
                    throw new NotSupportedException(string.Format("{0} not supported by ListBox.Items.", e.Action));

            }
        }

        private void ItemsCollectionAdd(int index, TItem item)
        {
            try
            {
                // Layout is suspended for the whole change and resumed in finally, so it resumes
                // even when creating the item control throws, for example from a DrawItem handler.
                SuspendLayout();

                var control = CreateItemControl(item);
                ItemsTotalHeight += control.Height;

                // Selected indices at or after the insertion point move up by the number of
                // inserted items, so they keep pointing at the same items.
                for (int i = 0; i < _selected.Count; i++)
                {
                    // For example, selections [1, 3] become [1, 4] after an insert at index 2.
                    if (_selected[i] >= index)
                    {
                        _selected[i]++;
                    }
                }

                Children.Add(control);
                _controls.Insert(index, control);
            }
            finally
            {
                ResumeLayout();
            }
        }

        private void ItemsCollectionAdd(int index, List<TItem> items)
        {
            try
            {
                SuspendLayout();

                var controls = new List<Control>(items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    var control = CreateItemControl(items[i]);
                    controls.Add(control);
                    ItemsTotalHeight += control.Height;
                }

                for (int i = 0; i < _selected.Count; i++)
                {
                    if (_selected[i] >= index)
                    {
                        // For example, inserting three items at index 0 turns selections [0, 2]
                        // into [3, 5].
                        _selected[i] += items.Count;
                    }
                }

                Children.Add(controls.ToArray());
                _controls.InsertRange(index, controls);
            }
            finally
            {
                ResumeLayout();
            }
        }

        private void ItemsCollectionRemove(int index, TItem item)
        {
            bool raiseEvent = false;
            try
            {
                SuspendLayout();

                // The selection is updated before the control is removed, while _controls[index]
                // is still the removed item's control.
                raiseEvent = ItemsCollectionRemove_UpdateSelection(index, index, 1);

                var control = _controls[index];
                ItemsTotalHeight -= control.Height;
                _controls.RemoveAt(index);
                Children.Remove(control);
            }
            finally
            {
                ResumeLayout();
            }

            // SelectionChanged is raised only after layout has resumed.
            if (raiseEvent)
            {
                RaiseSelectionChanged();
            }
        }

        private void ItemsCollectionRemove(int index, List<TItem> items)
        {
            bool raiseEvent = false;
            try
            {
                SuspendLayout();

                // The range is inclusive; e.g. removing three items at index 2 covers indices 2 to
                // 4.
                var endIndex = index + items.Count - 1;
                raiseEvent = ItemsCollectionRemove_UpdateSelection(index, endIndex, items.Count);

                // GetRange copies the controls, so they can still be removed from Children after
                // RemoveRange.
                var controlsToRemove = _controls.GetRange(index, items.Count);
                _controls.RemoveRange(index, items.Count);
                foreach (var control in controlsToRemove)
                {
                    ItemsTotalHeight -= control.Height;
                    Children.Remove(control);
                }
            }
            finally
            {
                ResumeLayout();
            }

            if (raiseEvent)
            {
                RaiseSelectionChanged();
            }
        }

        private bool ItemsCollectionRemove_UpdateSelection(int indexLower, int indexUpper, int removedItemsCount)
        {
            var raiseEvent = false;

            // If the selected item was removed, the selection empties and SelectionChanged is
            // raised. Selections after the removed range shift down by the removed count.
            if (_selected.Count == 1)
            {
                // For example, a selection of [5] stays selected when indices 2 to 4 are removed,
                // and becomes [2].
                if ((_selected[0] >= indexLower) && (_selected[0] <= indexUpper))
                {
                    _selected.Clear();
                    raiseEvent = true;
                }
                else if (_selected[0] > indexUpper)
                {
                    _selected[0] -= removedItemsCount;
                }
            }
            else if (_selected.Count > 1)
            {
                // For example, selections [1, 3, 6] with indices 2 to 4 removed become [1, 3]: 3
                // is dropped and 6 moves down by 3, and the shorter list raises the event.
                var newSelected = new List<int>(_selected.Count);
                foreach (var index in _selected)
                {
                    if (index < indexLower)
                    {
                        newSelected.Add(index);
                    }
                    else if (index > indexUpper)
                    {
                        newSelected.Add(index - removedItemsCount);
                    }
                }

                // The event is raised only when a selected item was part of the removed range.
                raiseEvent = newSelected.Count != _selected.Count;
                _selected = newSelected;
            }

            return raiseEvent;
        }

        private void ItemsCollectionReset()
        {
            try
            {
                SuspendLayout();

                // Old controls are unhooked so that they no longer change the selection.
                if (_controls.Count > 0)
                {
                    foreach (var item in _controls)
                    {
                        Children.Remove(item);
                        item.SelectedChanged -= ItemSelectedChanged;
                    }
                    _controls.Clear();
                }

                ItemsTotalHeight = 0;
                if ((Items != null) && (Items.Count > 0))
                {
                    // Heights are summed locally and stored once the new item controls are built.
                    var totalHeight = 0f;
                    for (int i = 0; i < _items.Count; i++)
                    {
                        var control = CreateItemControl(_items[i]);
                        Children.Add(control);
                        _controls.Add(control);
                        totalHeight += control.Height;
                    }

                    ItemsTotalHeight = totalHeight;
                }
            }
            finally
            {
                ResumeLayout();
            }

            // A reset always drops the selection, because the indices no longer refer to the same
            // items.
            if (_selected.Count > 0)
            {
                // The event is raised only when a selection actually existed.
                _selected.Clear();
                RaiseSelectionChanged();
            }
        }

        private Control CreateItemControl(TItem item)
        {
            Control newitem = null;

            // In custom draw mode a DrawItem handler may supply the control. If none is supplied,
            // a default label is built.
            if (DrawMode == DrawMode.Custom)
            {
                // A DrawItem handler may place its own control in e.Control.
                var e = new DrawItemEventArgs<TItem>(item);
                if (DrawItem != null)
                {
                    DrawItem(this, e);
                }

                newitem = e.Control;
            }

            if (newitem == null)
            {
                // The default label uses the shared item appearance, and Tag keeps the item so
                // that handlers can get it back from the control.
                var label = new Label(_itemApperance);
                label.Text = item.ToString();
                label.TextAlign = Alignment.MiddleLeft;
                label.Height = ItemHeight;
                label.Tag = item;

                if (AllowUnselect)
                {
                    // AllowUnselect is read when the label is built, so changing it later affects
                    // only labels built after that.
                    label.Click += delegate(Control sender) { sender.Selected = !sender.Selected; };
                }
                else
                {
                    // When unselecting is not allowed, clicking a selected item raises the list
                    // box's Click instead of toggling the item.
                    label.Click += delegate(Control sender)
                    {
                        if (sender.Selected)
                        {
                            RaiseClick();
                        }
                        else
                        {
                            sender.Selected = true;
                        }

                    };
                }

                // The item appearance's font is preferred. Otherwise the list font is used,
                // divided by the scale factor so that scaling is not applied twice.
                label.Font = _itemApperance?.Control?.Default?.Font != null ? _itemApperance.Control.Default.Font.Value : Font.Resized(Font.Size / ScaleFactor);
                newitem = label;
            }

            // Default and custom controls alike get these handlers, so both take part in selection
            // and height tracking.
            newitem.SelectedChanged += ItemSelectedChanged;
            newitem.SizeChanged += ItemSizeChanged;

            return newitem;
        }
    }
}
