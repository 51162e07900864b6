/*
 * Three controls for the old tutorial's screens. The hint box and the welcome box only hold labels
 * whose texts the owner sets through their setters; neither reads keys, and the welcome box only
 * shows the Space prompt. The escape menu is bound at construction to the tutorial it is given and
 * calls back into it from its two buttons.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Mod.GameModes.Tutorial;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Hint box of the old tutorial: the lesson's name, what to do, the objective and a progress
    /// counter, in the top left corner.
    /// </summary>
    internal class MainTutorialHint : Control
    {
        private readonly Label _header;
        private readonly Label _content;
        private readonly Label _objectives;
        private readonly Label _counter;

        public MainTutorialHint()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(420, 220);
            Position = new Point(20, 20);
            Anchor = AnchorStyle.Top | AnchorStyle.Left;

            _header = new Label(Appearances.WindowHeader) { Text = "", Dock = DockStyle.Top };
            _content = CreateText(22, 80);
            _objectives = CreateText(22, 60);
            _counter = CreateText(26, 40);

            // All four labels dock to the top, so they stack inside the 420 by 220 box.
            Children.Add(_header, _counter, _objectives, _content);
        }

        /// <summary>
        /// All body labels share the 400 width and differ only in font size and height.
        /// </summary>
        private static Label CreateText(float fontSize, float height)
        {
            return new Label
            {
                Text = "",
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(fontSize),
                TextSizing = TextSizing.Limited,
                Size = new Size(400, height),
                Dock = DockStyle.Top
            };
        }

        public void SetHeader(string text) => _header.Text = text;

        public void SetContent(string text) => _content.Text = text;

        public void SetObjectives(string text) => _objectives.Text = text;

        public void SetCounter(string text) => _counter.Text = text;

        /// <summary>
        /// Declared with new, so these hide Control's Show and Hide: a call through a Control
        /// reference runs the base methods instead.
        /// </summary>
        public new void Show() => Visible = true;

        public new void Hide() => Visible = false;
    }

    /// <summary>
    /// Centred box that introduces each lesson of the old tutorial; Space closes it.
    /// </summary>
    internal class TutorialWelcomeScreen : Control
    {
        private readonly Label _header;
        private readonly Label _content;

        public TutorialWelcomeScreen()
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(800, 300);

            // The header text is fixed; only the body text changes per lesson.
            _header = new Label(Appearances.WindowHeader) { Text = "WELCOME", Dock = DockStyle.Top };
            _content = new Label
            {
                Text = "",
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(26),
                TextSizing = TextSizing.Limited,
                Size = new Size(740, 150)
            };
            var hint = new Label
            {
                Text = "Press SPACE to continue",
                ForeColor = Color.White,
                Font = Appearances.SongStd.Regular(20),
                Size = new Size(400, 30)
            };

            Children.Add(_header);
            Children.Add(_content, Alignment.Center);
            Children.Add(hint, Alignment.BottomCenter, new Padding(0, 0, 0, 15));
        }

        public void SetHeader(string text) => _header.Text = text;

        public void SetContent(string text) => _content.Text = text;
    }

    /// <summary>
    /// Escape menu of the old tutorial: go on with the lesson, or leave to the main menu.
    /// </summary>
    internal class TutorialEscMenu : Control
    {
        public TutorialEscMenu(TutorialGameMode_Old tutorial)
        {
            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(400, 220);
            Anchor = AnchorStyle.None;
            // Centred once from the UI size at construction, e.g. a 1920 by 1080 UI gives (760,
            // 430); it is not recomputed here if the UI size changes later.
            Position = new Point((UI.Size.X - Size.Width) / 2f, (UI.Size.Y - Size.Height) / 2f);

            var header = new Label(Appearances.WindowHeader) { Text = "MENU", Dock = DockStyle.Top };
            var resume = new Label(Appearances.HudButtonSmall) { Text = "CONTINUE", Size = new Size(300, 45) };
            var exit = new Label(Appearances.HudButtonSmall) { Text = "EXIT TUTORIAL", Size = new Size(300, 45) };

            // Continue only closes the menu and leaves the lesson running.
            resume.Click += sender => tutorial.CloseMenu();
            exit.Click += sender =>
            {
                // Exit closes the menu, ends the battle and then opens the main menu, in that
                // order.
                tutorial.CloseMenu();
                BelroTo.End();
                My.MainMenu.MenuAction(false);
            };

            Children.Add(header);
            Children.Add(resume, Alignment.Center, new Padding(0, 0, 0, 30));
            Children.Add(exit, Alignment.BottomCenter, new Padding(0, 0, 0, 20));
        }
    }
}
