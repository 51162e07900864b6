/*
 * Sweep query flags with five distinct bits, from 1 to 16. All is 7, which covers Position, Normal
 * and Distance but not MTD or NoInitialOverlap.
 */
using System;

namespace BelroTo.Sdk.Internals
{
	[Flags]
	public enum SweepFlags : int
	{
		None = 0,
		Position = 1,
		Normal = 2,
		Distance = 4,
		MTD = 8,
		NoInitialOverlap = 16,

		// Other spellings callers use
		All = Position | Normal | Distance,
		/// <summary>
		/// These six names are 0, so they add no bits when combined.
		/// </summary>
		Bodies = None,
		Touches = None,
		Statics = None,
		Static = None,
		Agents = None,
		Anything = None,
	}
}
