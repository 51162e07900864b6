
/*
 * Holds the Min and Max of an int option. The struct itself checks neither value.
 */
namespace BelroTo.Sdk.Internals
{
	public struct IntOptionDesc
	{
		public int Min;
		public int Max;
	}
}
