/*
 * Wraps the given controls in a thin-bordered panel docked to the top. Its visibility comes from a
 * predicate that is re-evaluated on each Recreate before the panel auto-sizes to its content.
 */
using BelroTo.Sdk.Gui;
using System;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    public class TheEpicPanel : Panel,ITheEpicElement
    {
        private readonly Func<bool> _isVisible;

        public TheEpicPanel(Func<bool> isVisible, params Control[] panels)
        {
            ControlStyle = Gui1.Appearances.WindowThinBorderWithBar;
            _isVisible = isVisible;
            Margin = new global::BelroTo.Sdk.Gui.Padding(10, 10, 10, 10);
            Padding = new global::BelroTo.Sdk.Gui.Padding(10, 0, 10, 10);
            Children.Add(panels);

            Dock = DockStyle.Top;
            Recreate();
        }

        public void Recreate()
        {
            // The predicate runs on every call, so it must not be null.
            Visible = _isVisible();
            this.AutoSize(false);
        }

        public void Destroy()
        {

        }


    }
}
