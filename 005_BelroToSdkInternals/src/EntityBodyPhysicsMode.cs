using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Values are fixed integers, so reordering or renumbering changes how stored or exchanged
	/// modes are read.
	/// </summary>
	public enum EntityBodyPhysicsMode : int
	{
		Static = 0,
		Kinematic = 1,
		Dynamic = 2,
	}
}
