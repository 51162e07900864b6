/*
 * Collects keyed debug values and shows them as a column of labels on screen, one label per
 * integer key, sorted by key. The outer class guards access: it creates the inner panel only when
 * not on a dedicated server and not disabled, and each later call forwards to the panel only if it
 * exists, so callers need no checks of their own. Set and SetColor only store data, and the labels
 * change when Refresh runs. ShowPanel registers the panel with the GUI manager and shows it.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class DebugInformation
    {
        private class DebugPanel : GuiPanel
        {
            /// <summary>
            /// Per-key text colors, stored apart from the values, so Clear removes the values while
            /// colors stay for keys that are set again later.
            /// </summary>
            private readonly Dictionary<int, GuiColor> DebugInformationColor = new Dictionary<int, GuiColor>();
            public readonly Dictionary<int, object> DebugInformation = new Dictionary<int, object>();
            /// <summary>
            /// Labels are cached per key and not removed here, so a key that is set again after
            /// Clear reuses its earlier label object.
            /// </summary>
            private readonly Dictionary<int, GuiLabel> _labels = new Dictionary<int, GuiLabel>();
            /// <summary>
            /// Set when a new label is created, telling Refresh to rebuild the layout's child list.
            /// </summary>
            private bool _changed = false;

            public DebugPanel(GuiHorizontalAlignment alignment, GuiVerticalAlignment vertical)
            {
                // The inner column is always anchored right and top, 10 units down, whatever
                // alignment the panel itself gets.
                var layout = new GuiVBoxLayout
                {
                    HorizontalAlignment = GuiHorizontalAlignment.Right,
                    VerticalAlignment = GuiVerticalAlignment.Top,
                    Position = new GuiPoint(0, 10)
                };
                Position = new GuiPoint(0, 0);
                HorizontalAlignment = alignment;
                VerticalAlignment = vertical;

                Layout = layout;
                Padding = 3.0f;
            }

            public override void Refresh()
            {
                var layout = (GuiVBoxLayout) Layout;

                // First pass: create a label for any key that lacks one, then copy the value's
                // ToString and any stored color onto that key's label.
                foreach (var debugInformation in DebugInformation.OrderBy(x => x.Key))
                {
                    if (!_labels.ContainsKey(debugInformation.Key))
                    {
                        _labels[debugInformation.Key] = new GuiLabel
                        {
                            Size = new GuiSize(40, 2),
                            TextSize = 1.5f,
                            HorizontalAlignment = GuiHorizontalAlignment.Left,
                            TextBorder = new GuiTextBorder(1),
                            BackColor = new GuiColor(0xAAC3C3C3u),
                            TextHorizontalAlignment = TextHorizontalAlignment.Left
                        };
                        _changed = true;
                    }

                    var label = _labels[debugInformation.Key];
                    label.Text = debugInformation.Value.ToString();

                    GuiColor color;
                    // Keys without a stored color keep whatever TextColor their label already has.
                    if (DebugInformationColor.TryGetValue(debugInformation.Key, out color))
                    {
                        label.TextColor = color;
                    }
                }
                // The layout is cleared and refilled in key order only when a label was added, so
                // a new key 5 lands between the labels of existing keys 2 and 9.
                if (_changed)
                {
                    _changed = false;
                    layout.Clear();
                    foreach (var debugInformation in DebugInformation.OrderBy(x => x.Key))
                    {
                        layout.AddChild(_labels[debugInformation.Key]);
                    }
                }
                base.Refresh();
            }

            public void Clear()
            {
                DebugInformation.Clear();
            }

            public void Set(object input, int index)
            {
                if (input == null)
                {
                    // Null is stored as the text "null" so that Refresh can call ToString on every
                    // value.
                    DebugInformation[index] = "null";
                    return;
                }
                DebugInformation[index] = input;
            }

            public void Set(object input, int index, GuiColor color)
            {
                Set(input, index);
                SetColor(color, index);
            }

            public void SetColor(GuiColor color, int index)
            {
                DebugInformationColor[index] = color;
            }
        }

        public bool DisplayMessage;
        public bool Disabled;

        private readonly GuiHorizontalAlignment _alignment;
        private readonly GuiVerticalAlignment _vertical;
        private DebugPanel _debugPanel;

        public DebugInformation(GuiHorizontalAlignment alignment, GuiVerticalAlignment vertical, bool disable = false)
        {
            Disabled = disable;
            // Alignments stay at their defaults in this case, and ShowPanel does nothing because
            // no panel is created.
            if (Sdk.Internals.Game.IsDedicatedServer | disable)
            {
                return;
            }
            _alignment = alignment;
            _vertical = vertical;
            _debugPanel = new DebugPanel(alignment, vertical);
        }

        public void ShowPanel()
        {
            if (Sdk.Internals.Game.IsDedicatedServer || _debugPanel == null)
            {
                return;
            }
            // The control name joins both alignment names, e.g. Right and Top give
            // "DebugInformationRightTop", so panels with different alignments register under
            // separate names.
            BelroTo.Game.GuiManager.AddControl("DebugInformation" + _alignment + _vertical, _debugPanel);
            BelroTo.Game.GuiManager.ShowControl("DebugInformation" + _alignment + _vertical, false);
            Sdk.Internals.Game.Message("Show debug info", uint.MaxValue);
        }

        public void Set(object input, int index = 0)
        {
            // With DisplayMessage on, the value is logged even when no panel exists; input + ""
            // turns null into an empty string.
            if (DisplayMessage)
                Engine.Log(LogType.Info, input + "");
            if (_debugPanel != null)
            {
                _debugPanel.Set(input, index);
            }
        }

        public void Set(object input, int index, GuiColor color)
        {
            if (DisplayMessage)
                Engine.Log(LogType.Info, input + "");
            if (_debugPanel != null)
            {
                _debugPanel.Set(input, index, color);
            }
        }

        public void SetColor(GuiColor color, int index = 0)
        {
            if (_debugPanel != null)
            {
                _debugPanel.SetColor(color, index);
            }
        }

        public void Refresh()
        {
            if (_debugPanel != null)
            {
                _debugPanel.Refresh();
            }
        }

        public void Clear()
        {
            if (_debugPanel != null)
            {
                _debugPanel.Clear();
            }
        }

        /// <summary>
        /// Sends each stored value as a game message in dictionary enumeration order, not in the
        /// key order the panel uses.
        /// </summary>
        public void LogExport()
        {
            if (_debugPanel == null || _debugPanel.DebugInformation == null)
                return;
            foreach (var keyValuePair in _debugPanel.DebugInformation)
            {
                Sdk.Internals.Game.Message(keyValuePair.Value, uint.MaxValue);
            }
        }
    }
}
