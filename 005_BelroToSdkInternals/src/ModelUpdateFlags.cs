using System;
using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Bounds is the only update bit so far; None means nothing changed.
	/// </summary>
	[Flags]
	public enum ModelUpdateFlags : uint
	{
		None = 0u,
		Bounds = 1u,
	}
}
