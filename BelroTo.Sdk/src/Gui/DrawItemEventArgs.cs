using System;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Asks a custom draw handler for the control that shows an item; a handler that leaves Control
    /// null gets the default one.
    /// </summary>
    public class DrawItemEventArgs : EventArgs
    {
        public DrawItemEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }

        public Control Control { get; set; }
    }

    /// <summary>
    /// The typed form of <see cref="DrawItemEventArgs"/>.
    /// </summary>
    public class DrawItemEventArgs<TItem> : EventArgs
    {
        public DrawItemEventArgs(TItem item)
        {
            Item = item;
        }

        public TItem Item { get; }

        public Control Control { get; set; }
    }

    public delegate void DrawItemEventHandler(Control sender, DrawItemEventArgs e);

    public delegate void DrawItemEventHandler<TItem>(Control sender, DrawItemEventArgs<TItem> e);
}
