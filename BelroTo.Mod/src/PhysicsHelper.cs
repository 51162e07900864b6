using System;

using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Builders for PhysicsFilter and PhysicsObjectInteractions values, plus a debug view that
    /// draws each body part of an entity as a visible mesh.
    /// </summary>
    internal static class PhysicsHelper
    {
		//The given PhysicsObjects wont be blocked by this.
		//Objects with a true wildcard flag will still be blocked.
		//Example: RagdollWithTerrainInteractions will still be blocked by
		//an object that uses Terrain flag in its simulation filter.
		/// <summary>
		/// Returns a PhysicsFilter that can be used in SimulationFilter and QueryFilter.
		/// Objects are not always stopped by this. It only stops objects whose flag, mask and type intersects with this.
		/// </summary>
		/// <param name="flags">The flags of collider that will be blocked</param>
		/// <param name="mask">Which flags will block the collider</param>
		/// <param name="type">Simulation or query filter?</param>
		/// <returns>Filter that can be used in interactions filter class</returns>
		public static PhysicsFilter GetObjectSimFilter(PhysicsObjectFlags flags, PhysicsObjectFlags mask = PhysicsObjectFlags.All, uint group = 0, PhysicsFilterType type = PhysicsFilterType.Simulation)
		{
			//For objects we won't never have query flags.
			//Type simulation is always used for somewhere in Simulation filter.
			//Query filter of object doesn't do anything, Simulation filter acts as it includes both.
			return new PhysicsFilter { 
				Flags = (uint)flags,
				Mask = (uint)mask,
				Group = group,
				Type = type
			};
		}
		/// <summary>
		/// Same field layout as GetObjectSimFilter, but the mask is taken as query flags, so an
		/// object's query filter matches the flags that queries carry.
		/// </summary>
		public static PhysicsFilter GetObjectQueryFilter(PhysicsObjectFlags flags, PhysicsQueryFlags mask = PhysicsQueryFlags.All, uint group = 0, PhysicsFilterType type = PhysicsFilterType.Simulation)
		{
			return new PhysicsFilter
			{
				Flags = (uint)flags,
				Mask = (uint)mask,
				Group = group,
				Type = type
			};
		}

		/// <summary>
		/// Returns a PhysicsFilter that can be used in QueryFilter and in Raycast, Sweep etc.
		/// Objects are not always stopped by this. It only stops objects whose flag, mask and type intersects with this.
		/// </summary>
		/// <param name="flags">The flags of collider that will be blocked</param>
		/// <param name="mask">Which flags will block the collider</param>
		/// <param name="type">Simulation or query filter?</param>
		/// <returns>Filter that can be used in query filter class</returns>
		public static PhysicsFilter GetQueryFilter(PhysicsObjectFlags flags, PhysicsQueryFlags mask = PhysicsQueryFlags.None, uint group = 0, PhysicsFilterType type = PhysicsFilterType.Query)
		{
			//Swapping flags and masks for queries, same flag is generally used for both
			return new PhysicsFilter
			{
				Flags = (uint)mask,
				Mask = (uint)flags,
				Group = group,
				Type = type
			};
		}

		//physics with no reporting(collisions)
		public static PhysicsObjectInteractions GetObjectInteractions(PhysicsFilter simulationFilter, PhysicsFilter queryFilter, bool reporting = false)
		{
			return new PhysicsObjectInteractions
			{
				SimulationFilter = simulationFilter,
				QueryFilter = queryFilter,
				ReportingEnabled = reporting
			};
		}

		/// <summary>
		/// Uses one flag set and group for both filters, with every object or query flag in the
		/// mask, so the object meets anything whose own filter also selects it.
		/// </summary>
		public static PhysicsObjectInteractions GetObjectInteractions(PhysicsObjectFlags flags, uint group = 0, bool reporting = false)
		{
			return new PhysicsObjectInteractions
			{
				SimulationFilter = GetObjectSimFilter(flags, PhysicsObjectFlags.All, group: group),
				QueryFilter = GetObjectQueryFilter(flags, PhysicsQueryFlags.All, group: group),
				ReportingEnabled = reporting
			};
		}

		/// <summary>
		/// Shorthand for a query filter with no query flags and group 0, where only the filter type
		/// varies.
		/// </summary>
		public static PhysicsFilter GetQueryFilter(PhysicsObjectFlags flags, PhysicsFilterType type)
		{
			return GetQueryFilter(flags, PhysicsQueryFlags.None, 0, type);
		}

		public static void DrawEntityBody(Entity entity)
		{
			// One material is loaded once and shared by every debug part.
			Material defaultMat = Assets.Get<Material>("/core/default");
			// Existing model instances are removed first, so repeated calls replace the debug view
			// rather than stacking copies.
			entity.ClearModelInstances();
			for (int i = 0; i < entity.BodyInstanceCount; i++)
			{
				Body body = entity.GetBodyInstanceBody(i);
				Model debugModel = new Model();
				// A single LOD spanning 0 to float.MaxValue keeps the debug mesh visible at every
				// distance.
				debugModel.AddLod(new Vector2(0, float.MaxValue));
				for (int j = 0; j < body.PartCount; j++)
				{
					Geometry geometry = body.GetShape(j).Geometry;
					MeshVertex[] vertices = null;
					uint[] indices = null;

					// Only triangle and convex meshes are converted; any other geometry leaves
					// vertices null and that part is skipped.
					if (geometry is TriangleMeshGeometry)
					{
						TriangleMeshGeometry triangleMesh = (TriangleMeshGeometry)geometry;
						TriangleMeshGeometryVertex[] meshVertices = new TriangleMeshGeometryVertex[triangleMesh.VertexCount];
						TriangleMeshGeometryFace[] meshFaces = new TriangleMeshGeometryFace[triangleMesh.FaceCount];
						triangleMesh.GetVertices(0, triangleMesh.VertexCount, meshVertices, 0);
						triangleMesh.GetFaces(0, triangleMesh.FaceCount, meshFaces, 0);
						vertices = new MeshVertex[meshVertices.Length];
						// Three indices per face, so 10 faces give 30 indices, with face k at
						// slots 3k to 3k+2.
						indices = new uint[meshFaces.Length * 3];
						for (int k = 0; k < meshVertices.Length; k++)
						{
							vertices[k].Position = meshVertices[k].Position;
							// Placeholder normal; it is overwritten by the smoothing pass below.
							vertices[k].Normal = Vector3.Up;
							// uint.MaxValue sets every colour bit, giving an opaque white vertex.
							vertices[k].Color = uint.MaxValue;
						}
						for (int k = 0; k < meshFaces.Length; k++)
						{
							indices[k * 3] = meshFaces[k].Vertex0;
							indices[k * 3 + 1] = meshFaces[k].Vertex1;
							indices[k * 3 + 2] = meshFaces[k].Vertex2;
						}
					}
					else if (geometry is ConvexMeshGeometry)
					{
						ConvexMeshGeometry convexMesh = (ConvexMeshGeometry)geometry;
						ConvexMeshGeometryVertex[] meshVertices = new ConvexMeshGeometryVertex[convexMesh.VertexCount];
						ConvexMeshGeometryFace[] meshFaces = new ConvexMeshGeometryFace[convexMesh.FaceCount];
						convexMesh.GetVertices(0, convexMesh.VertexCount, meshVertices, 0);
						convexMesh.GetFaces(0, convexMesh.FaceCount, meshFaces, 0);
						vertices = new MeshVertex[meshVertices.Length];
						indices = new uint[meshFaces.Length * 3];
						for (int k = 0; k < meshVertices.Length; k++)
						{
							vertices[k].Position = meshVertices[k].Position;
							vertices[k].Normal = Vector3.Up;
							vertices[k].Color = uint.MaxValue;
						}
						for (int k = 0; k < meshFaces.Length; k++)
						{
							indices[k * 3] = meshFaces[k].Vertex0;
							indices[k * 3 + 1] = meshFaces[k].Vertex1;
							indices[k * 3 + 2] = meshFaces[k].Vertex2;
						}
					}
					if (vertices != null)
					{
						// Face normals come from the cross product of two edges; winding order
						// decides which side they face.
						Vector3[] triangleNormals = new Vector3[indices.Length / 3];

						for (int k = 0; k < indices.Length; k += 3)
						{
							uint index1 = indices[k];
							uint index2 = indices[k + 1];
							uint index3 = indices[k + 2];
							Vector3 vertex0 = vertices[index1].Position;
							Vector3 vertex1 = vertices[index2].Position;
							Vector3 vertex2 = vertices[index3].Position;
							Vector3 edge = vertex1 - vertex0;
							edge = edge.Cross(vertex2 - vertex0);
							triangleNormals[k / 3] = edge.Normalize();
						}

						for (int k = 0; k < vertices.Length; k++)
						{
							// Normals are cleared before accumulating, so every vertex starts from
							// zero and not from the placeholder.
							vertices[k].Normal = Vector3.Zero;
						}

						for (int k = 0; k < indices.Length; k += 3)
						{
							uint index1 = indices[k];
							uint index2 = indices[k + 1];
							uint index3 = indices[k + 2];
							// Each vertex sums the normals of all faces that use it, giving a
							// smoothed normal once normalised.
							vertices[index1].Normal += triangleNormals[k / 3];
							vertices[index2].Normal += triangleNormals[k / 3];
							vertices[index3].Normal += triangleNormals[k / 3];
						}

						for (int k = 0; k < vertices.Length; k++)
						{
							// A vertex used by no face, or whose face normals cancel out, has a
							// near-zero sum; it falls back to Up so it is never normalised from
							// zero.
							if (vertices[k].Normal.LengthSqr() <= float.Epsilon)
								vertices[k].Normal = Vector3.Up;
							else
								vertices[k].Normal = vertices[k].Normal.Normalize();
						}

						Mesh debugMesh = new Mesh();

						debugMesh.ReplaceVertices(vertices);
						debugMesh.ReplaceIndices(indices);
						debugMesh.EndUpdate(MeshUpdateFlags.AllowRealtimeUsage | MeshUpdateFlags.ConvertToIndexBuffer | MeshUpdateFlags.ConvertToVertexBuffer);

						debugModel.AddPart(0, debugMesh, defaultMat, uint.MaxValue);
					}
				}
				// A model is only attached when at least one part was convertible, so bodies made
				// only of other shapes add nothing.
				if (debugModel.GetPartCount(0) > 0)
				{
					debugModel.EndUpdate(ModelUpdateFlags.AllowRealtimeUsage);
					// Each debug model uses its own body instance's transform, so it lines up with
					// that instance and not with the entity origin.
					entity.AddModelInstance(debugModel, entity.GetBodyInstanceTransform(i));
				}
			}
			// Called once after all instances are added, even when none were.
			entity.EndUpdate(EntityUpdateFlags.AllowRealtimeUsage);
		}
	}
}
