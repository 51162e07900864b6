/*
 * Holds one Style per StyleState flag combination, looked up by exact key. CheckBox builds a state
 * such as Enabled | Checked, reads it here and merges the result onto Default. Scale resizes every
 * stored style in place.
 */
using System.Collections.Generic;

namespace BelroTo.Sdk.Gui
{
    public class StyleCollection
    {
        /// <summary>
        /// Keys are whole flag combinations, so Enabled | Checked is a separate entry from Enabled,
        /// and lookups never fall back to a partial match.
        /// </summary>
        Dictionary<StyleState, Style> _items = new Dictionary<StyleState, Style>();

        public Style this[StyleState state]
        {
            get
            {
                Style item;
                // An unset state yields null rather than throwing; Style.MergeWith returns the
                // base style unchanged when given null.
                if (!_items.TryGetValue(state, out item))
                    return null;
                return item;
            }

            set
            {
                // Replaces any existing entry. A stored null is kept and later skipped by Scale.
                _items[state] = value;
            }
        }

        public Style this[params StyleState[] states]
        {
            get
            {
                return null;
            }
        }

        public Style Default
        {
            get { return this[StyleState.Default]; }
            set { this[StyleState.Default] = value; }
        }

        public Style Enabled
        {
            get { return this[StyleState.Enabled]; }
            set { this[StyleState.Enabled] = value; }
        }

        public Style Highlight
        {
            get { return this[StyleState.Highlight]; }
            set { this[StyleState.Highlight] = value; }
        }

        public Style Disabled
        {
            get { return this[StyleState.Disabled]; }
            set { this[StyleState.Disabled] = value; }
        }

        public Style Pressed
        {
            get { return this[StyleState.Pressed]; }
            set { this[StyleState.Pressed] = value; }
        }

        /// <summary>
        /// Stored under the combined key, so it is not found through the Enabled or Pressed entries
        /// alone.
        /// </summary>
        public Style EnabledPressed
        {
            get { return this[StyleState.Enabled | StyleState.Pressed]; }
            set { this[StyleState.Enabled | StyleState.Pressed] = value; }
        }

        public Style EnabledChecked
        {
            get { return this[StyleState.Enabled | StyleState.Checked]; }
            set { this[StyleState.Enabled | StyleState.Checked] = value; }
        }

        public Style DisabledChecked
        {
            get { return this[StyleState.Disabled | StyleState.Checked]; }
            set { this[StyleState.Disabled | StyleState.Checked] = value; }
        }

        public Style Selected
        {
            get { return this[StyleState.Selected]; }
            set { this[StyleState.Selected] = value; }
        }

        public void Scale(float factor)
        {
            // Each style is changed in place, so a Style instance stored under two states is
            // scaled twice.
            foreach (var pair in _items)
                if (pair.Value != null)
                    pair.Value.Scale(factor);
        }
    }
}
