
namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Vertical is 0 and so is the default.
	/// </summary>
	public enum ProgressBarDirection : int
	{
		Vertical = 0,
		Horizontal = 1,

		// Other spellings callers use
		Right = Horizontal,
		RightToLeft = Horizontal,
	}
}
