using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.EpicClient.TheEpic.GUI.Elements
{
    /// <summary>
    /// One tooltip label for the whole mode: a control showing tooltip content is hooked to
    /// EnterTooltip and LeaveTooltip, and the newest tooltip shows its text beside the mouse.
    /// </summary>
    internal class EpicTooltip : Label
    {
        private static EpicTooltip _current;

        public EpicTooltip()
        {
            _current = this;
            Visible = false;
            Font = Appearances.SongStd.Regular(18);
            ForeColor = Sdk.Color.White;
            BackColor = new Sdk.Color(220, 20, 20, 20);
            Padding = new Padding(6, 6, 6, 6);
            Size = new Size(300, 80);
            TextSizing = TextSizing.FitHeight;
        }

        public static void EnterTooltip(Control sender)
        {
            var content = (sender as IEpicTooltipControl)?.TooltipContent;
            if (_current == null || string.IsNullOrWhiteSpace(content))
                return;
            _current.Text = content;
            // Left of the mouse, since the mode's panels sit on the right side of the screen.
            _current.Position = new Point(UI.MousePosition.X - _current.Size.Width - 10, UI.MousePosition.Y);
            _current.Visible = true;
        }

        public static void LeaveTooltip(Control sender)
        {
            if (_current != null)
                _current.Visible = false;
        }
    }
}
