/*
 * Second demonstration lesson, identical in behaviour to the first: a centred countdown label that
 * removes itself and raises Ended once ten units of world time have passed since Start.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System.Collections.Generic;

namespace BelroTo.Mod.GameModes.Tutorial
{
    internal class Test2Lesson : LessonBase
    {
        double _stopAt;
        Label _timer;

        public Test2Lesson(TutorialClient client) : base(client)
        {
        }

        public override string Name => "Test Lesson #2";

        public override string Summary => "This is the summary for test lesson #2.";

        public override void Start()
        {
            base.Start();
            _timer = new Label
            {
                Size = new Size(100, 30),
                ForeColor = Colors.White,
            };
            Client.Gui.Add(_timer, Alignment.Center);
            _stopAt = World.Time + 10;
        }
        public override void Update(float time)
        {
            // The label is rewritten on every tick, and the remaining time is shown without
            // decimals, e.g. 7.2 left shows as 7s.
            _timer.Text = string.Format("{0} ends in {1:0}s.", Name, (_stopAt - World.Time));
            if (World.Time >= _stopAt)
            {
                // The timer is taken off the GUI and cleared before Ended fires; Abort and End
                // perform the same removal for stops from outside.
                CleanUp();
                RaiseEnded();
            }
        }
        public override void Abort()
        {
            CleanUp();
        }
        public override void End()
        {
            CleanUp();
        }
        private void CleanUp()
        {
            Client.Gui.Children.Remove(_timer);
            _timer = null;
        }
    }
}
