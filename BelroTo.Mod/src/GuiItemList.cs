/*
 * Shows a scrollable list with one button per item, labelled by a string function, in a panel
 * fixed to the constructor's width and height. SetItems replaces the items, clears the selection
 * and rebuilds. Update recreates every button and restores the highlight of the selected item.
 * Clicking a button selects its item and then raises ItemSelected. Buttons are looked up by item,
 * so items must be distinct by equality.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    internal class GuiItemList<T> : GuiScrollablePanel
    {
        public delegate void GenericEventHandler(T t);
        public GuiSize ElementSize { get; set; }

        private List<T> _items;
        /// <summary>
        /// Keyed by item, so Add in Update throws ArgumentException when two items are equal.
        /// </summary>
        private Dictionary<T, GuiButton> _buttons = new Dictionary<T, GuiButton>();
        private Func<T, string> _stringFunc;
        private GuiAbstractBoxLayout _layout;

        public GuiItemList(bool verticalLayout = true, float width = 20, float height = 50)
        {
            var size = new GuiSize(width, height);
            // Equal minimum and maximum clamp the panel to exactly this size whatever the content,
            // leaving overflow to scrolling.
            MinSize = size;
            MaxSize = size;

            // Only this constructor sets TextSize to 1.5; the other leaves the default.
            TextSize = 1.5f;

            _stringFunc = arg => arg.ToString();

            CreateElement(verticalLayout);
        }

        public GuiItemList(Func<T, string> stringFunc, float width = 20, float height = 50, bool verticalLayout = true)
        {
            var size = new GuiSize(width, height);
            MinSize = size;
            MaxSize = size;

            _stringFunc = stringFunc;

            CreateElement(verticalLayout);
        }

        private void CreateElement(bool verticalLayout)
        {
            _layout = verticalLayout ? new GuiVBoxLayout() : (GuiAbstractBoxLayout) new GuiHBoxLayout();

            Layout = _layout;
        }

        public void Update()
        {
            // All buttons are recreated, so any per-button state apart from the selection
            // highlight is lost.
            _buttons.Clear();
            _layout.Clear();

            // SetItems must have been called first, since _items starts null.
            foreach (var item in _items)
            {
                var button = new GuiButton(_stringFunc.Invoke(item), () => OnSelectedElement(item))
                {
                    Size = ElementSize,
                    TextSize = TextSize
                };
                GuiDefaultStyle.ApplyDefaultStyleToButton(button);
                _buttons.Add(item, button);
                _layout.AddChild(button);
            }

            // The selected item must be among the current items, or the dictionary lookup throws.
            if (IsSelected)
                _buttons[_selectedItem].Selected = true;
        }

        public void SetItems(List<T> items)
        {
            _items = items;
            // Cleared before Update so the old selection is not looked up among the new buttons.
            IsSelected = false;

            Update();
        }

        public event GenericEventHandler ItemSelected;

        private T _selectedItem;
        public T SelectedItem
        {
            get => _selectedItem;
            set => SetSelectedItem(value);
        }

        public bool IsSelected { get; set; }

        public void SetSelectedItem(T item)
        {
            // Example: selecting B while A is selected clears A's highlight, then marks B.
            if (IsSelected)
                _buttons[_selectedItem].Selected = false;

            _selectedItem = item;
            IsSelected = true;
            _buttons[_selectedItem].Selected = true;
        }

        public void CancelSelection()
        {
            if (IsSelected)
                _buttons[_selectedItem].Selected = false;

            IsSelected = false;
        }

        private void OnSelectedElement(T item)
        {
            SetSelectedItem(item);
            // Raised after the selection state changes, so handlers see SelectedItem equal to the
            // item.
            ItemSelected?.Invoke(item);
        }
    }
}
