/*
 * Provides an empty zero-size panel docked to the top with a 5-unit margin on every side, adding
 * spacing between stacked elements.
 */
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    public class TheEpicLines:Panel
    {
        public TheEpicLines()
        {
            Size = new global::BelroTo.Sdk.Gui.Size(0, 0);
            Dock = DockStyle.Top;
            Margin = new global::BelroTo.Sdk.Gui.Padding(5, 5, 5, 5);
            Padding = new global::BelroTo.Sdk.Gui.Padding(0, 0, 0, 0);
        }
    }
}
