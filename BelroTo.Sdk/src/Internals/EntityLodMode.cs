
/*
 * Entity LOD modes stored as uint values 0 to 2. The later names are aliases, so Forced,
 * StaticUsingBoundingVolume and Precise all compare equal.
 */
namespace BelroTo.Sdk.Internals
{
	public enum EntityLodMode : uint
	{
		None = 0u,
		Fast = 1u,
		Precise = 2u,

		// Other spellings callers use
		Off = None,
		RelativeToBoundingPoint = Fast,
		StaticUsingBoundingVolume = Precise,
		Forced = Precise,
	}
}
