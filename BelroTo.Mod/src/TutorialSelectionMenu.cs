/*
 * A centred window with a header and three stacked buttons for picking a tutorial. The buttons
 * start with placeholder text. SetButton gives one of them a label and makes its click start the
 * tutorial stream whose TutorialStreamType value equals that button's index. Show and Hide only
 * toggle visibility.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Common;
using BelroTo.Mod.Gui1;
using System.Collections.Generic;
using Color = BelroTo.Sdk.Color;

namespace BelroTo.Mod
{
    public class TutorialSelectionMenu : global::BelroTo.Sdk.Gui.Control
    {
        public const int NUMBER_OF_BUTTONS = 3;

        public const float HEIGHT = 350;
        public const float WIDTH = 400;

        private Label _header;

        private List<Button> _buttons = new List<Button>();

        public TutorialSelectionMenu()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(WIDTH, HEIGHT);
            Anchor = AnchorStyle.None;
            // The window is centred once, from the UI size at construction. For example, a
            // 1920x1080 UI gives a position of (760, 365).
            Position = new Sdk.Gui.Point((Sdk.Internals.UI.Size.X - WIDTH) / 2, (Sdk.Internals.UI.Size.Y - HEIGHT) / 2);
            _header = new Label()
            {
                Appearance = Appearances.WindowHeader,
                ForeColor = Colors.DimWhite,
                Text = "Select A Tutorial",
                Font = Appearances.SongStd.Bold(30),
                Size = new Size(WIDTH - 30, 50),
                Dock = DockStyle.Top,
                Padding = new Padding(0, 0, 0, 15),
                TextSizing = Sdk.Internals.TextSizing.Original,
            };
            Children.Add(_header);

            // Each button is docked to the top, so the buttons stack below the header in creation
            // order.
            for (int i = 0; i < NUMBER_OF_BUTTONS; i++)
            {
                Button b = new Button(Appearances.HudButton)
                {
                    Text = "BUTTON" + i,
                    Dock = DockStyle.Top,
                    Size = new Size(370, 75),
                    Font = Appearances.SongStd.Regular(30),
                    ForeColor = Colors.White,
                    Margin = new Padding(30, 10, 30, 10),
                };
                Children.Add(b);
                _buttons.Add(b);
            }
        }

        /// <summary>
        /// index must lie in the range 0 to NUMBER_OF_BUTTONS - 1. Each call adds another click
        /// handler and keeps the earlier ones.
        /// </summary>
        public void SetButton(int index, string text)
        {
            _buttons[index].Text = text;
            // The index is cast straight to the enum, so the order of the buttons follows the
            // order of the TutorialStreamType values.
            _buttons[index].Click += delegate { BelroTo.Tutorial.TutorialClientController.StartTutorialStream((TutorialClientController.TutorialStreamType)index); };
        }

        public void SetHeader(string text)
        {
            _header.Text = text;
        }

        public void Hide()
        {
            Visible = false;
        }

        public void Show()
        {
            Visible = true;
        }
    }
}
