using System;
using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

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
	}
}
