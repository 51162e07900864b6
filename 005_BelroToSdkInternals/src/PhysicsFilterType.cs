using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Any is 0, so a zeroed filter uses Any.
	/// </summary>
	public enum PhysicsFilterType : int
	{
		Any = 0,
		AllFlags = 1,
		AllMask = 2,
		None = 3
	}
}
