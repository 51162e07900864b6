/*
 * Builds the character-customisation data once, in the static constructor, and then serves
 * per-character slider values as byte arrays. The constructor passes each private builder to
 * CacheHelper.LoadJsonData together with the static field it fills. The builders produce the
 * slider list, per-slider morph offsets keyed by base-mesh vertex index, nearest-base-vertex maps
 * for skinned, beard and emblem meshes, and one bounding volume per slider category. Most builders
 * read the base mesh at PathToMorphDataCollection + BaseMorph. The public helpers size every value
 * array by ValueCount and create arrays that are zeroed, random or decoded from Base64.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using BelroTo.Sdk.Internals;
using BelroTo.Common;


namespace BelroTo.Mod
{
    /// <summary>
    /// Builds and holds the character-customisation data once per process. Every collection is
    /// filled in the static constructor, so any failure in a builder aborts type initialisation and
    /// every later access to this class fails.
    /// </summary>
    public static class BodyMorphData
    {
        /// <summary>
        /// The logger is tagged with this class's type. In the code here it writes only the
        /// per-category line in CreateSliderGroups.
        /// </summary>
        static global::BelroTo.Sdk.Logging.EpicLogger _logger = new global::BelroTo.Sdk.Logging.EpicLogger(typeof(global::BelroTo.Mod.BodyMorphData));
        /// <summary>
        /// Root folder of the morph assets. The trailing slash separates it from BaseMorph when the
        /// two are joined into the base mesh path. CreateMeshMorphDataCollections also compares
        /// folder paths against this exact string to skip the root.
        /// </summary>
        public const string PathToMorphDataCollection = "/mod/characters/newmale/guy_rigged/morphdata/";
        /// <summary>
        /// Name of the base mesh inside the morph folder. Every vertex index stored by the builders
        /// is a position in this mesh's vertex list.
        /// </summary>
        public const string BaseMorph = "morphtarget";

        /// <summary>
        /// Slider definitions in declaration order. ValueCount, CreateMeshMorphDataCollections and
        /// CreateSliderGroups all iterate this list, so the order of the list also fixes the order
        /// of the instructions built from it.
        /// </summary>
        public static List<BodyMorphSlider> CustomisationSliders;
        /// <summary>
        /// The builder in this class returns an empty outer dictionary, so after loading this holds
        /// whatever LoadJsonData places in it from that builder.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> FaceFeatures;

        public static Dictionary<Guid, int[]> SpecificMeshes;

        /// <summary>
        /// One entry per non-Triangle slider that has offsets, and one entry per usable affected
        /// morph of a Triangle slider. Each entry carries a type, a value index and an array of
        /// DataCollection offset sets.
        /// </summary>
        public static List<MorphInstructions> MeshMorphDataCollections;
        /// <summary>
        /// Maps a mesh Guid to an array with one slot per vertex of that mesh. Each slot holds the
        /// index of the nearest base-mesh vertex, or -1 when no base vertex is within 2 units.
        /// </summary>
        public static Dictionary<Guid, int[]> AdaptiveMeshes;
        /// <summary>
        /// Same layout as AdaptiveMeshes. The keys are meshes whose path contains the beard
        /// substring used by CreateFeatureMeshes.
        /// </summary>
        public static Dictionary<Guid, int[]> BeardMeshes;
        /// <summary>
        /// Same layout as AdaptiveMeshes. The keys are meshes whose path contains "_emblem".
        /// </summary>
        public static Dictionary<Guid, int[]> EmblemMeshes;

        /// <summary>
        /// Category name to the bounding volume of the vertices that sliders of that category move.
        /// A category appears only if at least one slider uses it.
        /// </summary>
        public static Dictionary<string, BoundingVolume> SliderGroups;

        /// <summary>
        /// Vertex count of the base mesh. The constructor sets it to 0 on a dedicated server and to
        /// the real count everywhere else.
        /// </summary>
        public static int BaseMorphVertexCount;

        /// <summary>
        /// Length of every value array this class creates. Because it is readonly, only the static
        /// constructor can assign it, and it is fixed for the rest of the process.
        /// </summary>
        public static readonly int ValueCount;

        /// <summary>
        /// The load order matters. The sliders come first because ValueCount and the morph builder
        /// both read CustomisationSliders. MorphData must load before MorphSliderGroups, because
        /// CreateSliderGroups reads MeshMorphDataCollections.
        /// </summary>
        static BodyMorphData()
        {
            // The static constructor runs before the first use of any non-constant member. The
            // constants above can be read without triggering this load.
            DebugMessage.List("loading body morph data");
           
            // "MorphSliders" names the data set for LoadJsonData. CreateSliderData is the builder,
            // and CustomisationSliders receives the result through the ref argument. ValueCount is
            // computed right after, from this list.
            CacheHelper.LoadJsonData("MorphSliders", CreateSliderData, ref CustomisationSliders);
            // This is one byte per slider, plus one extra for each Multi or Dual slider and two
            // extra for each Triangle slider. For example, 10 sliders with 2 Dual and 1 Triangle
            // give 10 + 2 + 2 = 14 values.
            ValueCount = 
                CustomisationSliders.Count +
                CustomisationSliders.Count(x => x.Type == BodyMorphSlider.BodyMorphSliderType.Multi || x.Type == BodyMorphSlider.BodyMorphSliderType.Dual) +
                CustomisationSliders.Count(x => x.Type == BodyMorphSlider.BodyMorphSliderType.Triangle) * 2;

            // Builds the offset instructions. This builder throws on an affected morph that has no
            // stored offsets, or when two offsets collide on one base vertex. Either throw aborts
            // the whole constructor.
            CacheHelper.LoadJsonData("MorphData", CreateMeshMorphDataCollections, ref MeshMorphDataCollections);
            // Scans every skinned mesh returned from the root and sorts the base mesh once per
            // vertex, so this is the most expensive builder here.
            CacheHelper.LoadJsonData("MorphAdaptiveMeshes", CreateAdaptiveMeshes, ref AdaptiveMeshes);
            // Beard meshes are picked by path substring rather than by the HasSkin flag.
            CacheHelper.LoadJsonData("BeardAdaptiveMeshes", CreateFeatureMeshes, ref BeardMeshes);
            // Emblem meshes are picked by path substring rather than by the HasSkin flag.
            CacheHelper.LoadJsonData("EmblemMeshes", CreateEmblemMeshes, ref EmblemMeshes);
            // Needs both CustomisationSliders and MeshMorphDataCollections to be filled, so it
            // runs after both of them.
            CacheHelper.LoadJsonData("MorphSliderGroups", CreateSliderGroups, ref SliderGroups);
            // The builder returns an empty dictionary, so FaceFeatures starts empty whenever this
            // builder supplies it.
            CacheHelper.LoadJsonData("FaceFeatures", CreateFaceFeatures, ref FaceFeatures);

            // A dedicated server never loads the base mesh, so the count is left at 0 there.
            if (Game.IsDedicatedServer)
                BaseMorphVertexCount = 0;
            else
                BaseMorphVertexCount = Assets.Get<Mesh>(PathToMorphDataCollection + BaseMorph).Vertices.Count;

            // This message is reached only if every builder above returned without throwing.
            DebugMessage.Add("LOADED BODYMORPH");
        }
        /// <summary>
        /// Returns a new, empty two-level dictionary with no entries.
        /// </summary>
        static Dictionary<string, Dictionary<string, string>> CreateFaceFeatures()
        {
            return new Dictionary<string, Dictionary<string, string>>();
        }
        /// <summary>
        /// Computes one bounding volume per slider category. For every vertex touched by a slider
        /// in that category, it adds a copy raised by the highest Z offset and a copy mirrored in X
        /// and Y, shifted by the lowest Z offset.
        /// </summary>
        static Dictionary<string, BoundingVolume> CreateSliderGroups()
        {
            // Holds one working Mesh per category. It is created when the first slider of that
            // category is seen, and every later slider of the same category adds its vertices to
            // that same mesh.
            Dictionary<string, Mesh> slideMeshes = new Dictionary<string, Mesh>();
            // A list copy of the base vertices. The dictionary keys in each DataCollection are
            // indices into this list.
            List<MeshVertex> sourceMesh = Assets.Get<Mesh>(PathToMorphDataCollection + BaseMorph).Vertices.ToList();

            // Each slider contributes to its category's mesh, so a category's volume covers the
            // union of its sliders' touched vertices.
            foreach (var morph in BodyMorphData.CustomisationSliders)
            {
                if (!slideMeshes.ContainsKey(morph.Category))
                {
                    slideMeshes.Add(morph.Category, new Mesh());
                }

                // Logs vertices already in this category's mesh whose Z is below 0.1. It only
                // writes output and does not change the mesh.
                DebugMessage.List(Helper.DebugString(slideMeshes[morph.Category].Vertices.Where(x => x.Position.Z < 0.1f).ToList(), ","));
                 // Logs once per slider, not once per category, so a category name repeats for
                 // each of its sliders.
                 _logger.Debug("Created mesh: Create slider group mesh " + morph.Category);

                // This gathers the offset data of every morph the slider names, across all
                // instructions.
                List<DataCollection> collection = BodyMorphData.MeshMorphDataCollections.SelectMany(x => x.DataCollection).Where(n => morph.AffectedMorph.Contains(n.MeshGuid)).ToList();
        
                // Logs the category name before the path list that follows.
                DebugMessage.Add(morph.Category);
                // Logs the asset paths of every DataCollection inside any instruction that
                // references one of this slider's morphs. That can include collections of other
                // morphs within the same instruction. The call only writes output.
                DebugMessage.List(
                    Helper.DebugString(
                        BodyMorphData.MeshMorphDataCollections.Where( 
                            n => morph.AffectedMorph.Any(b => n.DataCollection.Any( v => v.MeshGuid == b))).ToList().SelectMany(b => b.DataCollection).Select(
                                x => Helper.Asset<Mesh>(x.MeshGuid).Path
                            ).ToList(), 
                            ",") 
                );

                // Max and Min throw InvalidOperationException on an empty sequence, so every
                // slider must reach at least one stored offset.
                float upper = collection.SelectMany(x => x.Data.Values).Select(n => n.Z).Max();
                // These are extremes of the offsets, not of positions. With offset Z values of
                // 0.02, -0.01 and 0.05, upper is 0.05 and lower is -0.01.
                float lower = collection.SelectMany(x => x.Data.Values).Select(n => n.Z).Min();

                // These are the distinct base-mesh vertex indices touched by this slider. Each one
                // is used as an index into sourceMesh.
                List<int> conv = collection.SelectMany(v => v.Data).Select(j => j.Key).Distinct().ToList();

                // The Z range of the touched base positions. These two values are read only by the
                // log line below.
                float sourceUpper = conv.Select(x => sourceMesh[x].Position.Z).Max();
                // Like the Max above, this Min throws on an empty sequence. conv is empty exactly
                // when collection has no offsets, and that case already threw earlier.
                float sourceLower = conv.Select(x => sourceMesh[x].Position.Z).Min();

                // Logs only; the bounds are not used after this call.
                DebugMessage.List(sourceLower, sourceUpper);
            
                // Each touched vertex adds two vertices, so a slider adds twice its distinct
                // vertex count. Vertices shared between sliders of one category are added again
                // for each slider.
                foreach(int vertexIndex in conv)
                {
                    // MeshVertex is copied out of the list and then modified. The two copies below
                    // leave sourceMesh untouched only if MeshVertex is a value type.
                    MeshVertex baseVertex = sourceMesh[vertexIndex];
                    // Every vertex is shifted by the same slider-wide maximum, not by its own
                    // offset. For example, a base Z of 1.6 with upper 0.05 gives 1.65.
                    baseVertex.Position += new Vector3(0, 0, upper);

                    // Adds the raised copy. The bounding volume only needs positions, so no
                    // indices are added for these vertices.
                    slideMeshes[morph.Category].Vertices.Add(baseVertex);

                    // Reads a fresh copy of the same base vertex, so the mirror starts from the
                    // unshifted position.
                    MeshVertex baseVertexMirror = sourceMesh[vertexIndex];
                    // Negating both X and Y turns the point half a turn about the Z axis. For
                    // example, (0.1, -0.2, z) becomes (-0.1, 0.2, z).
                    baseVertexMirror.Position.X = -baseVertexMirror.Position.X;
                    // Negating Y together with X keeps the point on a half-turn about Z, so its
                    // distance from the Z axis is unchanged.
                    baseVertexMirror.Position.Y = -baseVertexMirror.Position.Y;
                    // Lowers the mirrored copy by the slider-wide minimum offset. With lower at
                    // -0.01, a Z of 1.6 becomes 1.59.
                    baseVertexMirror.Position += new Vector3(0, 0, lower);

                    
                    // Adds the mirrored copy next to the raised one, so each category volume spans
                    // both the raised and the lowered extents.
                    slideMeshes[morph.Category].Vertices.Add(baseVertexMirror);

                    // Logs mirrored vertices that end below Z 1. It does not change the mesh.
                    if(baseVertexMirror.Position.Z < 1)
                    {
                        // Prints the position of a mirrored vertex that ended below Z 1.
                        DebugMessage.List(baseVertexMirror.Position);
                    }
                }
            }

            // Runs once per category, after every slider has added its vertices to that category's
            // mesh.
            foreach (var o in slideMeshes)
            {
                // The bounding volumes are read after EndUpdate, because this call finalises the
                // vertex data added above.
                o.Value.EndUpdate(MeshUpdateFlags.Vertices | MeshUpdateFlags.Indices | MeshUpdateFlags.Weights);
            }
            // Keeps only the bounding volumes. The working meshes are not returned, so nothing
            // outside this method can reach them.
            return slideMeshes.ToDictionary(x => x.Key, n => n.Value.BoundingVolume);
        }
        /// <summary>
        /// Maps every vertex of every skinned mesh to its nearest base-mesh vertex index, or to -1
        /// when nothing lies within 2 units.
        /// </summary>
        static Dictionary<Guid, int[]> CreateAdaptiveMeshes()
        {
            // Result map from mesh Guid to per-vertex base indices.
            Dictionary<Guid, int[]> adaptiveMeshes = new Dictionary<Guid, int[]>();
            // Only meshes with HasSkin set are mapped. Unskinned meshes are handled by the
            // path-based builders.
            var meshesWithSkins = Assets.GetMany<Mesh>("/", true).Where(x => x.HasSkin).ToList();
            // The base mesh is read once here and reused for every skinned mesh below.
            var baseMesh = Assets.Get<Mesh>(PathToMorphDataCollection + BaseMorph);
            // This is a reverse lookup from base vertex to its index, so the nearest vertex found
            // below can be turned back into an index. ToDictionary throws if two base vertices
            // compare equal.
            var baseMeshVertices = baseMesh.Vertices.Select((vertex, index) => new { vertex, index }).ToDictionary(x => x.vertex, y => y.index);
            // Each skinned mesh, including the base mesh itself if it has a skin, gets its own
            // array.
            foreach (var mesh in meshesWithSkins)
            {
                // Logs each mesh path before its vertices are mapped.
                DebugMessage.Add(mesh.Path);
                // Prefilled with -1, so any vertex that fails the distance test below keeps -1
                // without extra code.
                var data = Enumerable.Repeat(-1, mesh.Vertices.Count).ToArray();
                // Slot i of the array corresponds to vertex i of this mesh.
                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    // Reads the vertex once, so the ordering lambda below compares against a fixed
                    // position.
                    var vertex = mesh.Vertices[i];
                    // Each vertex sorts the entire base mesh. The cost is the skinned vertex count
                    // times the base vertex count times the log of the base vertex count, for
                    // every skinned mesh.
                    var orderedBaseMeshes = baseMesh.Vertices.OrderBy(x => (x.Position - vertex.Position).LengthSqr());
                    // Squared length sorts in the same order as length. OrderBy is stable, so when
                    // two base vertices are equally close, the one earlier in the base list wins.
                    var best = orderedBaseMeshes.First();
                    // The cutoff is a straight-line distance of 2 units. Unmatched vertices keep
                    // -1.
                    if ((best.Position - vertex.Position).Length() < 2 )
                        data[i] = baseMeshVertices[best];
                }

                // Meshes with no vertices are left out of the result.
                if (data.Length > 0)
                    adaptiveMeshes.Add(mesh.Guid, data);
            }
            // Meshes without vertices are absent from the result, so callers must handle a missing
            // key.
            return adaptiveMeshes;
        }
        /// <summary>
        /// Beard, moustache and hair meshes are matched by this path fragment through the shared
        /// path-based mapper.
        /// </summary>
        static Dictionary<Guid, int[]> CreateFeatureMeshes()
        {
            // The match is case-sensitive, so a path with different letter case is not included.
            return CreateMeshesContainingPath("hair_moustaches_beard");
        }
        /// <summary>
        /// Emblem meshes are matched by the "_emblem" fragment through the shared path-based
        /// mapper.
        /// </summary>
        static Dictionary<Guid, int[]> CreateEmblemMeshes()
        {
            // Any mesh whose path contains "_emblem" anywhere is included, not only those ending
            // with it.
            return CreateMeshesContainingPath("_emblem");
        }
        /// <summary>
        /// Returns the same Guid-to-index-array shape as the other path-based builders.
        /// </summary>
        static Dictionary<Guid, int[]> CreateSpecificMesh()
        {
            // The match is a plain substring match, case-sensitive like the others.
            return CreateMeshesContainingPath("helm_kipchak");
        }
        /// <summary>
        /// Does the same nearest-vertex mapping as CreateAdaptiveMeshes, but for every mesh whose
        /// path contains the given text, skinned or not. The match is a plain substring match and
        /// is case-sensitive.
        /// </summary>
        static Dictionary<Guid, int[]> CreateMeshesContainingPath(string path)
        {
            // Result map from mesh Guid to per-vertex base indices, the same shape as
            // AdaptiveMeshes.
            Dictionary<Guid, int[]> meshes = new Dictionary<Guid, int[]>();


            // Unlike CreateAdaptiveMeshes, this does not filter on HasSkin, so any mesh whose path
            // matches is mapped.
            var dataMatch = Assets.GetMany<Mesh>("/", true).Where(x => x.Path.Contains(path)).ToList();
            // The base mesh is loaded again on each call to this method.
            var baseMesh = Assets.Get<Mesh>(PathToMorphDataCollection + BaseMorph);
            // The reverse lookup is rebuilt on every call and throws if two base vertices compare
            // equal.
            var baseMeshVertices = baseMesh.Vertices.Select((vertex, index) => new { vertex, index }).ToDictionary(x => x.vertex, y => y.index);
            // A mesh is included once for each time GetMany returns it. A repeated Guid would make
            // Add throw.
            foreach (var mesh in dataMatch)
            {
                // Logs each mesh path before its vertices are mapped.
                DebugMessage.Add(mesh.Path);
                // Vertices that get no match keep -1.
                var data = Enumerable.Repeat(-1, mesh.Vertices.Count).ToArray();
                // Slot i of the array corresponds to vertex i of this mesh.
                for (int i = 0; i < mesh.Vertices.Count; i++)
                {
                    // Reads the vertex once, so the ordering lambda below compares against a fixed
                    // position.
                    var vertex = mesh.Vertices[i];
                    // Sorts the whole base mesh for each vertex and takes the first entry. Because
                    // the sort is stable, ties go to the lower base index.
                    var closestBaseMesh = baseMesh.Vertices.OrderBy(x => (x.Position - vertex.Position).LengthSqr()).First();
                    // The test is strict. An offset of (1, 1, 1) has length about 1.73 and is
                    // mapped, while (2, 0, 0) has length exactly 2 and stays -1.
                    if ((closestBaseMesh.Position - vertex.Position).Length() < 2)
                        data[i] = baseMeshVertices[closestBaseMesh];
                }

                // Meshes with no vertices are left out of the result.
                if (data.Length > 0)
                    meshes.Add(mesh.Guid, data);
            }
            // The map may be empty if no mesh path contains the given text.
            return meshes;
        }
        /// <summary>
        /// Turns each morph folder into per-vertex offsets keyed by base-mesh vertex index, then
        /// groups them into one instruction per slider. For a Triangle slider, it makes one
        /// instruction per affected morph instead.
        /// </summary>
        private static List<MorphInstructions> CreateMeshMorphDataCollections()
        {
            // Base positions, held in a list so that the list index equals the base vertex index
            // stored in each offset set.
            var morphTarget = Assets.Get<Mesh>(PathToMorphDataCollection + BaseMorph).Vertices.Select(x => x.Position).ToList();
            // Each distinct folder under the morph data path is one morph set. The root folder
            // itself is excluded.
            var paths = Assets.GetMany<Mesh>(PathToMorphDataCollection, true).Select(x => Helper.CleanPath(x, true)).Distinct().Where(x => x != PathToMorphDataCollection).ToList();
            // Morph Guid to its offset set. Only morphs that move at least one mapped vertex are
            // added.
            var copy = new Dictionary<Guid, DataCollection>();
            // Offsets shorter than compareThreshold count as "unchanged". maximumCorrilation is
            // the farthest a reference vertex may lie from its nearest base vertex and still be
            // mapped.
            const float compareThreshold = 0.000001f;
            // For example, a reference vertex 0.004 from its nearest base vertex is mapped, while
            // one 0.006 away becomes -1.
            const float maximumCorrilation = 0.005f;
            // Paths come from CleanPath, so each folder is processed once, however many meshes it
            // holds.
            foreach(var path in paths)
            {
                // Sorted by path, so the first mesh in each folder is the reference shape. Every
                // other mesh is diffed against it by vertex position in the list, so all meshes in
                // a folder must share the same vertex count and order.
                var morphs = Assets.GetMany<Mesh>(path, true).OrderBy(x => x.Path).ToList();
                // For each reference vertex, this finds the nearest base-mesh position by sorting
                // the whole base list. The cost grows with the reference count times the base
                // count times the log of the base count.
                var indices = morphs[0].Vertices.Select(x => morphTarget.IndexOf(morphTarget.OrderBy(n => (n -x.Position).LengthSqr()).First())).ToList();
                // Offsets are measured from these reference positions, not from the base mesh, so
                // they are relative to the folder's first mesh.
                var morphPositions = morphs[0].Vertices.Select(x => x.Position).ToList();
                // i walks the reference vertices, so indices[i] pairs with morphPositions[i].
                for (int i = 0; i < indices.Count; i++)
                {
                    // A reference vertex more than 0.005 from its nearest base vertex has no
                    // counterpart. It is marked -1, and its offsets are dropped below.
                    if((morphPositions[i] - morphTarget[indices[i]]).Length() > maximumCorrilation)
                    {
                        // Logs the reference vertex index, its distance and its position before
                        // the vertex is marked unmapped.
                        DebugMessage.List(i, (morphPositions[i] - morphTarget[indices[i]]).Length(), morphPositions[i]);
                        // After this, any offset at this reference vertex is skipped for every
                        // morph in the folder.
                        indices[i] = -1;
                    }
                }
                    
                // The loop starts at 1 because morphs[0] is the reference and has no offset of its
                // own.
                for (int i = 1; i < morphs.Count; i++)
                {
                    // Each non-reference mesh in the folder becomes its own offset set.
                    var morph = morphs[i];
                    // A fresh set per morph, so offsets from different morphs never merge here.
                    var collection = new DataCollection();
                    // The set is tagged with the morph's own Guid, and copy uses the same Guid as
                    // its key.
                    collection.MeshGuid = morph.Guid;

                    // Positions are read in vertex order, so converted[j] lines up with
                    // morphPositions[j] under the folder rule.
                    var converted = morph.Vertices.Select(x => x.Position).ToList();
                    
                    // j runs over the morph's own vertex count.
                    for (int j = 0; j < converted.Count; j++)
                    {
                        // For example, a reference at (0, 0, 1.5) and a morph at (0, 0.01, 1.5)
                        // give an offset of (0, 0.01, 0).
                        var difference = converted[j] - morphPositions[j];
                        // This compares the length itself against 0.000001, so only offsets that
                        // are effectively zero are dropped.
                        if (difference.Length() < compareThreshold)
                            continue;

                        // Offsets at reference vertices marked -1 are dropped here, even if they
                        // are large.
                        if (indices[j] == -1)
                            continue;

                        // Several reference vertices can map to the same base index, for example
                        // at split seams. If they carry the same offset, the first is kept. A
                        // differing offset stops the whole load with an exception.
                        if (collection.Data.ContainsKey(indices[j]))
                        {
                            // The difference between the offset already stored at this base index
                            // and the new one.
                            var deviation = collection.Data[indices[j]] - difference;
                            // This compares the squared length against the same constant, so the
                            // tolerance on the length is 0.001. A deviation of 0.0009 passes,
                            // while 0.002 throws.
                            if(deviation.LengthSqr() > compareThreshold)
                            {
                                // Thrown inside a builder, this ends the static constructor, so
                                // the class cannot be used at all.
                                throw new Exception("vertex already added!");
                            }
                                
                        }
                        else
                            collection.Data.Add(indices[j], difference);
                    }
                    // Logs the Guid, the offset count and the asset of each morph, including
                    // morphs that turn out to be empty.
                    DebugMessage.List("adding " + morph.Guid + ", " + collection.Data.Count + ", " + Helper.Asset<Mesh>(morph.Guid));
                    // Morphs that move no mapped vertex are not stored. Any slider that later
                    // names one of them will not find it in copy.
                    if (collection.Data.Count > 0)
                        copy.Add(morph.Guid, collection);
                }
            }

            // Instructions are added in slider order, with Triangle sliders expanding to several
            // entries.
            List<MorphInstructions> instructs = new List<MorphInstructions>();
            // Sliders are processed in list order, so instruction order follows the order of
            // CreateSliderData.
            foreach (var n in CustomisationSliders)
            {
                // Triangle sliders take their own branch below, and the general path after it is
                // skipped for them.
                if (n.Type == BodyMorphSlider.BodyMorphSliderType.Triangle)
                {
                    // Position within AffectedMorph, passed to GetValueIndex for each instruction.
                    int i = 0;
                    // i counts every affected morph, including any that are skipped, so the value
                    // index stays tied to the morph's position in AffectedMorph.
                    foreach (Guid key in n.AffectedMorph)
                    {
                        // Each Triangle instruction holds exactly one offset set.
                        var meshData = new List<DataCollection>();
                        // If the key is missing here, the indexer throws KeyNotFoundException
                        // without the explanatory message used for the other slider types.
                        DataCollection blend = copy[key];
                        // Sets the Guid to the lookup key, which is the same Guid the set was
                        // stored under.
                        blend.MeshGuid = key;
                        // Only sets with at least one offset are turned into instructions.
                        if (blend.Data.Count > 0)
                        {
                            // The single offset set for this Triangle instruction.
                            meshData.Add(blend);
                            // Reports the Triangle position, slider name, mesh path and offset
                            // count for this morph.
                            Game.Message("len of morph (TRIANGLE INDEX " + i + ")" + n.Name + "[" + Helper.Asset<Mesh>(key).Path + "] DataCount:" + blend.Data.Count, uint.MaxValue);
                            // The value index comes from GetValueIndex with this morph's position,
                            // not with 0 as in the general path.
                            instructs.Add(new MorphInstructions() { Type = (int)MorphInstructions.MorphInstructionType.VerticesTriangular, MorphValuesIndex = n.GetValueIndex(i), DataCollection = meshData.ToArray() });
                        }
                        // Incremented after the check, so the next morph gets the next position
                        // even if this one added nothing.
                        i++;
                    }
                    // Skips the combined-instruction code, so a Triangle slider never also gets a
                    // single combined instruction.
                    continue;
                }
                // For other sliders, all affected morphs go into one instruction.
                var collection = new List<DataCollection>();
                // Order follows AffectedMorph, so DataCollection order in the instruction matches
                // it.
                foreach (Guid key in n.AffectedMorph)
                {
                    // Reports the slider, mesh path and Guid before the lookup, so the last
                    // message before a throw names the failing morph.
                    Game.Message("working on " + n.Name + "[" + Helper.Asset<Mesh>(key).Path + "] - " + key, uint.MaxValue);
                    // A key is absent when its morph folder produced no stored offsets, or when
                    // the mesh was not found under the morph path.
                    if(!copy.ContainsKey(key))
                    {
                        // The message includes the slider name, the mesh path and the Guid of the
                        // missing morph.
                        throw new Exception(n.Name + "[" + Helper.Asset<Mesh>(key).Path + "] - " + key + " => does not exist - was it hidden in the blender exporter?");
                    }
                    // The key was confirmed present just above, so this lookup cannot fail.
                    DataCollection blend = copy[key];
                    // Sets the Guid to the lookup key, which matches the key the set was stored
                    // under.
                    blend.MeshGuid = key;
                    // Sets with no offsets are not added to the combined instruction.
                    if (blend.Data.Count > 0)
                        collection.Add(blend);
                    // Reports the offset count for each morph as it is handled.
                    Game.Message("len of morph " + n.Name + "[" + Helper.Asset<Mesh>(key).Path + "] DataCount:" + blend.Data.Count, uint.MaxValue);
                }

                // A slider whose morphs are all empty gets no instruction at all.
                if (collection.Count > 0)
                    instructs.Add(new MorphInstructions() { Type = (byte)n.Type, MorphValuesIndex = n.GetValueIndex(0), DataCollection = collection.ToArray() });

            }
            // Each returned instruction has at least one non-empty offset set.
            return instructs;
        }

        /// <summary>
        /// Defines every slider, in order. ValueCount is computed from this list. Each entry gives
        /// a display name, a category (which becomes a key in SliderGroups), and option labels
        /// mapped to morph mesh names. Some sliders also carry a table keyed by another slider's
        /// name and option.
        /// </summary>
        private static List<BodyMorphSlider> CreateSliderData()
        {
            // Each entry is a display name, a category, an option-to-morph-name map and, for some,
            // a table keyed "Body Shape:n". The part before the colon matches the Body Shape
            // slider's name. Names repeat across categories, such as Shape, Height and Depth. Two
            // names keep a trailing space. There are eight category strings: Head, Eyes, Ears,
            // Nose, Mouth, Jaw, Body and Legs. Cheek and neck sliders use Head even though they
            // are listed after other groups.
            return new List<BodyMorphSlider>()
            {


                //HEAD
                new BodyMorphSlider("Shape",
                    "Head",
                    new Dictionary<string, string>()
                    {
                        {"Triangle", "headShape_Triangle"},
                        {"Diamond", "headShape_Diamond"},
                        {"Round", "headShape_Round"},
                        {"Square", "headShape_Square"},
                        {"Oblong", "headShape_Oblong"},
                        {"Oval", "headShape_Oval"}
                    }),
                new BodyMorphSlider("Top Scale",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "Small", "skull_sizeSmall" },
                            { "Large", "skull_sizeLarge" }
                        }
                    ),
                    new BodyMorphSlider("Top Height ",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "Short", "headTopHeight_short_(Z)" },
                            { "Tall", "headTopHeight_tall_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Whole Width",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "Thin", "headWidth_thin_(X)" },
                            { "Wide", "headWidth_wide_(X)" }
                        }
                    ),
                    new BodyMorphSlider("Whole Length",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "Short", "headLength_short_(Z)" },
                            { "Tall", "headLength_tall_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Whole Position",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "Down", "headPlacement_down_(Z)" },
                            { "Up", "headPlacement_up_(Z)" }
                        }
                    ),
                     new BodyMorphSlider("Forehead",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "Flat", "forehead_depthFlat_(Y)" },
                            { "Inflate", "forehead_depthInflate_(Y)" }
                        }
                    ),
                     new BodyMorphSlider("Front Depth",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "Backward", "frontHeadDepth_backward_(Y)" },
                            { "Forward", "frontHeadDepth_forward_(Y)" }
                        }
                    ),
                     new BodyMorphSlider("Front Width",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "Narrow", "frontHeadWidth_narrow_(X)" },
                            { "Wide", "frontHeadWidth_wide_(X)" }
                        }
                    ),
                     new BodyMorphSlider("Back Depth",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "Backward", "backHeadDepth_backward_(Y)" },
                            { "Forward", "backHeadDepth_forward_(Y)" }
                        }
                    ),



                    new BodyMorphSlider("Shape",
                        "Eyes",
                        new Dictionary<string, string>()
                        {
                            { "Droopy", "eyeShape_droopy" },
                            { "Droopy Hooded", "eyeShape_droopyHooded" },
                            { "Sad", "eyeShape_sad" },
                            { "Round", "eyeShape_round" },
                            { "Round 2", "eyeShape_round2" },
                            { "Round Asian", "eyeShape_roundAsian" },
                            { "Asian", "eyeShape_asian" },
                            { "Lapp", "eyeShape_lapp" },
                            { "Almond", "eyeShape_almond" },
                            { "Upturned", "eyeShape_upturned" },
                            { "Narrow", "eyeShape_narrow" },
                            { "Monolid", "eyeShape_monolid" },
                        }
                    ),
                    new BodyMorphSlider("Size",
                        "Eyes",
                        new Dictionary<string, string>()
                        {
                            { "min", "eyeSize_small" },
                            { "max", "eyeSize_large" }
                        }
                    ),
                    new BodyMorphSlider("Height",
                        "Eyes",
                        new Dictionary<string, string>()
                        {
                            { "min", "eyeHeight_downwards_(Z)" },
                            { "max", "eyeHeight_upwards_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Depth",
                        "Eyes",
                        new Dictionary<string, string>()
                        {
                            { "min", "eyeDepth_backwards_(Y)" },
                            { "max", "eyeDepth_forwards_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Distance",
                        "Eyes",
                        new Dictionary<string, string>()
                        {
                            { "min", "eyeDistance_apart_(X)" },
                            { "max", "eyeDistance_together_(X)" }
                        }
                    ),
                    new BodyMorphSlider("Tilt",
                        "Eyes",
                        new Dictionary<string, string>()
                        {
                            { "min", "eyeTilt_downturn_(Z)" },
                            { "max", "eyeTilt_upturn_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Bags",
                        "Eyes",
                        new Dictionary<string, string>()
                        {
                            { "max", "eyeBags_heavy_(Z)" }
                        }
                    ),


                    //EARS

                    new BodyMorphSlider("Width",
                        "Ears",
                        new Dictionary<string, string>()
                        {
                            { "min", "ears_scaleWidth_small_(Y)" },
                            { "max", "ears_scaleWidth_large_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Height",
                        "Ears",
                        new Dictionary<string, string>()
                        {
                            { "min", "ears_scaleHeight_small_(Z)" },
                            { "max", "ears_scaleHeight_large_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Position",
                        "Ears",
                        new Dictionary<string, string>()
                        {
                            { "min", "ears_heightDown_(Z)" },
                            { "max", "ears_heightUp_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Depth",
                        "Ears",
                        new Dictionary<string, string>()
                        {
                            { "min", "ears_depthBackwards_(Y)" },
                            { "max", "ears_depth_Forwards_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Angle",
                        "Ears",
                        new Dictionary<string, string>()
                        {
                            { "min", "ear_turnIn_(X)" },
                            { "max", "ear_turnOut_(X)" }
                        }
                    ),
                    new BodyMorphSlider("Tilt",
                        "Ears",
                        new Dictionary<string, string>()
                        {
                            { "min", "earTilt_backwards_(Y)" },
                            { "max", "earTilt_forwards_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Lobe Size",
                        "Ears",
                        new Dictionary<string, string>()
                        {
                            { "min", "lobeSize_small_(Z)" },
                            { "max", "lobeSize_large_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Pointy Ears",
                        "Ears",
                        new Dictionary<string, string>()
                        {
                            { "max", "tipPointedness_(Z)" }
                        }
                    ),


                    //NOSE
                    new BodyMorphSlider("Nose Shape",
                        "Nose",
                        new Dictionary<string, string>()
                        {
                            { "Perky", "noseShape_perky" },
                            { "Snub", "noseShape_snub" },
                            { "Standard", "noseShape_standard" },
                            { "Hero", "noseShape_hero" },
                            { "Chiseled", "noseShape_chiseled" },
                            { "Hook", "noseShape_hook" },
                            { "Bull", "noseShape_bull" },
                            { "Bulbous", "noseShape_bulbous" },
                            { "Beak", "noseShape_beak" },
                            { "Wizard", "noseShape_wizard" },
                            { "Sharp", "noseShape_sharp" },
                            { "Greek", "noseShape_greek" },
                            { "Flat", "noseShape_flat" },
                            { "Broad", "noseShape_broad" },
                            { "Broad Bridge", "noseShape_broadBridge" },
                            { "Soft", "noseShape_soft" },
                            { "Button", "noseShape_button" }
                        }
                    ),
                    new BodyMorphSlider("Scale",
                        "Nose",
                        new Dictionary<string, string>()
                        {
                            { "min", "noseScale_small" },
                            { "max", "noseScale_large" }
                        }
                    ),
                    new BodyMorphSlider("Bridge Width",
                        "Nose",
                        new Dictionary<string, string>()
                        {
                            { "min", "noseBridgeWidth_narrow_(X)" },
                            { "max", "noseBridgeWidth_wide_(X)" }
                        }
                    ),
                    new BodyMorphSlider("Bridge Depth",
                        "Nose",
                        new Dictionary<string, string>()
                        {
                            { "min", "noseBridgeDepth_backwards_(Y)" },
                            { "max", "noseBridgeDepth_forwards_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Bridge Height",
                        "Nose",
                        new Dictionary<string, string>()
                        {
                            { "min", "noseBridgeHeight_downwards_(Z)" },
                            { "max", "noseBridgeHeight_upwards_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Bridge Broken",
                        "Nose",
                        new Dictionary<string, string>()
                        {
                            { "min", "breakNoseBridge_left_(X)" },
                            { "max", "breakNoseBridge_right_(X)" }
                        }
                    ),
                    new BodyMorphSlider("Tip Width",
                        "Nose",
                        new Dictionary<string, string>()
                        {
                            { "min", "noseTipWidth_narrow_(X)" },
                            { "max", "noseTipWidth_wide_(X)" }
                        }
                    ),
                    new BodyMorphSlider("Tip Depth",
                        "Nose",
                        new Dictionary<string, string>()
                        {
                            { "min", "noseTipDepth_backwards_(Y)" },
                            { "max", "noseTipDepth_forwards_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Tip Height",
                        "Nose",
                        new Dictionary<string, string>()
                        {
                            { "min", "noseTipHeight_downwards_(Z)" },
                            { "max", "noseTipHeight_upwards_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Tip Tilt",
                        "Nose",
                        new Dictionary<string, string>()
                        {
                            { "min", "noseTipTilt_downwards_(Z)" },
                            { "max", "noseTipTilt_upwards_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Tip Broken",
                        "Nose",
                        new Dictionary<string, string>()
                        {
                            { "min", "breakNoseTip_left_(X)" },
                            { "max", "breakNoseTip_right_(X)" }
                        }
                    ),

                    new BodyMorphSlider("Upper cheeks",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "min", "cheeks_widthDeflate_(Y)" },
                            { "max", "cheeks_widthInflate_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Lower cheeks",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "max", "cheeks_widthGaunt_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Cheeks Width",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "min", "cheeks_widthThin_(X)" },
                            { "max", "cheeks_widthWide_(X)" }
                        }
                    ),
                    new BodyMorphSlider("Cheeks Depth",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "min", "cheeks_depthBackward_(Y)" },
                            { "max", "cheeks_depthForward_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Cheeks Height ",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "min", "cheeks_heightLower_(Z)" },
                            { "max", "cheeks_heightRaise_(Z)" }
                        }
                    ),



                    //lips
                    new BodyMorphSlider("Lip Shapes",
                        "Mouth",
                        new Dictionary<string, string>()
                        {
                            { "Thick", "lipShape_Thick" },
                            { "Top Thick", "lipShape_topThick" },
                            { "Round Thick", "lipShape_roundThick" },
                            { "Thin", "lipShape_Thin" }
                        }
                    ),
                    new BodyMorphSlider("Width",
                        "Mouth",
                        new Dictionary<string, string>()
                        {
                            { "min", "mouthWidth_narrow_(X)" },
                            { "max", "mouthWidth_wide_(X)" }
                        }
                    ),
                    new BodyMorphSlider("Depth",
                        "Mouth",
                        new Dictionary<string, string>()
                        {
                            { "min", "mouthDepth_in_(Y)" },
                            { "max", "mouthDepth_out_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Height",
                        "Mouth",
                        new Dictionary<string, string>()
                        {
                            { "min", "mouthHeight_bottom_(Z)" },
                            { "max", "mouthHeight_top_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Top Scale",
                        "Mouth",
                        new Dictionary<string, string>()
                        {
                            { "min", "adj_topLip_thin_(Z)" },
                            { "max", "adj_topLip_thick_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Top Pointed",
                        "Mouth",
                        new Dictionary<string, string>()
                        {
                            { "max", "adj_topLip_pointy" }
                        }
                    ),
                    new BodyMorphSlider("Top Bowed",
                        "Mouth",
                        new Dictionary<string, string>()
                        {
                            { "max", "adj_topLip_bowed" }
                        }
                    ),
                    new BodyMorphSlider("Top Depth",
                        "Mouth",
                        new Dictionary<string, string>()
                        {
                            { "min", "adj_topLip_underBite_(Y)" },
                            { "max", "adj_topLip_overBite_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Bottom Scale",
                        "Mouth",
                        new Dictionary<string, string>()
                        {
                            { "min", "adj_bottomLip_thin_(Z)" },
                            { "max", "adj_bottomLip_thick_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Bottom Depth",
                        "Mouth",
                        new Dictionary<string, string>()
                        {
                            { "min", "adj_bottomLip_underBite_(Y)" },
                            { "max", "adj_bottomLip_overBite_(Y)" }
                        }
                    ),



                    //jaw

                    new BodyMorphSlider("Scale",
                        "Jaw",
                        new Dictionary<string, string>()
                        {
                            { "min", "jaw_sizeSmall" },
                            { "max", "jaw_sizeLarge" }
                        }
                    ),
                    new BodyMorphSlider("Width",
                        "Jaw",
                        new Dictionary<string, string>()
                        {
                            { "min", "jaw_widthThin_(X)" },
                            { "max", "jaw_widthWide_(X)" }
                        }
                    ),
                    new BodyMorphSlider("Height",
                        "Jaw",
                        new Dictionary<string, string>()
                        {
                            { "min", "jaw_heightDown_(Z)" },
                            { "max", "jaw_heightUp_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Depth",
                        "Jaw",
                        new Dictionary<string, string>()
                        {
                            { "min", "jaw_depthInwards_(Y)" },
                            { "max", "jaw_depthOutwards_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Chin Scale",
                        "Jaw",
                        new Dictionary<string, string>()
                        {
                            { "min", "chin_depthInwards_(Y)" },
                            { "max", "chin_depthOutwards_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Chin Depth",
                        "Jaw",
                        new Dictionary<string, string>()
                        {
                            { "min", "chinArea_depthInwards_(Y)" },
                            { "max", "chinArea_depthOutwards_(Y)" }
                        }
                    ),
                    new BodyMorphSlider("Chin Shape",
                        "Jaw",
                        new Dictionary<string, string>()
                        {
                            { "min", "chinPointedness_round_(X)" },
                            { "max", "chinPointedness_pointy_(X)" }
                        }
                    ),
                    new BodyMorphSlider("Chin Cleft",
                        "Jaw",
                        new Dictionary<string, string>()
                        {
                            { "max", "chinCleft_prominent" }
                        }
                    ),

                    new BodyMorphSlider("Neck Height",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "min", "neck_heightShort_(Z)" },
                            { "max", "neck_heightTall_(Z)" }
                        }
                    ),
                    new BodyMorphSlider("Neck Scale",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "min", "neckThickness_Thin" },
                            { "max", "neckThickness_Thick" }
                        }
                    ),
                    new BodyMorphSlider("Adams Apple",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "min", "adamsApple_flat" },
                            { "max", "adamsApple_protruding" }
                        }
                    ),
                    new BodyMorphSlider("Neck Fat",
                        "Head",
                        new Dictionary<string, string>()
                        {
                            { "max", "neckFat_add" }
                        }
                    ),



                    new BodyMorphSlider("Body Shape",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "Skinny", "skinnyDude" },
                            { "Buff", "buffDude" },
                            { "Fat", "fatDude" }
                        }
                    ),
                    new BodyMorphSlider("Shoulder Width",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "min", "shoulder_width_Narrow" },
                            { "max", "shoulder_width_Wide" },
                        }
                        ,
                        new Dictionary<string, Tuple<Vector2, Vector2>>()
                        {
                            {"Body Shape:1", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0, 0.9f))},
                            {"Body Shape:2", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0.3f, 0.9f))}
                        }
                    ),
                    new BodyMorphSlider("Biceps Size",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "min", "biceps_scale_Small" },
                            { "max", "biceps_scale_Large" }
                        }
                    ),
                    new BodyMorphSlider("Upper arm Fat",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "max", "upperArm_fat_Add" }
                        }
                        ,
                        new Dictionary<string, Tuple<Vector2, Vector2>>()
                        {
                            { "Body Shape:2", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0, 0f)) }
                        }
                    ),
                    new BodyMorphSlider("Bingo Wings",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "max", "bingoWings_Add" }
                        }
                        ,
                        new Dictionary<string, Tuple<Vector2, Vector2>>()
                        {
                            { "Body Shape:1", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0, 0.5f)) },
                            { "Body Shape:2", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0, 0.6f)) }
                        }
                    ),
                    new BodyMorphSlider("Pecs Height",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "min", "pecs_height_Down" },
                            { "max", "pecs_height_Up" }
                        }
                        ,
                        new Dictionary<string, Tuple<Vector2, Vector2>>()
                        {
                            { "Body Shape:2", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0.3f, 1f)) }
                        }
                    ),
                    new BodyMorphSlider("Pecs Depth",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "min", "pecs_depth_In" },
                            { "max", "pecs_depth_Out" }
                        }
                        ,
                        new Dictionary<string, Tuple<Vector2, Vector2>>()
                        {
                            { "Body Shape:1", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0, 0.5f)) },
                            { "Body Shape:2", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0, 0.7f)) }
                        }
                    ),
                    new BodyMorphSlider("Pecs Angle",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "min", "pecs_angle_Downwards" },
                            { "max", "pecs_angle_Upwards" }
                        }
                        ,
                        new Dictionary<string, Tuple<Vector2, Vector2>>()
                        {
                            { "Body Shape:0", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0.1f, 0.7f)) },
                            { "Body Shape:1", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0.1f, 0.7f)) },
                            { "Body Shape:2", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0.0f, 1f)) }
                        }
                    ),

                    new BodyMorphSlider("Chest Size",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "max", "pecsManliness_Add" }
                        }
                    ),
                    new BodyMorphSlider("Man Boobs",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "max", "manBoobs_Add" }
                        }
                        ,
                        new Dictionary<string, Tuple<Vector2, Vector2>>()
                        {
                            { "Body Shape:1", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0, 0.6f)) },
                            { "Body Shape:2", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0, 0.5f)) }
                        }
                    ),
                    new BodyMorphSlider("Gut Size",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "max", "gutSlider" }
                        }
                        ,
                        new Dictionary<string, Tuple<Vector2, Vector2>>()
                        {
                            { "Body Shape:2", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0, 0.35f)) }
                        }
                    ),

                    new BodyMorphSlider("Posterior",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "max", "booty_roundness_Add" }
                        }
                    ),
                    new BodyMorphSlider("Bulge",
                        "Body",
                        new Dictionary<string, string>()
                        {
                            { "max", "bulge_Add" }
                        }
                    ),

                    new BodyMorphSlider("Thighs",
                        "Legs",
                        new Dictionary<string, string>()
                        {
                            { "min", "thigh_size_Thin" },
                            { "max", "thigh_size_Thick" }
                        }
                        ,
                        new Dictionary<string, Tuple<Vector2, Vector2>>()
                        {
                            { "Body Shape:1", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0, 0.45f)) },
                            { "Body Shape:2", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0, 0.6f)) }
                        }
                    ),
                    new BodyMorphSlider("Knees",
                        "Legs",
                        new Dictionary<string, string>()
                        {
                            { "min", "knee_size_Small" },
                            { "max", "knee_size_Large" }
                        }
                    ),
                    new BodyMorphSlider("Calves",
                        "Legs",
                        new Dictionary<string, string>()
                        {
                            { "min", "calves_thickness_Small" },
                            { "max", "calves_thickness_Large" }
                        }
                        ,
                        new Dictionary<string, Tuple<Vector2, Vector2>>()
                        {
                            { "Body Shape:1", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0.5f, 0.5f)) },
                            { "Body Shape:2", new Tuple<Vector2, Vector2>(new Vector2(0, 1), new Vector2(0, 0.5f)) }
                        }
                    ),
                    new BodyMorphSlider("Ankles",
                        "Legs",
                        new Dictionary<string, string>()
                        {
                            { "min", "ankles_size_Thin" },
                            { "max", "ankles_size_Thick" }
                        }
                    ),
                    new BodyMorphSlider("Toe Spacing",
                        "Legs",
                        new Dictionary<string, string>()
                        {
                            { "max", "bigToe_spacing_Add" }
                        }
                    ),
            };
        }
        /// <summary>
        /// Returns all zeros, one byte per value.
        /// </summary>
        public static byte[] GetDefaultValues()
        {
            // Returns a new zeroed array on each call, so callers can change it freely.
            return new byte[ValueCount];
        }
        /// <summary>
        /// Random.Next(255) returns 0 to 254, so 255 never appears. This overload is seeded from
        /// the clock, so calls in quick succession can repeat values.
        /// </summary>
        public static byte[] GetRandomDefaultValues()
        {
            // Clock-seeded, so the values differ from run to run.
            Random random = new Random();
            // Sized by ValueCount, so the array matches the length of the other value arrays.
            byte[] result = new byte[ValueCount];
            // Each value is drawn on its own from the same generator.
            for (int i = 0; i < result.Length; i++)
                result[i] = (byte)random.Next(255);
            // Returns a new array on each call.
            return result;
        }
        /// <summary>
        /// The same seed always gives the same array, as long as ValueCount is unchanged.
        /// </summary>
        public static byte[] GetRandomDefaultValues(int seed)
        {
            // Seeded, so a saved seed can rebuild the same values later.
            Random random = new Random(seed);
            // Sized by ValueCount like the others, so a change in ValueCount changes the result
            // for the same seed.
            byte[] result = new byte[ValueCount];
            // The same draw as the clock-seeded overload, so each value is in 0 to 254.
            for (int i = 0; i < result.Length; i++)
                result[i] = (byte)random.Next(255);
            // Returns a new array on each call.
            return result;
        }
        /// <summary>
        /// Clock-seeded. A factor of 0 gives a range of 0, and Next(0, 0) returns 0, so every value
        /// is 0. A negative factor makes the minimum exceed the maximum, so Next throws
        /// ArgumentOutOfRangeException. For example, -0.1 gives a range of -25 and calls Next(25,
        /// -25).
        /// </summary>
        public static byte[] GetRandomGenerationValues(float factor)
        {
            // A new generator per call, seeded from the clock.
            Random random = new Random();
            // Sized by ValueCount, and starts at zero, which the clamp below depends on.
            byte[] result = new byte[ValueCount];
            // For example, a factor of 0.5 gives a range of 127. The upper bound of Next is
            // exclusive, so the draw falls between -127 and 126.
            int range = (int)(factor * 255f);
            // Each value gets its own random draw.
            for (int i = 0; i < result.Length; i++)
            {
                // For a factor of 2, the range is 510. The clamp below still keeps each value
                // within 0 to 255.
                int multiplier = random.Next(-range, range);
                // The result array starts at zero, so negative draws clamp to 0. Each value
                // therefore ends up between 0 and range - 1.
                byte data = (byte)Mathf.Clamp(result[i] + multiplier, 0f, 255f);
                // Stores the clamped value back into the same slot.
                result[i] = data;
            }
            // Returns a new array on each call.
            return result;
        }
        /// <summary>
        /// Decodes stored slider values. Shorter input is padded with zeros up to ValueCount.
        /// Longer input is returned whole, so the result can be longer than ValueCount. Text that
        /// is not valid Base64 throws FormatException.
        /// </summary>
        public static byte[] LoadBase64Values(string morphData)
        {
            // A zeroed array of the current length. It is used when the decoded data is not longer
            // than ValueCount.
            byte[] targetMorphValues = new byte[BodyMorphData.ValueCount];
            // A null argument throws ArgumentNullException here, before any length check.
            byte[] sampleMorphValues = Convert.FromBase64String(morphData);
            // With a ValueCount of 14, a 10-byte input fills the first 10 slots and leaves 4
            // zeros, while a 20-byte input is returned unchanged. Equal lengths take the copy
            // branch.
            if (targetMorphValues.Length < sampleMorphValues.Length)
                targetMorphValues = sampleMorphValues;
            else
                sampleMorphValues.CopyTo(targetMorphValues, 0);

            // Returns either the padded copy or the decoded array itself, depending on which was
            // longer.
            return targetMorphValues;
        }
    }
}
