
/*
 * Widget event delegates. Each receives the widget and a ref handled flag, and the key variants
 * add a key code, a character or a wheel amount.
 */
namespace BelroTo.Sdk.Internals
{
	public delegate void WidgetEventHandler(Widget widget, ref bool handled);
	public delegate void WidgetKeyEventHandler(Widget widget, KeyCode key, ref bool handled);
	public delegate void WidgetKeyCharEventHandler(Widget widget, char value, ref bool handled);
	public delegate void WidgetMouseWheelEventHandler(Widget widget, int amount, ref bool handled);
}
