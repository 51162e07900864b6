using System;
using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Geometry is the only update bit; None means nothing changed.
	/// </summary>
	[Flags]
	public enum ShapeUpdateFlags : uint
	{
		None = 0u,
		Geometry = 1u
	}
}
