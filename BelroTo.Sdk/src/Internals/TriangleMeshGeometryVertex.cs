
/*
 * Vertex of triangle mesh geometry: one position vector.
 */
namespace BelroTo.Sdk.Internals
{
	public struct TriangleMeshGeometryVertex
	{
		public Vector3 Position;
	}
}
