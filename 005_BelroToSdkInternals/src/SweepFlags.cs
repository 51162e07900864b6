using System;
using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Each bit tells which SweepHit fields were filled; MTD and NoInitialOverlap are separate
	/// bits.
	/// </summary>
	[Flags]
	public enum SweepFlags : int
	{
		None = 0,
		Position = 1,
		Normal = 2,
		Distance = 4,
		MTD = 8,
		NoInitialOverlap = 16,
	}
}
