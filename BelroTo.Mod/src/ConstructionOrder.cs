/*
 * Computes an order in which a model's exploded parts appear during construction, caches it per
 * model, and turns it into per-material meshes with index counts for drawing partial progress.
 * CalculateOrder places parts in height passes, and in most stages a part is accepted only when it
 * touches the ground or intersects a part already placed. It also records a cumulative time
 * fraction for each step. Orders live in a static dictionary keyed by model path and persisted as
 * JSON; GetOrder initializes that cache on first use, computes missing entries and builds the
 * drawable meshes lazily. CreateFaceIndicesConstruction needs the order array, so it runs only
 * after CalculateOrder or loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using System.IO;
using Newtonsoft.Json;

namespace BelroTo.Mod
{
    public class ConstructionOrder
    {
        /// <summary>
        /// Json.NET does not serialize this because it is not public; LoadConstructionData restores
        /// it from the dictionary key through ResetModel.
        /// </summary>
        protected internal Model _model;

        /// <summary>
        /// Maps each build step to an exploded part index and is sized by the explosion data. -1
        /// marks an unfilled step, and CalculateAddSubset always writes into the first -1 slot, so
        /// steps fill from the front.
        /// </summary>
        public int[] _explodedMeshorder;
        /// <summary>
        /// While ordering, this holds each placed part's mesh radius; CalculateOrder then rewrites
        /// it into a cumulative fraction per step ending near 1.
        /// </summary>
        public float[] _explodedMeshTimestamp;

        /// <summary>
        /// One JSON file holds the whole cache, and every write replaces it with the full
        /// dictionary.
        /// </summary>
        private static string filename = BelroTo.GetDataPath("BuildingConstructionData.json");
        /// <summary>
        /// Cache keyed by model path; it stays null until Init runs.
        /// </summary>
        private static Dictionary<string, ConstructionOrder> _data;

        [JsonIgnore]
        public Tuple<Mesh, Material>[] _faceIndicesConstruction;
        [JsonIgnore]
        private int[][] _timeStampToFaceIndices;

        [JsonIgnore]
        private ModelExplosionData _modelExplosionData => ModelExplosionData.GetModelExplosionData(_model);

        /// <summary>
        /// Used by JSON deserialization; _model stays null until ResetModel runs.
        /// </summary>
        public ConstructionOrder() { }
        
        public ConstructionOrder(Model model) {
            _model = model;
        }

        /// <summary>
        /// Runs 21 passes with a height threshold of top Z times i/10, so pass 10 reaches the
        /// model's top and later passes go up to twice it. Each pass offers four groups in turn:
        /// upright beams, horizontal beams, beams found along their own axis, and, from pass 10,
        /// every remaining part below a second threshold. Each group goes through SubmitMeshes,
        /// which accepts only grounded or touching parts. Anything left afterwards is appended by
        /// top height without the contact test.
        /// </summary>
        public void CalculateOrder(ModelExplosionData data)
        {
            _explodedMeshorder = Enumerable.Repeat(-1, data.TotalExplodedMeshes()).ToArray();
            _explodedMeshTimestamp = Enumerable.Repeat(0f, data.TotalExplodedMeshes()).ToArray();
            var remainingMeshes = data.CreateExplodedIndividualModels().ToList();

            // Only the Z component of nullScale is used later, and it holds the model's top rather
            // than its height.
            var nullScale = _model.BoundingVolume.Max - _model.BoundingVolume.Min;
            nullScale.Z = _model.BoundingVolume.Max.Z;

            // Maps each exploded model to its position in the original list. This index is what
            // gets stored in _explodedMeshorder and later used as the part index in
            // CreateFaceIndicesConstruction.
            Dictionary<Model, int> reference = new Dictionary<Model, int>();
            for(int i = 0; i < remainingMeshes.Count; i++)
            {
                Model m = remainingMeshes[i];
                reference.Add(m, i);
            }

            List<Model> totalConstructed = new List<Model>();
            for (int i = 0; i <= 20; i++)
            {
                // Aspect limit for a beam's cross-section: its two short sides may differ by at
                // most a factor of 3.5.
                float beamScaleMax = 3.5f;

                // subset keeps growing through the stages of this pass. SubmitMeshes drops entries
                // that are already constructed, so rejected leftovers from earlier stages are
                // offered again.
                List<Model> subset = new List<Model>();
                // upright beams.
                var beams = remainingMeshes
                    .Where(x => (x.BoundingVolume.Max.X - x.BoundingVolume.Min.X) / (x.BoundingVolume.Max.Y - x.BoundingVolume.Min.Y) > (1f / beamScaleMax) && (x.BoundingVolume.Max.X - x.BoundingVolume.Min.X) / (x.BoundingVolume.Max.Y - x.BoundingVolume.Min.Y) < beamScaleMax)
                    .Where(x => (x.BoundingVolume.Max.Z - x.BoundingVolume.Min.Z) > ((x.BoundingVolume.Max.XY - x.BoundingVolume.Min.XY).Length() * 4))
                    .Where(x => x.BoundingVolume.Min.Z <= nullScale.Z * (i) / 10f)
                    .OrderByDescending(x => x.BoundingVolume.Max.Z)
                    ;

                // Upright means a height more than four times the XY diagonal; for example, a 1×1
                // footprint needs a height above about 5.66. The tallest top is tried first.
                subset.AddRange(beams);
                SubmitMeshes(remainingMeshes, reference, totalConstructed, subset);

                // horizontal beams along Y.
                var beamsNullZ = remainingMeshes
                    .Where(x => (x.BoundingVolume.Max.X - x.BoundingVolume.Min.X) / (x.BoundingVolume.Max.Z - x.BoundingVolume.Min.Z) > (1f / beamScaleMax) && (x.BoundingVolume.Max.X - x.BoundingVolume.Min.X) / (x.BoundingVolume.Max.Z - x.BoundingVolume.Min.Z) < beamScaleMax)
                    .Where(x => (x.BoundingVolume.Max.Y - x.BoundingVolume.Min.Y) > ((x.BoundingVolume.Max.XZ - x.BoundingVolume.Min.XZ).Length() * 4))
                    .Where(x => x.BoundingVolume.Min.Z <= nullScale.Z * (i) / 10f)
                    .OrderBy(x => x.BoundingVolume.Max.Z)
                    .ToList();

                // horizontal beams along X.
                var beamsX = remainingMeshes
                    .Where(x => (x.BoundingVolume.Max.Y - x.BoundingVolume.Min.Y) / (x.BoundingVolume.Max.Z - x.BoundingVolume.Min.Z) > (1f / beamScaleMax) && (x.BoundingVolume.Max.Y - x.BoundingVolume.Min.Y) / (x.BoundingVolume.Max.Z - x.BoundingVolume.Min.Z) < beamScaleMax)
                    .Where(x => (x.BoundingVolume.Max.X - x.BoundingVolume.Min.X) > ((x.BoundingVolume.Max.YZ - x.BoundingVolume.Min.YZ).Length() * 4))
                    .Where(x => x.BoundingVolume.Min.Z <= nullScale.Z * (i) / 10f)
                    .OrderBy(x => x.BoundingVolume.Max.Z)
                    .ToList();

                // Both horizontal directions are merged and ordered by bottom Z, so lower beams
                // are tried first and upper ones can attach to them.
                var horizontalBeams = beamsNullZ
                    .Concat(beamsX)
                    .OrderBy(x => x.BoundingVolume.Min.Z)
                    ;

                subset.AddRange(horizontalBeams);
                SubmitMeshes(remainingMeshes, reference, totalConstructed, subset);

                // expanding beamdimensions; searching for beams and brace attached to already placed beams
                try
                {
                    // This stage handles beams not aligned with an axis. One end is the vertex
                    // farthest from the vertex mean, and the other is the vertex farthest from
                    // that one; each end is then averaged over vertices within a box a quarter of
                    // its distance to the center. Vertices are re-bounded in a frame facing along
                    // that axis, and the part counts as a beam if its cross-section ratio is
                    // between 0.7 and 1.3 and its length exceeds four times its cross-section
                    // diagonal. This stage filters on the part's top, not its bottom.
                    var beamsExpanded = remainingMeshes
                        .Select(x => new { model = x, center = x.GetMesh(0, 0).Vertices.Select(n => n.Position).Aggregate((a, b) => a + b) / x.GetMesh(0, 0).Vertices.Count })
                        .Select(x => new { model = x.model, center = x.center, lower = x.model.GetMesh(0, 0).Vertices.OrderBy(n => (n.Position - x.center).LengthSqr()).Select(n => n.Position).Last() })
                        .Select(x => new { model = x.model, center = x.center, lower = x.lower, higher = x.model.GetMesh(0, 0).Vertices.OrderBy(n => (n.Position - x.lower).LengthSqr()).Select(n => n.Position).Last() })
                        .Select(x => new { model = x.model, center = x.center, lower = x.model.GetMesh(0, 0).Vertices.Where(o => (Math.Abs(o.Position.X - x.lower.X) < ((x.center - x.lower).Length() * 0.25f) && (Math.Abs(o.Position.Y - x.lower.Y) < ((x.center - x.lower).Length() * 0.25f) && Math.Abs(o.Position.Z - x.lower.Z) < ((x.center - x.lower).Length() * 0.25f)))).Select(n => n.Position), higher = x.model.GetMesh(0, 0).Vertices.Where(o => (Math.Abs(o.Position.X - x.higher.X) < ((x.center - x.higher).Length() * 0.25f) && (Math.Abs(o.Position.Y - x.higher.Y) < ((x.center - x.higher).Length() * 0.25f) && Math.Abs(o.Position.Z - x.higher.Z) < ((x.center - x.higher).Length() * 0.25f)))).Select(n => n.Position) })
                        .Select(x => new { model = x.model, center = x.center, lower = x.lower.Aggregate((a, b) => a + b) / x.lower.Count(), higher = x.higher.Aggregate((a, b) => a + b) / x.higher.Count() })
                        .Select(x => new { model = x.model, center = x.center, transform = CalculateBeam(Vector3.Zero, (x.higher - x.lower).Normalize()), vector = x.higher - x.lower, higher = x.higher, lower = x.lower })
                        .Select(x => new { model = x.model, center = x.center, transform = x.transform, vector = x.vector, higher = x.higher, lower = x.lower, vertices = x.model.GetMesh(0, 0).Vertices.Select(n => x.transform.LocalPos(n.Position)) })
                        .Select(x => new { model = x.model, center = x.center, transform = x.transform, vector = x.vector, higher = x.higher, lower = x.lower, vertices = x.vertices, BoundingVolume = new BoundingVolume(new Vector3(x.vertices.OrderBy(o => o.X).First().X, x.vertices.OrderBy(o => o.Y).First().Y, x.vertices.OrderBy(o => o.Z).First().Z), new Vector3(x.vertices.OrderByDescending(o => o.X).First().X, x.vertices.OrderByDescending(o => o.Y).First().Y, x.vertices.OrderByDescending(o => o.Z).First().Z)) })
                        .Where(x => (x.BoundingVolume.Max.X - x.BoundingVolume.Min.X) / (x.BoundingVolume.Max.Y - x.BoundingVolume.Min.Y) > 0.7f && (x.BoundingVolume.Max.X - x.BoundingVolume.Min.X) / (x.BoundingVolume.Max.Y - x.BoundingVolume.Min.Y) < 1.3f)
                        .Where(x => (x.BoundingVolume.Max.Z - x.BoundingVolume.Min.Z) > ((x.BoundingVolume.Max.XY - x.BoundingVolume.Min.XY).Length() * 4))
                        .Where(x => x.model.BoundingVolume.Max.Z <= nullScale.Z * (i) / 10f)
                        .OrderBy(x => x.model.BoundingVolume.Max.Z)
                        .Select(x => x.model)
                        .ToList();

                    // An exception anywhere in the query, such as Aggregate over an empty vertex
                    // selection, skips this whole stage for the pass while the other stages still
                    // run.
                    if (beamsExpanded.Any())
                    {
                        subset.AddRange(beamsExpanded);
                        SubmitMeshes(remainingMeshes, reference, totalConstructed, subset);
                    }
                }
                catch (Exception) { }

                // The threshold top Z times (i-10)/10 is negative or zero before pass 11, so this
                // catch-all stage mainly collects parts late, reaching the model's top at pass 20.
                // These parts still go through the contact test.
                List<Model> allElements = remainingMeshes
                    .Where(x => x.BoundingVolume.Max.Z <= nullScale.Z * (i - 10) / 10f)
                    .OrderBy(x => x.BoundingVolume.Max.Z)
                    .ToList();
                subset.AddRange(allElements);
                // Only allElements is submitted here, not the accumulated subset.
                SubmitMeshes(remainingMeshes, reference, totalConstructed, allElements);
            }

            // Parts that were never grounded or touching survive all passes; they are appended
            // with the lowest top first.
            var sadness = remainingMeshes
                .OrderBy(x => x.BoundingVolume.Max.Z)
                .ToList();

            // just sort out everything.
            CalculateAddSubset(remainingMeshes, reference, sadness);

            // Turns radii into cumulative fractions; for example, radii 1 and 3 sum to 4, giving
            // 0.25 then 1.0. If the sum is not positive, every step gets an equal share, so 4
            // steps give 0.25, 0.5, 0.75 and 1.0.
            var normalizing = _explodedMeshTimestamp.Sum();

            float current = 0f;
            for(int i = 0; i < _explodedMeshTimestamp.Length; i++)
            {
                float t;
                if(normalizing <= 0f)
                {
                    t = 1f / _explodedMeshTimestamp.Length;
                }
                else
                {
                    t = _explodedMeshTimestamp[i] / normalizing;
                }

                _explodedMeshTimestamp[i] = current + t;
                current += t;
            }

            DebugMessage.List(current, normalizing, _explodedMeshTimestamp.DebugString(","), _explodedMeshTimestamp.Sum());
        }

        /// <summary>
        /// Candidates are checked in list order. A candidate qualifies if its bottom is at or below
        /// 0.2 or it intersects, triangle by triangle, a part already in totalConstructed. Accepted
        /// parts join totalConstructed at once, so a later candidate in the same call can rest on
        /// an earlier one. A rejected candidate is not retried within the call and stays in meshes
        /// for later passes. Reassigning subset leaves the caller's list unchanged.
        /// </summary>
        void SubmitMeshes(List<Model> meshes, Dictionary<Model, int> reference, List<Model> totalConstructed, List<Model> subset) {
            subset = subset.Distinct().ToList();
            totalConstructed.ForEach((x) => {
                subset.Remove(x);
            });

            List<Model> addable = new List<Model>();
            for (int i = 0; i < subset.Count; i++) {
                var candidate = subset[i];

                bool smash = false;
                smash = candidate.BoundingVolume.Min.Z <= 0.2f;

                foreach (var c in totalConstructed)
                {
                    if (c != candidate && CheckCollision(candidate, c, true))
                    {
                        smash = true;
                        DebugMessage.Add("is colliding!");
                        DebugMessage.Add("min" + candidate.BoundingVolume.Min + " vs- " + c.BoundingVolume.Min);
                        DebugMessage.Add("max" + candidate.BoundingVolume.Max + " vs- " + c.BoundingVolume.Max);
                        break;
                    }
                }

                if (smash)
                {
                    totalConstructed.Add(candidate);
                    addable.Add(candidate);
                }
            }

            addable.ForEach((x) => {
                subset.Remove(x);
            });
            // Records the accepted parts in acceptance order and removes them from meshes.
            CalculateAddSubset(meshes, reference, addable);
        }

        /// <summary>
        /// Returns true when the two bounding boxes overlap strictly on all three axes; with
        /// extensive set, it also requires an actual triangle intersection. Boxes that only share a
        /// face count as no collision.
        /// </summary>
        bool CheckCollision(Model check, Model collision, bool extensive = false) {
            if(check.BoundingVolume.Min.X < collision.BoundingVolume.Max.X && check.BoundingVolume.Max.X > collision.BoundingVolume.Min.X)
            {
                if(check.BoundingVolume.Min.Y < collision.BoundingVolume.Max.Y && check.BoundingVolume.Max.Y > collision.BoundingVolume.Min.Y)
                {
                    if(check.BoundingVolume.Min.Z < collision.BoundingVolume.Max.Z && check.BoundingVolume.Max.Z > collision.BoundingVolume.Min.Z)
                    {
                        if(!extensive)
                        {
                            return true;
                        }
                        else
                        {
                            var checkMesh = check.GetMesh(0, 0);
                            var collisionMesh = collision.GetMesh(0, 0);

                            // Treats Indices as a triangle list. Every triangle pair is visited,
                            // but a pair goes to the polygon test only when some vertex of one
                            // triangle lies strictly inside the other model's box.
                            for (int i = 0; i < checkMesh.Indices.Count; i += 3)
                            { 
                                for (int j = 0; j < collisionMesh.Indices.Count; j += 3)
                                {
                                    Vector3[] polygon1 = checkMesh.Indices.Skip(i).Take(3).Select(x => checkMesh.Vertices[(int)x].Position).ToArray();
                                    Vector3[] polygon2 = collisionMesh.Indices.Skip(j).Take(3).Select(x => collisionMesh.Vertices[(int)x].Position).ToArray();

                                    bool mustBeChecked = false;
                                    for (int p = 0; p < 3 && !mustBeChecked; p++)
                                    {
                                        if (polygon1[p].X < collision.BoundingVolume.Max.X && polygon1[p].X > collision.BoundingVolume.Min.X)
                                        {
                                            if (polygon1[p].Y < collision.BoundingVolume.Max.Y && polygon1[p].Y > collision.BoundingVolume.Min.Y)
                                            {
                                                if (polygon1[p].Z < collision.BoundingVolume.Max.Z && polygon1[p].Z > collision.BoundingVolume.Min.Z)
                                                {
                                                    mustBeChecked = true;
                                                }
                                            }
                                        }

                                        if (polygon2[p].X < check.BoundingVolume.Max.X && polygon2[p].X > check.BoundingVolume.Min.X)
                                        {
                                            if (polygon2[p].Y < check.BoundingVolume.Max.Y && polygon2[p].Y > check.BoundingVolume.Min.Y)
                                            {
                                                if (polygon2[p].Z < check.BoundingVolume.Max.Z && polygon2[p].Z > check.BoundingVolume.Min.Z)
                                                    mustBeChecked = true;
                                            }
                                        }
                                    }
                                    
                                    if(mustBeChecked && GeomHelper.PolygonIntersectsPolygon3D(polygon1, polygon2))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a transform at lower, turned so its up axis follows the given direction;
        /// CalculateOrder passes the origin, so only the rotation matters there.
        /// </summary>
        Transform CalculateBeam(Vector3 lower, Vector3 normalized) {
            return new Transform(lower).FaceUp(normalized);
        } 

        /// <summary>
        /// Appends subset to the order from the first -1 slot, stores each part's mesh radius as
        /// its raw timestamp and removes the parts from total. It throws if a part's index was
        /// already placed, and subset must fit into the slots still at -1.
        /// </summary>
        void CalculateAddSubset(List<Model> total, Dictionary<Model, int> reference, List<Model> subset)
        {
            int current = Array.IndexOf(_explodedMeshorder, -1);

            List<Model> remove = new List<Model>(subset);
            
            foreach (var r in subset)
            {
                Game.Message(Environment.StackTrace, uint.MaxValue);
                if (_explodedMeshorder.Contains(reference[r]))
                {
                    throw new Exception("model " + r + " was already set!");
                }

                _explodedMeshorder[current++] = reference[r];
                _explodedMeshTimestamp[current - 1] = r.GetMesh(0, 0).BoundingVolume.Radius;
                DebugMessage.Add("setting model " + r + " to " + current);
            }

            remove.ForEach((x) => {
                total.Remove(x);
            });
        }

        /// <summary>
        /// Rebuilds the whole cache from the explosion data. The file is rewritten after each
        /// model, so an interruption leaves the entries finished so far. Face meshes are not built
        /// here; GetOrder builds them on the first request.
        /// </summary>
        private static void SaveConstructionData(Dictionary<string, ModelExplosionData> modelExplosionData)
        {
            _data = new Dictionary<string, ConstructionOrder>();
            foreach (var kvp in modelExplosionData)
            {
                var model = Assets.Get<Model>(kvp.Key);
                ConstructionOrder current = new ConstructionOrder(model);
                current.CalculateOrder(kvp.Value);

                _data.Add(kvp.Key, current);

                File.WriteAllText(filename, JsonConvert.SerializeObject(_data, new JsonSerializerSettings()));
            }
        }

        public static void LoadConstructionData()
        {
            // Requires the file to exist, which Init checks first.
            _data = JsonConvert.DeserializeObject<Dictionary<string, ConstructionOrder>>(File.ReadAllText(filename));
            // Iterates a copy because ResetModel may remove entries from _data.
            foreach (var kvp in _data.ToList())
            {
                kvp.Value.ResetModel(kvp.Key);
            }

            // Runs after the removals, so only entries whose model was found get meshes.
            foreach (var kvp in _data)
            {
                kvp.Value.CreateFaceIndicesConstruction();
            }
        }

        /// <summary>
        /// Drops the entry when no asset exists at path, so later mesh building never runs on a
        /// null model.
        /// </summary>
        void ResetModel(string path)
        {
            _model = Assets.Get<Model>(path);
            if (_model == null)
            {
                _data.Remove(path);
            }
        }

        /// <summary>
        /// completly initialize the ConstructionOrder Cache.
        /// </summary>
        public static void Init()
        {
            // The first run computes every order up front; later runs only read the file.
            if (!File.Exists(filename))
            {
                SaveConstructionData(ModelExplosionData.Data);
            }
            else
            {
                LoadConstructionData();
            }
        }

        /// <summary>
        /// Supports only single-model blueprints; any other count throws.
        /// </summary>
        public static ConstructionOrder GetOrder(Blueprint blueprint)
        {
            if (blueprint.ModelCount != 1)
            {
                throw new Exception("Blueprint " + blueprint.Path + " contains " + blueprint.ModelCount + " models, not implemented");
            }

            return GetOrder(blueprint.GetModel(0));
        }

        /// <summary>
        /// Scans the ConstructionOrder cache for the model.
        /// </summary>
        /// <param name="model">A constructable model (this includes variate and animation-less models.</param>
        public static ConstructionOrder GetOrder(Model model)
        {
            // Resolves the order for model.Path, computing and persisting it if missing, then
            // builds the face meshes if this instance has none yet.
            if(_data == null)
            {
                Init();
            }
            var path = model.Path;
            if (!_data.ContainsKey(path))
            {
                var explosionData = ModelExplosionData.GetModelExplosionData(model);
                ConstructionOrder current = new ConstructionOrder(model);
                current.CalculateOrder(explosionData);

                _data.Add(path, current);

                // Persists the whole dictionary, not just the new entry.
                File.WriteAllText(filename, JsonConvert.SerializeObject(_data, new JsonSerializerSettings()));
            }

            var result = _data[path];
            if (result._faceIndicesConstruction == null)
            {
                result.CreateFaceIndicesConstruction();
            }

            return result;
        }

        /// <summary>
        /// Splits the full model into one mesh per material, appending parts in build order, so
        /// drawing a prefix of a material mesh's indices shows exactly the parts placed so far. For
        /// example, parts A (material 0, 6 indices), B (material 1, 3) and C (material 0, 3) in
        /// that order give the rows [6,0], [6,3] and [9,3].
        /// </summary>
        void CreateFaceIndicesConstruction()
        {
            Model construction = new Model();
            var origin = _modelExplosionData.GetFullModel();
            construction.AddLod(new Vector2(0, 1));

            _timeStampToFaceIndices = new int[_explodedMeshorder.Length][];

            // Gives each material a dense index in order of first appearance over the LOD 0 parts,
            // so parts that share a material share one mesh.
            Dictionary<Material, int> indexLog = new Dictionary<Material, int>();
            for (int i = 0; i < origin.GetPartCount(0); i++)
            {
                if (!indexLog.ContainsKey(origin.GetMaterial(0, i)))
                {
                    indexLog[origin.GetMaterial(0, i)] = indexLog.Count;
                }
            }

            _faceIndicesConstruction = new Tuple<Mesh, Material>[indexLog.Count];
            for (int j = 0; j < indexLog.OrderBy(x => x.Value).ToArray().Length; j++)
            {
                var term = indexLog.OrderBy(x => x.Value).ToArray()[j];
                _faceIndicesConstruction[j] = new Tuple<Mesh, Material>(new Mesh(), term.Key);
            }

            for (int i = 0; i < _timeStampToFaceIndices.Length; i++)
            {
                _timeStampToFaceIndices[i] = Enumerable.Repeat(0, indexLog.Count).ToArray();
            }

            // Order entries are used directly as part indices, so the full model must have exactly
            // one part per exploded mesh.
            if (origin.GetPartCount(0) != _explodedMeshorder.Length)
            {
                throw new Exception();
            }

            for (int i = 0; i < _explodedMeshorder.Length; i++)
            {
                var mesh = _explodedMeshorder[i];
                Material material = origin.GetMaterial(0, mesh);
                var origMesh = origin.GetMesh(0, mesh);
                int index = indexLog[material];

                Mesh actual = _faceIndicesConstruction[index].Item1;

                // add indices
                int indicesStart = actual.Vertices.Count;

                actual.Vertices.AddRange(origMesh.Vertices.ToArray());
                actual.Indices.AddRange(origMesh.Indices.Select(x => (uint)(x + indicesStart)).ToArray());

                // Materials not touched in this step copy the previous row; at step 0 they stay 0.
                for (int j = 0; j < _timeStampToFaceIndices[i].Length; j++)
                {
                    if (j == index)
                    {
                        _timeStampToFaceIndices[i][j] = actual.Indices.Count;
                    }
                    else
                    {
                        if (i > 0)
                        {
                            _timeStampToFaceIndices[i][j] = _timeStampToFaceIndices[i - 1][j];
                        }
                    }
                }
            }

            foreach (var meshAndMaterial in _faceIndicesConstruction)
            {
                // Finalizes each combined mesh after all parts have been appended.
                meshAndMaterial.Item1.EndUpdate(MeshUpdateFlags.Identity | MeshUpdateFlags.Indices | MeshUpdateFlags.Vertices | MeshUpdateFlags.VertexLayout | MeshUpdateFlags.BoundingVolume);
            }
        }

        /// <summary>
        /// Removes the entry from memory only. The file keeps it until the next write, and the next
        /// GetOrder for the path recomputes and rewrites it.
        /// </summary>
        public static void DeleteCache(string path)
        {
            if(_data == null)
            {
                Init();
            }

            if (_data.ContainsKey(path))
            {
                _data.Remove(path);
            }
        }

        /// <summary>
        /// Creates a new instance on each call; nothing is cached here.
        /// </summary>
        public static ConstructionOrderInstance GetOrderInstance(Blueprint blueprint)
        {
            return new ConstructionOrderInstance(blueprint);
        }

        /// <summary>
        /// Returns the per-material index counts after step position, or null past the last step.
        /// CreateFaceIndicesConstruction must have run first, which GetOrder ensures.
        /// </summary>
        public int[] GetProgressIndex(int position) {
            if(_timeStampToFaceIndices.Length > position)
            {
                return _timeStampToFaceIndices[position];
            }
            else
            {
                return null;
            }
        }
    }
}
