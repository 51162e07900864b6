using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// The engine's navigation mesh for the loaded map: built from world triangles, saved to and
	/// loaded from a file, and queried for paths.
	/// </summary>
	public static class NavMesh
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_LoadNavMesh(string path);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_SaveNavMesh(string path);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_IsNavMeshValid();

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_FindPath(ref Vector3 start, ref Vector3 end, out Vector3[] path);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_BuildNavMesh(float[] vertices, int[] indices, float agentHeight, float agentRadius, float agentMaxClimb, float agentMaxSlope);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetNavMesh(ref float[] vertices, ref uint[] indices);

		public static bool LoadNavMesh(string path)
		{
			return INTL_LoadNavMesh(path);
		}

		public static bool SaveNavMesh(string path)
		{
			return INTL_SaveNavMesh(path);
		}

		public static bool IsNavMeshValid()
		{
			return INTL_IsNavMeshValid();
		}

		/// <summary>
		/// The path runs from start to end as a list of points; false when there is none.
		/// </summary>
		public static bool FindPath(Vector3 start, Vector3 end, out Vector3[] path)
		{
			return INTL_FindPath(ref start, ref end, out path);
		}

		/// <summary>
		/// Builds the mesh from triangles (vertices as x, y, z floats, three indices per triangle)
		/// for an agent of the given height, radius, step height and walkable slope in degrees.
		/// </summary>
		public static void BuildNavMesh(float[] vertices, int[] indices, float agentHeight, float agentRadius, float agentMaxClimb, float agentMaxSlope)
		{
			INTL_BuildNavMesh(vertices, indices, agentHeight, agentRadius, agentMaxClimb, agentMaxSlope);
		}

		/// <summary>
		/// Fills the arrays with the mesh's vertices (x, y, z floats) and triangle indices.
		/// </summary>
		public static void GetNavMesh(ref float[] vertices, ref uint[] indices)
		{
			INTL_GetNavMesh(ref vertices, ref indices);
		}
	}
}
