using System;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Represents a checkable box with an adjustable position, size,
    /// style and checked style.
    /// </summary>
    public class CheckBox : Control
    {
        TextWidget _widgetLabel;

        TypedBindingCollection<CheckBox> _typedDataBinding;

        ContainerWidget _widgetCheckMark;
        Style _checkMarkStyle;
        bool _checked;

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBox"/> class.
        /// </summary>
        public CheckBox()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBox"/> class.
        /// </summary>
        /// <param name="appearance">The appearance.</param>
        public CheckBox(Appearance appearance)
            : base(appearance)
        { }

        /// <summary>
        /// Occurs when the <see cref="Checked"/> property changes.
        /// </summary>
        public event ControlEventHandler CheckedChanged;

        /// <summary>
        /// Gets the <see cref="TypedBindingCollection{CheckBox}"/>
        /// that contains data bindings for the control.
        /// </summary>
        public new TypedBindingCollection<CheckBox> DataBinding
        {
            get { return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<CheckBox>(base.DataBinding)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is checked.
        /// </summary>
        public bool Checked
        {
            get { return _checked; }
            set
            {
                // Setting the same value again does nothing, so handlers run only on a real
                // change.
                if (this.Checked == value)
                    return;

                _checked = value;
                this.OnCheckedChanged();
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Gui.Style"/> of check mark.
        /// </summary>
        public Style CheckMarkStyle
        {
            get { return _checkMarkStyle; }
            set
            {
                if (_checkMarkStyle == value)
                    return;

                _checkMarkStyle = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Called when the control is created.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            // Both widgets come from the pool and are returned to it in OnDestroy.
            _widgetLabel = WidgetPool.AllocateTextWidget();
            _widgetCheckMark = WidgetPool.AllocateContainerWidget();

            this.ContentContainer.AddWidget(_widgetLabel);
            this.ContentContainer.AddWidget(_widgetCheckMark);

            this.Draw();
        }

        /// <summary>
        /// Called when the control is updated.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();

            this.Draw();
        }

        /// <summary>
        /// Called when the control is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            // Each widget is detached before being freed; the base is torn down last.
            ContentContainer.RemoveWidget(_widgetLabel);
            WidgetPool.Free(_widgetLabel);
            _widgetLabel = null;

            ContentContainer.RemoveWidget(_widgetCheckMark);
            WidgetPool.Free(_widgetCheckMark);
            _widgetCheckMark = null;

            base.OnDestroy();
        }

        /// <summary>
        /// Called when the <see cref="Checked"/> property changed.
        /// </summary>
        protected virtual void OnCheckedChanged()
        {
            // The style is refreshed before handlers run, so handlers see the check mark for the
            // new state.
            this.ApplyCheckMarkStyle();

            if (CheckedChanged != null)
                CheckedChanged(this);
        }

        /// <summary>
        /// Called when the control is clicked.
        /// </summary>
        protected override void OnClick()
        {
            // The state is toggled before the base click handling runs, so click handlers see the
            // new value.
            this.Checked = !this.Checked;

            base.OnClick();
        }

        /// <summary>
        /// Called when <see cref="Control.Appearance"/> has changed.
        /// </summary>
        protected override void OnAppearanceChanged()
        {
            this.ApplyCheckMarkStyle();

            base.OnAppearanceChanged();
        }

        /// <summary>
        /// Called when <see cref="Widget.Enabled"/> property has changed.
        /// </summary>
        /// <param name="causedByParent">
        /// <c>true</c> if the value changed at its parent's request;
        /// <c>false</c> if the value changed at its own request.
        /// </param>
        protected override void OnEnabledChanged(bool causedByParent)
        {
            base.OnEnabledChanged(causedByParent);

            this.ApplyCheckMarkStyle();
        }

        /// <summary>
        /// Draws this instance.
        /// </summary>
        void Draw()
        {
            // A check mark size is required, because the label is laid out to the right of the
            // mark.
            if (this.CheckMarkStyle == null || !this.CheckMarkStyle.Size.HasValue)
                throw new InvalidOperationException("CheckMarkStyle.Size is not set.");

            // The label starts after the mark and its horizontal margin. For example, a 16-wide
            // mark with a 2+2 margin at scale 1 pushes the label 20 units right and narrows it by
            // 20.
            var size = this.CheckMarkStyle.Size.Value * ScaleFactor;
            var margin = this.CheckMarkStyle.Margin != null ? this.CheckMarkStyle.Margin.Value * ScaleFactor : new Padding(0);

            _widgetLabel.Position = new Vector2(DisplayRect.X + size.Width + margin.LeftRight, DisplayRect.Y);
            _widgetLabel.Size = new Vector2(DisplayRect.Width - size.Width - margin.LeftRight, DisplayRect.Height);
            _widgetLabel.TextSizing = TextSizing.AdjustBoth;
            _widgetLabel.Text = this.Text;
            _widgetLabel.TextFont = this.Font.GetInternal();
            _widgetLabel.TextSize = new Vector2(this.Font.Size);
            _widgetLabel.TextColor = this.ForeColor.Value;
            _widgetLabel.TextHorizontalAlignment = TextHorizontalAlignment.Left;
            _widgetLabel.TextVerticalAlignment = TextVerticalAlignment.Middle;

            // The mark is centred vertically in the display rect after its vertical margin is
            // subtracted.
            _widgetCheckMark.Position = new Vector2(DisplayRect.X + margin.Left, DisplayRect.Y + (DisplayRect.Height - size.Height - margin.TopBottom) / 2);
            _widgetCheckMark.Size = new Vector2(size.Width, size.Height);
            _widgetCheckMark.AddSkinParts(this.CheckMarkStyle.Skin, clear: true, scaleFactor: ScaleFactor);
        }

        /// <summary>
        /// Applies the check mark style.
        /// </summary>
        void ApplyCheckMarkStyle()
        {
            // Falls back to the default check box appearance when none is assigned.
            var appearance = this.Appearance ?? DefaultAppearances.CheckBox;

            if (appearance.CheckMark == null || appearance.CheckMark.Default == null)
                throw new InvalidOperationException("Appearance.CheckMark.Default is not set.");

            var state = StyleState.None;

            // Exactly one of Enabled or Disabled is always set, plus Checked when checked; this
            // matches the EnabledChecked and DisabledChecked keys.
            state |= this.Enabled ? StyleState.Enabled : StyleState.Disabled;
            if (this.Checked)
                state |= StyleState.Checked;

            // The default is cloned first so that merging the state style never changes the shared
            // default. If no style exists for the state, the merge keeps the default unchanged.
            this.CheckMarkStyle = appearance.CheckMark.Default.Clone().MergeWith(appearance.CheckMark[state]);
        }
    }
}
