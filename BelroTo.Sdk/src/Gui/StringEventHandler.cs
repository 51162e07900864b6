/*
 * Callback type for handlers that receive one string value.
 */
namespace BelroTo.Sdk.Gui
{
    public delegate void StringEventHandler(string value);
}
