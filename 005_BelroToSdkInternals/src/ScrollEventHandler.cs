using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Passes the slider direction the scroll happened along.
	/// </summary>
	public delegate void ScrollEventHandler(SliderDirection direction);
}
