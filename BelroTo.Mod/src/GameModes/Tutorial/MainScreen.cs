/*
 * Tutorial main menu: a rotated character portrait and a line of dialogue sit on the content
 * panel, with four buttons placed in two columns and two rows. Each button only re-raises its own
 * event (AllLessons, PickLesson, Sparring or Leave), so the owner of the screen decides what each
 * choice does.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod.GameModes.Tutorial
{
    internal class MainScreen : ScreenBase
    {
        private ModelBox _portrait;
        private Label _talk;
        private Button _allLessons, _pickLesson, _sparring, _leave;

        protected override void Init()
        {
            Title = "Tutorial";

            _portrait = new ModelBox
            {
                Size = new Size(150, 150),
                Model = Assets.Get<Model>("/mod/characters/newmale/guy_rigged/dude_full"),
            };
            _portrait.Transform = _portrait.Transform.RotateUp((float)Math.PI * 0.2f);
            _portrait.Position = new Point(0, 350);
            Content.Children.Add(_portrait, Alignment.Left);
            _talk = new Label
            {
                Size = new Size(470, 150),
                Text = "Hey there, you are early. I'm not even dressed yet! But we can do some sparring if you want to.",
                ForeColor = Colors.White,
                Font = Appearances.CambriaFontType.Regular(20),
                TextAlign = Alignment.Left | Alignment.Top,
                Position = new Point(200, 350),
            };
            Content.Children.Add(_talk, Alignment.Left);
            var edge = ContentMargin.All;
            // Left column x centres two button widths plus one gap inside the content width; e.g.
            // content 680, edge 10, button 200 gives lx = (680 - 10 - 400) / 2 = 135.
            var lx = (Content.Size.Width - edge - 2 * Appearances.StandardButton.Control.Default.Size.Value.Width) / 2;
            // The right column starts one gap past the left button, so with the numbers above rx =
            // 135 + 10 + 200 = 345.
            var rx = lx + edge + Appearances.StandardButton.Control.Default.Size.Value.Width;
            // Row ry = 0 is the top and ly is one button height plus a gap lower, so Pick and
            // Leave sit on top, Teach and Sparring below.
            var ly = edge + Appearances.StandardButton.Control.Default.Size.Value.Height;
            var ry = 0;

            _allLessons = new Button(Appearances.StandardButton)
            {
                Text = "Teach me everything",
                Position = new Point(lx, ly),
            };
            // The lambdas pass this screen, not the clicked button, as the sender.
            _allLessons.Click += sender => AllLessons?.Invoke(this);
            Content.Children.Add(_allLessons);
            _pickLesson = new Button(Appearances.StandardButton)
            {
                Text = "Pick a specific lesson",
                Position = new Point(lx, ry),
            };
            _pickLesson.Click += sender => PickLesson?.Invoke(this);
            Content.Children.Add(_pickLesson);
            _sparring = new Button(Appearances.StandardButton)
            {
                Text = "Sparring",
                Position = new Point(rx, ly),
            };
            _sparring.Click += sender => Sparring?.Invoke(this);
            Content.Children.Add(_sparring);
            _leave = new Button(Appearances.StandardButton)
            {
                Text = "Leave tutorial",
                Position = new Point(rx, ry),
            };
            _leave.Click += sender => Leave?.Invoke(this);
            Content.Children.Add(_leave, Alignment.Right);
        }

        public event ControlEventHandler AllLessons;
        public event ControlEventHandler PickLesson;
        public event ControlEventHandler Sparring;
        public event ControlEventHandler Leave;
    }
}
