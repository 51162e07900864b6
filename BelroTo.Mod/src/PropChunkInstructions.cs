/*
 * Groups map props into chunk instructions. Each prop's blueprint expands into one entry per
 * model, LOD and mesh part, and the prop's index is filed under the tile it stands in, once for
 * each of those entries. Props outside an optional bounding box go to fixed negative tiles chosen
 * by side. Entries with a batch level above 0 are pooled over larger tile groups, and a pooled
 * group replaces its source tiles once it holds more than PropChunker.NormalRendererCount indices.
 * The blueprint instructions built in a call are kept in a static table that
 * GetBlueprintInstructions reads afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class PropChunkInstructions
    {
        /// <summary>
        /// Replaced on every call to GetPropChunkInstructionses, so GetBlueprintInstructions
        /// answers from the latest call's blueprints and throws KeyNotFoundException for any other
        /// guid.
        /// </summary>
        private static Dictionary<Guid, PropChunkBlueprintInstructions> InstructionsPerBlueprint;
        /// <summary>
        /// Must be filled before any PropChunkBlueprintInstructions is built, because its
        /// constructor reads this set; GetPropChunkInstructionses fills it on first use.
        /// </summary>
        public static HashSet<Guid> ExcludeMaterialsFromChunking;

        public Vector2Int Coords;
        public PropChunkBlueprintInstructions.PropInstructionsMeshMaterialLodType Type;
        /// <summary>
        /// These are indices into the prop list after it has been filtered to props with known
        /// blueprints, not into the list passed in.
        /// </summary>
        public List<int> PropMapId;
        public PropChunkBlueprintInstructions GetBlueprintInstructions(Guid blueprint) => InstructionsPerBlueprint[blueprint];

        public static List<PropChunkInstructions> GetPropChunkInstructionses(List<MapProp> list, BoundingVolume? outOfBounds = null )
        {
            // Loaded once from four material folders; later calls reuse the same set.
            if (ExcludeMaterialsFromChunking == null)
            {
                ExcludeMaterialsFromChunking = new HashSet<Guid>();
                {
                    Assets.GetMany<Material>("/mod/nature/trees/spruce/textures").ToList()
                        .ForEach(x => ExcludeMaterialsFromChunking.Add(x.Guid));
                    Assets.GetMany<Material>("/mod/nature/trees/birch/materials").ToList()
                        .ForEach(x => ExcludeMaterialsFromChunking.Add(x.Guid));
                    Assets.GetMany<Material>("/mod/nature/trees/oak/texture").ToList()
                        .ForEach(x => ExcludeMaterialsFromChunking.Add(x.Guid));
                    Assets.GetMany<Material>("/mod/nature/trees/pine/textures").ToList()
                        .ForEach(x => ExcludeMaterialsFromChunking.Add(x.Guid));
                }
            }
            // Each distinct blueprint id is resolved once, and CreateBlueprintInstructions drops
            // those that resolve to null.
            var propBlueprints = list.Select(x => x.Blueprint).Distinct()
                .Select(n => Helper.Asset<Blueprint>(n)).ToList();

            InstructionsPerBlueprint = PropChunkBlueprintInstructions.CreateBlueprintInstructions(propBlueprints);
            var indicesByTile =
                new Dictionary<Vector2Int, Dictionary<PropChunkBlueprintInstructions.PropInstructionsMeshMaterialLodType, List<int>>>();
            
            // Props whose blueprint gave no instructions are dropped here, so every stored index
            // refers to this filtered list.
            list = list.Where(x => InstructionsPerBlueprint.ContainsKey(x.Blueprint)).ToList();

            for (var index = 0; index < list.Count; index++)
            {
                var p = list[index];
                // With no bounding box, every prop takes this branch.
                if (outOfBounds == null ||
                    GeomHelper.Vector2InBox(p.Transform.Translation.XY, outOfBounds.Value.Min.XY,
                        outOfBounds.Value.Max.XY))
                {
                    // Floor is used rather than a cast, so a position just below zero falls in
                    // tile -1 instead of sharing tile 0 with positions just above it.
                    var tmptilepos = p.Transform.Translation.XY / PropChunker.TileSize;
                    var tilepos = new Vector2Int((int) Math.Floor(tmptilepos.X), (int) Math.Floor(tmptilepos.Y));
                    var tileIndices = indicesByTile.AddOrGet(tilepos);
                    // The instruction struct is the dictionary key and is compared by its field
                    // values, so all props of the same blueprint in one tile land in the same
                    // lists.
                    foreach (var mesh in InstructionsPerBlueprint[p.Blueprint].Iterate())
                    {
                        if (!tileIndices.ContainsKey(mesh))
                        {
                            tileIndices[mesh] = new List<int>();
                        }
                        tileIndices[mesh].Add(index);
                    }
                }
                else
                {
                    Vector2Int tilepos;

                    // Out-of-bounds props go to fixed negative tiles by side. The tens digit is 1,
                    // 2 or 3 for X below, above or inside the X range, and the units digit does
                    // the same for Y; for example, X below Min with Y inside gives (-13, -13).
                    if (p.Transform.Translation.X < outOfBounds.Value.Min.X)
                        if (p.Transform.Translation.Y < outOfBounds.Value.Min.Y)
                            tilepos = new Vector2Int(-11, -11);
                        else if (p.Transform.Translation.Y > outOfBounds.Value.Max.Y)
                            tilepos = new Vector2Int(-12, -12);
                        else
                            tilepos = new Vector2Int(-13, -13);
                    else if (p.Transform.Translation.X > outOfBounds.Value.Max.X)
                        if (p.Transform.Translation.Y < outOfBounds.Value.Min.Y)
                            tilepos = new Vector2Int(-21, -21);
                        else if (p.Transform.Translation.Y > outOfBounds.Value.Max.Y)
                            tilepos = new Vector2Int(-22, -22);
                        else
                            tilepos = new Vector2Int(-23, -23);
                    else if (p.Transform.Translation.Y < outOfBounds.Value.Min.Y)
                        tilepos = new Vector2Int(-31, -31);
                    else if (p.Transform.Translation.Y > outOfBounds.Value.Max.Y)
                        tilepos = new Vector2Int(-32, -32);
                    else
                        tilepos = new Vector2Int(-33, -33);

                    var tileIndices = indicesByTile.AddOrGet(tilepos);
                    foreach (var mesh in InstructionsPerBlueprint[p.Blueprint].Iterate())
                    {
                        if (!tileIndices.ContainsKey(mesh))
                        {
                            tileIndices[mesh] = new List<int>();
                        }
                        tileIndices[mesh].Add(index);
                    }
                }
                
            }

            // Logs which negative-X tiles received props.
            DebugMessage.List(indicesByTile.Keys.Where(x => x.X < 0).Distinct().ToList().DebugString(","));
            var mergedIndicesByTile = new Dictionary<Vector2Int, Dictionary<PropChunkBlueprintInstructions.PropInstructionsMeshMaterialLodType, List<int>>>();
            foreach (var tileEntry in indicesByTile)
            {
                // Every tile with negative X, including every out-of-bounds bucket, keeps its
                // entries as they are and is never pooled.
                if(tileEntry.Key.X<0)
                    continue;
                foreach (var typeEntry in tileEntry.Value)
                {
                    // Level 0 entries stay in their own tile.
                    if(typeEntry.Key.BatchLevel==0)
                        continue;
                    var tilePosition = tileEntry.Key;
                    // Integer division snaps the tile to the corner of a group BatchLevel+1 tiles
                    // wide. For example, BatchLevel 1 maps tile (5,3) to (4,2), and BatchLevel 2
                    // maps it to (3,3).
                    var aggregatedpos = new Vector2Int(
                        tilePosition.X/(typeEntry.Key.BatchLevel+1)* (typeEntry.Key.BatchLevel+1),
                        tilePosition.Y/(typeEntry.Key.BatchLevel+1)* (typeEntry.Key.BatchLevel+1));

                    var groupLists = mergedIndicesByTile.AddOrGet(aggregatedpos);
                    if (!groupLists.ContainsKey(typeEntry.Key))
                        groupLists[typeEntry.Key] = new List<int>();
                    groupLists[typeEntry.Key].AddRange(typeEntry.Value);
                }
            }

            var removeEntries = new List<Tuple<Vector2Int,PropChunkBlueprintInstructions.PropInstructionsMeshMaterialLodType>>();
            // A second pass recomputes the group position so each source entry can be checked
            // against its pooled total.
            foreach (var tileEntry in indicesByTile.ToList())
            {
                if(tileEntry.Key.X<0)
                    continue;
                foreach (var typeEntry in tileEntry.Value)
                {
                    if(typeEntry.Key.BatchLevel==0)
                        continue;
                    var tilePosition = tileEntry.Key;
                    var aggregatedpos = new Vector2Int(
                        tilePosition.X/(typeEntry.Key.BatchLevel+1)* (typeEntry.Key.BatchLevel+1),
                        tilePosition.Y/(typeEntry.Key.BatchLevel+1)* (typeEntry.Key.BatchLevel+1));
                    
                    // Only groups holding more than NormalRendererCount indices take entries from
                    // their source tiles; smaller groups leave those tiles untouched.
                    if(mergedIndicesByTile[aggregatedpos][typeEntry.Key].Count>PropChunker.NormalRendererCount)
                        removeEntries.Add(new Tuple<Vector2Int, PropChunkBlueprintInstructions.PropInstructionsMeshMaterialLodType>(tileEntry.Key, typeEntry.Key));
                }
            }
            removeEntries.ForEach(x => indicesByTile[x.Item1].Remove(x.Item2));
            // Tiles left with no entries are removed so they yield no instructions.
            indicesByTile.Where(x => x.Value.Count == 0).ToList().ForEach(x => indicesByTile.Remove(x.Key));
            // Only merged groups with a level above 0 whose source tiles gave up their entries
            // are written back, so no index appears both in a tile and in the merged tile.
            foreach (var tileEntry in mergedIndicesByTile)
            {
                foreach (var typeEntry in tileEntry.Value)
                {
                    if(typeEntry.Key.BatchLevel==0 || typeEntry.Value.Count<=PropChunker.NormalRendererCount)
                        continue;
                    // A pooled position can coincide with a source tile, in which case the pooled
                    // list is stored beside that tile's remaining entries.
                    if (!indicesByTile.ContainsKey(tileEntry.Key)) indicesByTile[tileEntry.Key] = new Dictionary<PropChunkBlueprintInstructions.PropInstructionsMeshMaterialLodType, List<int>>();
                    indicesByTile[tileEntry.Key][typeEntry.Key] = typeEntry.Value;
                }
            }

            mergedIndicesByTile = null;

            var ret = new List<PropChunkInstructions>();
            // One instruction is made per tile and entry, carrying the prop indices for that mesh,
            // material and LOD.
            foreach (var tileEntry in indicesByTile)
                foreach (var typeEntry in tileEntry.Value)
                    ret.Add(new PropChunkInstructions {Coords = tileEntry.Key, PropMapId = typeEntry.Value, Type = typeEntry.Key});
            return ret;
        }
    }

    public class PropChunkBlueprintInstructions
    {
        public enum InstructionType
        {
            Batch,
            Custom,
        }
        
        /// <summary>
        /// One renderable part of a blueprint: the mesh and material of one LOD part of one model,
        /// its LOD distances, the model's transform within the blueprint, whether it is batched or
        /// custom, and its batch level.
        /// </summary>
        public struct PropInstructionsMeshMaterialLodType
        {
            public InstructionType Type;
            public Vector2 Lod;
            public Guid Material, Mesh;
            public byte BatchLevel;
            public Transform Transform;
        }
        
        public Blueprint Blueprint;
        public PropInstructionsMeshMaterialLodType[] InstructionsPerMesh;
        /// <summary>
        /// Walks every model, then every LOD, then every part, so InstructionsPerMesh follows that
        /// order.
        /// </summary>
        public PropChunkBlueprintInstructions(Blueprint blueprint)
        {
            Blueprint = blueprint;
            var instructionList = new List<PropInstructionsMeshMaterialLodType>();
            for (var modelId = 0; modelId < blueprint.ModelCount; modelId++)
            {
                var model = blueprint.GetModel(modelId);
                var modelTransform = blueprint.GetModelTransform(modelId);
                for (var lod = 0; lod < model.LodCount; lod++)
                {
                    var x = model.GetLodDistances(lod);
                    for (int meshesCount = model.GetPartCount(lod), mesh = 0; mesh < meshesCount; mesh++)
                    {
                        var currentMesh = model.GetMesh(lod, mesh);
                        var currentMaterial = model.GetMaterial(lod, mesh);
                        // Meshes with fewer than PropChunker.MaximumBatchVertexCount vertices are
                        // batched, and larger ones are custom.
                        var type = currentMesh.Vertices.Count < PropChunker.MaximumBatchVertexCount
                            ? InstructionType.Batch
                            : InstructionType.Custom;
                        // Materials in the exclusion set are always custom whatever their vertex
                        // count; this line throws if the set has not been created yet.
                        if (PropChunkInstructions.ExcludeMaterialsFromChunking
                            .Contains(currentMaterial.Guid))
                            type = InstructionType.Custom;
                        // The batch level counts the CustomRendererLod thresholds below this LOD's
                        // first distance. Thresholds {50, 150} with distance 100 give level 1, and
                        // without thresholds every level is 0.
                        int aggregationLod = PropChunker.CustomRendererLod == null
                            ? 0
                            : PropChunker.CustomRendererLod.Where(k => k < x.X).Count();
                            
                        instructionList.Add(new PropInstructionsMeshMaterialLodType
                        {
                            Mesh = currentMesh.Guid,
                            Material = currentMaterial.Guid,
                            Lod = x,
                            Type = type,
                            BatchLevel = (byte)aggregationLod,
                            Transform = modelTransform,
                        });
                    }
                }
            }

            InstructionsPerMesh = instructionList.ToArray();
        }

        public static Dictionary<Guid, PropChunkBlueprintInstructions>
            CreateBlueprintInstructions(List<Blueprint> blueprints)
        {
            var ret = new Dictionary<Guid, PropChunkBlueprintInstructions>();
            // Null blueprints and repeated guids are skipped, so the first blueprint with a given
            // guid wins.
            foreach (var blueprint in blueprints)
                if (blueprint != null && !ret.ContainsKey(blueprint.Guid))
                    ret.Add(blueprint.Guid, new PropChunkBlueprintInstructions(blueprint));
            return ret;
        }

        /// <summary>
        /// Yields the stored entries lazily, in construction order.
        /// </summary>
        public IEnumerable<PropInstructionsMeshMaterialLodType> Iterate()
        {
            foreach (var pair in InstructionsPerMesh)
                yield return pair;
        }
    }
}
