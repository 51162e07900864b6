
/*
 * Face and vertex records for convex mesh geometry. Each face holds three ushort fields, so each
 * face value stays within 0 to 65,535.
 */
namespace BelroTo.Sdk.Internals
{
	public struct ConvexMeshGeometryFace
	{
		public ushort Vertex0;
		public ushort Vertex1;
		public ushort Vertex2;
	}
	
	public struct ConvexMeshGeometryVertex
	{
		public Vector3 Position;
	}
}
