/*
 * Displays the model loaded from the fixed asset name "spruce_1" in a ModelWidget placed from the
 * percent-based Position and Size. Its background is tinted only when BackColor differs from
 * GuiColor(0), and HideWidget removes the widget and clears the field.
 */
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class GuiModel : GuiControl
    {
        protected ModelWidget Widget;


        public override Widget ControlWidget => Widget;

        protected override void HideWidget()
        {
            if (Widget != null)
            {
                Owner.RemoveWidget(Widget);
            }

            Widget = null;
        }

        protected override void ShowWidget()
        {
            TextBoxWidget w = new TextBoxWidget();

            Widget = new ModelWidget();
            Widget.Model = Assets.Get<Model>("spruce_1");

            Widget.Position = new Vector2(Position.X / 100 * UI.Size.X, Position.Y / 100 * UI.Size.Y);
            Widget.Size = new Vector2(Size.Width / 100 * UI.Size.X, Size.Height / 100 * UI.Size.Y);
            if(BackColor!= new GuiColor(0))
            {
                Widget.BackgroundTint = BackColor.Value;
                }
            Owner.AddWidget(Widget);
        }
    }
}
