/*
 * Drop-down selector made of a text area beside a handle button, plus a ListBox that is built
 * lazily and added to the GUI manager's top-level children rather than to this control. Toggling
 * DroppedDown restyles the handle and shows or hides that list, and picking an entry closes the
 * list and copies the entry into Text. The appearance's Handle, Container and Item styles must be
 * set, and the list is built with whatever appearance OnAppearanceChanged last prepared. Child
 * widgets exist between OnCreate and OnDestroy, and Draw lays them out again on every update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    public class ComboBox : Control
    {
        /// <summary>
        /// Either a new TextBoxWidget or a pooled plain TextWidget, chosen once in OnCreate from
        /// the value of ReadOnly at that moment.
        /// </summary>
        private TextWidget _widgetText;
        private Widget _widgetButton;

        private TypedBindingCollection<ComboBox> _typedDataBinding;

        private bool _droppedDown;

        private List<string> _items;

        private Style _handleStyle;

        /// <summary>
        /// Built on first need once a manager exists, and dropped when the manager changes so that
        /// the next call rebuilds it under the new manager.
        /// </summary>
        private ListBox _listBox;

        /// <summary>
        /// The outermost panel wrapping the list box: it is the object added to and removed from
        /// the manager, and it carries the on-screen position.
        /// </summary>
        private Control _listBoxFirstInner;

        private Appearance _listBoxAppearance;

        private bool _readOnly;

        /// <summary>
        /// Number of wrapper panels created on top of one panel per ancestor of this control; it is
        /// read only when the list is first built.
        /// </summary>
        public int ListBoxChildDepth = 2;

        /// <summary>
        /// Height of the drop-down list in the units of Size and ScreenPosition, and also the
        /// distance the list is shifted above the control.
        /// </summary>
        public float DropDownHeight = 100;

        public ComboBox()
            : base(DefaultAppearances.ComboBox)
        {
        }

        public ComboBox(Appearance appearance)
            : base(appearance)
        {
        }


        /// <summary>
        /// Created on first read as a wrapper over the base binding collection and reused
        /// afterwards.
        /// </summary>
        public TypedBindingCollection<ComboBox> DataBinding
        {
            get
            {
                return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<ComboBox>(base.DataBinding));
            }
        }

        public bool DroppedDown
        {
            get
            {
                return _droppedDown;
            }

            // Setting the same value does nothing; otherwise the handle style and list visibility
            // are updated before DroppedDownChanged fires, so handlers see the list in its new
            // state.
            set
            {
                if (_droppedDown == value)
                    return;

                _droppedDown = value;
                OnDroppedDownChanged();
                DroppedDownChanged?.Invoke(this);
            }
        }

        public event ControlEventHandler DroppedDownChanged;

        public bool ReadOnly
        {
            get
            {
                return _readOnly;
            }

            set
            {
                if (_readOnly == value)
                    return;

                // Besides the redraw, this switches which input path toggles the list: OnClick
                // when read-only, the handle button otherwise.
                _readOnly = value;
                OnReadOnlyChanged();
            }
        }

        public List<string> Items
        {
            get
            {
                return _items;
            }

            set
            {
                // The list is copied into a fresh ObservableCollection, so later edits to the same
                // List instance do not reach an existing drop-down, and the property must be
                // reassigned to refresh it. Before the list box exists, the items are copied when
                // it is built.
                _items = value;
                if (_listBox != null)
                    _listBox.Items = new System.Collections.ObjectModel.ObservableCollection<object>(_items.ToList());
            }
        }

        public string SelectedItem
        {
            get
            {
                // Reads and writes the list box's selection directly, so the list box must already
                // exist, which requires a manager.
                return _listBox.SelectedItem.ToString();
            }

            set
            {
                _listBox.SelectedItem = value;
            }
        }

        public Style HandleStyle
        {
            get
            {
                return _handleStyle;
            }

            set
            {
                if (_handleStyle == value)
                    return;

                _handleStyle = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Enabled decides the Normal or Disabled style flag, so the handle is restyled.
        /// </summary>
        protected override void OnEnabledChanged(bool causedByParent)
        {
            base.OnEnabledChanged(causedByParent);
            ApplyHandleStyle();
        }

        protected virtual void OnDroppedDownChanged()
        {
            ApplyHandleStyle();
            CreateOrUpdateDropDownList();
            Invalidate();
        }

        protected virtual void OnReadOnlyChanged()
        {
            Invalidate(true);
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            // Read-only combos take a pooled plain text widget, and editable ones get a new
            // TextBoxWidget.
            _widgetText = ReadOnly ? WidgetPool.AllocateTextWidget() : new TextBoxWidget();
            ContentContainer.AddWidget(_widgetText);

            _widgetButton = new Widget();
            _widgetButton.KeyDown += HandleWidgetButtonKeyDown;
            ContentContainer.AddWidget(_widgetButton);

            // Draw throws unless HandleStyle has a Size, so a handle style must already be applied
            // at creation.
            Draw();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            Draw();
        }

        protected override void OnDestroy()
        {
            ContentContainer.RemoveWidget(_widgetText);
            // The text widget goes back to the pool, while the button was created directly and is
            // only detached.
            WidgetPool.Free(_widgetText);
            _widgetText = null;

            ContentContainer.RemoveWidget(_widgetButton);
            _widgetButton = null;

            base.OnDestroy();
        }

        protected override void OnClick()
        {
            // In read-only mode a click anywhere on the control toggles the list, and the button
            // handler ignores input in that mode, so only one path acts.
            if (ReadOnly)
            {
                DroppedDown = !DroppedDown;
            }

            base.OnClick();
        }

        protected override void OnAppearanceChanged()
        {
            base.OnAppearanceChanged();

            // Falls back to the default combo-box appearance when none is assigned, the same rule
            // ApplyHandleStyle uses.
            var appearance = Appearance ?? DefaultAppearances.ComboBox;

            if (appearance.Container == null || appearance.Container.Default == null)
            {
                throw new InvalidOperationException("Appearance.Container.Default is not set.");
            }

            if (appearance.Item == null || appearance.Item.Default == null || !appearance.Item.Default.Size.HasValue)
            {
                throw new InvalidOperationException("Apperance.Item.Default.Size is not set.");
            }

            // The list box uses the combo's Container style as its control style and its Item
            // style for rows; this object is read only when the list box is constructed.
            _listBoxAppearance = new Appearance()
            {
                Control = appearance.Container,
                Item = appearance.Item
            };

            ApplyHandleStyle();
        }

        protected override void OnManagerChanged(GuiManager before)
        {
            base.OnManagerChanged(before);

            // The wrapper chain lives in the old manager's children, so it is removed there and
            // the list box is forgotten; the call below rebuilds it under the new manager, or does
            // nothing when there is none.
            if (before != null && _listBox != null)
            {
                before.Children.Remove(_listBoxFirstInner);
                _listBox = null;
            }

            CreateOrUpdateDropDownList();
        }

        private void HandleWidgetButtonKeyDown(Widget widget, KeyCode key, ref bool handled)
        {
            if (!Enabled || ReadOnly)
                return;

            // Only the primary mouse button toggles the list, and the input is reported as
            // consumed through the ref flag.
            if (key == KeyCode.Mouse0)
            {
                DroppedDown = !DroppedDown;
                handled = true;
            }
        }

        private void Draw()
        {
            if (HandleStyle == null || !HandleStyle.Size.HasValue)
            {
                throw new InvalidOperationException("HandleStyle.Size is not set.");
            }

            // Handle size and margin are scaled to screen units. Example: with DisplayRect width
            // 200, handle width 20, margin left 4 and ScaleFactor 1.5, the button is 30 wide at X2
            // − 30 and the text area is 200 − 30 − 6 = 164 wide from the left edge.
            var sizeScaled = HandleStyle.Size.Value * ScaleFactor;
            var marginScaled = HandleStyle.Margin.HasValue ? HandleStyle.Margin.Value * ScaleFactor : new Padding(0);

            _widgetText.Position = DisplayRect.XY;
            _widgetText.Size = new Vector2(DisplayRect.Width - sizeScaled.Width - marginScaled.Left, DisplayRect.Height);
            _widgetText.TextSizing = TextSizing.Auto;
            _widgetText.Text = Text;
            _widgetText.TextFont = Font.GetInternal();
            _widgetText.TextSize = new Vector2(Font.Size);
            _widgetText.TextColor = ForeColor.Value;
            _widgetText.TextHorizontalAlignment = TextHorizontalAlignment.Left;
            _widgetText.TextVerticalAlignment = TextVerticalAlignment.Middle;

            _widgetButton.Position = new Vector2(DisplayRect.X2 - sizeScaled.Width, DisplayRect.Y);
            _widgetButton.Size = new Vector2(sizeScaled.Width, DisplayRect.Height);
            _widgetButton.AddSkinParts(HandleStyle.Skin, null, true, ScaleFactor);
        }

        private void ApplyHandleStyle()
        {
            var appearance = Appearance ?? DefaultAppearances.ComboBox;

            if (appearance.Handle == null || appearance.Handle.Default == null)
            {
                throw new InvalidOperationException("Appearance.Handle.Default is not set.");
            }

            // The flags combine: enabled and closed gives Normal, enabled and open gives
            // Normal|Pressed, and disabled and open gives Disabled|Pressed. The default handle
            // style is cloned and then overlaid with the entry for that state.
            var state = StyleState.None;
            state |= Enabled ? StyleState.Normal : StyleState.Disabled;

            if (DroppedDown)
            {
                state |= StyleState.Pressed;
            }

            HandleStyle = appearance.Handle.Default.Clone().MergeWith(appearance.Handle[state]);
        }

        private void CreateOrUpdateDropDownList()
        {
            // Without a manager there is nowhere to attach the list, so nothing is built;
            // OnManagerChanged calls this again once a manager is set.
            if (Manager == null)
                return;

            var size = new Size(Size.Width, DropDownHeight);
            // The list opens above the control, or below it if its top would go above the screen.
            // Example: with ScreenPosition.Y 40, height 20 and DropDownHeight 100, the top would
            // be −60, so Y becomes 40 + 20 = 60.
            var position = new Point(ScreenPosition.X, ScreenPosition.Y - DropDownHeight);
            if (position.Y < 0)
            {
                position.Y = ScreenPosition.Y + Size.Height;
            }

            if (_listBox == null)
            {
                _listBox = new ListBox(_listBoxAppearance);
                _listBox.AllowUnselect = false;
                // The font size is divided by ScaleFactor, so 24 at ScaleFactor 2 becomes 12.
                _listBox.Font = Font.Resized(Font.Size / ScaleFactor);
                _listBox.SelectionMode = SelectionMode.One;
                // Choosing an entry closes the list and copies it into Text; the cast expects
                // string items, which holds when they come from Items.
                _listBox.SelectionChanged += delegate (Control sender) { DroppedDown = false; Text = (string)_listBox.SelectedItem; };
                _listBox.Click += delegate (Control sender) { DroppedDown = false; };
                if (_items != null)
                    _listBox.Items = new System.Collections.ObjectModel.ObservableCollection<object>(_items.ToList());

                // Panel count is ListBoxChildDepth plus the number of ancestors. With the default
                // 2 and a parent that itself has one parent, the loop runs twice and four panels
                // are made.
                var nestLevel = ListBoxChildDepth;
                var parent = Parent;
                while (parent != null)
                {
                    parent = parent.Parent;
                    nestLevel++;
                }

                Panel panel = null;
                // The first panel is the outermost and is placed freely at the computed position;
                // each later panel fills its predecessor, and the list box goes into the last one.
                // At least one panel must be made so that panel is non-null at the Add below.
                for (int i = 0; i < nestLevel; i++)
                {
                    var newpanel = new Panel();
                    newpanel.Size = size;

                    if (panel == null)
                    {
                        _listBoxFirstInner = newpanel;
                        newpanel.Position = position;
                        newpanel.Dock = DockStyle.None;

                    }
                    else
                    {
                        newpanel.Dock = DockStyle.Fill;
                        panel.Children.Add(newpanel);
                    }
                    panel = newpanel;
                }

                _listBox.Size = size;
                panel.Children.Add(_listBox);
                Manager.Children.Add(_listBoxFirstInner);
            }

            // Closing hides the list box and its wrapper but keeps them for reuse; opening
            // recomputes size and position each time, so the list follows the control if it moved.
            if (!DroppedDown)
            {
                _listBox.Visible = false;
                _listBoxFirstInner.Visible = false;
                return;
            }
            _listBoxFirstInner.Size = size;
            _listBoxFirstInner.Position = position;
            _listBox.Visible = true;
            _listBoxFirstInner.Visible = true;
        }
    }
}
