/*
 * Maintains a map-editor grass chunk as one entity whose model instances come from the layer's
 * vegetation clusters. Spawn must run first: it creates the entity, an empty one-LOD template
 * model, the layer's material and the spawn map that Update relies on. Update either bakes all
 * clusters into one combined model or adds and removes per-cluster instances keyed by coordBits.
 * The static buffers are shared by every chunk, so each call overwrites the previous one's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class MapEditorGrassChunk : GrassChunk
    {
        private Entity _entity;
        private Model _modelTemplate;
        private Material _material;
        private Dictionary<uint, EntityModelId> _spawned;
        private Dictionary<Mesh, Tuple<Transform[], uint[]>> _customRendererData;

        internal MapEditorGrassChunk(GrassLayer layer, Vector2Int coord)
            : base(layer, coord)
        {
        }

        public void Spawn()
        {
            _entity = new Entity();
            _entity.Scene = World.Scene;
            _entity.Position = new Transform(new Vector3(0, 0, 0));
            // The very large box covers the chunk whatever instances are added later.
            _entity.BoundingVolume = new BoundingVolume(
                new Vector3(-10000, -10000, -10000),
                new Vector3(10000, 10000, 10000));

            _modelTemplate = new Model();
            // This single LOD range is copied into every per-cluster model built by Update.
            _modelTemplate.AddLod(new Vector2(0f, 100000f));

            _material = Assets.Get<Material>(_layer.LayerInfo.Material);

            _spawned = new Dictionary<uint, EntityModelId>();
        }

        public void Update(bool batch = false)
        {
            int numMeshes, numLods, numClusters;
            // Fills the shared static cluster buffer; only the first numClusters entries are valid
            // for this call.
            GetMeshCluster(out numMeshes, out numLods, out numClusters, ref __cachedClusters);

            // Batch mode adds one combined model at the chunk position and leaves _spawned and
            // _customRendererData unchanged.
            if (batch)
            {
                _entity.CustomRendering = false;

                var meshes = CreateMeshes(numMeshes, numLods, numClusters, __cachedClusters,
                    ref __cachedVertices, ref __cachedIndices, ref __cachedLodVertices, ref __cachedLodIndices, true);

                var model = new Model();
                model.AddLod(new Vector2(0f, 100000f));
                meshes.ForEach(x => model.AddPart(0, x, _material, uint.MaxValue));
                model.EndUpdate(ModelUpdateFlags.Bounds);

                _entity.AddModelInstance(model, this.ChunkPosition);
                _entity.EndUpdate(EntityUpdateFlags.Bounds);
                return;
            }

            var originalMeshes = _layer._meshes;

            // Starts as every spawned key; each key still present in the clusters is removed, so
            // what remains afterwards belongs to clusters that have gone.
            var missing = new Dictionary<uint, EntityModelId>(_spawned);
            var renderer = new Dictionary<Mesh, Tuple<List<Transform>, List<uint>>>();
            originalMeshes.ToList().ForEach(x => renderer[x] = new Tuple<List<Transform>, List<uint>>(new List<Transform>(), new List<uint>()));

            for (var i = 0; i < numClusters; ++i)
            {
                var cluster = __cachedClusters[i];
                // An already spawned cluster keeps its existing instance and contributes no
                // transform to the renderer lists.
                if (missing.ContainsKey(cluster.coordBits))
                {
                    missing.Remove(cluster.coordBits);
                    continue;
                }

                if (_spawned.ContainsKey(cluster.coordBits))
                {
                    var key = _entity.FindModelInstance(_spawned[cluster.coordBits]);
                    _entity.RemoveModelInstance(key);
                }

                var model = Assets.GetCopy(_modelTemplate);

                var mesh = originalMeshes[cluster.meshId];
                var trans = cluster.transform;
                var newKey = _entity.AddModelInstance(model, trans);

                renderer[mesh].Item1.Add(trans);
                renderer[mesh].Item2.Add(uint.MaxValue);
                model.AddPart(0, mesh, _material, uint.MaxValue);
                model.BoundingVolume = mesh.BoundingVolume;
                model.EndUpdate(ModelUpdateFlags.Bounds);
                // Records the instance so the next Update can keep or remove it.
                _spawned[cluster.coordBits] = newKey;
            }

            foreach (var m in missing)
            {
                var index = _entity.FindModelInstance(m.Value);
                _entity.RemoveModelInstance(index);
                _spawned.Remove(m.Key);
            }

            _entity.EndUpdate(EntityUpdateFlags.Bounds);

            // Only meshes with at least five new transforms are kept: a mesh with 4 is dropped,
            // one with 5 is kept.
            renderer.ToList().Where(x => x.Value.Item1.Count < 5).ToList().ForEach(x => renderer.Remove(x.Key));
            _customRendererData = renderer.ToDictionary(x => x.Key, n => new Tuple<Transform[], uint[]>(n.Value.Item1.ToArray(), n.Value.Item2.ToArray()));
        }

        public void Remove()
        {
            // Does not clear _spawned; the chunk needs Spawn again before further updates.
            SuperKludge.RemoveEntity(_entity);
        }

        //can be used to avoid GC
        static MeshVertex[] __cachedVertices = new MeshVertex[65536 * 3];
        /// <summary>
        /// Each array is allocated once per process and reused by every chunk.
        /// </summary>
        static uint[] __cachedIndices = new uint[65536 * 10];
        static MeshVertex[] __cachedLodVertices = new MeshVertex[65536 * 1];
        static uint[] __cachedLodIndices = new uint[65536 * 3];
        static VegetationCluster[] __cachedClusters = new VegetationCluster[50000];
    }
}
