/*
 * Holds the size, spacing, colour and alignment settings that MenuBuilder reads when it builds a
 * menu panel. All settings are plain get/set pairs except the button and title sizes, which are
 * linked: while no title width or height has been set explicitly, setting the button width or
 * height also copies the value into the title's. Once TitleWidth or TitleHeight is assigned, that
 * link is cut for good.
 */
namespace BelroTo.Mod
{
    internal class MenuStyle
    {
        private float _buttonWidth = 10f;
        private float _buttonHeight = 5f;
        private float _outerMargin;
        private float _spacing = 1f;
        private float _innerMargin = 2f;
        private float _titleWidth = 10f;
        private float _titleHeight = 5f;
        private float _titleTextSize = 2f;
        private float _buttonTextSize = 2f;
        private GuiColor _panelColor = new GuiColor(GuiNamedColor.LightGray);
        private GuiColor _buttonColor = new GuiColor(GuiNamedColor.AliceBlue);
        private GuiColor _buttonDisabledColor = GuiColor.DarkGray;
        private GuiColor _mouseDownButtonColor = new GuiColor(GuiNamedColor.SeaGreen);
        private GuiColor _mouseOverButtonColor = new GuiColor(GuiNamedColor.LightGreen);
        private float _positionX;
        private float _positionY;
        private GuiHorizontalAlignment _horizontalAlignment = GuiHorizontalAlignment.Center;
        private GuiVerticalAlignment
            _verticalAlignment = GuiVerticalAlignment.Center;

        /// <summary>
        /// These flags stay true until the matching Title property is set, and nothing sets them
        /// back to true.
        /// </summary>
        private bool _titleWidthDefault = true;
        private bool _titleHeightDefault = true;
        

        /// <summary>
        /// Order matters in object initializers. In CreateJoinTeamMenu, ButtonWidth = 20 first
        /// copies 20 into the title width, then TitleWidth = 40 replaces it and cuts the link,
        /// leaving the title at 40. With the order reversed, the title would also end at 40,
        /// because the link is already cut.
        /// </summary>
        public float ButtonWidth
        {
            get => _buttonWidth;
            set
            {
                _buttonWidth = value;
                if (_titleWidthDefault)
                {
                    _titleWidth = value;
                }
            }
        }
        
        /// <summary>
        /// Works like ButtonWidth: the title height follows until TitleHeight is set. If neither is
        /// ever set, both stay at 5.
        /// </summary>
        public float ButtonHeight
        {
            get => _buttonHeight;
            set
            {
                _buttonHeight = value;
                if (_titleHeightDefault)
                {
                    _titleHeight = value;
                }
            }
        }

        public float Spacing
        {
            get => _spacing;
            set => _spacing = value;
        }

        public float InnerMargin
        {
            get => _innerMargin;
            set => _innerMargin = value;
        }

        public float OuterMargin
        {
            get => _outerMargin;
            set => _outerMargin = value;
        }

        /// <summary>
        /// Setting TitleWidth marks it as explicit, so later ButtonWidth changes no longer affect
        /// it.
        /// </summary>
        public float TitleWidth
        {
            get => _titleWidth;
            set
            {
                _titleWidth = value;
                _titleWidthDefault = false;
            }
        }

        public float TitleHeight
        {
            get => _titleHeight;
            set
            {
                _titleHeight = value;
                _titleHeightDefault = false;
            }
        }
        
        public float TitleTextSize
        {
            get => _titleTextSize;
            set => _titleTextSize = value;
        }

        public float ButtonTextSize
        {
            get => _buttonTextSize;
            set => _buttonTextSize = value;
        }

        public float PositionX
        {
            get => _positionX;
            set => _positionX = value;
        }

        public float PositionY
        {
            get => _positionY;
            set => _positionY = value;
        }
        
        public GuiColor PanelColor
        {
            get => _panelColor;
            set => _panelColor = value;
        }
        
        public GuiColor ButtonColor
        {
            get => _buttonColor;
            set => _buttonColor = value;
        }
        
        public GuiColor ButtonDisabledColor
        {
            get => _buttonDisabledColor;
            set => _buttonDisabledColor = value;
        }

        public GuiColor MouseDownButtonColor
        {
            get => _mouseDownButtonColor;
            set => _mouseDownButtonColor = value;
        }

        public GuiColor MouseOverButtonColor
        { 
            get => _mouseOverButtonColor;
            set => _mouseOverButtonColor = value;
        }

        public GuiHorizontalAlignment HorizontalAlignment
        {
            get => _horizontalAlignment;
            set => _horizontalAlignment = value;
        }
        
        public GuiVerticalAlignment VerticalAlignment
        {
            get => _verticalAlignment;
            set => _verticalAlignment = value;
        }
    }
}
