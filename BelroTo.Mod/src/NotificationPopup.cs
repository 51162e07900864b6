/*
 * Builds a fixed 500 by 300 message box with a header docked to the top, a content label and an OK
 * button; SetText swaps the header and body, while the owner subscribes to the public OkButton to
 * react to dismissal.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class NotificationPopup : Control
    {
        Label _header;
        Label _content;

        /// <summary>
        /// Public so a container can attach its own click handler; the popup itself never handles
        /// this click.
        /// </summary>
        public Label OkButton;

        public NotificationPopup()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(500, 300);
            Anchor = AnchorStyle.None;

            _header = new Label(Appearances.WindowHeader);
            _header.Text = "MESSAGE";
            _header.Dock = DockStyle.Top;
            _header.Font = Appearances.SongStd.Regular(25);

            _content = new Label();
            _content.Text = "";
            _content.ForeColor = Color.White;
            _content.Size = new Size(460, 200);
            _content.Font = Appearances.SongStd.Regular(25);
            _content.TextSizing = TextSizing.Limited;
            _content.Margin = new Padding(30);

            OkButton = new Label(Appearances.HudButtonSmall);
            OkButton.Text = "OK";
            OkButton.Margin = new Padding(5,0,5,0);
            OkButton.Size = new Size(200,40);

            Children.Add(_header);
            // The top padding of 30 keeps the content below the header, and the OK button sits 20
            // above the bottom edge.
            Children.Add(_content, Alignment.TopCenter, new Padding(0,30,0,0));
            Children.Add(OkButton, Alignment.BottomCenter, new Padding(0, 0, 0, 20));

        }

        public void SetText(string header, string text)
        {
            _header.Text = header;
            _content.Text = text;
        }


    }
}
