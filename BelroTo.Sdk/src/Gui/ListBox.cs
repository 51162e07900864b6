/*
 * Non-generic ListBox holding plain objects, with an optional appearance.
 */
using BelroTo.Sdk.Data;

namespace BelroTo.Sdk.Gui
{
    public class ListBox : ListBox<object>
    {
        public ListBox()
        {

        }

        public ListBox(Appearance appearance)
            : base(appearance)
        {

        }
    }
}
