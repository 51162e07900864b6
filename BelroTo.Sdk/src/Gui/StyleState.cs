using System;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// The states a style applies to. A style collection is keyed by exact combinations, e.g.
    /// Enabled | Checked.
    /// </summary>
    [Flags]
    public enum StyleState
    {
        None = 0,
        Enabled = 1,
        Disabled = 2,
        Highlight = 4,
        Pressed = 8,
        Selected = 16,
        Checked = 32,

        // Other spellings used by callers.
        Default = None,
        Normal = Enabled,
        Hover = Highlight,
        MouseOver = Highlight,
        Highlighted = Highlight,
    }
}
