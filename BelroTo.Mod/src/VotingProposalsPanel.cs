/*
 * Keeps a queue of timed text rows in a vertical panel. Add formats a proposal, evicts the oldest
 * row once five are shown, and appends the new row with its expiry time. A per-frame handler drops
 * rows from the front once Engine.Time reaches that time. Rows join at the back and leave at the
 * front, so the first entry is always the oldest.
 */
using System.Collections.Generic;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// List of the latest vote proposals ("A proposes to kick B 4/7"), newest at the bottom. A row
    /// is removed SHOW_TIME seconds after it was added, or when more than MAX_ITEMS are shown.
    /// </summary>
    public class VotingProposalsPanel : FlowLayoutPanel
    {
        public enum Type
        {
            Kick,
            Ban,
            Mute
        }

        public class Person
        {
            public bool IsPlayer;
            public string Name;
            public Color Color;
        }

        public class Item
        {
            public Type Type;
            public Person Offender;
            public Person Victim;
            public int ProposalCount;
            public int CountToInitiate;
        }

        private const float SHOW_TIME = 10f;
        private const int MAX_ITEMS = 5;
        private const float ROW_HEIGHT = 36f;

        /// <summary>
        /// Pairs each row's label with the Engine.Time at which it expires, in the same order as
        /// the panel's children.
        /// </summary>
        private readonly List<KeyValuePair<Label, double>> _rows = new List<KeyValuePair<Label, double>>();

        public VotingProposalsPanel()
        {
            FlowDirection = FlowDirection.UpToDown;
            // Tall enough for exactly MAX_ITEMS rows: 5 × 36 = 180.
            Size = new Size(450f, ROW_HEIGHT * MAX_ITEMS);
            // Hooks RemoveExpiredRows to the start of each game frame, so rows expire without any
            // further call.
            BattleEvent.GameFrameStarted(RemoveExpiredRows, true);
        }

        public void Add(Item item)
        {
            // Evicting at the limit keeps at most MAX_ITEMS rows, so a sixth Add first removes the
            // oldest row.
            if (_rows.Count == MAX_ITEMS)
            {
                RemoveRow();
            }
            // Each name carries its own colour code and white is restored after it. For example,
            // offender A, type Kick, victim B and counts 4 of 7 give "A proposes to kick B 4/7".
            string text = Name(item.Offender) + TextHelper.GetColor(Color.White) + " proposes to " + item.Type.ToString().ToLower() + " "
                + Name(item.Victim) + TextHelper.GetColor(Color.White) + " " + item.ProposalCount + "/" + item.CountToInitiate;
            var row = new Label
            {
                Text = text,
                Font = Appearances.SongStd.Regular(22f),
                ForeColor = Color.White,
                BackColor = Color.Black.Alpha(128),
                Size = new Size(450f, ROW_HEIGHT),
                TextAlign = Alignment.MiddleRight
            };
            Children.Add(row);
            _rows.Add(new KeyValuePair<Label, double>(row, Engine.Time + SHOW_TIME));
        }

        private static string Name(Person person)
        {
            return TextHelper.GetColor(person.Color) + (person.IsPlayer ? "You" : person.Name);
        }

        private void RemoveExpiredRows(float time)
        {
            // Stops at the first row that has not expired, since later rows expire later. The
            // count check ends the loop on an empty list.
            while (_rows.Count > 0 && _rows[0].Value <= Engine.Time)
            {
                RemoveRow();
            }
        }

        private void RemoveRow()
        {
            // Removes the label from the panel and its entry from _rows together, so the two stay
            // aligned.
            Children.Remove(_rows[0].Key);
            _rows.RemoveAt(0);
        }
    }
}
