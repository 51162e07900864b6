/*
 * A centered 400 by 65 hint that tells a waiting player when, or whether, they can spawn, using a
 * gray subtitle, a white title and a gray bottom line. Show takes a respawn value where -3, -2, -1
 * and 0 are special codes and any other value is a count of seconds. Every call to Show makes the
 * control visible, and Hide only hides it.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.GameModes.SequentialBattle.Client.Gui
{
    class SpawnHint : Control
    {
        private readonly Label _subTitle;
        private readonly Label _title;
        private readonly Label _subTitle2;

        public SpawnHint()
        {
            Size = new Size(400, 65);
            Anchor = AnchorStyle.Center;

            _subTitle = new Label { Font = Appearances.SongStd.Regular(25), ForeColor = new Color(180, 180, 180), Size = new Size(0, 40), Dock = DockStyle.Top };

            _title = new Label { Font = Appearances.SongStd.Regular(35), ForeColor = Colors.TrueWhite, Size = new Size(0, 45), Dock = DockStyle.Fill };

            _subTitle2 = new Label { Font = Appearances.SongStd.Regular(25), ForeColor = new Color(180, 180, 180), Size = new Size(0, 30), Dock = DockStyle.Bottom };

            Children.Add(_subTitle, _title, _subTitle2);
        }

        /// <summary>
        /// The codes pick fixed messages: -3 means the battle has already begun, -2 means no
        /// respawns are left here, -1 means spawn on demand (GetRespawnIn returns -1 when no spawn
        /// point is chosen), and 0 means spawning is imminent. Any other value is shown as a count,
        /// so 7 gives SPAWN IN 7.
        /// </summary>
        public void Show(int respawnIn)
        {
            if (respawnIn == -3)
            {
                _subTitle.Text = "YOU ARE LATE";
                _title.Text = "THE BATTLE HAS ALREADY BEGUN";
                // The bottom line is cleared here so the key hint written by the -1 branch does
                // not linger from an earlier call.
                _subTitle2.Text = "";
            }

            else if (respawnIn == -2)
            {
                _subTitle.Text = "YOU HAVE NO RESPAWNS";
                _title.Text = "LEFT FOR THIS AREA";
                _subTitle2.Text = "";
            }

            else if (respawnIn == -1)
            {
                _subTitle.Text = "PRESS";
                _title.Text = "SPACE TO SPAWN";
                _subTitle2.Text = "PRESS E TO SPAWN AUTOMATICALLY";
            }

            else if (respawnIn == 0)
            {
                _subTitle.Text = "YOU WILL";
                _title.Text = "SPAWN IN A MOMENT";
                _subTitle2.Text = "";
            }

            else
            {
                _subTitle.Text = "YOU WILL";
                _title.Text = string.Format("SPAWN IN {0}", respawnIn);
                _subTitle2.Text = "";
            }

            Visible = true;
        }

        public void Hide()
        {
            Visible = false;
        }
    }
}
