
/*
 * Vertex record: position, normal, tangent, a float TangentDir, a UV and a uint color.
 */
namespace BelroTo.Sdk.Internals
{
	public struct MeshVertex
	{
		public Vector3 Position;
		public Vector3 Normal;
		public Vector3 Tangent;
		public float TangentDir;
		public Vector2 UV;
		public uint Color;
	}
}
