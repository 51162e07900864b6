/*
 * An abstract screen panel with a title and a description at the top, a 60-pixel button strip at
 * the bottom, and a content panel that fills the rest, all inside a gray 2-pixel outset border
 * with 10 pixels of padding. Subclasses fill Content and Buttons and set Title and Description
 * from Init, which the constructor calls last, once every child exists.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using static BelroTo.Sdk.Gui.DefaultAppearances;

namespace BelroTo.Mod.GameModes.SequentialBattle.Client.Gui
{
    abstract class ScreenBase : Panel
    {
        private readonly Label _description;
        private readonly Label _title;

        public ScreenBase()
        {
            _title = new Label
            {
                Text = "Title",
                Font = DefaultAppearances.FontType.Regular(30),
                Size = new Size(100, 30),
                TextAlign = Alignment.Left,
                Dock = DockStyle.Top
            };

            _description = new Label
            {
                Text = "Description.",
                Font = DefaultAppearances.FontType.Regular(15),
                Size = new Size(100, 15),
                TextAlign = Alignment.Left,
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
            ControlStyle = new Style { Skin = Skin.CreateSimpleOutsetBorder(2, Color.Gray) };
            Padding = new Padding(10);
            
            Size = new Size(900, 500);

            // Init runs before any derived constructor body, so an Init override cannot rely on
            // fields that a subclass sets in its own constructor.
            Init();
        }

        protected string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; }
        }

        protected string Description
        {
            get { return _description.Text; }
            set { _description.Text = value; }
        }

        protected Panel Content { get; }

        protected Panel Buttons { get; }

        protected virtual void Init()
        {
        }
    }
}
