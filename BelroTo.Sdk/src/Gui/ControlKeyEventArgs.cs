/*
 * Carries a keyboard event's key to handlers, which get the sending control and these arguments.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    public class ControlKeyEventArgs : EventArgs
    {
        public ControlKeyEventArgs(KeyCode key)
        {
            Key = key;
        }

        public KeyCode Key { get; }
    }

    public delegate void ControlKeyEventHandler(Control sender, ControlKeyEventArgs e);
}
