
/*
 * Triangle face with a ushort material index and three uint vertex fields.
 */
namespace BelroTo.Sdk.Internals
{
	public struct TriangleMeshGeometryFace
	{
		public ushort MaterialIndex;
		public uint Vertex0;
		public uint Vertex1;
		public uint Vertex2;
	}
}
