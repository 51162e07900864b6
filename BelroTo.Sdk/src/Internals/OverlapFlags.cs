using System;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Flags bits; NoInitialOverlap is 1.
	/// </summary>
	[Flags]
	public enum OverlapFlags : int
	{
		None = 0,
		NoInitialOverlap = 1,

		// Other spellings callers use
		Default = None,
		Objects = None,
	}
}
