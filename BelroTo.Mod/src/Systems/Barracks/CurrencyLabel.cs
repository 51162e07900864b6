/*
 * Draws a currency amount as text beside a currency icon. Property setters store a new value and,
 * only when it differs, call an overridable hook that invalidates the control. Draw runs on create
 * and on each update. It rebuilds the inner label's text, alignment and padding, then adds the
 * icon part at a position computed from the measured text width. Font and fore colour changes are
 * copied to the inner label, which renders the text.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Systems.Barracks
{
    class CurrencyLabel : Control
    {
        #region Data members

        private static Material _materialCurrency = Assets.Get<Material>("/mod/ui/icons/general/currency");
        private static Material _materialCurrencyCost = Assets.Get<Material>("/mod/ui/icons/general/currency_cost");
        private static Material _materialCurrencyCredit = Assets.Get<Material>("/mod/ui/icons/general/currency_credit");

        private const string _materialPath = "/mod/ui/icons/general/currency";

        private const float _smallIconSize = 16;
        private const float _largeIconSize = 32;

        private const float _smallValuePadding = 4;
        private const float _largeValuePadding = 4;

        private TypedBindingCollection<CurrencyLabel> _typedDataBinding;

        private Alignment _iconAlign = Alignment.Left;
        private Alignment _textAlign = Alignment.MiddleLeft;

        private int _value;
        private bool _hideZeroValue;
        private bool _largeIcon;
        private bool _signedIcon;

        private Label _labelValue;

        #endregion

        #region Constructors

        public CurrencyLabel()
        {
            // The inner label fills the control and renders the text. Its 20-unit left padding
            // matches the small-icon gap at scale 1 until Draw sets padding from the current
            // options.
            _labelValue = new Label()
            {
                Dock = DockStyle.Fill,
                TextAlign = Alignment.MiddleLeft,
                Padding = new Padding(20, 0, 0, 0),
            };

            Children.Add(_labelValue);
        }

        #endregion

        #region Public Properties

        public TypedBindingCollection<CurrencyLabel> DataBinding
        {
            // Wraps base.DataBinding on first access and caches the wrapper, so every later read
            // returns the same instance.
            get { return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<CurrencyLabel>(base.DataBinding)); }
        }

        public int Value
        {
            get { return _value; }
            set
            {
                // Assigning the current value again does nothing: no hook runs and nothing is
                // invalidated. The other setters follow the same pattern.
                if (_value != value)
                {
                    _value = value;
                    OnValueChanged();
                }
            }
        }

        public Alignment IconAlign
        {
            get { return _iconAlign; }
            set
            {
                // Draw only places the icon on one side of the text and uses this value to order
                // the amount and Text, so any other alignment throws without changing state.
                if (value != Alignment.Left && value != Alignment.Right)
                    throw new System.ArgumentException("Only Left and Right alignment is supported.", "value");

                if (_iconAlign != value)
                {
                    _iconAlign = value;
                    OnIconAlignChanged();
                }
            }
        }

        public bool HideZeroValue
        {
            get { return _hideZeroValue; }
            set
            {
                if (_hideZeroValue != value)
                {
                    _hideZeroValue = value;
                    OnHideZeroValueChanged();
                }
            }
        }

        public bool LargeIcon
        {
            get { return _largeIcon; }
            set
            {
                if (_largeIcon != value)
                {
                    _largeIcon = value;
                    OnLargeIconChanged();
                }
            }
        }

        public bool SignedIcon
        {
            get { return _signedIcon; }
            set
            {
                if (_signedIcon != value)
                {
                    _signedIcon = value;
                    OnSignedIconChanged();
                }
            }
        }

        public Alignment TextAlign
        {
            get { return _textAlign; }
            set
            {
                if (_textAlign != value)
                {
                    _textAlign = value;
                    OnTextAlignChanged();
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Each change hook only invalidates; the new setting is applied when Draw next runs from
        /// OnCreate or OnUpdate.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            Invalidate(false);
        }

        protected virtual void OnIconAlignChanged()
        {
            Invalidate(false);
        }

        protected virtual void OnHideZeroValueChanged()
        {
            Invalidate(false);
        }

        protected virtual void OnLargeIconChanged()
        {
            Invalidate(false);
        }

        protected virtual void OnSignedIconChanged()
        {
            Invalidate(false);
        }

        protected virtual void OnTextAlignChanged()
        {
            Invalidate(false);
        }

        protected override void OnForeColorChanged()
        {
            base.OnForeColorChanged();

            // The inner label draws the text, so the colour must be copied to it. The font below
            // is copied for the same reason, and MeasureText in Draw also reads it.
            _labelValue.ForeColor = ForeColor;
        }

        protected override void OnFontChanged()
        {
            base.OnFontChanged();

            _labelValue.Font = Font;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            Draw();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            Draw();
        }

        #endregion

        #region Private Methods

        private void Draw()
        {
            // Hiding needs all three conditions, so a zero value with non-empty Text is still
            // drawn. When hidden, the label is emptied and no icon part is added on this pass.
            if (HideZeroValue && Value == 0 && string.IsNullOrEmpty(Text))
            {
                _labelValue.Text = "";
                return;
            }

            string amountText = Value.ToString();
            // The gap reserved for the icon is wider than the icon itself. At ScaleFactor 1 a
            // small icon is 16 wide in a 20 gap, and a large one is 32 wide in a 36 gap.
            float iconPadding = LargeIcon ? 36 * ScaleFactor : 20 * ScaleFactor;

            Material material = _materialCurrency;
            float iconSize = LargeIcon ? _largeIconSize * ScaleFactor : _smallIconSize * ScaleFactor;

            // With SignedIcon the sign moves from the text to the icon. Value -5 shows "5" with
            // the cost icon, 7 shows "7" with the credit icon, and 0 counts as credit.
            if (SignedIcon)
            {
                amountText = Value < 0 ? (-Value).ToString() : Value.ToString();
                material = Value < 0 ? _materialCurrencyCost : _materialCurrencyCredit;
            }

            string labelText = amountText;

            // The amount sits on the icon's side of Text. With Value 50 and Text "each", a left
            // icon gives "50 each" and a right icon gives "each 50".
            if (!string.IsNullOrEmpty(Text))
                labelText = string.Format(IconAlign == Alignment.Left ? "{0} {1}" : "{1} {0}", amountText, Text);

            var textHorizontalAlignment = TextAlign.GetHorizontal();
            float paddingLeft = 0;
            float paddingRight = 0;
            float materialX = 0;

            // Only the horizontal part of TextAlign picks the branch, and anything that is neither
            // Left nor Right takes the centred case. The padding keeps the text clear of the icon
            // on IconAlign's side.
            if (textHorizontalAlignment == Alignment.Left)
            {
                if (IconAlign == Alignment.Left)
                {
                    paddingLeft = iconPadding;
                    materialX = DisplayRect.X;
                }
                else
                {
                    paddingRight = iconPadding;
                    var textWidth = _labelValue.Font.MeasureText(labelText);
                    // The text is flush left and the icon follows it, ending at X + textWidth +
                    // iconPadding. With X 0, text width 40 and a small icon at scale 1, the icon
                    // starts at 0 + 40 + 20 - 16 = 44.
                    materialX = DisplayRect.X + textWidth + iconPadding - iconSize;
                }
            }
            else if (textHorizontalAlignment == Alignment.Right)
            {
                if (IconAlign == Alignment.Left)
                {
                    paddingLeft = iconPadding;

                    var textWidth = _labelValue.Font.MeasureText(labelText);

                    // Right-aligned text ends at X2, so the icon starts one gap before the text.
                    // With X2 100, text width 40 and gap 20, it starts at 40.
                    materialX = DisplayRect.X2 - textWidth - iconPadding;
                }
                else
                {
                    paddingRight = iconPadding;
                    materialX = DisplayRect.X2 - iconSize;
                }
            }
            else
            {
                if (IconAlign == Alignment.Left)
                {
                    paddingLeft = iconPadding;
                    var textWidth = _labelValue.Font.MeasureText(labelText);
                    // Centres the combined icon gap and text within the width. This value is
                    // offset by DisplayRect.X, like the other branches.
                    materialX = DisplayRect.X + (DisplayRect.Width - textWidth - iconPadding) / 2;
                }
                else
                {
                    paddingRight = iconPadding;
                    var textWidth = _labelValue.Font.MeasureText(labelText);
                    materialX = DisplayRect.X2 - iconSize - (DisplayRect.Width - textWidth - iconPadding) / 2;
                }
            }

            _labelValue.Text = labelText;
            _labelValue.TextAlign = TextAlign;
            _labelValue.Padding = new Padding(paddingLeft, 0, paddingRight, 0);

            // The spare height is split evenly above and below the icon, so a height of 32 with a
            // 16 icon leaves 8 on each side. The icon is given Color.White, not ForeColor.
            this.ControlContainer.AddPart(material, Color.White, materialX, (DisplayRect.Height - iconSize) / 2, iconSize, iconSize);
        }

        #endregion
    }
}
