using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Full-screen overlay that shows one view centred over a dimmed background and keeps the
    /// controls behind it from being clicked. Built the way NotificationScreen is: depth sets how
    /// many nested fill panels sit between the screen and the view. It starts hidden and is added
    /// to the given GUI.
    /// </summary>
    public class ModalContainerView : Control
    {
        public ModalContainerView(Control view, GuiManager gui, int depth = 10)
        {
            Size = new Size(UI.Size.X, UI.Size.Y);
            Anchor = AnchorStyle.Left | AnchorStyle.Top | AnchorStyle.Right | AnchorStyle.Bottom;

            Control current = this;
            for (int i = 0; i < depth; i++)
            {
                var panel = new Panel();
                panel.Dock = DockStyle.Fill;
                current.Children.Add(panel);

                current = panel;
            }

            current.BackColor = Color.Black.Alpha(128);
            current.Children.Add(view, Alignment.Center);

            Visible = false;
            gui.Add(this);
        }
    }
}
