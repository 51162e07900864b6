using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Exclude is the only mode.
	/// </summary>
	public enum ProfilingMode : int
	{
		Exclude = 0,
	}
}
