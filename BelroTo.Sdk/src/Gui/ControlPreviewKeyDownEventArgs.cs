using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Raised before a control handles a key. IsInputKey starts as the control's own answer; when
    /// it is true the control takes the key, otherwise the key goes on to the parent.
    /// </summary>
    public class ControlPreviewKeyDownEventArgs : EventArgs
    {
        public ControlPreviewKeyDownEventArgs(KeyCode key, bool isInputKey)
        {
            Key = key;
            IsInputKey = isInputKey;
        }

        public KeyCode Key { get; }

        public bool IsInputKey { get; set; }
    }

    public delegate void ControlPreviewKeyDownEventHandler(Control sender, ControlPreviewKeyDownEventArgs e);
}
