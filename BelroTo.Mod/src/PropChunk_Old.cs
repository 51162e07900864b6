/*
 * Builds the prop content of one square terrain tile as an entity placed at the tile centre on the
 * ground. AddProps adds each prop model to that entity and also queues each model's LOD parts into
 * a temporary table, grouped by LOD distance pair and then by mesh/material pair.
 * FinaliseCustomRenderer then swaps in a fresh entity carrying one empty model whose LODs mirror
 * those groups. It turns the table into arrays and hooks CustomRenderer to draw every instance
 * itself. AddBillboards attaches a combined billboard model to whichever entity is current at the
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public partial class PropChunk_Old
    {
        public Vector2Int _coords;


        public static Vector3Int _renderCalls;

        public static Dictionary<Mesh, Vector4> _renderAverage = new Dictionary<Mesh, Vector4>();
        public static int _add = 0;
        public static Entity _firstPass = null;
        public static int _firstPassId = 0;
        public static Dictionary<Mesh, List<Tuple<Mesh, Material, Transform[], uint[], byte>>> _firstPassRender = new Dictionary<Mesh, List<Tuple<Mesh, Material, Transform[], uint[], byte>>>();

        public bool IsForest;
        public Vector2Int lastForestCheckPosition;
        public Entity EntityNormal;
        private float _tileSize;
        /// <summary>
        /// Per-band draw lists. The first index follows the LOD order added to the model in
        /// FinaliseCustomRenderer, the second a mesh/material group. Items are mesh, material,
        /// per-instance transforms, matching tints of the same length, and a flag: 0 plain, 2 has a
        /// forest replacement, 1 the merged replacement itself.
        /// </summary>
        public Tuple<Mesh, Material, Transform[], uint[], byte>[][] _rendererData;
        /// <summary>
        /// Build-time table keyed by an LOD's distance pair, then by mesh/material pair. Tuple keys
        /// compare by value, so all parts sharing both mesh and material land in one group. It is
        /// null until the first AddToCustomRenderer and again after finalising.
        /// </summary>
        private Dictionary<Vector2, Dictionary<Tuple<Mesh, Material>, Tuple<List<Transform>, List<uint>>>> _rendererDataTmp;

        /// <summary>
        /// Returns whatever EntityNormal currently is, which changes when FinaliseCustomRenderer
        /// replaces it.
        /// </summary>
        public Entity Entity => EntityNormal;

        public bool IsViewedAsForest = true;

        public PropChunk_Old(Vector2Int coords, float tileSize)
        {
            this._coords = coords;

            _tileSize = tileSize;
            // Tile centre: coords (2,3) with tileSize 10 gives (25,35). Z is then taken from the
            // ground height at that point.
            Vector3 translation = new Vector3(coords.X * tileSize + tileSize * 0.5f, coords.Y * tileSize + tileSize * 0.5f, 0);
            Transform transform = new Transform(new Vector3(translation.XY, TerrainHelper.GetGroundHeight(World.Scene, translation, true)));

            EntityNormal = new Entity()
            {
                Position = transform,
            };
        }

        public bool FirstHide = false;

        public void AddProps(List<MapProp> props)
        {
            // Keeps props whose blueprint visual top, in parent space, rises more than 3 units
            // above the prop's own Z. With base Z 10, a top at 14 counts and a top at 13 does not.
            List<MapProp> treedProps = props.Where(n =>
            {
                Blueprint blueprint = Assets.Get<Blueprint>(n.Blueprint);
                Vector3 h = n.Transform.ParentPos(blueprint.VisualBoundingVolume.Max);
                return h.Z > n.Transform.Translation.Z + 3;
            }).ToList();
            var trees = treedProps.Count;

            // Stores that tall-prop count as a float.
            HackForestCount = trees;

            // Three points are needed to form an area; with fewer props, PropArea keeps its
            // previous value.
            if (props.Count > 2)
            {
                PropArea = new Polygon();
                // Average of all prop translations, used as the centre the points are ordered
                // around.
                Vector3 avg = props.Select(x => x.Transform.Translation).Aggregate((a, b) => a + b) / props.Count;
                foreach (var prop in props)
                {
                    PropArea.AddClockwise(prop.Transform.Translation, avg);
                }

                PropArea.TurnConvex();
            }

            int count = 0;

            Transform modelTransform = Entity.Position;
            foreach (var prop in props)
            {
                Blueprint blueprint = Assets.Get<Blueprint>(prop.Blueprint);
                for (int i = 0; i < blueprint.ModelCount; i++)
                {
                    // Counted before the null check, so count can be positive while nothing was
                    // queued; the _rendererDataTmp check below covers that case.
                    count++;
                    // The entity instance is placed relative to the entity position, while the
                    // custom renderer gets prop.Transform.Parent(...) without it.
                    Transform instanceTransform = modelTransform.Local(prop.Transform.Local(blueprint.GetModelTransform(i)));
                    Model model = BillboardCombiner.GetStripped(blueprint.GetModel(i));
                    // Coloring may yield null, and such a model is neither added nor queued.
                    model = PropChunker.ColorModels(model, prop.Transform.Translation);
                    if (model != null)
                    {
                        EntityNormal.AddModelInstance(model, instanceTransform);
                        AddToCustomRenderer(model, prop.Transform.Parent(blueprint.GetModelTransform(i)));
                    }
                }
            }

            Model forestModel = BillboardCombiner.CreateCombinedBillboard(props, modelTransform, 0, new Vector2(60, 400));
            bool createdForestTemplated = forestModel != null;

            // Finalising only runs when at least one part was queued.
            if (count > 0 && _rendererDataTmp != null)
            {
                FinaliseCustomRenderer();
            }
        }

        public Polygon ForestArea;
        public Polygon PropArea;
        public float HackForestCount;

        private void FinaliseCustomRenderer()
        {
            // Closes the update on the old entity before replacing it. The new entity keeps its
            // position and bounding volume and joins the scene. It carries a single empty model
            // whose LODs drive visibility.
            EntityNormal.EndUpdate(EntityUpdateFlags.ModelInstances);

            EntityNormal = new Entity
            {
                Position = EntityNormal.Position,
                Scene = World.Scene,
                BoundingVolume = EntityNormal.BoundingVolume
            };

            Model model = new Model();

            // Lists the non-empty distance groups in dictionary order. Both the model's LODs and
            // the rows of _rendererData follow this list, so LOD index i in the visibility mask
            // matches _rendererData[i].
            var lods = _rendererDataTmp.Where(x => x.Value.Count > 0).ToList();
            EntityNormal.AddModelInstance(model, Transform.Identity);
            foreach (var lod in lods)
            {
                model.AddLod(lod.Key);
            }

            _rendererData = new Tuple<Mesh, Material, Transform[], uint[], byte>[lods.Count][];
            for (int lodi = 0; lodi < lods.Count; lodi++)
            {
                var datalist = lods[lodi].Value.ToList();
                _rendererData[lodi] = new Tuple<Mesh, Material, Transform[], uint[], byte>[datalist.Count];

                var forestReplacements =
                    new Dictionary<Mesh, Tuple<Mesh, Material, List<Transform>, List<uint>>>();
                for (int datai = 0; datai < datalist.Count; datai++)
                {
                    var data = datalist[datai];
                    _rendererData[lodi][datai] = new Tuple<Mesh, Material, Transform[], uint[], byte>(
                        data.Key.Item1,
                        data.Key.Item2,
                        data.Value.Item1.ToArray(),
                        data.Value.Item2.ToArray(),
                        (byte) (BillboardCombiner.ForestLodReplacement.ContainsKey(data.Key.Item1) ? 2 : 0));
                    DebugMessage.List(_coords, lods[lodi].Key, lodi, datai, data.Key.Item1.Path, data.Key.Item2.Path, data.Value.Item1.Count);

                    // A mesh with a forest replacement also feeds a merged group for that
                    // replacement mesh. The first such mesh supplies the material, and later ones
                    // append their transforms and tints in order.
                    if (BillboardCombiner.ForestLodReplacement.ContainsKey(data.Key.Item1))
                    {
                        Mesh forest = BillboardCombiner.ForestLodReplacement[data.Key.Item1];
                        if (!forestReplacements.ContainsKey(forest))
                        {
                            forestReplacements.Add(forest, new Tuple<Mesh, Material, List<Transform>, List<uint>>(
                                forest, data.Key.Item2, data.Value.Item1.ToList(), data.Value.Item2.ToList()));
                        }
                        else
                        {
                            var tuple = forestReplacements[forest];
                            for (int i = 0; i < data.Value.Item1.Count; i++)
                            {
                                tuple.Item3.Add(data.Value.Item1[i]);
                                tuple.Item4.Add(data.Value.Item2[i]);
                            }
                        }
                    }
                }

                // Merged replacement groups go after the normal groups of the same band, flagged
                // 1.
                if (forestReplacements.Count > 0)
                {
                    var data = _rendererData[lodi].ToList();
                    foreach (var forest in forestReplacements)
                    {
                        data.Add(new Tuple<Mesh, Material, Transform[], uint[], byte>(
                            forest.Key,
                            forest.Value.Item2,
                            forest.Value.Item3.ToArray(),
                            forest.Value.Item4.ToArray(),
                            1));

                        var x = data.Last();
                        DebugMessage.List("FOREST", lods[lodi].Key, lodi, x.Item1.Path, x.Item2.Path, x.Item3.Length);
                    }

                    _rendererData[lodi] = data.ToArray();
                }
            }

            // Releases the build table, so a later AddProps starts a new one.
            _rendererDataTmp = null;

            EntityNormal.CustomRendering = true;
            EntityNormal.Rendered += CustomRenderer;
        }

        /// <summary>
        /// Draws the gathered instances of each visible LOD band. A mesh that has a forest
        /// replacement (flag 2) is drawn through that replacement (flag 1) instead.
        /// </summary>
        private void CustomRenderer(Entity entity, View view)
        {
            // Bit n of the mask marks LOD n visible, so mask 5 (binary 101) draws bands 0 and 2.
            // The loop stops at 64 because a ulong has only 64 bits to shift.
            var mask = entity.GetModelInstanceVisibleLods(0);
            for (int lod = 0; lod < _rendererData.Length && lod < 64; lod++)
            {
                if ((mask & (1UL << lod)) == 0) continue;
                foreach (var data in _rendererData[lod])
                {
                    if (data.Item5 == 2) continue;
                    for (int i = 0; i < data.Item3.Length; i++)
                    {
                        // Transforms and tints are read at the same index, which relies on both
                        // arrays having equal length.
                        view.Render(data.Item1, data.Item2, data.Item3[i], data.Item4[i]);
                    }
                }
            }
        }

        private void AddToCustomRenderer(Model model, Transform transform)
        {
            if (_rendererDataTmp == null)
            {
                _rendererDataTmp =
                    new Dictionary<Vector2, Dictionary<Tuple<Mesh, Material>, Tuple<List<Transform>, List<uint>>>>();
            }

            // Each LOD part of the model adds one entry, this transform plus that part's tint, to
            // its distance/mesh/material group. A model with 2 LODs of 3 parts each adds six
            // entries.
            for (int lodi = 0; lodi < model.LodCount; lodi++)
            {
                Vector2 distances = model.GetLodDistances(lodi);
                for (int parti = 0; parti < model.GetPartCount(lodi); parti++)
                {
                    Material material = model.GetMaterial(lodi, parti);
                    Mesh mesh = model.GetMesh(lodi, parti);
                    uint tint = model.GetTint(lodi, parti);

                    Tuple<Mesh, Material> key = new Tuple<Mesh, Material>(mesh, material);
                    if (!_rendererDataTmp.ContainsKey(distances))
                    {
                        _rendererDataTmp.Add(distances,
                            new Dictionary<Tuple<Mesh, Material>, Tuple<List<Transform>, List<uint>>>());
                    }

                    if (!_rendererDataTmp[distances].ContainsKey(key))
                    {
                        _rendererDataTmp[distances][key] =
                            new Tuple<List<Transform>, List<uint>>(new List<Transform>(20), new List<uint>(20));
                    }

                    _rendererDataTmp[distances][key].Item1.Add(transform);
                    _rendererDataTmp[distances][key].Item2.Add(tint);
                }
            }
        }


        public void AddBillboards(List<MapProp> props)
        {
            Transform modelTransform = Entity.Position;
            // Builds one billboard covering all given props for the distance range 200 to 100000.
            // When it comes back null, nothing changes.
            Model model = BillboardCombiner.CreateCombinedBillboard(props, modelTransform, 3, new Vector2(200, 100000));
            if (model != null)
            {
                model.EndUpdate(ModelUpdateFlags.Shading);
                DebugMessage.Add($"adding billboard " + model.GetPartCount(0));
                // The billboard goes onto the current entity, which after FinaliseCustomRenderer
                // is the custom-rendered one.
                EntityNormal.AddModelInstance(model, Transform.Identity);
                EntityNormal.EndUpdate(EntityUpdateFlags.ModelInstances);
                EntityNormal.Scene = World.Scene;
            }
        }

        public void SetForestVisibility(bool forest)
        {
        }
    }
}
