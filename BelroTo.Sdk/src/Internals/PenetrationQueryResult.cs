
/*
 * Penetration query result: a direction vector and a float distance.
 */
namespace BelroTo.Sdk.Internals
{
	public struct PenetrationQueryResult
	{
		public Vector3 Direction;
		public float Distance;
	}
}
