
/*
 * Result of a closest-point query: a single position vector.
 */
namespace BelroTo.Sdk.Internals
{
	public struct FindClosestPointQueryResult
	{
		public Vector3 Point;
	}
}
