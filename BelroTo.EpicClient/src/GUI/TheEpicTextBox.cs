/*
 * A styled text box that hands its current text to an optional callback only when Execute is
 * called. Recreate and Destroy do nothing, so the callback never runs on its own.
 */
using BelroTo.Sdk.Gui;
using System;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    class TheEpicTextBox : TextBox,ITheEpicElement
    {
        private readonly Action<string> _executeOnDestroy;

        public TheEpicTextBox(string text)
        {
            Appearance = Gui1.Appearances.TextBox;
            Dock = DockStyle.Fill;
            if (text != null)
                Text = text;
        }
        public TheEpicTextBox(string text, Action<string> executeOnDestroy) : this(text)
        {
            _executeOnDestroy = executeOnDestroy;
        }
        public void Recreate()
        {

        }

        public void Destroy()
        {
        }

        public void Execute()
        {
            // Without a callback, Execute does nothing.
            _executeOnDestroy?.Invoke(Text);
        }
    }
}
