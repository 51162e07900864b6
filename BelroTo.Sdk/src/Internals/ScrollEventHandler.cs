
/*
 * Delegate for scroll events. It receives a SliderDirection.
 */
namespace BelroTo.Sdk.Internals
{
	public delegate void ScrollEventHandler(SliderDirection direction);
}
