using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// A mouse event on a control. Position is in the control's own units, from its lower-left
    /// corner; Delta is the wheel amount of a wheel event and 0 otherwise.
    /// </summary>
    public class ControlMouseEventArgs : EventArgs
    {
        public ControlMouseEventArgs(KeyCode button, Point position, int delta)
        {
            Button = button;
            Position = position;
            Delta = delta;
        }

        public KeyCode Button { get; }

        public Point Position { get; }

        public int Delta { get; }
    }

    public delegate void ControlMouseEventHandler(Control sender, ControlMouseEventArgs e);
}
