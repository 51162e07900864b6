
namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Left is 0 and so is the default.
	/// </summary>
	public enum TextHorizontalAlignment : int
	{
		Left = 0,
		Center = 1,
		Right = 2,

		// Other spellings callers use
		Centered = Center,
	}
}
