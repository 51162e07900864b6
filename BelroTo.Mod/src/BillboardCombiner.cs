/*
 * Builds billboard versions of prop models and merges them into one combined model per prop group.
 * GetBillboard and GetStripped split a model once through SplitModel and cache the pair in
 * BillboardLibrary, so later calls reuse it. CreateCombinedBillboard walks every prop's blueprint
 * models and takes their billboard parts. It buckets those parts by material and LOD and bakes
 * each bucket into one mesh in the frame of the given transform. The static constructor fills
 * ForestLodReplacement from the forest tree assets before any member is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public static partial class BillboardCombiner
    {
        #region LOGGER
        private static Sdk.Logging.EpicLogger _logger = new Sdk.Logging.EpicLogger(typeof(BillboardCombiner));
        #endregion

        /// <summary>
        /// Cache keyed by source model. Key holds the stripped model and Value holds the billboard
        /// model, and SplitModel fills an entry the first time a model is requested.
        /// </summary>
        private static Dictionary<Sdk.Internals.Model, KeyValuePair<Sdk.Internals.Model, Sdk.Internals.Model>> BillboardLibrary;

        /// <summary>
        /// Runs once before first use, so both dictionaries exist and ForestLodReplacement is
        /// populated before any caller reads them.
        /// </summary>
        static BillboardCombiner()
        {
            BillboardLibrary = new Dictionary<Sdk.Internals.Model, KeyValuePair<Sdk.Internals.Model, Sdk.Internals.Model>>();
            ForestLodReplacement = new Dictionary<Mesh, Mesh>();

            foreach (var item in Assets.GetMany<Sdk.Internals.Model>("/mod/nature/trees/spruce/_forest/", true))
            {
                // Every LOD 0 part mesh of each forest asset maps to that asset's first LOD 1
                // mesh. A mesh shared by two assets keeps the mapping of the last one enumerated.
                for (int i = 0; i < item.GetPartCount(0); i++)
                { 
                    ForestLodReplacement[item.GetMesh(0, i)] = item.GetMesh(1, 0);
                }
            }
        }

        public static Sdk.Internals.Model GetBillboard(Sdk.Internals.Model model)
        {
            // The split happens only on the first request. The indexer below relies on SplitModel
            // having stored an entry for model, and otherwise throws KeyNotFoundException.
            if (!BillboardLibrary.ContainsKey(model))
            {
                SplitModel(model);
            }

            return BillboardLibrary[model].Value;
        }

        public static Sdk.Internals.Model GetStripped(Sdk.Internals.Model model)
        {
            // Uses the same lazy split as GetBillboard and returns the stripped half of the cached
            // pair.
            if (!BillboardLibrary.ContainsKey(model))
            {
                SplitModel(model);
            }

            return BillboardLibrary[model].Key;
        }

        public static bool IsCombinable(Sdk.Internals.Model model)
        {
            // Returns true as soon as any part on any LOD has at most VerticesThreshold vertices,
            // for example a 4-vertex quad. A model whose parts all have 5 or more vertices, or one
            // with no LODs, returns false.
            for (int lod = 0; lod < model.LodCount; lod++)
            {
                int i = model.GetPartCount(lod);
                while (i-- > 0)
                {
                    if (model.GetMesh(lod, i).Vertices.Count <= VerticesThreshold)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static Sdk.Internals.Model CreateCombinedBillboard(List<MapProp> props, Transform pos, int minCount, Vector2 lodDistance)
        {
            // Each entry records a billboard part mesh, its LOD index and the prop's transform
            // relative to pos. Entries are grouped by material so the result has one merged mesh
            // per material and LOD.
            Dictionary<Material, List<Tuple<Mesh, int, Transform>>> forCombining = new Dictionary<Material, List<Tuple<Mesh, int, Transform>>>();

            foreach (MapProp prop in props)
            {
                Blueprint blueprint = Assets.Get<Blueprint>(prop.Blueprint);

                for (int model = 0; model < blueprint.ModelCount; ++model)
                {
                    Transform transform = pos.Local(prop.Transform);

                    Sdk.Internals.Model billBoardModel = GetBillboard(blueprint.GetModel(model));
                    // A null billboard model is skipped, so that model adds nothing to any group.
                    if (billBoardModel != null)
                    {
                        for (int lod = 0; lod < billBoardModel.LodCount; ++lod)
                        {
                            for (int part = 0; part < billBoardModel.GetPartCount(lod); ++part)
                            {
                                Mesh mesh = billBoardModel.GetMesh(lod, part);
                                Material material = billBoardModel.GetMaterial(lod, part);
                                forCombining.AddOrGet(material).Add(new Tuple<Mesh, int, Transform>(mesh, lod, transform));
                            }
                        }
                    }

                }
            }

            Sdk.Internals.Model resultModel = null;
            foreach (var grouped in forCombining)
            {
                // The comparison is strict, so with minCount 3 a material needs at least 4
                // entries. Entries are counted per part and LOD, not per prop.
                if (grouped.Value.Count > minCount)
                {
                    // The model and its five LOD ranges are created only when the first group
                    // qualifies. If no group qualifies, the method returns null.
                    if (resultModel == null)
                    {
                        resultModel = new Sdk.Internals.Model();

                        resultModel.AddLod(new Vector2(0, 20));
                        resultModel.AddLod(new Vector2(20, 50));
                        resultModel.AddLod(new Vector2(50, 100));
                        resultModel.AddLod(new Vector2(100, 500));
                        resultModel.AddLod(new Vector2(60, 400));
                    }

                    // One accumulating mesh per LOD slot, indexed by the LOD number stored in the
                    // tuple.
                    Mesh[] combinedMesh = new Mesh[5];
                    foreach (var item in grouped.Value)
                    {
                        if (combinedMesh[item.Item2] == null)
                        {
                            combinedMesh[item.Item2] = new Mesh();
                        }
                        _logger.Debug("Created mesh");
                        // Indices of the appended mesh are shifted by the vertex count already
                        // present. If the first mesh added 4 vertices, the second mesh's index 0
                        // becomes 4.
                        int previousMesh = combinedMesh[item.Item2].Vertices.Count;

                        foreach (var vertex in item.Item1.Vertices)
                        {
                            var v = vertex;
                            // Vertex positions move from the prop's frame into the frame of pos,
                            // so the merged mesh lines up when the model is placed at pos.
                            v.Position = item.Item3.ParentPos(vertex.Position);
                            combinedMesh[item.Item2].Vertices.Add(v);
                        }
                        foreach (var index in item.Item1.Indices)
                        {
                            combinedMesh[item.Item2].Indices.Add((uint)(index + previousMesh));
                        }
                    }

                    for (int i = 0; i < combinedMesh.Length; i++)
                    {
                        if (combinedMesh[i] != null)
                        {
                            Mesh mesh = combinedMesh[i];
                            mesh.EndUpdate(MeshUpdateFlags.Vertices | MeshUpdateFlags.Indices | MeshUpdateFlags.Bounds);
                            // Each material group adds at most one part per LOD.
                            resultModel.AddPart(i, mesh, grouped.Key, uint.MaxValue);
                        }
                    }
                }
            }

            #region TrimEmptyLods
            if (resultModel != null)
            {
                // Walks LODs from 4 down to 0 so that removing one does not shift the indices
                // still to be checked.
                int i = 5;
                while (i-- > 0)
                {
                    if (resultModel.GetPartCount(i) == 0)
                    {
                        resultModel.RemoveLod(i);
                    }
                }
            }
            #endregion

            return resultModel;
        }


        /// <summary>
        /// Maps forest tree LOD 0 meshes to their LOD 1 replacement. The static constructor fills
        /// it.
        /// </summary>
        public static Dictionary<Mesh, Mesh> ForestLodReplacement;
        private const int VerticesThreshold = 4;
    }
}
