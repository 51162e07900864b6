/*
 * Groups six optional style collections for one control so they can be set and resized together
 * from one place.
 */
namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Aggregation of all possible style collections for a control, useful for top-level style customization. 
    /// </summary>
    public class Appearance
    {
        public StyleCollection Control { get; set; }
        public StyleCollection CheckMark { get; set; }
        public StyleCollection Handle { get; set; }
        public StyleCollection Tick { get; set; }
        public StyleCollection Item { get; set; }
        public StyleCollection Container { get; set; }

        /// <summary>
        /// Passes the same factor to Scale on each collection that has been assigned; collections
        /// left null are skipped.
        /// </summary>
        public void Scale(float factor)
        {
            if (Control != null) { Control.Scale(factor); }
            if (CheckMark != null) { CheckMark.Scale(factor); }
            if (Handle != null) { Handle.Scale(factor); }
            if (Tick != null) { Tick.Scale(factor); }
            if (Item != null) { Item.Scale(factor); }
            if (Container != null) { Container.Scale(factor); }
        }
    }
}
