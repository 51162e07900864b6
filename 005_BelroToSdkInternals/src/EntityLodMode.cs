using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Underlying type is uint; the numeric values must stay stable for code that stores or passes
	/// them as raw numbers.
	/// </summary>
	public enum EntityLodMode : uint
	{
		None = 0u,
		Fast = 1u,
		Precise = 2u,
	}
}
