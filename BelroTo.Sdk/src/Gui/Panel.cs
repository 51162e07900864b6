using Newtonsoft.Json;

using BelroTo.Sdk.Data;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// A scrollable container control.
    /// </summary>
    public class Panel : ScrollableControl
    {
        /// <summary>
        /// Created on first read of DataBinding and then reused, so every caller sees the same
        /// typed wrapper.
        /// </summary>
        private TypedBindingCollection<Panel> _typedDataBinding;

        /// <summary>
        /// Creates a panel with the default appearance.
        /// </summary>
        public Panel()
        {
        }

        /// <summary>
        /// Creates a panel with the given appearance.
        /// </summary>
        /// <param name="appearance">The appearance of the panel.</param>
        public Panel(Appearance appearance) : base(appearance)
        {
        }

        /// <summary>
        /// The data bindings of this panel, typed to the panel.
        /// </summary>
        public new TypedBindingCollection<Panel> DataBinding
        {
            get
            {
                // The typed wrapper shares the base binding collection rather than copying it, so
                // bindings added through either property land in one place.
                return _typedDataBinding ?? (_typedDataBinding = new TypedBindingCollection<Panel>(base.DataBinding.Collection));
            }
        }
    }
}
