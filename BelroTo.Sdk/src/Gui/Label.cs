/*
 * Text display control: a pooled text widget is taken in OnCreate, laid out by Draw at creation
 * and on every update, and returned to the pool in OnDestroy. The alignment, sizing and offset
 * properties store a value and invalidate only when it changes. Draw copies these properties,
 * together with Text, Font and ForeColor, onto the widget. Text is centred by default.
 */
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    public class Label : Control
    {
        TextWidget _widgetLabel;
        private TypedBindingCollection<Label> _typedDataBinding;

        private TextSizing _textSizing;
        private float _fontOffset;
        private Alignment _textAlign = Alignment.MiddleCenter;

        public Label()
        {
        }

        public Label(Appearance appearance)
            : base(appearance)
        {
        }

        /// <summary>
        /// Typed view over the base binding collection, created on first access and then reused.
        /// </summary>
        public TypedBindingCollection<Label> DataBinding
        {
            get
            {
                return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<Label>(base.DataBinding));
            }
        }

        public Alignment TextAlign
        {
            get
            {
                return _textAlign;
            }

            set
            {
                // An unchanged value returns early, so no redraw is requested.
                if (_textAlign == value)
                    return;

                _textAlign = value;
                Invalidate();
            }
        }

        public TextSizing TextSizing
        {
            get
            {
                return _textSizing;
            }

            set
            {
                if (_textSizing == value)
                    return;

                _textSizing = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Draw passes this value as the third argument of the widget's TextBorder and leaves the
        /// other border values at 0.
        /// </summary>
        public float HACK_FontOffset
        {
            get
            {
                return _fontOffset;
            }

            set
            {
                if (_fontOffset == value)
                    return;

                _fontOffset = value;
                Invalidate();
            }
        }


        protected override void OnCreate()
        {
            base.OnCreate();

            // The widget must be freed in OnDestroy so the pool can reuse it.
            _widgetLabel = WidgetPool.AllocateTextWidget();
            ContentContainer.AddWidget(_widgetLabel);
            Draw();

        }
        protected override void OnUpdate()
        {
            base.OnUpdate();
            Draw();
        }

        protected override void OnDestroy()
        {
            ContentContainer.RemoveWidget(_widgetLabel);
            WidgetPool.Free(_widgetLabel);
            _widgetLabel = null;

            base.OnDestroy();
        }

        private void Draw()
        {
            // The widget fills the whole display rectangle, and the single Alignment value is
            // split into separate horizontal and vertical text alignments.
            _widgetLabel.Position = DisplayRect.XY;
            _widgetLabel.Size = DisplayRect.WH;
            _widgetLabel.TextSizing = TextSizing;
            _widgetLabel.Text = Text;
            _widgetLabel.TextFont = Font.GetInternal();
            _widgetLabel.TextSize = new Vector2(Font.Size);
            _widgetLabel.TextColor = ForeColor.Value;
            _widgetLabel.TextHorizontalAlignment = TextAlign.GetHorizontalTextAlignment();
            _widgetLabel.TextVerticalAlignment = TextAlign.GetVerticalTextAlignment();
            _widgetLabel.TextBorder = new Border(0, 0, _fontOffset, 0);
        }
    }
}
