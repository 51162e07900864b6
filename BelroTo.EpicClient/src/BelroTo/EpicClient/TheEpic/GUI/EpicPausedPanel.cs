using System;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;

namespace BelroTo.EpicClient.TheEpic.GUI
{
    /// <summary>
    /// Banner shown while the campaign is paused: the reason and when it goes on. It hides itself
    /// once the end has passed.
    /// </summary>
    internal class EpicPausedPanel : Label
    {
        private DateTime _end;

        public EpicPausedPanel()
        {
            Visible = false;
            Dock = DockStyle.Top;
            Size = new Size(600, 60);
            Font = Appearances.SongStd.Regular(24);
            ForeColor = Sdk.Color.White;
            BackColor = new Sdk.Color(180, 80, 20, 20);
            TextAlign = Alignment.MiddleCenter;
        }

        /// <summary>
        /// The end is in UTC, as the server sends it.
        /// </summary>
        public void Paused(string reason, DateTime end)
        {
            _end = end;
            Text = "PAUSED: " + reason + " (until " + end.ToLocalTime().ToString("g") + ")";
            Visible = DateTime.UtcNow < _end;
        }

        protected override void OnFrame(float time)
        {
            base.OnFrame(time);
            if (Visible && DateTime.UtcNow >= _end)
                Visible = false;
        }
    }
}
