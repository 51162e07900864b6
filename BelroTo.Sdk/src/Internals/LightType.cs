
namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Only two kinds exist; values are fixed integers.
	/// </summary>
	public enum LightType : int
	{
		Point = 0,
		Directional = 1,

		// Other spellings callers use
		PointLight = Point,
	}
}
