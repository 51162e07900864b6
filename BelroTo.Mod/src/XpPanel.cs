/*
 * Shows recent XP and CP rewards as timed lines in a panel placed at the bottom right of the given
 * GUI. The two reward handlers format the amount and reward kind and pass them to AddLine. AddLine
 * evicts the oldest line once six are shown, appends the new label and records when it expires. A
 * per-frame handler then removes lines from the front once Engine.Time reaches that time.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Color = BelroTo.Sdk.Color;

namespace BelroTo.Mod.Battlegrounds.Logic.Gui
{
    /// <summary>
    /// HUD list of the XP and CP the player just received, newest at the bottom; each line is
    /// removed SHOW_TIME seconds after it arrived.
    /// </summary>
    public class XpPanel
    {
        private const float SHOW_TIME = 5f;
        private const int MAX_LINES = 6;

        /// <summary>
        /// Pairs each label with its expiry time, oldest first, in the same order as the panel's
        /// children.
        /// </summary>
        private readonly List<KeyValuePair<Label, double>> _lines = new List<KeyValuePair<Label, double>>();

        public FlowLayoutPanel Panel { get; }

        public XpPanel(GuiManager gui)
        {
            // The height fits MAX_LINES rows at 40 each, 240 in all, while each label is only 36
            // high.
            Panel = new FlowLayoutPanel()
            {
                FlowDirection = FlowDirection.UpToDown,
                Size = new Size(300f, 40f * MAX_LINES)
            };
            gui.Add(Panel, Alignment.BottomRight, new Padding(0f, 0f, 5f, 120f));
            // Hooks RemoveExpiredLines to the start of each game frame.
            BattleEvent.GameFrameStarted(RemoveExpiredLines, true);
        }

        public void OnXpReceived(object sender, Tuple<int, XpRewards> reward)
        {
            // For example, a reward of 50 gives "+50 XP  " followed by the XpRewards value as
            // text, in yellow.
            AddLine("+" + reward.Item1 + " XP  " + reward.Item2, new Color(255, 214, 0));
        }

        public void OnCpRecieved(object sender, Tuple<int, CpRewards> reward)
        {
            AddLine("+" + reward.Item1 + " CP  " + reward.Item2, Color.White);
        }

        private void AddLine(string text, Color color)
        {
            // At the cap the oldest line goes first, so no more than MAX_LINES lines are ever
            // shown.
            if (_lines.Count == MAX_LINES)
            {
                RemoveLine();
            }
            var label = new Label()
            {
                Text = text,
                ForeColor = color,
                Font = Appearances.SongStd.Regular(22f),
                Size = new Size(300f, 36f),
                Dock = DockStyle.Top,
                BackColor = Color.Black.Alpha(128),
                TextAlign = Alignment.CenterRight,
                TextSizing = TextSizing.None
            };
            Panel.Children.Add(label);
            _lines.Add(new KeyValuePair<Label, double>(label, Engine.Time + SHOW_TIME));
        }

        private void RemoveExpiredLines(float time)
        {
            // Lines expire in the order they were added, so the loop stops at the first one still
            // due. Several lines that arrived in the same frame all leave together five seconds
            // later.
            while (_lines.Count > 0 && _lines[0].Value <= Engine.Time)
            {
                RemoveLine();
            }
        }

        private void RemoveLine()
        {
            Panel.Children.Remove(_lines[0].Key);
            _lines.RemoveAt(0);
        }
    }
}
