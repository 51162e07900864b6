/*
 * Callback for control events that carry nothing beyond the sending control.
 */
namespace BelroTo.Sdk.Gui
{
    public delegate void ControlEventHandler(Control sender);
}
