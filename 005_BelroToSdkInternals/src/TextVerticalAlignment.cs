using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Top is 0 and so is the default.
	/// </summary>
	public enum TextVerticalAlignment : int
	{
		Top = 0,
		Center = 1,
		Bottom = 2,
	}
}
