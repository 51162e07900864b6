
/*
 * Two delivery modes stored as int. Reliable and Unreliable are aliases with identical values.
 */
namespace BelroTo.Sdk.Internals.Network
{
	public enum MessageReliability : int
	{
		ImportantOrdered = 0,
		UnimportantUnordered = 1,

		// Other spellings callers use
		Reliable = ImportantOrdered,
		Unreliable = UnimportantUnordered,
	}
}
