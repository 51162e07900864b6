/*
 * Manages one vegetation layer of a grass tile by splitting the tile into a square grid of chunks,
 * loading chunks near a viewer and unloading those beyond a larger distance. UpdateViewer is the
 * driver: it finishes at most one queued chunk per call, builds or tears down that chunk's model
 * on the tile entity at the chunk's coordinate, then compares the viewer's load and unload ranges
 * with the loaded rectangle to queue loads and unloads. Every load, unload or reload goes through
 * AddToQueue, and the IsQueued flag keeps a chunk in the queue only once. ReloadMapEditorData
 * fills the mesh, LOD and radius arrays that the constructor needs before any chunk exists.
 * Coordinates passed to HideChunk are skipped by the load pass until ShowChunk is called.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod {
    public class GrassLayer {
        /// <summary>
        /// Logger for the grass layer
        /// </summary>
        private static EpicLogger _logger = new EpicLogger(typeof(GrassLayer));

        /// <summary>
        /// Offset in distance before a chunk is unloaded
        /// </summary>
        private const float UNLOAD_OFFSET = 10f;

        private GrassTile _tile;
        private MapVegetationLayer _layerInfo;

        /// <summary>
        /// Loading uses the far fade distance and unloading waits UNLOAD_OFFSET further, both
        /// scaled by GrassDistance in UpdateViewer; for example, a fade distance of 50 gives a load
        /// distance of 50 and an unload distance of 60, so a chunk near the boundary does not flip
        /// on every step.
        /// </summary>
        internal float _loadDistance;
        internal float _unloadDistance;
        /// <summary>
        /// Chunks per side of the tile; ChunkSize is tile.Size divided by this, for example 256 /
        /// 16 = 16.
        /// </summary>
        private int _numChunksSide;
        private float _chunkSize;
        /// <summary>
        /// Chunk objects keyed by grid coordinate; an entry is created on first load and removed
        /// only after its unload is processed or by Remove.
        /// </summary>
        private Dictionary<Vector2Int, GrassChunk> _activeChunks;
        /// <summary>
        /// FIFO of chunks waiting for UpdateState; a chunk's IsQueued flag is true exactly while it
        /// sits here.
        /// </summary>
        private Queue<GrassChunk> _modifiedChunks;
        /// <summary>
        /// Inclusive rectangle of chunk coordinates treated as loaded; min greater than max means
        /// empty.
        /// </summary>
        private Vector2Int _minLoadedCoord;
        private Vector2Int _maxLoadedCoord;

        internal Material _material;
        // LOD
        internal Material _lodMaterial;
        /// <summary>
        /// Parallel arrays, each indexed like LayerInfo.Meshes and rebuilt by ReloadMapEditorData.
        /// </summary>
        internal Mesh[] _meshes;
        internal MeshVertex[][] _meshVertices;
        internal UInt32[][] _meshIndices;
        internal MeshVertex[][] _lodMeshVertices;
        internal UInt32[][] _lodMeshIndices;
        internal float[] _meshRadii;

        /// <summary>
        /// Coordinates that the load pass skips; only HideChunk adds to it and only ShowChunk
        /// removes.
        /// </summary>
        private HashSet<Vector2Int> _hiddenChunks = new HashSet<Vector2Int>();
        private bool _hidden;

        /// <summary>
        /// Layer information
        /// </summary>
        public MapVegetationLayer LayerInfo {
            get { return _layerInfo; }
        }

        /// <summary>
        /// Grass tile that owns this layer
        /// </summary>
        public GrassTile Tile {
            get { return _tile; }
        }

        /// <summary>
        /// Number of chunks on one side of the tile
        /// </summary>
        public int NumChunksSide {
            get { return _numChunksSide; }
        }

        /// <summary>
        /// Size of the chunks
        /// </summary>
        public float ChunkSize {
            get { return _chunkSize; }
        }

        /// <summary>
        /// Shows or hides the entire layer
        /// </summary>
        public bool Hidden {
            get { return _hidden; }
            // Requeues and reloads every active chunk so their models are rebuilt; while Hidden is
            // true the rebuild adds no parts, leaving each model empty.
            set {
                _hidden = value;
                ForceUpdateVisibleChunks();
            }
        }

        /// <summary>
        /// Initializes a new grass layer instance
        /// </summary>
        /// <param name="tile">Grass tile that owns the layer</param>
        /// <param name="layerInfo">Layer information</param>
        public GrassLayer(GrassTile tile, MapVegetationLayer layerInfo) {
            _tile = tile;
            _layerInfo = layerInfo;

            _loadDistance = _layerInfo.FadeDistance.Y;
            _unloadDistance = _layerInfo.FadeDistance.Y + UNLOAD_OFFSET;

            _numChunksSide = tile.NumChunksSide;
            _chunkSize = (tile.Size / NumChunksSide);

            // Initial capacity comes from the unload distance in chunk units passed to
            // GrassExtensions.Sqr; for example 60 / 256 * 16 = 3.75, rounded up to 4. It is only a
            // capacity hint, and the dictionary grows past it.
            _activeChunks = new Dictionary<Vector2Int, GrassChunk>((int)GrassExtensions.Sqr((float)Math.Ceiling(_unloadDistance / tile.Size * _numChunksSide)));
            _modifiedChunks = new Queue<GrassChunk>();

            // Starting inverted makes the loaded rectangle empty, so the first UpdateViewer
            // unloads nothing and loads the whole load range.
            _minLoadedCoord = new Vector2Int(int.MaxValue, int.MaxValue);
            _maxLoadedCoord = new Vector2Int(int.MinValue, int.MinValue);

            // Must run here because the mesh arrays have to exist before any chunk is built.
            ReloadMapEditorData();
        }

        /// <summary>
        /// Replaces the material, meshes and all derived arrays from the current layer information,
        /// so it can be called again after the layer data changes.
        /// </summary>
        public void ReloadMapEditorData() {
            // Download material, mesh and material set
            _material = Assets.Get<Material>(_layerInfo.Material);
            _meshes = new Mesh[_layerInfo.Meshes.Count];
            _lodMeshVertices = new MeshVertex[_layerInfo.Meshes.Count][];
            _lodMeshIndices = new uint[_layerInfo.Meshes.Count][];
            for (int i = 0; i < _layerInfo.Meshes.Count; i++) {
                var mvm = _layerInfo.Meshes[i];
                _meshes[i] = Assets.Get<Mesh>(mvm.Mesh);

                // Groups each run of three indices into one triangle's vertices and sorts the
                // triangles by their longest squared edge, largest first, so the first entry is
                // the triangle with the longest edge.
                var boxVerts = _meshes[i].Indices
                    .Select((value, id) => new { value, id })
                    .GroupBy(x => x.id / 3, x => _meshes[i].Vertices[(int)x.value])
                    .Select(x => x.ToArray())
                    .OrderByDescending(x => x.Max(n => x.Max(v => (n.Position - v.Position).LengthSqr()))).ToList();
                // UV bounds are taken only from that largest triangle; a mesh with no indices
                // leaves boxVerts empty, and First throws.
                var uvMinX = boxVerts.First().OrderBy(x => x.UV.X).First().UV;
                var uvMaxX = boxVerts.First().OrderByDescending(x => x.UV.X).First().UV;
                var uvMinY = boxVerts.First().OrderBy(x => x.UV.Y).First().UV;
                var uvMaxY = boxVerts.First().OrderByDescending(x => x.UV.Y).First().UV;

                // The LOD mesh is two quads built from the bounding volume: one in the plane y = 0
                // spanning the X and Z extents, and one in the plane x = 0 spanning the Y and Z
                // extents. Matching corners of both quads get the same UV extremes.
                Mesh mesh = new Mesh();
                _logger.Debug("Created mesh: Reload map editor data");
                mesh.Vertices.Add(new MeshVertex {
                    Position = new Vector3(_meshes[i].BoundingVolume.Min.X, 0.0f,  _meshes[i].BoundingVolume.Max.Z),
                    UV = new Vector2(uvMinX.X, uvMinY.Y)
                });
                mesh.Vertices.Add(new MeshVertex {
                    Position = new Vector3(_meshes[i].BoundingVolume.Max.X, 0.0f,  _meshes[i].BoundingVolume.Max.Z),
                    UV = new Vector2(uvMaxX.X, uvMinY.Y)
                });
                mesh.Vertices.Add(new MeshVertex {
                    Position = new Vector3(_meshes[i].BoundingVolume.Max.X, 0.0f,  _meshes[i].BoundingVolume.Min.Z),
                    UV = new Vector2(uvMaxX.X, uvMaxY.Y)
                });
                mesh.Vertices.Add(new MeshVertex {
                    Position = new Vector3(_meshes[i].BoundingVolume.Min.X, 0.0f,  _meshes[i].BoundingVolume.Min.Z),
                    UV = new Vector2(uvMinX.X, uvMaxY.Y)
                });
                mesh.Vertices.Add(new MeshVertex {
                    Position = new Vector3(0.0f, _meshes[i].BoundingVolume.Min.Y,  _meshes[i].BoundingVolume.Max.Z),
                    UV = new Vector2(uvMinX.X, uvMinY.Y)
                });
                mesh.Vertices.Add(new MeshVertex {
                    Position = new Vector3(0.0f, _meshes[i].BoundingVolume.Max.Y,  _meshes[i].BoundingVolume.Max.Z),
                    UV = new Vector2(uvMaxX.X, uvMinY.Y)
                });
                mesh.Vertices.Add(new MeshVertex {
                    Position = new Vector3(0.0f, _meshes[i].BoundingVolume.Max.Y,  _meshes[i].BoundingVolume.Min.Z),
                    UV = new Vector2(uvMaxX.X, uvMaxY.Y)
                });
                mesh.Vertices.Add(new MeshVertex {
                    Position = new Vector3(0.0f, _meshes[i].BoundingVolume.Min.Y,  _meshes[i].BoundingVolume.Min.Z),
                    UV = new Vector2(uvMinX.X, uvMaxY.Y)
                });

                // Two triangles per quad, 0-1-2 and 2-3-0, then the same pattern offset by four
                // for the second quad.
                mesh.Indices.AddRange(new uint[] { 0, 1, 2, 2, 3, 0 });
                mesh.Indices.AddRange(new uint[] { 4, 5, 6, 6, 7, 4 });

                _lodMeshVertices[i] = mesh.Vertices.ToArray();
                _lodMeshIndices[i] = mesh.Indices.ToArray();
                // The LOD geometry is drawn with the same material as the full meshes.
                _lodMaterial = _material;
            }

            // Full-detail vertex and index copies plus bounding radii for each mesh, at the same
            // indices as the LOD arrays.
            _meshVertices = _meshes.Select(x => x.Vertices.ToArray()).ToArray();
            _meshIndices = _meshes.Select(x => x.Indices.ToArray()).ToArray();
            _meshRadii = _meshes.Select(x => x.BoundingVolume.Radius).ToArray();
        }

        /// <summary>
        /// Yields every coordinate of the inclusive area rectangle, row by row, that lies outside
        /// the excluded rectangle. An empty (inverted) excluded rectangle yields the whole area,
        /// and an inverted area yields nothing.
        /// </summary>
        private IEnumerable<Vector2Int> FindOutsideCoords(Vector2Int areaMin, Vector2Int areaMax, Vector2Int excludedMin, Vector2Int excludedMax) {
            for (int y = areaMin.Y; y <= areaMax.Y; y++) {
                for (int x = areaMin.X; x <= areaMax.X; x++) {
                    if (x < excludedMin.X || y < excludedMin.Y || x > excludedMax.X || y > excludedMax.Y) {
                        yield return new Vector2Int(x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for coordinates with no active chunk.
        /// </summary>
        private GrassChunk GetChunk(Vector2Int coord) {
            GrassChunk result;
            if (!_activeChunks.TryGetValue(coord, out result)) return null;
            return result;
        }

        /// <summary>
        /// Updates the active chunks
        /// </summary>
        public void UpdateViewer(Transform transform) {
            // At most one coordinate is added per call, because only the head of the queue is
            // handled.
            var chunksToRemove = new HashSet<Vector2Int>();

            // process queued chunk
            if (this._modifiedChunks.Count > 0) {
                if (Grass.GrassDebugMessage) {
                    DebugMessage.List(LayerInfo.Name, _modifiedChunks.Count, _modifiedChunks.Count(x => x.Mesh != null), ChunkSize, NumChunksSide);
                }

                var current = _modifiedChunks.Peek();
                var currentCoord = current.Coords;

                var state = current.UpdateState();
                if (state != ChunkState.Unchanged) {
                    current.IsQueued = false;
                    _modifiedChunks.Dequeue();
                }

                if (state == ChunkState.Loaded) {
                    // Leaves UpdateViewer at once, so the viewer load and unload pass is skipped
                    // for this call.
                    if (current.Mesh == null) return;

                    var model = GetModel(current, true, true); // model instances are automatically disposed

                    // add model parts for LOD and normal models
                    if (!Hidden) {
                        for (int i = 0; i < current.Mesh.Length; ++i) {
                            var mesh = current.Mesh[i];
                            if (mesh == null) continue;

                            // The last entry of the chunk's mesh array goes to LOD level 1 and all
                            // others to level 0; with three meshes, indices 0 and 1 are level 0
                            // and index 2 is level 1.
                            var lodLevel = (i == current.Mesh.Length - 1) ? 1 : 0;
                            model.AddPart(lodLevel, mesh, _material, uint.MaxValue);
                        }
                    }
                    // The model's bounding volume is refreshed first, then the owning entity's.
                    model.EndUpdate(ModelUpdateFlags.UpdateBoundingVolume);

                    Tile.GetEntity(current.Coords).EndUpdate(EntityUpdateFlags.UpdateBoundingVolume);
                } else if (state == ChunkState.Unloaded) {
                    // Disposes every part mesh on both LOD levels, always taking part 0 until none
                    // remain, then disposes the model. It also detaches the instance and drops the
                    // entity once it holds no instances.
                    var entity = Tile.GetEntity(currentCoord);
                    var id = entity.FindModelInstance(current.ModelInstance);
                    if (id >= 0) {
                        var model = entity.GetModelInstanceModel(id);

                        // clean up model instance
                        while (model.GetPartCount(0) > 0) {
                            model.GetMesh(0, 0).Dispose();
                            model.RemovePart(0, 0);
                        }
                        while (model.GetPartCount(1) > 0) {
                            model.GetMesh(1, 0).Dispose();
                            model.RemovePart(1, 0);
                        }
                        model.Dispose();
                        // Clears the chunk's reference to the disposed model.
                        current.ModelInstance = EntityModelId.Invalid;

                        // remove model from entity
                        entity.RemoveModelInstance(id);
                        if (entity.ModelInstanceCount == 0) {
                            Tile.RemoveEntity(currentCoord);
                        }
                    }

                    // give the chunk another rebuild, remove it if unused
                    chunksToRemove.Add(currentCoord);
                }
            }

            // remove chunks which have been unloaded
            foreach (var coord in chunksToRemove) _activeChunks.Remove(coord);

            // get coords to subdivide
            Vector2Int subMin, subMax;
            // If the load range misses the tile entirely, the method returns before the unload
            // pass, so no chunks are unloaded in that call.
            if (!GetCoordinatesInRange(transform, _loadDistance * ManualConfig.MyConfig.GrassDistance, out subMin, out subMax)) return;

            // get coords to unsubdivide
            Vector2Int unsubMin, unsubMax;
            // The return value is not checked. The load range already hit the tile, and with a
            // positive scale the larger unload range contains it.
            GetCoordinatesInRange(transform, _unloadDistance * ManualConfig.MyConfig.GrassDistance, out unsubMin, out unsubMax);

            // unload far away chunks
            foreach (var coord in FindOutsideCoords(_minLoadedCoord, _maxLoadedCoord, unsubMin, unsubMax)) {
                var chunk = GetChunk(coord);
                if (chunk == null) continue;
                chunk.Unload();
                AddToQueue(chunk);
            }

            // clamp to new bounds
            _minLoadedCoord = new Vector2Int(Math.Max(_minLoadedCoord.X, unsubMin.X), Math.Max(_minLoadedCoord.Y, unsubMin.Y));
            _maxLoadedCoord = new Vector2Int(Math.Min(_maxLoadedCoord.X, unsubMax.X), Math.Min(_maxLoadedCoord.Y, unsubMax.Y));

            // load chunks which aren't loaded yet
            foreach (var coord in FindOutsideCoords(subMin, subMax, _minLoadedCoord, _maxLoadedCoord)) {
                // Hidden coordinates are not created or loaded here.
                if (_hiddenChunks.Contains(coord)) continue;
                var chunk = GetChunk(coord);
                if (chunk == null) {
                    chunk = new GrassChunk(this, coord);
                    _activeChunks.Add(coord, chunk);
                }
                chunk.Load();
                AddToQueue(chunk);
            }

            // update bounds
            _minLoadedCoord = new Vector2Int(Math.Min(_minLoadedCoord.X, subMin.X), Math.Min(_minLoadedCoord.Y, subMin.Y));
            // Grows the loaded rectangle to the bounding box of itself and the load range.
            _maxLoadedCoord = new Vector2Int(Math.Max(_maxLoadedCoord.X, subMax.X), Math.Max(_maxLoadedCoord.Y, subMax.Y));
        }

        /// <summary>
        /// The IsQueued check keeps a chunk from entering the queue twice; the flag is cleared when
        /// UpdateViewer dequeues the chunk and by Remove.
        /// </summary>
        private void AddToQueue(GrassChunk chunk) {
            if (!chunk.IsQueued) {
                chunk.IsQueued = true;
                _modifiedChunks.Enqueue(chunk);
            }
        }

        /// <summary>
        /// Reuses the chunk's existing model on the tile entity when one is found, otherwise
        /// creates one. A new model gets two LOD ranges (0 to 20 and 20 to 10000) when lodModel is
        /// set, or one range otherwise, and copies the entity's bounding volume. A reused model
        /// keeps its LOD setup, and emptyModel controls whether its parts are cleared.
        /// </summary>
        private Model GetModel(GrassChunk chunk, bool lodModel = false, bool emptyModel = true) {
            var entity = Tile.GetEntity(chunk.Coords);

            Model result;
            var index = entity.FindModelInstance(chunk.ModelInstance);
            if (index < 0) {
                result = new Model();
                if (lodModel) {
                    result.AddLod(new Vector2(0.0f, 20.0f));
                    result.AddLod(new Vector2(20.0f, 10000.0f));
                } else {
                    result.AddLod(new Vector2(0.0f, 10000.0f));
                }
                result.BoundingVolume = entity.BoundingVolume;

                chunk.ModelInstance = entity.AddModelInstance(result, Transform.Identity);
            } else {
                result = entity.GetModelInstanceModel(index);
                // Level 0 and level 1 parts are cleared when reusing an existing model.
                if (emptyModel) {
                    while (result.GetPartCount(0) > 0) {
                        result.GetMesh(0, 0).Dispose();
                        result.RemovePart(0, 0);
                    }
                    while (result.GetPartCount(1) > 0) {
                        result.GetMesh(1, 0).Dispose();
                        result.RemovePart(1, 0);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the translation's X and Y to a grid cell without clamping, so the result can be
        /// negative or reach NumChunksSide. Example: offset 0, size 256, 16 chunks, X = 40 gives 40
        /// / 256 * 16 = 2.5, floored to 2.
        /// </summary>
        internal Vector2Int GetCoordinate(Transform transform) {
            var coord = new Vector2Int(
                (int)Math.Floor((transform.Translation.X - Tile.Offset.X) / _tile.Size * _numChunksSide),
                (int)Math.Floor((transform.Translation.Y - Tile.Offset.Y) / _tile.Size * _numChunksSide));
            return coord;
        }

        /// <summary>
        /// Converts a square of half-width distance around the translation into an inclusive chunk
        /// range, flooring the minimum and rounding the maximum up so partly covered cells are
        /// included. Example: position (100, 100), distance 50, size 256, 16 chunks gives 3.125
        /// floored to 3 and 9.375 rounded up to 10. It returns false, with the coordinates
        /// unclamped, when the range lies wholly outside the grid; otherwise it clamps both corners
        /// into 0 to NumChunksSide - 1.
        /// </summary>
        internal bool GetCoordinatesInRange(Transform transform, float distance, out Vector2Int minLoadCoord, out Vector2Int maxLoadCoord) {
            // calculate load coordinates
            var min = transform.Translation - distance;
            var max = transform.Translation + distance;
            minLoadCoord = new Vector2Int(
                (int)Math.Floor((min.X - Tile.Offset.X) / _tile.Size * _numChunksSide),
                (int)Math.Floor((min.Y - Tile.Offset.Y) / _tile.Size * _numChunksSide)
            );
            maxLoadCoord = new Vector2Int(
                (int)Math.Ceiling((max.X - Tile.Offset.X) / _tile.Size * _numChunksSide),
                (int)Math.Ceiling((max.Y - Tile.Offset.Y) / _tile.Size * _numChunksSide)
            );

            // return false if completely outside
            if (maxLoadCoord.X < 0 || maxLoadCoord.Y < 0 || minLoadCoord.X >= _numChunksSide || minLoadCoord.Y >= _numChunksSide) {
                return false;
            }

            // clamp coordinates
            minLoadCoord.X = MathHelper.Clamp(minLoadCoord.X, 0, _numChunksSide - 1);
            minLoadCoord.Y = MathHelper.Clamp(minLoadCoord.Y, 0, _numChunksSide - 1);
            maxLoadCoord.X = MathHelper.Clamp(maxLoadCoord.X, 0, _numChunksSide - 1);
            maxLoadCoord.Y = MathHelper.Clamp(maxLoadCoord.Y, 0, _numChunksSide - 1);
            return true;
        }

        /// <summary>
        /// Yields each coordinate of the range row by row, without checking whether the range hit
        /// the tile.
        /// </summary>
        internal IEnumerable<Vector2Int> GetCoordinatesInRange(Transform transform, float distance) {
            // calculate load coordinates
            Vector2Int min, max;
            GetCoordinatesInRange(transform, distance, out min, out max);

            // get chunks in load distance which are in currently loaded distance
            for (int y = min.Y; y <= max.Y; y++) {
                for (int x = min.X; x <= max.X; x++) {
                    yield return new Vector2Int(x, y);
                }
            }
        }

        /// <summary>
        /// Forces an update track for all visible chunks
        /// </summary>
        public void ForceUpdateVisibleChunks() {
            // Queues every active chunk and calls Reload on it, so UpdateViewer processes each
            // chunk again in queue order.
            foreach (var chunk in _activeChunks) {
                AddToQueue(chunk.Value);
                chunk.Value.Reload();
            }
        }

        /// <summary>
        /// The coordinate goes into the hidden set even when no chunk is active there, which keeps
        /// later load passes from creating it.
        /// </summary>
        internal void HideChunk(Vector2Int coord) {
            _hiddenChunks.Add(coord);

            var chunk = GetChunk(coord);
            if (chunk != null) {
                chunk.Unload();
                AddToQueue(chunk);
            }
        }

        internal void ShowChunk(Vector2Int coord) {
            _hiddenChunks.Remove(coord);

            // The load pass only loads coordinates outside the loaded rectangle, so a chunk shown
            // inside it must be loaded here or it would stay empty. Coordinates outside the
            // rectangle are left for the next UpdateViewer.
            if (coord.X >= _minLoadedCoord.X &&
                coord.Y >= _minLoadedCoord.Y &&
                coord.X <= _maxLoadedCoord.X &&
                coord.Y <= _maxLoadedCoord.Y) {
                var chunk = GetChunk(coord);
                if (chunk == null) {
                    chunk = new GrassChunk(this, coord);
                    _activeChunks.Add(coord, chunk);
                }
                chunk.Load();
                AddToQueue(chunk);
            }
        }

        /// <summary>
        /// Removes the entire layer
        /// </summary>
        public void Remove() {
            // Detaches each chunk's model instance from its entity and clears its queued flag
            // before both collections are emptied.
            foreach (var chunk in _activeChunks) {
                // clean up model instance
                var entity = Tile.GetEntity(chunk.Key);
                var id = entity.FindModelInstance(chunk.Value.ModelInstance);
                if (id >= 0) {
                    entity.RemoveModelInstance(id);
                }
                chunk.Value.IsQueued = false;
            }

            _modifiedChunks.Clear();
            _activeChunks.Clear();
        }

        /// <summary>
        /// Get density at position
        /// </summary>
        public float GetDensityAtPosition(Vector3 pos) {
            // The density data is a Resolution by Resolution grid over the tile, stored row by
            // row. Example: size 256 and resolution 64 give cells of 4, so position (10, 21) with
            // offset 0 maps to (2.5, 5.25), is truncated to (2, 5) and reads index 5 * 64 + 2 =
            // 322. Positions off the tile are clamped to the edge cells.
            float cellSize = Tile.Size / LayerInfo.Resolution;
            Vector2 coordF = ((pos.XY - Tile.Offset) / cellSize).XY;
            Vector2Int coord = new Vector2Int((int)coordF.X, (int)coordF.Y);
            coord = MathHelper.Clamp(coord, Vector2Int.Zero, new Vector2Int(LayerInfo.Resolution - 1));
            int index = coord.Y * LayerInfo.Resolution + coord.X;

            return LayerInfo.DensityData[index];
        }
    }
}
