/*
 * Builds a fixed 420 by 260 window that stacks four labels from top to bottom. The setters only
 * replace label text, and Show and Hide only switch visibility.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod
{
    /// <summary>
    /// Window showing the current objective: a header, a description, the objective itself and
    /// a progress counter ("2/5", empty for none). Used by the tutorial and the lobby.
    /// </summary>
    public class ObjectivePopup : FlowLayoutPanel
    {
        private readonly Label _header;
        private readonly Label _content;
        private readonly Label _objectives;
        private readonly Label _counter;

        public ObjectivePopup()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            FlowDirection = FlowDirection.UpToDown;
            Anchor = AnchorStyle.Top | AnchorStyle.Right;
            Size = new Size(420f, 260f);
            // The label heights 40, 130, 50 and 30 add up to 250, which fits inside the window's
            // 260; only the header uses the larger size of 28.
            _header = CreateLabel(Appearances.SongStd.Bold(28f), 40f, new Color(225, 91, 8));
            _content = CreateLabel(Appearances.SongStd.Regular(22f), 130f, Color.White);
            _objectives = CreateLabel(Appearances.SongStd.Bold(22f), 50f, Color.White);
            _counter = CreateLabel(Appearances.SongStd.Regular(22f), 30f, Color.White);
            // The order given to Children.Add is the display order in the flow layout.
            Children.Add(_header, _content, _objectives, _counter);
        }

        /// <summary>
        /// All labels share a width of 400, 20 less than the window, and top-left alignment; only
        /// font, height and color differ.
        /// </summary>
        private static Label CreateLabel(Font font, float height, Color color)
        {
            return new Label
            {
                Font = font,
                ForeColor = color,
                Size = new Size(400f, height),
                TextAlign = Alignment.TopLeft
            };
        }

        public void SetHeader(string text) { _header.Text = text; }

        public void SetContent(string text) { _content.Text = text; }

        public void SetObjectives(string text) { _objectives.Text = text; }

        public void SetCounter(string text) { _counter.Text = text; }

        public void Show() { Visible = true; }

        public void Hide() { Visible = false; }
    }
}
