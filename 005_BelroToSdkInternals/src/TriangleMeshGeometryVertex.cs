using BelroTo.Sdk.Internals.Native;
using BelroTo.Sdk.Internals.Tools;
using BelroTo.Sdk.Tools;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Holds only a position per vertex.
	/// </summary>
	public struct TriangleMeshGeometryVertex
	{
		public Vector3 Position;
	}
}
