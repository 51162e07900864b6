/*
 * Shows a semi-transparent panel at the left edge for a vote in progress and then for its outcome.
 * In voting mode it shows the subject, the F1 and F2 hints and a yes/no tally. In results mode it
 * shows only the result label and starts a countdown in OnFrame that hides the panel when it runs
 * out. Callers fill the labels through SetSubject, SetVoteNumbers, SetResults and SetSwapMessage.
 * The constructor builds every label but leaves the panel hidden.
 */
using System;
using BelroTo;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class VotingPanel : Control
    {
        Label _subject;
        Label _help1;
        Label _help2;
        Label _result;

        public const float WIDTH = 350;
        public const float HEIGTH = 235;

        Label _yesNo;
        /// <summary>
        /// Time left before auto-hide in results mode, in the units OnFrame receives; -1 or any
        /// other non-positive value means no countdown is running.
        /// </summary>
        float _duration;

        public VotingPanel()
        {
            _duration = -1;

            ControlStyle = Gui1.Appearances.WindowThinBorderWithMinShadow;
            BackColor = Gui1.Colors.Black.Alpha(128);
            Size = new Size(WIDTH, HEIGTH);
            Anchor = AnchorStyle.Left;
            // The vertical position is half the UI height read once at construction, so it is not
            // recomputed later.
            Position = new Point(10, UI.Size.Y / 2);

            _subject = new Label();
            _subject.Appearance = Gui1.Appearances.WindowHeader;
            _subject.Font = Gui1.Appearances.SongStd.Regular(35);
            _subject.TextSizing = TextSizing.Multiline;
            _subject.Size = new Size(WIDTH, 70);
            _subject.Dock = DockStyle.Top;
            _subject.ForeColor = Gui1.Colors.DimWhite;

            _help1 = new Label();
            _help1.Font = Gui1.Appearances.SongStd.Regular(35);
            _help1.TextSizing = TextSizing.Single;
            _help1.Size = new Size(WIDTH, 40);
            _help1.Dock = DockStyle.Top;
            _help1.TextAlign = Alignment.Center;
            _help1.ForeColor = Gui1.Colors.DimWhite;
            _help1.Text = "Press F1 to vote YES";

            _help2 = new Label();
            _help2.Font = Gui1.Appearances.SongStd.Regular(35);
            _help2.TextSizing = TextSizing.Single;
            _help2.Size = new Size(WIDTH, 40);
            _help2.Dock = DockStyle.Top;
            _help2.TextAlign = Alignment.Center;
            _help2.ForeColor = Gui1.Colors.DimWhite;
            _help2.Text = "Press F2 to vote NO";

            _yesNo = new Label();
            _yesNo.Font = Gui1.Appearances.SongStd.Bold(50);
            _yesNo.TextSizing = TextSizing.Multiline;
            _yesNo.Size = new Size(WIDTH, 50);
            _yesNo.Dock = DockStyle.Bottom;
            _yesNo.ForeColor = Color.Red;

            _result = new Label();
            _result.Appearance = Gui1.Appearances.WindowHeader;
            _result.Font = Gui1.Appearances.SongStd.Regular(35);
            _result.TextSizing = TextSizing.Multiline;
            _result.Size = new Size(WIDTH, 35);
            _result.Dock = DockStyle.Fill;
            _result.ForeColor = Gui1.Colors.DimWhite;

            Children.Add(new Control[] { _subject, _help1, _help2, _yesNo, _result });

            // SwitchToVoting calls Show, so Visible is set false afterwards to make the panel
            // start hidden.
            SwitchToVoting();
            Visible = false;
        }

        /// <summary>
        /// Restores the voting layout and shows the panel; the labels keep whatever text was last
        /// set.
        /// </summary>
        public void SwitchToVoting()
        {
            _subject.Visible = _help1.Visible = _help2.Visible = _yesNo.Visible = true;
            _result.Visible = false;


            Show();
        }

        /// <summary>
        /// With the default 5, OnFrame hides the panel once the frame times add up to 5; a duration
        /// of 0 or less never starts a countdown, so the panel stays up until Hide.
        /// </summary>
        public void SwitchToResults(float duration = 5)
        {
            _duration = duration;
            _subject.Visible = _help1.Visible = _help2.Visible = _yesNo.Visible = false;
            _result.Visible = true;

            Show();
        }

        public void SetSubject(string subject)
        {
            _subject.Text = subject;
        }

        public void SetVoteNumbers(int yes, int no)
        {
            _yesNo.Text = $"YES: {yes}   NO: {no}";
        }

        public void SetResults(string res)
        {
            _result.Text = res;
        }

        /// <summary>
        /// Appends after a leading space, so it belongs after SetResults; each call adds more text
        /// to the result.
        /// </summary>
        public void SetSwapMessage(string message)
        {
            _result.Text += " " + message;
        }

        public void Hide()
        {
            Visible = false;
        }

        public void Show()
        {
            Visible = true;
        }

        protected override void OnFrame(float time)
        {
            base.OnFrame(time);
            // Counts down only while positive; once the value reaches zero or below it stays
            // there, so later frames skip this block.
            if (_duration > 0)
            {
                _duration -= time;
                if (_duration <= 0)
                {
                    Visible = false;
                }
            }
        }
    }
}
