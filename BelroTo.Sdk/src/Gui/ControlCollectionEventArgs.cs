using System;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Names the child that was added to or removed from a control.
    /// </summary>
    public class ControlCollectionEventArgs : EventArgs
    {
        public ControlCollectionEventArgs(Control affected)
        {
            Affected = affected;
        }

        public Control Affected { get; }
    }

    public delegate void ControlCollectionEventHandler(Control sender, ControlCollectionEventArgs e);
}
