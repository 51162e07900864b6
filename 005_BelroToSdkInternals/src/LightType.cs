using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Only two kinds exist; values are fixed integers.
	/// </summary>
	public enum LightType : int
	{
		Point = 0,
		Directional = 1,
	}
}
