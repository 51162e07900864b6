/*
 * Maps each key code to at most one control. Reading an unmapped key yields null instead of
 * throwing, and assigning a control replaces the earlier control for that key.
 */
using BelroTo.Sdk.Internals;
using System.Collections.Generic;

namespace BelroTo.Sdk.Gui
{
    internal class KeyDownControlCollection
    {
        private Dictionary<KeyCode, Control> _items = new Dictionary<KeyCode, Control>();

        public Control this[KeyCode key]
        {
            get
            {
                Control c = null;
                _items.TryGetValue(key, out c);
                return c;
            }
            set
            {
                _items[key] = value;
            }
        }
    }
}
