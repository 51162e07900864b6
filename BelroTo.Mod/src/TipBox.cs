/*
 * A label that shows a random gameplay tip under a "TIP" header and fades in and out. Show picks a
 * tip, starts the reveal clock and schedules Hide after SHOW_TIME seconds. Hide clears the shown
 * flag and records the hide time. Every game frame, Update derives an alpha from the time elapsed
 * over FADE_TIME and applies it to the header and body text, and half of it to the background.
 * Once the fade-out ends, it makes the box invisible.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Gui;
using System.Collections.Generic;
using System;
using BelroTo.Mod.Systems.MainMenu;

namespace BelroTo.Mod
{
    public class TipBox : Label
    {

        public List<string> Tips = new List<string>();
        public const float SHOW_TIME = 20;
        private const float FADE_TIME = 1;
        private float _revealTime;
        private float _hiddenTime;
        private bool shown;

        private Label _header;

        private System.Random _random = new Random();

        public TipBox()
        {
            // Key names are read once here, so a later rebinding does not change these texts.
            Tips.Add("You can hold " + KeyBindingsScreen.GetKeyCodeString(MappedInputKey.Reveal_Flags) + " reveal all flags!");
            Tips.Add("You can press " + KeyBindingsScreen.GetKeyCodeString(MappedInputKey.Call_To_Action) + " on a point on the map or whilst near a point to send a call to action to your team!");
            Tips.Add("When the attackers capture all points surrounding a defender's point, defenders will spawn much slower than usual.");
            Tips.Add("There are crates by each point that allow you to restock on projectiles for your bow or crossbow.");

            _header = new Label()
            {
                Appearance = Gui1.Appearances.WindowHeader,
                ForeColor = Gui1.Colors.DimWhite,
                Font = Gui1.Appearances.SongStd.Bold(30),
                Size = new Size(700, 50),
                Text = "TIP",
                Dock = DockStyle.Top,
                Padding = new Padding(0, 0, 0, 15),
                TextSizing = TextSizing.FixedSize,
            };

            Size = new Size(800, 120);
            Anchor = AnchorStyle.Top;
            ForeColor = Color.White;
            Visible = false;
            Font = Gui1.Appearances.SongStd.Regular(25);
            TextSizing = TextSizing.FixedLines;
            Padding = new Padding(25, 0, 25, 0);

            Children.Add(_header);

            BattleEvent.GameFrameStarted(Update);
        }

        public void Show()
        {
            Visible = true;
            shown = true;
            ForeColor = Color.White.Alpha(0);
            BackColor = Color.Black.Alpha(0);
            // Random.Next(Count) gives an index from 0 to Count minus one; an empty Tips list
            // would make the index throw.
            Text = Tips[_random.Next(Tips.Count)];

            BattleEvent.TimedEvent(Hide, SHOW_TIME);
            _revealTime = (float)World.Time;
        }

        private void Update(float time)
        {
            if (shown)
            {
                // Example: 0.4 seconds after Show gives an alpha of 0.4 and a background alpha of
                // 0.2. After one second, the last applied values stay.
                float fade_alpha = ((float)World.Time - _revealTime) / FADE_TIME;

                if (fade_alpha <= 1)
                {
                    _header.ForeColor = Color.White.Alpha(fade_alpha);
                    ForeColor = Color.White.Alpha(fade_alpha);
                    BackColor = Color.Black.Alpha(fade_alpha * .5f);
                }
            }

            else
            {
                // Example: 0.3 seconds after Hide gives 0.7. At one second or more it reaches 0
                // and the box is hidden.
                float fade_alpha = (1 - ((float)World.Time - _hiddenTime) / FADE_TIME);

                if (fade_alpha <= 0)
                {
                    Visible = false;
                }
                else
                {
                    _header.ForeColor = Color.White.Alpha(fade_alpha);
                    ForeColor = Color.White.Alpha(fade_alpha);
                    BackColor = Color.Black.Alpha(fade_alpha * .5f);
                }
            }


        }

        private void Hide(float time)
        {
            shown = false;
            _hiddenTime = (float)World.Time;
            BattleEvent.TimedEvent(Hide, SHOW_TIME, false);
        }
    }
}
