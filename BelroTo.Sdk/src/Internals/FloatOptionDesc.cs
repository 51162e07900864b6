
/*
 * Holds the Min and Max of a float option. The struct itself checks neither value.
 */
namespace BelroTo.Sdk.Internals
{
	public struct FloatOptionDesc
	{
		public float Min;
		public float Max;
	}
}
