/*
 * Hosts child widgets in a ContainerWidget: ShowWidget computes the position, adds the container
 * to the owner and then lets Layout place the children, while HideWidget removes it and hides the
 * layout. AddWidget forwards into the container and so needs the panel to be shown, whereas
 * RemoveWidget does nothing while it is hidden.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class GuiPanel : AbstractGuiPanel
    {
        private ContainerWidget _widget;

        public override Widget ControlWidget => _widget;

        protected override void HideWidget()
        {
            if (_widget != null)
            {
                Owner.RemoveWidget(_widget);
            }

            _widget = null;
            Layout.HideLayout();
        }

        protected override void ShowWidget()
        {
            CalculatePosition();
            _widget = new ContainerWidget();
            _widget.Position = new Vector2(Position.X / 100 * UI.Size.X, Position.Y / 100 * UI.Size.Y);
            _widget.Size = new Vector2(Size.Width / 100 * UI.Size.X, Size.Height / 100 * UI.Size.Y);
            // A background material and tint are applied only when BackColor differs from
            // GuiColor(0).
            if (BackColor != new GuiColor(0))
            {
                _widget.SetBackgroundMaterial(Assets.Get<Material>("/core/default"));
                _widget.BackgroundTint = BackColor.Value;
            }

            Owner.AddWidget(_widget);
            Layout.LayoutChildrens();
        }

        public override void AddWidget(Widget widget)
        {
            _widget.AddWidget(widget);
        }

        public override void RemoveWidget(Widget widget)
        {
            if (_widget != null)
            {
                _widget.RemoveWidget(widget);
            }
        }
    }
}
