
/*
 * Body physics modes stored as int values 0 to 2. Each alias below shares one of those values, so
 * callers cannot tell an alias from its base mode at runtime.
 */
namespace BelroTo.Sdk.Internals
{
	public enum EntityBodyPhysicsMode : int
	{
		Static = 0,
		Kinematic = 1,
		Dynamic = 2,

		// Other spellings callers use
		Passive = Static,
		Rendering = Static,
		Replace = Static,
		Animated = Kinematic,
	}
}
