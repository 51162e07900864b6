/*
 * Builds a fixed-size window whose two labels stack top to bottom: a bold orange speaker line and
 * a taller area for the body text. Callers change only the label text, through the two setters.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod
{
    /// <summary>
    /// Window with the tutorial's spoken line: the speaker as header and the dialogue text below.
    /// </summary>
    public class TutorialDialoguePopup : FlowLayoutPanel
    {
        private readonly Label _header;
        private readonly Label _content;

        public TutorialDialoguePopup()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            FlowDirection = FlowDirection.UpToDown;
            // Both labels are 400 wide inside the 420 window, and their heights of 40 + 170 leave
            // 10 of the 220 height spare.
            Size = new Size(420f, 220f);
            _header = new Label
            {
                Font = Appearances.SongStd.Bold(28f),
                ForeColor = new Color(225, 91, 8),
                Size = new Size(400f, 40f),
                TextAlign = Alignment.TopLeft
            };
            _content = new Label
            {
                Font = Appearances.SongStd.Regular(22f),
                ForeColor = Color.White,
                Size = new Size(400f, 170f),
                TextAlign = Alignment.TopLeft
            };
            Children.Add(_header, _content);
        }

        public void SetHeader(string text) { _header.Text = text; }

        public void SetContent(string text) { _content.Text = text; }
    }
}
