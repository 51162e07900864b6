/*
 * Splits each part of a model's first LOD into separate pieces for an explosion effect, and caches
 * the resulting layout per model path in a JSON data file. CreateMeshExplodeData groups triangles
 * into connected pieces and slices large pieces into thin Z layers. Each piece is stored as a pair
 * of arrays: source vertex indices, and triangle indices local to that list. GetModelExplosionData
 * runs Init on first use, which loads the file or starts empty, then builds and saves a layout for
 * any path not yet cached. AddMeshesToEntity and GetExplodedModelIndividually address pieces by
 * one flat index, in the order GetFullModel adds them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class ModelExplosionData
    {
        /// <summary>
        /// Path of the JSON file that holds the whole _data dictionary; every save rewrites the
        /// full file.
        /// </summary>
        private static string filename = BelroTo.GetDataPath("ModelExplosionData.json");
        /// <summary>
        /// Path-keyed cache shared by all instances; it stays null until Init runs, which
        /// GetModelExplosionData does on first use.
        /// </summary>
        private static Dictionary<string, ModelExplosionData> _data;

        public static Dictionary<string, ModelExplosionData> Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Indexed as [part][piece][0 or 1]: element 0 lists vertex indices into the source part's
        /// vertex collection, and element 1 lists triangle indices into element 0. As a public
        /// instance field, it is what Json.NET writes to the file for each entry.
        /// </summary>
        public int[][][][] _modelExplodeData;

        /// <summary>
        /// These two fields are private, so Json.NET does not serialize them; ResetModel fills them
        /// in after loading.
        /// </summary>
        private Model _model;
        private Model _splitModel;

        /// <summary>
        /// Parameterless constructor used by Json.NET when it deserializes the file; ResetModel
        /// resolves the model afterwards.
        /// </summary>
        public ModelExplosionData()
        {
            _model = null;
        }

        public ModelExplosionData(Model model)
        {
            _modelExplodeData = new int[model.GetPartCount(0)][][][];

            // _model must be set before the loop, because CreateMeshExplodeData reads the parts
            // from it.
            _model = model;

            for (int i = 0; i < model.GetPartCount(0); i++)
            {
                _modelExplodeData[i] = CreateMeshExplodeData(i);
            }

            // Re-resolves the model through Assets by its path and builds the combined split
            // model, so a new instance can be used by AddMeshesToEntity.
            ResetModel(model.Path);
        }

        private int[][][] GetMeshExplodeData(int meshId)
        {
            // Only the upper bound is checked here; a negative id fails on the array access
            // instead.
            if (_modelExplodeData.Length <= meshId)
            {
                throw new IndexOutOfRangeException();
            }

            return _modelExplodeData[meshId];
        }

        private int[][][] CreateMeshExplodeData(int meshId)
        {
            DebugMessage.Add(_model.Path + ", meshid # " + meshId);
            var mesh = _model.GetMesh(0, meshId);
            MeshVertexCollection vertices = mesh.Vertices;
            MeshIndexCollection indices = mesh.Indices;
            // triangleValues holds each vertex's piece id; 0 means the vertex is not yet in any
            // piece, so real ids start at 1.
            int[] triangleValues = new int[vertices.Count];
            // vIndx maps each vertex to the first vertex at the same position, or to itself.
            int[] vIndx = new int[vertices.Count];

            //определяем дубликаты вершин. Потому что model.GetEditableFrame не дает нормальные нормали
            Dictionary<Vector3, int> testDict = new Dictionary<Vector3, int>();

            // Example: if vertices 2 and 7 share a position, vIndx[7] becomes 2, so a triangle
            // using 7 joins the piece that already holds 2 even though the index buffer never
            // links them.
            for (int k = 0; k < vertices.Count; k++)
                if (!testDict.ContainsKey(vertices[k].Position))
                {
                    testDict[vertices[k].Position] = k;
                    vIndx[k] = k;
                }
                else
                {
                    vIndx[k] = testDict[vertices[k].Position];
                }

            testDict = null;

            int lastId = 0;
            for (int i = 0; i < indices.Count; i += 3)
            {
                //вершины из одного triangle строго члены одного polygon

                var ids = new List<int>(3);
                // Collects the piece ids already held by the three corners and by their position
                // twins; zeros are skipped.
                for (int j = 0; j < 3; j++)
                {
                    int value = (int)indices[i + j];
                    int id = triangleValues[value];
                    if (id != 0) ids.Add(id);
                    //определяем полигон дубликатов
                    if (vIndx[value] != value)
                    {
                        value = vIndx[value];
                        id = triangleValues[value];
                        if (id != 0) ids.Add(id);
                    }
                }
                // Distinct keeps first-seen order, so the id that survives a merge is the one
                // found on the earliest corner.
                ids = ids.Distinct().ToList();

                int newId;

                // With no id, the triangle starts a new piece. With one id, it joins that piece.
                // With several ids, it bridges pieces, and every vertex carrying one of the other
                // ids is relabelled to ids[0].
                if (ids.Count == 0)
                {
                    newId = ++lastId;
                }
                else if (ids.Count == 1)
                {
                    newId = ids[0];
                }
                else if (ids.Count >= 2)
                {
                    //объединяем полигоны
                    newId = ids[0];

                    ids.RemoveAt(0);

                    // Example: ids {3, 5} keeps 3 and rewrites every 5 in triangleValues to 3; the
                    // merged-away id leaves a gap that lastId still counts.
                    for (int j = 0; j < triangleValues.Length; j++)
                    {
                        if (ids.Contains(triangleValues[j]))
                        {
                            triangleValues[j] = newId;
                        }
                    }
                }
                else
                {
                    throw new Exception("not handled yet:");
                }

                //все три значения индекса добавляем в наш полигон
                triangleValues[indices[i]] = newId;
                triangleValues[indices[i + 1]] = newId;
                triangleValues[indices[i + 2]] = newId;
            }

            //формируем
            var meshes = new Tuple<List<int>, List<int>>[lastId + 1];
            // meshes is indexed by piece id, and slot 0 collects vertices that no triangle
            // touched. newVertexIndex gives each vertex its position inside its piece's vertex
            // list.
            uint[] newVertexIndex = new uint[vertices.Count];

            for (int i = 0; i < vertices.Count; i++)
            {
                int val = triangleValues[i];
                if (meshes[val] == null)
                    meshes[val] = new Tuple<List<int>, List<int>>(new List<int>(), new List<int>());

                // Example: if vertices 4, 9 and 12 are the only ones with piece id 2, they get
                // local indices 0, 1 and 2 in that order.
                newVertexIndex[i] = (uint)meshes[val].Item1.Count;
                meshes[val].Item1.Add(i);
            }

            // After the pass above, all three corners of a triangle carry the same id, so each
            // triangle lands whole in one piece, with its indices rewritten to local ones.
            for (int i = 0; i < indices.Count; i++)
            {
                uint value = indices[i];
                meshes[triangleValues[value]].Item2.Add((int)newVertexIndex[value]);
            }

            // Drops the slots for ids that were merged away or never used.
            List<Tuple<List<int>, List<int>>> meshesList = meshes.Where(x => x != null).ToList();
            // Pieces above 5% of the part's volume are sliced further; smaller ones are kept
            // whole.
            float minMeshVolume = PropsHelper.MeshVolume(mesh) * 0.05f;

            //разрезаем на равные части
            int originalCount = meshesList.Count;
            // The bound is fixed before the loop, so layers appended to meshesList are not sliced
            // again.
            for (int i = 0; i < originalCount; i++)
            {
                var lst = new[] { meshesList[i].Item1.ToArray(), meshesList[i].Item2.ToArray() };

                if (PropsHelper.MeshVolume(CreateNewMesh(mesh, vertices, lst)) > minMeshVolume)
                {
                    // The Z range comes from all vertices of the part, not only this piece, so
                    // some layers can be empty; the check below drops those.
                    var orderedVertices = mesh.Vertices.OrderBy(x => x.Position.Z).ToList();

                    var meshMinZ = orderedVertices.First().Position.Z;
                    var meshMaxZ = orderedVertices.Last().Position.Z;
                    // meshHalfZ is only passed to the debug output.
                    var meshHalfZ = Mathf.Ceiling(meshMaxZ - meshMinZ);

                    //слоев 
                    const float step = 0.1f;
                    // The layers are 0.1 units thick. The loop runs one step past meshMaxZ, so
                    // the vertices at meshMaxZ still fall inside a layer.
                    for (float z = meshMinZ; z <= meshMaxZ + step; z += step)
                    {
                        DebugMessage.List(z, 0, meshHalfZ, meshMinZ, meshMaxZ);


                        Tuple<List<int>, List<int>> newm = new Tuple<List<int>, List<int>>(new List<int>(), new List<int>());

                        // A vertex falls in a layer when its Z is below z and at least z minus
                        // 0.11; the extra 0.01 makes adjacent windows share a thin band.
                        var zIndex = meshesList[i].Item1.Where(x => mesh.Vertices[x].Position.Z < z && mesh.Vertices[x].Position.Z >= z - step - 0.01f).ToList();

                        for (int j = 0; j < meshesList[i].Item2.Count; j += 3)
                        {
                            // Skips triangles that have none of their corners in this layer.
                            if (!zIndex.Contains(meshesList[i].Item1[meshesList[i].Item2[j]]) && !zIndex.Contains(meshesList[i].Item1[meshesList[i].Item2[j + 1]]) && !zIndex.Contains(meshesList[i].Item1[meshesList[i].Item2[j + 2]]))
                                continue;


                            var trigsIndx = new[] { meshesList[i].Item2[j], meshesList[i].Item2[j + 1], meshesList[i].Item2[j + 2] };

                            // Sorts the triangle's corners by Z, highest first.
                            var orderedIndx = trigsIndx.Select(x => new { index = x, z = mesh.Vertices[meshesList[i].Item1[x]].Position.Z }).OrderByDescending(x => x.z).ToList();

                            // A triangle is kept only when its highest corner lies inside this
                            // layer's window.
                            var max = zIndex.Contains(meshesList[i].Item1[orderedIndx[0].index]);

                            if (max)
                            {
                                // Each vertex is added once; Contains and IndexOf make this step
                                // quadratic in the layer's vertex count.
                                if (!newm.Item1.Contains(meshesList[i].Item1[trigsIndx[0]]))
                                    newm.Item1.Add(meshesList[i].Item1[trigsIndx[0]]);
                                if (!newm.Item1.Contains(meshesList[i].Item1[trigsIndx[1]]))
                                    newm.Item1.Add(meshesList[i].Item1[trigsIndx[1]]);
                                if (!newm.Item1.Contains(meshesList[i].Item1[trigsIndx[2]]))
                                    newm.Item1.Add(meshesList[i].Item1[trigsIndx[2]]);

                                newm.Item2.Add(newm.Item1.IndexOf(meshesList[i].Item1[trigsIndx[0]]));
                                newm.Item2.Add(newm.Item1.IndexOf(meshesList[i].Item1[trigsIndx[1]]));
                                newm.Item2.Add(newm.Item1.IndexOf(meshesList[i].Item1[trigsIndx[2]]));

                                // The triangle is added a second time with reversed winding, so
                                // each face is emitted for both sides.
                                newm.Item2.Add(newm.Item1.IndexOf(meshesList[i].Item1[trigsIndx[2]]));
                                newm.Item2.Add(newm.Item1.IndexOf(meshesList[i].Item1[trigsIndx[1]]));
                                newm.Item2.Add(newm.Item1.IndexOf(meshesList[i].Item1[trigsIndx[0]]));
                            }
                        }

                        // Only non-empty layers become new pieces.
                        if (newm.Item1.Count > 0 && newm.Item2.Count > 0)
                            meshesList.Add(newm);
                    }

                    // The sliced source piece is nulled rather than removed, which keeps the
                    // positions of later pieces stable while the loop runs.
                    meshesList[i] = null;
                }
            }

            // Nulled source pieces are filtered out before conversion.
            meshes = meshesList.ToArray();

            meshes = meshes.Where(x => x != null).ToArray();

            //конвертируем Tuple в обычный int[][][]
            var result = new int[meshes.Length][][];

            // Each piece becomes [vertex indices, local triangle indices], the layout stored in
            // _modelExplodeData.
            for (int i = 0; i < meshes.Length; i++)
            {
                var data = meshes[i];

                result[i] = new int[2][];
                result[i][0] = data.Item1.ToArray();
                result[i][1] = data.Item2.ToArray();
            }

            return result;
        }

        public static Dictionary<string, ModelExplosionData> LoadModelExplosionData()
        {
            // _data is assigned before the loop because ResetModel's fallback writes _data back to
            // the file.
            _data = JsonConvert.DeserializeObject<Dictionary<string, ModelExplosionData>>(File.ReadAllText(filename));

            foreach (var item in _data)
            {
                // Dictionary keys are model paths, which ResetModel resolves through Assets.
                item.Value.ResetModel(item.Key);
            }

            return _data;
        }

        private void ResetModel(string path)
        {
            // If the asset is not found, the stored layout is kept and _splitModel stays null.
            _model = Assets.Get<Model>(path);

            if (_model == null)
            {
                return;
            }

            DebugMessage.Add("loading model " + _model.Path);

            try
            {
                // Any exception while building the split model from the stored layout leads to the
                // rebuild below.
                GetFullModel();
            }
            catch (Exception e)
            {
                _splitModel = null;

                DebugMessage.Add(e.Message, GuiColor.Red);
                // The layout is rebuilt and copied into this instance, so _data and the file get
                // the new layout.
                var rebuilt = new ModelExplosionData(_model);
                _modelExplodeData = rebuilt._modelExplodeData;
                _splitModel = rebuilt._splitModel;
                DebugMessage.Add("model " + path + " updated", GuiColor.Red);

                ConstructionOrder.DeleteCache(path);

                // Writes the whole dictionary; the rebuilt layout reaches the file only if this
                // instance is already a value in _data.
                File.WriteAllText(filename, JsonConvert.SerializeObject(_data, new JsonSerializerSettings()));

                Helper.LoopBreaker(10);
            }
        }

        private void DeleteCache(string path)
        {
            // Removes the path's entry and saves the remaining dictionary to the file.
            _data.Remove(path);

            File.WriteAllText(filename, JsonConvert.SerializeObject(_data, new JsonSerializerSettings()));
        }

        public static ModelExplosionData GetModelExplosionData(Model model)
        {
            return GetModelExplosionData(model.Path);
        }

        private static ModelExplosionData GetModelExplosionData(string modelPath)
        {
            // Loads the cache on the first request.
            if (_data == null)
            {
                Init();
            }

            if (!_data.ContainsKey(modelPath))
            {
                // A path that is not cached is built from the asset and saved at once, so later
                // runs read it from the file. Building also runs ResetModel, which prepares the
                // split model.
                _data[modelPath] = new ModelExplosionData(Assets.Get<Model>(modelPath));
                File.WriteAllText(filename, JsonConvert.SerializeObject(_data, new JsonSerializerSettings()));
            }

            return _data[modelPath];
        }

        private Mesh GetSplitMesh(int meshId, int returnModelId)
        {
            Mesh mesh = _model.GetMesh(0, meshId);

            MeshVertexCollection vertices = mesh.Vertices;
            // returnModelId is a piece index within this part, not the flat index.
            int[][] explode = _modelExplodeData[meshId][returnModelId];

            return CreateNewMesh(mesh, vertices, explode);
        }

        private IEnumerable<Mesh> SplitMeshIntoMeshes(int meshId)
        {
            // A part id past the part count yields an empty sequence rather than throwing.
            if (meshId > _model.GetPartCount(0) - 1)
            {
                yield break;
            }

            Mesh mesh = _model.GetMesh(0, meshId);

            MeshVertexCollection vertices = mesh.Vertices;
            int[][][] meshData = GetMeshExplodeData(meshId);

            // Meshes are built lazily, one per piece, as the caller enumerates.
            for (int i = 0; i < meshData.Length; ++i)
            {
                int[][] explode = meshData[i];

                Mesh splitMesh = CreateNewMesh(mesh, vertices, explode);

                yield return splitMesh;
            }
        }

        private static Mesh CreateNewMesh(Mesh mesh, MeshVertexCollection vertices, int[][] meshData)
        {
            // Create new mesh
            Mesh splitMesh = new Mesh();

            // Vertices are copied in piece order, so the local indices in meshData[1] address them
            // directly without remapping.
            foreach (int index in meshData[0])
            {
                splitMesh.Vertices.Add(vertices[index]);
            }

            foreach (int index in meshData[1])
            {
                splitMesh.Indices.Add((uint)index);
            }

            // The box spans the smallest and largest coordinate on each axis; an empty vertex list
            // makes First throw.
            splitMesh.BoundingVolume = new BoundingVolume(
                new Vector3(
                    splitMesh.Vertices.OrderBy(x => x.Position.X).First().Position.X,
                    splitMesh.Vertices.OrderBy(x => x.Position.Y).First().Position.Y,
                    splitMesh.Vertices.OrderBy(x => x.Position.Z).First().Position.Z),
                new Vector3(
                    splitMesh.Vertices.OrderByDescending(x => x.Position.X).First().Position.X,
                    splitMesh.Vertices.OrderByDescending(x => x.Position.Y).First().Position.Y,
                    splitMesh.Vertices.OrderByDescending(x => x.Position.Z).First().Position.Z)
            );

            splitMesh.EndUpdate(MeshUpdateFlags.Vertex | MeshUpdateFlags.Index | MeshUpdateFlags.BoundingVolume);
            
            return splitMesh;
        }

        public IEnumerable<Model> CreateExplodedIndividualModels()
        {
            // Yields one model per piece, part by part, in the same order that GetFullModel adds
            // them.
            for (int i = 0; i < _modelExplodeData.Length; ++i)
            {
                foreach (var splitMesh in SplitMeshIntoMeshes(i))
                {
                    var splitModel = CreateNewIndividualModel(i, splitMesh);

                    yield return splitModel;
                }
            }
        }

        private Model CreateNewIndividualModel(int index, Mesh mesh)
        {
            // Create new model
            Model splitModel = new Model();
            // A single LOD with range (0, 100), holding one part with the material of the source
            // part at index.
            splitModel.AddLod(new Vector2(0, 100));
            splitModel.AddPart(0, mesh, _model.GetMaterial(0, index), uint.MaxValue);
            splitModel.EndUpdate(ModelUpdateFlags.Lod);

            return splitModel;
        }

        public int TotalExplodedMeshes()
        {
            // Example: parts with 3 and 2 pieces give 5, which is the part count of the model
            // GetFullModel builds.
            return _modelExplodeData.Sum(t => t.Length);
        }

        public Model GetFullModel()
        {
            // Built once and cached in _splitModel; later calls return the same Model.
            if (_splitModel == null)
            {
                // Create new model
                Model splitModel = new Model();
                splitModel.AddLod(new Vector2(0, 100000));

                if (_model == null)
                {
                    throw new Exception();
                }

                // Reuses the source model's bounding volume, since the pieces together cover the
                // same space.
                splitModel.BoundingVolume = _model.BoundingVolume;

                // Flat part order is every piece of part 0, then every piece of part 1, and so on;
                // AddMeshesToEntity and GetExplodedModelIndividually depend on it.
                for (int i = 0; i < _modelExplodeData.Length; ++i)
                {
                    Material material = _model.GetMaterial(0, i);

                    foreach (var splitMesh in SplitMeshIntoMeshes(i))
                    {
                        splitModel.AddPart(0, splitMesh, material, uint.MaxValue);
                    }
                }

                _splitModel = splitModel;
            }

            return _splitModel;
        }

        public Model GetExplodedModelIndividually(int modelId)
        {
            // Walks the flat index part by part. Example: with piece counts [3, 2] and modelId 4,
            // 4 is at least 3, so modelId becomes 1; 1 is below 2, so piece 1 of part 1 is
            // returned.
            for (int i = 0; i < _modelExplodeData.Length; ++i)
            {
                if (modelId >= _modelExplodeData[i].Length)
                {
                    modelId -= _modelExplodeData[i].Length;
                }
                else
                {
                    return CreateNewIndividualModel(i, GetSplitMesh(i, modelId));
                }
            }

            // An index past the total piece count returns null.
            return null;
        }

        public void AddMeshesToEntity(Entity entity, IEnumerable<int> meshIndex, bool checkDuplicates = false)
        {
            // Duplicate checking is not supported; passing true always throws.
            if (checkDuplicates)
            {
                throw new NotSupportedException();
            }

            // An empty selection returns before the entity is touched, so no update is issued.
            if (!meshIndex.Any())
            {
                return;
            }

            // Requires _splitModel, which GetFullModel sets through ResetModel; the indices are
            // flat part indices into it.
            Model newModel = entity.GetModelInstanceModel(0);
            // meshIndex is enumerated several times, so a lazy sequence is evaluated once per
            // pass.
            if (meshIndex.Max() >= _splitModel.GetPartCount(0))
            {
                throw new Exception();
            }
            foreach (int index in meshIndex)
            {
                Material material = _splitModel.GetMaterial(0, index);

                newModel.AddPart(0, _splitModel.GetMesh(0, index), material, uint.MaxValue);
                // The part just added is the last one; its tint comes from Grass at the entity's
                // position.
                newModel.SetTint(0, newModel.GetPartCount(0) - 1, Grass.GetMaterialColorAtPosition(material, entity.Position.Translation));
            }

            // A single model update is issued after all parts are appended.
            entity.EndUpdate(EntityUpdateFlags.Model);
        }

        public static void Init()
        {
            // Without a file the cache starts empty, and entries are written as they are first
            // built.
            if (!File.Exists(filename))
            {
                _data = new Dictionary<string, ModelExplosionData>();
                return;
            }

            LoadModelExplosionData();
        }
    }
}
