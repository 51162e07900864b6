
/*
 * Delegate for frame events. It receives one float time value.
 */
namespace BelroTo.Sdk.Internals
{
	public delegate void FrameEventHandler(float time);
}
