/*
 * Backs a panel with a scrollable widget sized in pixels from the panel's percentage coordinates.
 * ShowWidget positions the panel and creates the widget with a scroll area covering the layout
 * plus padding. It adds a horizontal and/or vertical scrollbar when the content overflows,
 * restoring the scroll positions saved by HideWidget. HideWidget records those positions, removes
 * the bars and the widget from the owner, and hides the layout. Render also polls the mouse wheel,
 * scrolling vertically while the cursor is over the panel. Widgets can only be added while the
 * panel is shown, because the scrollable widget exists only then.
 */
using BelroTo.Sdk.Internals;
using Input = BelroTo.Sdk.Internals.Input;

namespace BelroTo.Mod
{
    internal class GuiScrollablePanel : AbstractGuiPanel
    {
        /// <summary>
        /// Pixel amount taken off the widget's height or width when a scrollbar is added.
        /// </summary>
        public const float ScrollbarWidth = 10.24f;
        public float MouseWheelScrollSpeed = 3f;

        private ScrollableWidget _widget;

        /// <summary>
        /// Kept across hide and show so scrolling resumes where it was; reset to 0 when a bar was
        /// absent.
        /// </summary>
        private float _horizontalScrollPos = 0f;
        private float _verticalScrollPos = 0f;

        public override Widget ControlWidget => _widget;

        protected override void HideWidget()
        {
            if (_widget != null)
            {
                if (_widget.VerticalScrollbar != null)
                {
                    // Read before the bar is removed so ShowWidget can restore it.
                    _verticalScrollPos = _widget.VerticalScrolling;
                    Owner.RemoveWidget(_widget.VerticalScrollbar);
                }
                else
                {
                    _verticalScrollPos = 0f;
                }

                if (_widget.HorizontalScrollbar != null)
                {
                    _horizontalScrollPos = _widget.HorizontalScrolling;
                    Owner.RemoveWidget(_widget.HorizontalScrollbar);
                }
                else
                {
                    _horizontalScrollPos = 0f;
                }

                Owner.RemoveWidget(_widget);
            }

            _widget = null;
            Layout.HideLayout();
        }

        protected override void ShowWidget()
        {
            CalculatePosition();

            _widget = new ScrollableWidget();
            // Percent to pixels: X 40 on a screen 1920 wide gives 40 / 100 × 1920 = 768.
            _widget.Position = new Vector2(Position.X / 100 * UI.Size.X, Position.Y / 100 * UI.Size.Y);
            _widget.Size = new Vector2(Size.Width / 100 * UI.Size.X, Size.Height / 100 * UI.Size.Y);
            // Content size is the layout plus padding on both sides, i.e. the panel size before
            // min/max clamping.
            _widget.ScrollAreaSize = new Vector2((Layout.Size.Width + 2 * Padding) / 100 * UI.Size.X,
                (Layout.Size.Height + 2 * Padding) / 100 * UI.Size.Y);

            if (BackColor != null)
            {
                _widget.SetBackgroundMaterial(Assets.Get<Material>(@"/core/default"));
                _widget.BackgroundTint = BackColor.Value;
            }

            Owner.AddWidget(_widget);

            if (_widget.ScrollAreaSize.X > _widget.Size.X)
            {
                // The bar sits at the widget's original position, 1% of screen width high, and the
                // widget is shortened and shifted by ScrollbarWidth to sit beside it.
                _widget.HorizontalScrollbar = new SliderWidget
                {
                    Direction = SliderDirection.Horizontal,
                    Position = new Vector2(_widget.Position.X, _widget.Position.Y),
                    Size = new Vector2(_widget.Size.X, UI.Size.X/100*0.5f*2),   //0.5f*2  is height of scrollbar in percentage
                };
                _widget.Size = new Vector2(_widget.Size.X, _widget.Size.Y - ScrollbarWidth);
                _widget.Position = new Vector2(_widget.Position.X, _widget.Position.Y + ScrollbarWidth);
                _widget.HorizontalScrolling = _horizontalScrollPos;

                Owner.AddWidget(_widget.HorizontalScrollbar);
            }
            // This uses the height already reduced by a horizontal bar, so a horizontal bar can
            // also trigger a vertical one.
            if (_widget.ScrollAreaSize.Y > _widget.Size.Y)
            {
                // The vertical bar runs down the right edge, 1% of screen width wide, and the
                // widget is then narrowed by ScrollbarWidth.
                _widget.VerticalScrollbar = new SliderWidget
                {
                    Direction = SliderDirection.Vertical,
                    Position = new Vector2(_widget.Position.X + _widget.Size.X - UI.Size.X/100*0.5f*2, _widget.Position.Y),
                    Size = new Vector2(UI.Size.X/100*0.5f*2, _widget.Size.Y),

                    BackgroundTint = GuiColor.White.Value,
                    HandleTint = GuiColor.Black.Value
                };

                _widget.VerticalScrollbar.SetBackgroundMaterial(Assets.Get<Material>(@"/core/default"));
                _widget.VerticalScrollbar.SetHandleMaterial(Assets.Get<Material>(@"/core/default"));
                _widget.Size = new Vector2(_widget.Size.X - ScrollbarWidth, _widget.Size.Y);
                _widget.VerticalScrolling = _verticalScrollPos;
                
                Owner.AddWidget(_widget.VerticalScrollbar);
            }


            // Children are laid out only after the widget and its bars are in place.
            Layout.LayoutChildrens();
        }

        private void ScrollInput()
        {
            // Skipped while hidden or while a text box is active, so the wheel does not scroll
            // during typing.
            if (Input.MouseDelta.Z != 0 && _widget != null && GuiTextBox.ActiveGuiTextBox==null)
            {
                var panelPos = _widget.ScreenPosition;
                // check if mouse cursor is over panel
                if (UI.MousePosition.X > panelPos.X && UI.MousePosition.X < (panelPos.X + _widget.Size.X) &&
                    UI.MousePosition.Y > panelPos.Y && UI.MousePosition.Y < (panelPos.Y + _widget.Size.Y))
                {
                    // Converts a step of MouseWheelScrollSpeed percent of screen height into a
                    // fraction of the overflow: 3% of 1080 is 32.4 px, which over a 324 px
                    // overflow gives 0.1 per notch. Wheel up (Z > 0) moves toward 0.
                    float delta = MouseWheelScrollSpeed / 100 * UI.Size.Y / (_widget.ScrollAreaSize.Y - _widget.Size.Y);
                    // When the content is shorter than the widget, the denominator is negative and
                    // scrolling is skipped.
                    if (delta > 0)
                    {
                        // scrolling works in range [0,1]
                        _widget.VerticalScrolling = Mathf.Saturate(_widget.VerticalScrolling +
                                                                                delta * (Input.MouseDelta.Z > 0 ? -1 : 1));
                    }
                }
            }
        }

        public override void Render()
        {
            base.Render();
            // Input is polled once per render, after the base panel and its layout have rendered.
            ScrollInput();
        }

        public override void AddWidget(Widget widget)
        {
            // Only valid while shown; _widget is null after HideWidget.
            _widget.AddWidget(widget);
        }

        public override void RemoveWidget(Widget widget)
        {
            // Unlike AddWidget, this tolerates a hidden panel.
            if (_widget != null)
            {
                _widget.RemoveWidget(widget);
            }
        }
    }
}
