using System;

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

		// Members callers use; the ones set to an existing member are other spellings of it
		Lods = 2u,
		Material = 4u,
		DontSortLod = 8u,
		AllowRealtimeUsage = 16u,
		Lod = Lods,
		Shading = Material,
		Default = Bounds,
		UpdateBounds = Bounds,
		UpdateBoundingVolume = Bounds,
		GeometryPropertyChange = Bounds,
	}
}
