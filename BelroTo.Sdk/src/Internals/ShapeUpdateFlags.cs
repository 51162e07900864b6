using System;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Geometry is the only update bit; None means nothing changed.
	/// </summary>
	[Flags]
	public enum ShapeUpdateFlags : uint
	{
		None = 0u,
		Geometry = 1u,

		// Members callers use; the ones set to an existing member are other spellings of it
		Shape = Geometry,
		VolumeProperties = Geometry,
		Material = 2u,
	}
}
