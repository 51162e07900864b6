using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// None is 0 and so is the default.
	/// </summary>
	public enum WidgetPartScaleMode : int
	{
		None = 0,
		Relative = 1,
		Absolute = 2,
	}
}
