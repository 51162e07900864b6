/*
 * Shows a three-line wave status panel in the top-right corner of the game GUI and refreshes it on
 * every frame. The constructor builds a header, a castle HP label and a remaining-attackers label,
 * stacks them top to bottom, adds the panel to BelroTo.Game.NewGui and subscribes UpdateSideLog to
 * GameFrameStarted, so creating an instance is enough to show it and keep it updated.
 */
using System;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Common;
using BelroTo.Sdk.Internals;
using Color = BelroTo.Sdk.Color;
using BelroTo.Mod.Gui1;


namespace BelroTo.Mod
{
    public class WavesSideLog : FlowLayoutPanel
    {
        private Label _header;
        private Label _hp;
        private Label _bots;
        private const float WIDTH = 350f;

        public WavesSideLog()
        {
            Anchor = AnchorStyle.Bottom;
            Dock = DockStyle.None;
            WidthTransform = DimensionTransform.Fill;
            FlowDirection = FlowDirection.UpToDown;
            Size = new Size(WIDTH, 500f);
            // These initial texts are placeholders that the first frame update overwrites on all
            // three labels.
            _header = new Label()
            {
                Text = "WAVE 1",
                Appearance = Appearances.WindowHeader,
                ForeColor = new Color(225, 91, 8),
                Font = Appearances.SongStd.Bold(30f),
                Size = new Size(320f, 40f),
                Dock = DockStyle.Top,

                BackColor = Color.Black.Alpha(0.7f),
                TextAlign = Alignment.CenterRight,
                TextSizing = TextSizing.None
            };
            _hp = new Label()
            {
                Text = "Castle Integrity: 3/3",
                Appearance = Appearances.WindowHeader,
                ForeColor = Colors.White,
                Font = Appearances.SongStd.Regular(25f),
                Size = new Size(320f, 40f),
                Dock = DockStyle.Top,

                BackColor = Color.Black.Alpha(0.7f),
                TextAlign = Alignment.CenterRight,
                TextSizing = TextSizing.None
            };
            _bots = new Label()
            {
                Text = "Bots Remaining: 5",
                Appearance = Appearances.WindowHeader,
                ForeColor = Colors.White,
                Font = Appearances.SongStd.Regular(25f),
                Size = new Size(320f, 40f),
                Dock = DockStyle.Top,

                BackColor = Color.Black.Alpha(0.7f),
                TextAlign = Alignment.CenterRight,
                TextSizing = TextSizing.None
            };
            Children.Add(_header, _hp, _bots);
            BelroTo.Game.NewGui.Add(this, Alignment.TopRight, new Padding(5f, 5f, 0f, 0f));

            BattleEvent.GameFrameStarted(UpdateSideLog, true);

        }

        private void UpdateSideLog(float time)
        {
            var controller = BelroTo.Waves.WavesClientController;
            // Mathf.Max keeps the displayed wave at 1 or higher, so a CurrentWave of 0 shows as
            // Wave 1.
            _header.Text = "Wave " + Mathf.Max(controller.CurrentWave, 1f);
            // The maximum is fixed at 10 and TextHelper.GetColor's markup for (255, 214, 0) goes
            // before the current value, e.g. CastleHP 7 reads Castle Integrity: 7/10 with the
            // color markup placed before the 7.
            _hp.Text = "Castle Integrity: " + TextHelper.GetColor(new Color(255, 214, 0)) + controller.CastleHP + "/" + 10;
            // Bots are counted as living agents with no Player, found by scanning every agent in
            // the world on each frame.
            _bots.Text = "Attackers Remaining: " + World.Agents.Where(a => a.Player == null && a.IsAlive).Count();
        }

    }
}
