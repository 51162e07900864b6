/*
 * Creates a top-docked text label styled with the shared WindowHeader appearance, used as a
 * section title.
 */
using static BelroTo.Mod.Gui1.Appearances;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    public class TheEpicHeader : Label
    {
        public TheEpicHeader(string text)
        {
            Appearance = WindowHeader;
            Text = text;
            Dock = DockStyle.Top;
        }
    }
}
