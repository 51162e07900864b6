/*
 * Represents one square tile of props as a world entity and turns placement instructions into
 * renderable models. The constructor places the entity at the ground point of the tile's corner.
 * AddProps is then called once per instruction. It either bakes many instances of one mesh into a
 * few combined meshes under a single model, or gives each prop its own model instance with one LOD
 * per distance range. FinaliseEntity must run after all AddProps calls to commit the LOD and model
 * instance changes, and Remove detaches the entity from the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class PropChunk
    {
        #region Logger
        private static Sdk.Logging.EpicLogger _logger = new Sdk.Logging.EpicLogger(typeof(PropChunk));
        #endregion

        public Entity Entity;
        protected Vector2Int _coords;
        /// <summary>
        /// Maps a prop id to its model instance index on Entity, so parts of the same prop are
        /// grouped. The map lasts for a single AddProps call.
        /// </summary>
        private Dictionary<int, int> _mapPropToModel;
        /// <summary>
        /// Maps a prop id to a map from LOD distance range to LOD index in that prop's model, so a
        /// repeated range reuses its LOD.
        /// </summary>
        private Dictionary<int, Dictionary<Vector2, int>> _mapPropToLods;

        public List<Entity> BodyEntities;

        public PropChunk(Vector2Int coords)
        {
            _coords = coords;
            Entity = new Entity();
            
            // Tile coordinates times TileSize give the chunk's corner, snapped to the ground. For
            // example, coords (2,3) with TileSize 64 give x 128 and y 192.
            Entity.Position = new Transform(GeomHelper.ToGround(new Vector3(_coords.X * PropChunker.TileSize, _coords.Y * PropChunker.TileSize, 0), true));
            if (!Game.IsDedicatedServer)
            {
                // The bounds span a TileSize cube from the entity origin, and LODs are picked
                // against that volume. This step is skipped on a dedicated server.
                Entity.BoundingVolume = new BoundingVolume(new Vector3(0, 0, 0), new Vector3(PropChunker.TileSize));
                Entity.LodMode = EntityLodMode.RelativeToBoundingPoint;
            }
            Entity.Scene = World.Scene;
        }


        public virtual void AddProps(PropChunkInstructions entry, List<MapProp> props)
        {
            // Batch instructions with at least NormalRendererCount props are merged, and smaller
            // instructions get per-prop models. Any other entry with that many props throws
            // because it belongs on the custom renderer.
            if (entry.Type.Type == PropChunkBlueprintInstructions.InstructionType.Batch && entry.PropMapId.Count >= PropChunker.NormalRendererCount)
            {
                if (!PropChunker.debugShowChunked)
                {
                    return;
                }

                Material material = Helper.Asset<Material>(entry.Type.Material);
                // Each prop's transform is combined with the instruction's offset and re-expressed
                // relative to the entity. Each prop also gets a color sampled from the material at
                // its world position.
                Mesh[] mesh = CreateCombinedMesh(entry.Type.Mesh,
                    entry.PropMapId
                        .Select(x =>
                        {
                            Transform trs = Entity.Position;
                            return trs.Local(props[x].Transform.Parent(entry.Type.Transform));
                        }
                            )
                        .ToArray(),
                    entry.PropMapId.Select(x => Grass.GetMaterialColorAtPosition(material, props[x].Transform.Translation)).ToArray());

                // CreateCombinedMesh returns null for a mesh with no vertices or indices, and the
                // chunk then gets nothing for this entry.
                if (mesh == null)
                {
                    return;
                }

                Model model = new Model();
                model.AddLod(entry.Type.Lod);

                foreach (Mesh t in mesh)
                {
                    // In debug mode every part gets a fixed color instead of the default.
                    if (PropChunker.debugColors)
                    {
                        model.AddPart(0, t, material, 0xFFFF0000u);
                    }
                    else
                    {
                        model.AddPart(0, t, material, uint.MaxValue);
                    }
                }
                Entity.AddModelInstance(model, Transform.Identity);
            }
            else if (entry.PropMapId.Count < PropChunker.NormalRendererCount)
            {
                if (!PropChunker.debugShowGrouped)
                {
                    return;
                }

                if (_mapPropToModel == null)
                {
                    _mapPropToModel = new Dictionary<int, int>();
                    _mapPropToLods = new Dictionary<int, Dictionary<Vector2, int>>();
                }
                
                Mesh itemMesh = Helper.Asset<Mesh>(entry.Type.Mesh);
                Material material = Helper.Asset<Material>(entry.Type.Material);

                foreach (int propId in entry.PropMapId)
                {
                    if (!_mapPropToModel.TryGetValue(propId, out int modelId))
                    {
                        // A new prop's model index is the current instance count, because the
                        // empty model is appended just below.
                        modelId = Entity.ModelInstanceCount;

                        _mapPropToModel[propId] = modelId;
                        _mapPropToLods[propId] = new Dictionary<Vector2, int>();

                        Transform transform = Entity.Position.Local(props[propId].Transform).Parent(entry.Type.Transform);
                        Entity.AddModelInstance(new Model(), transform);
                    }

                    Model model = Entity.GetModelInstanceModel(modelId);

                    // A prop seen again in this call with a new LOD range gets another LOD on the
                    // same model. A range already present reuses its index and gains another part.
                    if (!_mapPropToLods[propId].TryGetValue(entry.Type.Lod, out int lodId))
                    {
                        lodId = model.LodCount;

                        model.AddLod(entry.Type.Lod);
                        _mapPropToLods[propId][entry.Type.Lod] = lodId;
                    }

                    if (PropChunker.debugColors)
                    {
                        model.AddPart(lodId, itemMesh, Assets.Get<Material>("/mod/x-misc/wireframe"), 0xFF000000u);
                    }
                    else
                    {
                        var color = Grass.GetMaterialColorAtPosition(material, props[propId].Transform.Translation);
                        model.AddPart(lodId, itemMesh, material, color);
                    }
                }
            }
            else
            {
                throw new Exception("custom renderer added on a propchunk that is a normal renderer");
            }

            //clean grouping array

            _mapPropToModel = null;
            // The grouping maps are dropped after every call, so props in a later call get fresh
            // model instances even if their ids repeat.
            _mapPropToLods = null;
        }

        /// <summary>
        /// Copies the source mesh once per transform and spreads the props across as many meshes as
        /// needed to keep each one near 32000 vertices.
        /// </summary>
        private Mesh[] CreateCombinedMesh(Guid meshGuid, Transform[] transform, uint[] colors)
        {
            Mesh msh = Helper.Asset<Mesh>(meshGuid);

            int vertCount = msh.Vertices.Count;
            int indCount = msh.Indices.Count;

            if (vertCount == 0 || indCount == 0)
            {
                return null;
            }

            MeshVertex[][] vertices;
            uint[][] indices;

            // For example, 100 vertices and 500 props give 50000 / 32000 + 1 = 2 meshes, while 300
            // props give 1 mesh.
            int numberOfMeshes = vertCount * transform.Length / 32000 + 1;

            //handling uneven amounts of vertices in sub arrays...
            //the idea: an even number of items per array. Because I have no idea how
            int divideInto = transform.Length / numberOfMeshes;

            vertices = new MeshVertex[numberOfMeshes][];
            indices = new uint[numberOfMeshes][];
            Mesh[] meshes;

            for (int i = 0; i < numberOfMeshes; i++)
            {
                int j = divideInto;
                // The first transform.Length % numberOfMeshes meshes each take one extra prop. For
                // example, 5 props over 2 meshes give sizes 3 and 2, which matches the round-robin
                // placement below.
                j += (transform.Length % numberOfMeshes) > i ? 1 : 0;

                vertices[i] = new MeshVertex[j * vertCount];
                indices[i] = new uint[j * indCount];
            }


            //fill but with all the verts for "transform.count" amount of objects
            for (int vert = 0; vert < vertCount; ++vert)
            {
                MeshVertex v0 = msh.Vertices[vert];

                for (int i = 0; i < transform.Length; ++i)
                {
                    // Prop i goes to mesh i % numberOfMeshes at slot i / numberOfMeshes. With 2
                    // meshes, prop 4 lands in mesh 0, slot 2, at vertex offset 2 * vertCount.
                    int meshNr = i % numberOfMeshes;
                    int iteration = i / numberOfMeshes;

                    MeshVertex v;
                    v = v0;
                    v.Position = transform[i].ParentPos(v0.Position);
                    v.Normal = transform[i].ParentDir(v0.Normal);
                    v.Tangent = transform[i].ParentDir(v0.Tangent);
                    v.Color = colors[i];

                    vertices[meshNr][iteration * vertCount + vert] = v;
                }
            }

            //fill ind
            for (int ind = 0; ind < indCount; ++ind)
            {
                uint ind0 = msh.Indices[ind];

                for (int i = 0; i < transform.Length; ++i)
                {
                    int meshNr = i % numberOfMeshes;
                    int iteration = i / numberOfMeshes;

                    // Source indices are rebased by the slot's vertex offset so that each copy
                    // refers only to its own vertices.
                    indices[meshNr][iteration * indCount + ind] = (uint)(iteration * vertCount + ind0);
                }
            }

            meshes = new Mesh[numberOfMeshes];
            for (int i = 0; i < numberOfMeshes; i++)
            {
                meshes[i] = Mesh.Create(vertices[i], indices[i], new BoundingVolume());
                _logger.Debug("Mesh create: Create combined mesh");
                meshes[i].EndUpdate(MeshUpdateFlags.Bounds);
            }
            
            return meshes;
        }

        /// <summary>
        /// Commits the LOD changes of every model and then the entity's model instance list. Call
        /// it after all AddProps calls.
        /// </summary>
        public virtual void FinaliseEntity()
        {
            for (int i = 0; i < Entity.ModelInstanceCount; i++)
            {
                Entity.GetModelInstanceModel(i).EndUpdate(ModelUpdateFlags.Lods);
            }

            Entity.EndUpdate(EntityUpdateFlags.ModelInstances);
        }

        public void Remove()
        {
            // Afterwards Entity is null, so any later call on this chunk throws
            // NullReferenceException.
            Entity.Scene = null;
            Entity = null;
        }
    }
}
