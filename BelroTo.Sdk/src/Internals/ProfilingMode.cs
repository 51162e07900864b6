
/*
 * Profiling mode with a single member, Exclude, which is 0. That makes Exclude the default value.
 */
namespace BelroTo.Sdk.Internals
{
	public enum ProfilingMode : int
	{
		Exclude = 0,
	}
}
