/*
 * Client GUI that shows up to four capture progress rows stacked in a vertical layout near the top
 * left. Each row is a fixed slot that pairs a point id with a CapturingProgressSinglePanel. A free
 * slot holds id -1, and _panelsShown counts the filled slots, which are kept at the front of the
 * list. SetProgress claims the next free slot for a point it has not seen, and
 * HidePanelWithProgress closes the gap left by a hidden point by shifting later rows forward.
 */
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    internal class CapturingProgressPanel : GuiPanel
    {
        private const int MaxCapturingCount = 4;
        /// <summary>
        /// Tuples are immutable, so changing a slot's point id means replacing the tuple while
        /// keeping its panel.
        /// </summary>
        private readonly List<Tuple<int, CapturingProgressSinglePanel>> _panels = new List<Tuple<int, CapturingProgressSinglePanel>>();

        public CapturingProgressPanel()
        {
            GuiVBoxLayout layout = new GuiVBoxLayout();
            // All four rows are created up front and hidden. No row is created or destroyed later.
            for (int i = 0; i < MaxCapturingCount; i++)
            {
                _panels.Add(new Tuple<int, CapturingProgressSinglePanel>(-1, new CapturingProgressSinglePanel()));
            }
            for (int j = 0; j < MaxCapturingCount; j++)
            {
                Tuple<int, CapturingProgressSinglePanel> panel = _panels[j];
                panel.Item2.Visible = false;
                layout.AddChild(panel.Item2);
            }

            layout.VerticalAlignment = GuiVerticalAlignment.Top;
            layout.Spacing = 2;
            layout.PositionCorner = GuiLayoutPositionCorner.TopLeft;
            Layout = layout;
            VerticalAlignment = GuiVerticalAlignment.Disabled;
            // With vertical alignment disabled, the panel is placed at the fixed point 35, 80.
            Position = new GuiPoint(35, 80);
        }

        public void SetProgress(
            int pointId,
            int progress,
            int ownerCount,
            int attackerCount,
            bool isAttacker
        )
        {
            // FirstOrDefault returns null when no slot holds pointId, and that null selects the
            // claim branch.
            Tuple<int, CapturingProgressSinglePanel> panel = _panels.FirstOrDefault(entry => entry.Item1 == pointId);
            if (panel == null)
            {
                // The new point takes the slot at index _panelsShown, just after the filled ones,
                // and the count grows by one.
                int i = _panelsShown++;
                panel = _panels[i];
                _panels[i] = new Tuple<int, CapturingProgressSinglePanel>(pointId, panel.Item2);
                panel = _panels[i];
                Engine.Log(LogType.Normal, "Showing capture panel, shown: " + _panelsShown);
            }
            panel.Item2.SetProgress(progress, ownerCount, attackerCount, isAttacker);
        }

        /// <summary>
        /// Number of filled slots, which is also the index of the next free one.
        /// </summary>
        private int _panelsShown = 0;

        /// <summary>
        /// Example: ids 7, 9, 12, -1 with three shown. Hiding 9 copies slot 2's id and values into
        /// slot 1, then clears and hides slot 2 as the last shown slot. The result is 7, 12, -1, -1
        /// with two shown. An id that is not present leaves the slots and the count unchanged.
        /// </summary>
        public void HidePanelWithProgress(int pointId)
        {
            bool wasVisible = false;
            for (int i = 0; i < _panels.Count; i++)
            {
                var slot = _panels[i];
                if (slot.Item1 == pointId)
                    wasVisible = true;
                // Slots before the hidden point keep their contents.
                if (!wasVisible)
                    continue;
                if (i + 1 == _panelsShown)
                {
                    _panels[i] = new Tuple<int, CapturingProgressSinglePanel>(-1, slot.Item2);
                    slot.Item2.Visible = false;
                    break;
                }
                var nextPanel = _panels[i + 1].Item2;
                _panels[i] = new Tuple<int, CapturingProgressSinglePanel>(_panels[i + 1].Item1, slot.Item2);
                // Rows keep their own panels. Only the id and the displayed values move forward,
                // read from the next panel's properties.
                slot.Item2.SetProgress(nextPanel.Progress, nextPanel.OwnerCount, nextPanel.AttackerCount, nextPanel.IsAttacker);
            }
            
            if (wasVisible)
                _panelsShown--;
            Engine.Log(LogType.Normal, "Hiding capture panel, shown: " + _panelsShown);
        }

        /// <summary>
        /// Changes only visibility. Slot ids and _panelsShown stay as they are, so a later
        /// SetProgress for an id still listed reuses its slot.
        /// </summary>
        public void HideAllPanels()
        {
            foreach (Tuple<int, CapturingProgressSinglePanel> panel in _panels)
            {
                panel.Item2.Visible = false;
            }
        }
    }

    /// <summary>
    /// One row, laid out left to right: owner count label, bar, attacker count label.
    /// </summary>
    internal class CapturingProgressSinglePanel : GuiPanel 
    {
        public int Progress { get; set; }
        public int OwnerCount { get; set; }
        public int AttackerCount { get; set; }
        public bool IsAttacker { get; set; }
        
        private readonly GuiProgressBar _progressBar;
        private readonly GuiLabel _teamCount;
        private readonly GuiLabel _enemyCount;
        private static readonly GuiColor _playerColor = new GuiColor(GuiNamedColor.Green);
        private static readonly GuiColor _enemyColor = new GuiColor(GuiNamedColor.Red);

        public CapturingProgressSinglePanel()
        {
            GuiHBoxLayout layout = new GuiHBoxLayout();
            _teamCount = new GuiLabel
            {
                Size = new GuiSize(10, 2),
                TextSize = 4,
                TextColor = _playerColor
            };
            _enemyCount = new GuiLabel
            {
                Size = new GuiSize(10, 2),
                TextSize = 4,
                TextColor = _enemyColor
            };
            // The range 0 to 100 matches the percentage CapturablePoint computes. The filled part
            // uses the player color over an enemy-colored background.
            _progressBar = new GuiProgressBar(null)
            {
                BackColor = _enemyColor,
                BarColor = _playerColor,
                Size = new GuiSize(10, 2),
                Maximum = 100,
                Minimum = 0
            };
            
            layout.AddChild(_teamCount);
            layout.AddChild(_progressBar);
            layout.AddChild(_enemyCount);
            Layout = layout;
            VerticalAlignment = GuiVerticalAlignment.Disabled;
        }

        public void SetProgress(
            int progress,
            int ownerCount,
            int attackerCount,
            bool isAttacker
        )
        {
        }
    }
}
