/*
 * Lays out a bordered, padded window that is 600 wide and as tall as the UI. A title and a
 * description are docked at the top, a 60-high button strip at the bottom, and a content panel
 * fills the rest. Subclasses fill Content and Buttons by overriding Init and set the texts through
 * Title and Description.
 */
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.ScreenBase
{
    abstract class RightWindow : Panel
    {
        private readonly Label _description;

        protected string Description
        {
            get { return _description.Text; }

            set { _description.Text = value; }
        }

        private readonly Label _title;

        protected string Title
        {
            get { return _title.Text; }

            set { _title.Text = value; }
        }

        protected Panel Content { get; }
        protected Panel Buttons { get; }

        public RightWindow()
        {
            _title = new Label
            {
                Text = "Title",
                Font = DefaultAppearances.FontType.Regular(30),
                Size = new Size(100, 30),
                TextAlign = Alignment.MiddleLeft,
                Dock = DockStyle.Top
            };

            _description = new Label
            {
                Text = "Description.",
                Font = DefaultAppearances.FontType.Regular(15),
                Size = new Size(100, 15),
                TextAlign = Alignment.MiddleLeft,
                Margin = new Padding(0, 5, 0, 0),
                Dock = DockStyle.Top
            };

            Buttons = new Panel
            {
                Size = new Size(100, 60),
                Dock = DockStyle.Bottom
            };

            Content = new Panel
            {
                Dock = DockStyle.Fill
            };

            Children.Add(_title, _description, Buttons, Content);

            ControlStyle = new Style
            {
                Skin = Skin.CreateSimpleOutsetBorder(2f, Sdk.Color.Gray)
            };

            Padding = new Padding(10);
            Size = new Size(600, Sdk.Internals.UI.Size.Y);

            // Init runs here, inside the base constructor and before any derived constructor body.
            // An override therefore cannot yet see fields that the subclass assigns in its own
            // constructor.
            Init();
        }

        protected virtual void Init()
        {

        }
    }
}
