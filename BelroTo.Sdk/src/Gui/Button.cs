using BelroTo.Sdk.Data;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Represents a clickable button with an adjustable position, size and style.
    /// </summary>
    public class Button : Control
    {
        TextWidget _widgetLabel;

        TypedBindingCollection<Button> _typedDataBinding;

        Alignment _textAlign = Alignment.MiddleCenter;
        TextSizing _textSizing = TextSizing.PreserveSourceArea;

        /// <summary>
        /// Initializes a new instance of the <see cref="Button"/> class.
        /// </summary>
        public Button()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Button"/> class.
        /// </summary>
        /// <param name="appearance">The appearance.</param>
        public Button(Appearance appearance)
            : base(appearance)
        { }

        /// <summary>
        /// Gets the <see cref="TypedBindingCollection{Button}"/>
        /// that contains data bindings for the control.
        /// </summary>
        public TypedBindingCollection<Button> DataBinding
        {
            // Created lazily on first access and cached afterwards.
            get { return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<Button>(base.DataBinding)); }
        }
        /// <summary>
        /// Gets or sets the horizontal and vertical alignment of display text
        /// within the control.
        /// </summary>
        public Alignment TextAlign
        {
            get { return _textAlign; }
            set
            {
                if (_textAlign == value)
                    return;
                _textAlign = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the text content sizing within the control.
        /// </summary>
        /// <value>
        ///   <c>TextSizing.PreserveSourceArea</c> if text cannot be
        ///   resized; otherwise, <c>TextSizing.AdjustBothAxis</c>.
        /// </value>
        public TextSizing TextSizing
        {
            get { return _textSizing; }
            set
            {
                if (_textSizing == value)
                    return;
                _textSizing = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Called when the control is created.
        /// </summary>
        protected override void OnCreate()
        {
            // The label widget is created after the base setup and then drawn at once, so it
            // matches the current text and font before the first update.
            base.OnCreate();

            _widgetLabel= new TextWidget();
            this.ContentContainer.AddWidget(_widgetLabel);

            Draw();
        }

        /// <summary>
        /// Called when the control is updated.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();

            Draw();
        }

        /// <summary>
        /// Called when the control is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            // The label is detached before it is returned to the pool; the base is torn down last
            // because this cleanup depends on ContentContainer and WidgetPool.
            this.ContentContainer.RemoveWidget(_widgetLabel);
            WidgetPool.Free(_widgetLabel);
            _widgetLabel = null;

            base.OnDestroy();
        }

        /// <summary>
        /// Draws this instance.
        /// </summary>
        void Draw()
        {
            if (TextSizing == TextSizing.FitSizeToText)
                Width = Font.MeasureText(Text) + ContentMargin.LeftRight + Padding.LeftRight;
            _widgetLabel.Position = DisplayRect.XY;
            _widgetLabel.Size = DisplayRect.WH;
            _widgetLabel.TextSizing = this.TextSizing;
            _widgetLabel.Text = this.Text;
            _widgetLabel.TextFont = this.Font.GetInternal();
            _widgetLabel.TextSize = new Vector2(this.Font.Size);
            // ForeColor is read with Value, which throws if the colour is not set.
            _widgetLabel.TextColor = this.ForeColor.Value;
            _widgetLabel.TextHorizontalAlignment = this.TextAlign.GetHorizontalTextAlignment();
            _widgetLabel.TextVerticalAlignment = this.TextAlign.GetVerticalTextAlignment();
        }
    }
}
