/*
 * Builds and manages the instanced vegetation meshes for one square chunk of a grass layer. Load,
 * Unload and Reload queue LoadInternal or UnloadInternal on CancelableTaskPool, cancelling the
 * chunk's previous task first. The owner then polls UpdateState to see when the work has finished.
 * LoadInternal calls GetMeshCluster to place instances deterministically from the layer's density
 * and color maps, then CreateMeshes copies the transformed source geometry into split meshes plus
 * a trailing LOD mesh. The scratch buffers are static and shared by every chunk, so LoadInternal
 * refuses to run anywhere but the pool's thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BelroTo;
using BelroTo.Mod.Movie;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	class GrassChunk
	{
		/// <summary>
		/// One placed instance: world transform, terrain normal at the spot, tangent taken from the
		/// transform's forward axis, index into the layer's mesh arrays, and color-map tint;
		/// coordBits is filled only for MapEditorGrassChunk.
		/// </summary>
		internal struct VegetationCluster
		{
			public Transform transform;
			public Vector3 normal;
			public Vector3 tangent;
			public int meshId;
			public uint color;
			public uint coordBits;
		}

		public EntityModelId ModelInstance { get { return _modelInstance; } set { _modelInstance = value; } }
		public Mesh[] Mesh { get { return _mesh; } }

		public Vector2Int Coords { get { return _coords; } }

		protected GrassLayer _layer;
		protected Vector2Int _coords;

		private CancelableTaskId _taskId;
		private EntityModelId _modelInstance;
		private Mesh[] _mesh;
		private bool _loadState;
		private bool _loading;
		private bool _unloading;

		public Transform ChunkPosition;

		public bool IsQueued;

		public GrassChunk(GrassLayer layer, Vector2Int coords)
		{
			_layer = layer;
			_coords = coords;

			// Only XY of the computed position is kept, because its Z carries ChunkSize rather
			// than a height.
			this.ChunkPosition = new Transform(new Vector3(GetPositionByCoordinates(layer, coords).XY, 0));
		}

		/// <summary>
		/// Example: Resolution 100 and 8 chunks per side give ceil(12.5) = 13 patches per chunk; a
		/// tile size of 512 gives patchSize 5.12; coords (2,1) start at patch (26,13), that is
		/// (133.12, 66.56) plus the tile offset.
		/// </summary>
		public static Vector3 GetPositionByCoordinates(GrassLayer layer, Vector2Int coords)
		{
			//
			// Compute the number of grass patches per side
			//
			int patchesPerSide = (int)Math.Ceiling((float)layer.LayerInfo.Resolution / layer.NumChunksSide);

			//
			// Compute the size of a grass patch
			//
			float tileSize = layer.Tile.Size;
			float patchSize = tileSize / layer.LayerInfo.Resolution;

			//
			// Compute the index of the patch relative to the chunk
			//
			int patchRelativeX = coords.X * patchesPerSide;
			int patchRelativeY = coords.Y * patchesPerSide;

			return new Vector3(
				patchRelativeX * patchSize + layer.Tile.Offset.X,
				patchRelativeY * patchSize + layer.Tile.Offset.Y,
				layer.ChunkSize);
		}

		#region Chunk (Un)loading

		public void Load()
		{
			// Skips when a load is already queued, or when the chunk is loaded with no unload
			// pending; a pending unload is cancelled and replaced.
			if (_loading || (!_unloading && _loadState))
				return;

			CancelableTaskPool.Instance.Cancel(_taskId);
			_taskId = CancelableTaskPool.Instance.Start(() => LoadInternal());
			_loading = true;
			_unloading = false;
		}

		public void Unload()
		{
			// Skips when an unload is already queued, or when nothing is loaded or loading.
			if (_unloading || (!_loading && !_loadState))
				return;

			CancelableTaskPool.Instance.Cancel(_taskId);
			_taskId = CancelableTaskPool.Instance.Start(() => UnloadInternal());
			_loading = false;
			_unloading = true;
		}

		/// <summary>
		/// Unlike Load this always runs; clearing _loadState is what stops LoadInternal from
		/// returning early, and the old meshes are disposed on the calling thread.
		/// </summary>
		public void Reload()
		{
			//
			// Cancel any currently running updates since outputvalues are changed.
			//
			CancelableTaskPool.Instance.Cancel(_taskId);

			//
			// Invalidate the current meshes
			//
			_loadState = false;
			if (_mesh != null)
				foreach (var mesh in _mesh)
					mesh?.Dispose();

			_mesh = null;

			//
			// Start a reload operation
			//
			_taskId = CancelableTaskPool.Instance.Start(() => LoadInternal());
			_unloading = false;
			_loading = true;
		}

		/// <summary>
		/// Reports each completed transition once by clearing the pending flag, so later calls
		/// return Unchanged until another Load or Unload.
		/// </summary>
		public ChunkState UpdateState()
		{
			if (_loading)
			{
				if (_loadState)
				{
					_loading = false;
					return ChunkState.Loaded;
				}
			}
			else if (_unloading && !_loadState)
			{
				_unloading = false;
				return ChunkState.Unloaded;
			}

			return ChunkState.Unchanged;
		}

		private void LoadInternal()
		{
			// The static caches are shared across chunks, so any other thread would corrupt them.
			if (CancelableTaskPool.Instance.ThreadId != Thread.CurrentThread.ManagedThreadId)
				throw new InvalidOperationException();

			// Hit when an Unload is cancelled by a Load before UnloadInternal ran; the meshes are
			// still valid and UpdateState will then report Loaded.
			if (_loadState)
				return;

			Stopwatch sw = new Stopwatch();
			sw.Start();

			int numGrassVertices, numGrassIndices, numGrassClusters;
			// Passed by ref so that, if GetMeshCluster grows the array, the larger one stays
			// cached for later chunks.
			this.GetMeshCluster(out numGrassVertices, out numGrassIndices, out numGrassClusters, ref __cachedClusters);

			// A chunk with no weight or no density still counts as loaded, with a null mesh array.
			if (numGrassVertices == 0)
			{
				if (_mesh != null)
					foreach (var mesh in _mesh)
						mesh.Dispose();

				_mesh = null;
				_loadState = true;
				return;
			}

			var meshes = this.CreateMeshes(
				numGrassVertices, numGrassIndices, numGrassClusters, __cachedClusters,
				ref __cachedVertices, ref __cachedIndices,
				ref __cachedLodVertices, ref __cachedLodIndices);

			sw.Stop();

			_mesh = meshes.ToArray();
			_loadState = true;
		}

		/// <summary>
		/// For each cluster, copies its source mesh into chunk-local space by subtracting the chunk
		/// origin, rebasing indices on the instance's first vertex, and flushing the buffers to a
		/// new mesh whenever the next instance would pass MESH_SPLIT_VERTICES.
		/// </summary>
		protected List<Mesh> CreateMeshes(
			int numGrassVertices, int numGrassIndices, int numGrassClusters, VegetationCluster[] shuffledclusters,
			ref MeshVertex[] vertices, ref uint[] indices,
			ref MeshVertex[] lodVertices, ref uint[] lodIndices,
			bool lastIsLod = true)
		{
			var result = new List<Mesh>();
			MapVegetationLayer info = _layer.LayerInfo;

			Vector2 grassPatchOffset = _layer.Tile.Offset + new Vector2(_coords.X, _coords.Y) * _layer.ChunkSize;

			// The ref buffers are replaced only when too small, so the static caches grow and then
			// stay grown.
			if (vertices == null || vertices.Length < numGrassVertices)
				vertices = new MeshVertex[numGrassVertices];
			if (indices == null || indices.Length < numGrassIndices)
				indices = new uint[numGrassIndices];

			if (lodVertices == null || lodVertices.Length < MAX_LOD_VERTICES)
				lodVertices = new MeshVertex[MAX_LOD_VERTICES];
			if (lodIndices == null || lodIndices.Length < MAX_LOD_INDICES)
				lodIndices = new uint[MAX_LOD_INDICES];

			int curVertex = 0;
			int curIndex = 0;
			int curLodVertex = 0;
			int curLodIndex = 0;

			//allocate and fill a splitted mesh for the grass and vegetation
			//write our data into a mesh as soon as we hit a limit and start to allocate the next one
			bool reuseNormals = info.ReuseNormals;

			// The movie player disables normal reuse, but any layer mesh in _forceReuseNormals
			// turns it back on, since that check comes after.
			if (BelroTo.Game is MoviePlayer)
				reuseNormals = false;

			if (info.Meshes != null)
				if (info.Meshes.Any(x => _forceReuseNormals.Contains(x.Mesh)))
					reuseNormals = true;

			var meshVertices = _layer._meshVertices;
			var meshIndices = _layer._meshIndices;
			var meshRadii = _layer._meshRadii;

			float minZ = float.MaxValue;
			float maxZ = float.MinValue;

			for (int i = 0; i < numGrassClusters; i++)
			{
				VegetationCluster grass = shuffledclusters[i];
				MeshVertex[] srcVertices = meshVertices[grass.meshId];
				uint[] srcIndices = meshIndices[grass.meshId];

				//do only one allocation at the start and make the buffers ready for cropping at the end
				//because it is expensive to reallocate buffers over and over, we check the count and switch to the next buffer if it is full
				if (curVertex + srcVertices.Length > MESH_SPLIT_VERTICES)
				{ //65535 is the ushort limit
					// Example: 65000 vertices used and an 800-vertex instance next gives 65800 >
					// 65536, so the 65000 are written out and both cursors restart at 0; minZ and
					// maxZ are not reset, so later boxes include earlier instances.
					result.Add(Sdk.Internals.Mesh.CreateAndLoad(
						vertices, 0, curVertex,
						indices, 0, curIndex,
						new BoundingVolume(new Vector3(0, 0, minZ), new Vector3(_layer.ChunkSize, _layer.ChunkSize, maxZ))));

					curVertex = 0;
					curIndex = 0;
				}

				// Starting from a source vertex keeps fields the loop never sets, such as any
				// extra vertex attributes.
				MeshVertex tmp = srcVertices[0]; //copy the scheme of the input (eg. it could contain vertex coloring)
				MeshVertex lodTmp = srcVertices[0];

				// With reuse, every vertex of the instance shares the terrain normal and forward
				// tangent, so it shades like the ground; the LOD copy always does this.
				if (reuseNormals)
				{
					tmp.Normal = grass.normal;
					tmp.Tangent = grass.tangent;
					tmp.TangentDir = 1;
				}

				lodTmp.Normal = grass.normal;
				lodTmp.Tangent = grass.tangent;
				lodTmp.TangentDir = 1;

				float radius = meshRadii[grass.meshId];
				// Vertical extent is approximated by the mesh radius scaled by the instance's Z
				// scale.
				float lowZ = grass.transform.Translation.Z - radius * grass.transform.Scaling.Z;
				float highZ = grass.transform.Translation.Z + radius * grass.transform.Scaling.Z;
				if (lowZ < minZ)
					minZ = lowZ;

				if (highZ > maxZ)
					maxZ = highZ;

				//lod
				if (lastIsLod)
				{
					MeshVertex[] srcLodVertices = _layer._lodMeshVertices[grass.meshId];
					uint[] srcLodIndices = _layer._lodMeshIndices[grass.meshId];

					// The LOD buffer never splits: an instance that doesn't fit is left out of the
					// LOD mesh but still goes into the full-detail mesh.
					if (curLodVertex + srcLodVertices.Length <= MAX_LOD_VERTICES && curLodIndex + srcLodIndices.Length < MAX_LOD_INDICES)
					{
						uint lodMeshOffs = (uint)curLodVertex;
						for (int j = 0; j < srcLodVertices.Length; j++)
						{
							lodTmp.Position = grass.transform.ParentPos(srcLodVertices[j].Position) - new Vector3(grassPatchOffset.XY, 0);
							lodTmp.UV = srcLodVertices[j].UV;
							// RGB comes from the color map and alpha from the source vertex: tint
							// 0x11223344 with source 0xAA000000 gives 0xAA223344.
							lodTmp.Color = grass.color & 0x00ffffff | srcLodVertices[j].Color & (0xFFu << 24);
							lodVertices[curLodVertex++] = lodTmp;
						}

						for (int j = 0; j < srcLodIndices.Length; j++)
							lodIndices[curLodIndex++] = srcLodIndices[j] + lodMeshOffs;
					}
				}

				//copy and transform the source data
				uint curMeshOffs = (uint)curVertex;

				for (int j = 0; j < srcVertices.Length; j++)
				{
					if (!reuseNormals)
					{
						// Without reuse, each vertex keeps its own normal and tangent, rotated by
						// the instance transform.
						tmp.Normal = grass.transform.ParentDir(srcVertices[j].Normal);
						tmp.Tangent = grass.transform.ParentDir(srcVertices[j].Tangent);
						tmp.TangentDir = srcVertices[j].TangentDir;
					}

					tmp.Position = grass.transform.ParentPos(srcVertices[j].Position) - new Vector3(grassPatchOffset.XY, 0);
					tmp.UV = srcVertices[j].UV;
					tmp.Color = grass.color & 0x00ffffff | srcVertices[j].Color & (0xFFu << 24);
					vertices[curVertex++] = tmp;
				}

				// curMeshOffs is this instance's first vertex in the current buffer, which returns
				// to 0 after a flush.
				for (int j = 0; j < srcIndices.Length; j++)
					indices[curIndex++] = srcIndices[j] + curMeshOffs;
			}

			var bbox = new BoundingVolume(new Vector3(0, 0, minZ), new Vector3(_layer.ChunkSize, _layer.ChunkSize, maxZ));

			// Whatever is left after the last flush becomes the final full-detail mesh.
			if (curVertex > 0)
			{
				result.Add(Sdk.Internals.Mesh.CreateAndLoad(vertices, 0, curVertex, indices, 0, curIndex, bbox));
			}

			if (lastIsLod)
			{
				Mesh lodMesh = null;

				if (curLodVertex > 0)
				{
					lodMesh = Sdk.Internals.Mesh.CreateAndLoad(lodVertices, 0, curLodVertex, lodIndices, 0, curLodIndex, bbox);
				}

				// When lastIsLod is set, the LOD entry is always the last element, even when it is
				// null.
				result.Add(lodMesh); // is null, if no lod appeared in the terrain tile
			}

			return result;
		}

		/// <summary>
		/// Sums the layer's mesh weights, then walks every patch of the chunk, turning density
		/// times patch area into a count of instances with jittered position, terrain height and
		/// normal, weighted mesh choice and random rotation and scale. Vertex and index totals are
		/// accumulated so CreateMeshes can size its buffers.
		/// </summary>
		internal void GetMeshCluster(out int numGrassVertices, out int numGrassIndices, out int numGrassClusters, ref VegetationCluster[] clusters)
		{
			//calc count of meshes that have to be cluttered
			int totalMeshWeight = 0;
			MapVegetationLayer info = _layer.LayerInfo;

			foreach (MapVegetationMesh mesh in info.Meshes)
				totalMeshWeight += mesh.Weight;

			// Map data is read from floor(coords × fractional count) while positions use coords ×
			// ceiling: with 12.5 patches per chunk, chunk 1 reads from patch 12 but places at
			// patch 13.
			float patchesPerChunk = (float)info.Resolution / _layer.NumChunksSide;
			int patchesPerChunkside = (int)Math.Ceiling(patchesPerChunk);

			float tileSize = _layer.Tile.Size;
			float patchSize = tileSize / info.Resolution;
			// Density is per unit area, scaled by the GrassDensity setting.
			float patchArea = patchSize * patchSize * ManualConfig.MyConfig.GrassDensity;

			//run through every tile
			bool isMapEditor = this is MapEditorGrassChunk;

			numGrassVertices = 0;
			numGrassIndices = 0;
			numGrassClusters = 0;
			if (clusters == null)
				clusters = new VegetationCluster[10000];

			if (totalMeshWeight == 0)
				return;

			int startPatchX = (int)(_coords.X * patchesPerChunk);
			int startPatchY = (int)(_coords.Y * patchesPerChunk);

			int tileStartPatchX = _coords.X * patchesPerChunkside;
			int tileStartPatchY = _coords.Y * patchesPerChunkside;

			// Seeding from the chunk's start patch and the layer seed gives the same placement on
			// every load.
			var gRand = new Random2(tileStartPatchX + info.Seed * 300, tileStartPatchY + info.Seed * 751);

			for (int iy = 0; iy < patchesPerChunkside; iy++)
			{
				int y = tileStartPatchY + iy;

				for (int ix = 0; ix < patchesPerChunkside; ix++)
				{
					int x = tileStartPatchX + ix;

					float density = info.DensityData[(startPatchY + iy) * info.Resolution + (startPatchX + ix)];
					if (density <= 0)
						continue;

					density *= patchArea;

					// Fractional counts are rounded by a random draw: a density of 2.3 gives 2,
					// plus a third instance when the draw is at most 0.3.
					int numGrasses = (int)density;
					float rest = density - numGrasses;
					if (gRand.NextFloat() <= rest)
						numGrasses++;

					uint color = info.ColorData[(startPatchY + iy) * info.Resolution + (startPatchX + ix)];

					// A zero color means no tint and is treated as white.
					if (color == 0)
						color = 0xffffffff;

					for (int i = 0; i < numGrasses; i++)
					{
						Vector3 globalPos = Vector3.Zero;
						Vector3 normal;

						globalPos.X = (x + gRand.NextFloat()) * patchSize + _layer.Tile.Offset.X;
						globalPos.Y = (y + gRand.NextFloat()) * patchSize + _layer.Tile.Offset.Y;
						_layer.Tile.GetHeightAndNormal(globalPos.XY, out globalPos.Z, out normal);

						VegetationCluster veg = new VegetationCluster();

						//select next mesh randomly (by weight)
						int curWeight = gRand.Next(totalMeshWeight);
						// Weighted pick: with weights 3 and 1 (total 4), a draw of 3 fails 3 < 3,
						// drops to 0, and selects mesh 1.
						int meshId;
						for (meshId = 0; meshId < info.Meshes.Count; meshId++)
						{
							if (curWeight < info.Meshes[meshId].Weight)
								break;

							curWeight -= info.Meshes[meshId].Weight;
						}

						MapVegetationMesh usedMesh = info.Meshes[meshId];
						float rotUp = Mathf.Radians(gRand.NextFloat(usedMesh.MinHorRotationRandomness, usedMesh.MaxHorRotationRandomness));
						float rotForward = Mathf.Radians(gRand.NextFloat(usedMesh.MinVertRotationRandomness, usedMesh.MaxVertRotationRandomness));
						float rotRight = Mathf.Radians(gRand.NextFloat(usedMesh.MinVertRotationRandomness, usedMesh.MaxVertRotationRandomness));
						float scale = gRand.NextFloat(usedMesh.MinScaleRandomness, usedMesh.MaxScaleRandomness);

						veg.meshId = meshId;
						// Order matters: the instance is first aligned to the terrain normal, then
						// yawed, tilted both ways and scaled.
						veg.transform = new Transform(globalPos).
							FaceUp(normal).
							RotateUp(rotUp).
							RotateForward(rotForward).
							RotateRight(rotRight).
							Scale(scale);

						veg.normal = normal;
						veg.tangent = veg.transform.Forward;
						veg.color = color;

						if (isMapEditor)
						{
							// Packs the patch indices, the instance index and high bits of the
							// seed hash into one value for the editor.
							veg.coordBits = (uint)(ix << 27 | iy << 22 | i << 17 | gRand.seedHash >> 15);
						}

						// Doubles capacity; the ref parameter hands the larger array back to the
						// caller.
						if (numGrassClusters >= clusters.Length)
						{
							VegetationCluster[] newClusters = new VegetationCluster[clusters.Length * 2];
							Array.Copy(clusters, newClusters, clusters.Length);
							clusters = newClusters;
						}

						clusters[numGrassClusters++] = veg;
						// Totals follow the chosen mesh's full-detail arrays, not the LOD ones.
						numGrassVertices += _layer._meshVertices[meshId].Length;
						numGrassIndices += _layer._meshIndices[meshId].Length;
					}
				}
			}
		}

		private void UnloadInternal()
		{
			if (CancelableTaskPool.Instance.ThreadId != Thread.CurrentThread.ManagedThreadId)
				throw new InvalidOperationException();

			_loadState = false;
			if (_mesh != null)
				foreach (var mesh in _mesh)
					mesh?.Dispose();

			_mesh = null;
		}

		/// <summary>
		/// Shared scratch buffers that CreateMeshes fills and GetMeshCluster grows; used only
		/// through LoadInternal on the pool thread.
		/// </summary>
		private static MeshVertex[] __cachedVertices = new MeshVertex[65536 * 3];
		private static uint[] __cachedIndices = new uint[65536 * 10];

		private static MeshVertex[] __cachedLodVertices = new MeshVertex[65536];
		private static uint[] __cachedLodIndices = new uint[65536 * 3];

		private static VegetationCluster[] __cachedClusters = new VegetationCluster[50000];

		/// <summary>
		/// Full-detail meshes split at this vertex count; LOD data beyond its limits is dropped.
		/// </summary>
		public const int MESH_SPLIT_VERTICES = 65536;
		public const int MAX_LOD_VERTICES = 65536;
		public const int MAX_LOD_INDICES = 65536 * 3;

		/// <summary>
		/// GUIDs of the assets under this path; a layer using any of them always reuses normals.
		/// </summary>
		private static HashSet<Guid> _forceReuseNormals = new HashSet<Guid>(Assets.GetMany<Mesh>("/mod/props/straw_floor", true).Select(x => x.Guid));

		#endregion
	}
}
