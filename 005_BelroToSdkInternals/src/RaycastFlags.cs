using System;
using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// None is implicitly 0; Position is set when the hit's Position is filled.
	/// </summary>
	[Flags]
	public enum RaycastFlags : int
	{
		None,
		Position = 1,
	}
}
