using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals.Network
{
	/// <summary>
	/// ImportantOrdered is 0 and so is the default.
	/// </summary>
	public enum MessageReliability : int
	{
		ImportantOrdered = 0,
		UnimportantUnordered = 1,
	}
}
