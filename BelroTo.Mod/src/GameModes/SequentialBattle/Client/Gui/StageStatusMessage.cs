/*
 * A top-anchored 600 by 85 banner that shows a subtitle and a title for a given number of seconds
 * and fades them out over the final second. Show starts the countdown, OnFrame subtracts each
 * frame's time from it, and Hide hides the labels at once.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.GameModes.SequentialBattle.Client.Gui
{
    class StageStatusMessage : Control
    {
        private readonly Label _subTitle;
        private readonly Label _title;
        private float _duration;

        public StageStatusMessage()
        {
            Size = new Size(600, 85);
            Anchor = AnchorStyle.Top;

            _subTitle = new Label { Font = Appearances.SongStd.Regular(35), ForeColor = new Color(180, 180, 180), Size = new Size(0, 40), Dock = DockStyle.Top };

            _title = new Label { Font = Appearances.SongStd.Regular(45), ForeColor = Colors.TrueWhite, Size = new Size(0, 45), Dock = DockStyle.Fill };

            Children.Add(_subTitle, _title);
        }

        public void Show(string subTitle, string title, float duration)
        {
            _subTitle.Text = subTitle;
            _title.Text = title;
            // Full opacity is restored here because an earlier fade may have left both colors
            // partly transparent.
            _subTitle.ForeColor = _subTitle.ForeColor.Alpha(255);
            _title.ForeColor = _title.ForeColor.Alpha(255);
            _subTitle.Visible = _title.Visible = true;
            _duration = duration;
        }

        public void Hide()
        {
            _subTitle.Visible = _title.Visible = false;
        }

        protected override void OnFrame(float time)
        {
            base.OnFrame(time);

            // A duration of zero or less means no timer, so text shown with duration 0 stays on
            // screen until Hide is called.
            if (_duration <= 0)
            {
                return;
            }

            _duration -= time;

            if (_duration <= 0)
            {
                _subTitle.Visible = _title.Visible = false;
                return;
            }

            if (_duration < 1)
            {
                // Alpha tracks the remaining time: with 0.4 seconds left, 255 * 0.4 gives 102.
                _subTitle.ForeColor = _subTitle.ForeColor.Alpha((byte)(255*_duration));
                _title.ForeColor = _title.ForeColor.Alpha((byte)(255 * _duration));
            }
        }
    }
}
