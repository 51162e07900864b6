
/*
 * Filter modes stored as int values 0 to 3. Every alias except Both equals Any (0), and Any is
 * also the type of a zeroed PhysicsFilter.
 */
namespace BelroTo.Sdk.Internals
{
	public enum PhysicsFilterType : int
	{
		Any = 0,
		AllFlags = 1,
		AllMask = 2,
		None = 3,

		// Other spellings callers use
		IncludeAll = Any,
		AlwaysHit = Any,
		Simulation = Any,
		Query = Any,
		OR = Any,
		ClosestAny = Any,
		KeepAll = Any,
		KeepHidden = Any,
		StaticDoubleSided = Any,
		Both = AllFlags,
	}
}
