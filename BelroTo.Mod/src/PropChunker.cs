/*
 * Loads a map's static props into per-tile chunks for rendering and physics, while spawning
 * "special" props as full game props. SpawnProps sorts each map prop into a physical or special
 * list, removes any previously built chunks, and then builds chunk renderers from generated
 * instructions (skipped on a dedicated server). It then adds static physics bodies for every
 * physical prop and finally merges bounds per tile. Shared static state holds the tiles:
 * PropChunks maps a tile coordinate to a two-slot array, and CreatePropChunk, CreateBodies and
 * FinaliseEntities all read and fill that same dictionary. SpawnPropsVerbose runs the same stages
 * over all props, timing each one and recording counts into a DebugInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public static class PropChunker
    {
        /// <summary>
        /// World-space edge length of one square tile; prop positions are divided by this to find
        /// their chunk coordinate.
        /// </summary>
        public static float TileSize = 50f;
        /// <summary>
        /// Threshold on the number of props in one instruction. At or above it, a non-Batch
        /// instruction goes to the custom-renderer slot. Below it, the props are counted as
        /// "normal" in the verbose stats.
        /// </summary>
        public static int NormalRendererCount = 10;
        public static int MaximumBatchVertexCount = 256;
        public static float[] CustomRendererLod = null;
        /// <summary>
        /// Tile coordinate to a two-element array: slot 0 is a plain PropChunk that also owns the
        /// tile's body entities, and slot 1 is a PropChunkCustomRenderer. Either slot may be null.
        /// </summary>
        public static Dictionary<Vector2Int, PropChunk[]> PropChunks;
        public static PropChunk[] OOBChunks;
        /// <summary>
        /// Blueprint Guids gathered from the listed asset folders; SpawnProps treats a prop whose
        /// blueprint is in this set as special rather than chunking it.
        /// </summary>
        private static HashSet<Guid> _xMiscBlueprints = new HashSet<Guid>(
            Assets.GetMany<Blueprint>("/mod/x-misc", true)
                .Concat(Assets.GetMany<Blueprint>("/mod/interactable"))
                .Concat(Assets.GetMany<Blueprint>("/mod/x-misc/raid_mode"))
                .Concat(Assets.GetMany<Blueprint>("/mod/x-misc/tutorial_mode"))
                .Concat(Assets.GetMany<Blueprint>("/mod/FriendlyBotSpawns/guardPatrols"))
                .Concat(Assets.GetMany<Blueprint>("/mod/FriendlyBotSpawns"))
                .Concat(Assets.GetMany<Blueprint>("/mod/props/flags/flags_hanged"))
                .Concat(Assets.GetMany<Blueprint>("/mod/maps/conquest area flags"))
                .Concat(Assets.GetMany<Blueprint>("/mod/construction/invisible_wall"))
                .Concat(Assets.GetMany<Blueprint>("/mod/props/target_dummy"))
                .Concat(Assets.GetMany<Blueprint>("/mod/props/ranged_target"))
                .Concat(Assets.GetMany<Blueprint>("/mod/props/torch"))
                .Concat(Assets.GetMany<Blueprint>("/mod/props/torch/wall_torch"))
                .Concat(Assets.GetMany<Blueprint>("/mod/nature/landscape/water_planes"))
                .Concat(Assets.GetMany<Blueprint>("/mod/nature/water"))
                .Select(x => x.Guid)
        );

        public static void SpawnProps(MapFile mapfile)
        {
            List<MapProp> physicalMapProps = new List<MapProp>();
            List<MapProp> specialMapProps = new List<MapProp>();

            // Create OOBChunks
            MapTrail mapBoundsTrail = mapfile.Trails.FirstOrDefault(x => x.Trail.Name.StartsWith("mapbound"));
            // Only filled inside the mapbound branch, then passed to GetPropChunkInstructionses.
            BoundingVolume? mapBounds = null;
            if (mapBoundsTrail != null)
            {
                OOBChunks = new PropChunk[8];
                BoundingVolume box = new BoundingVolume();
                mapBoundsTrail.Trail.Points.ForEach(x => box.Add(new Vector3(x.p, 0f)));
                // Widens the trail's 2D extent by 50 units on every side of the box.
                mapBounds = new BoundingVolume(box.Min - 50f, box.Max + 50f);
                mapBounds = null;
            }

            foreach (MapProp mapProp in mapfile.Props)
            {
                // Because of the null-conditional, a prop with null Metadata yields null != 0,
                // which is true, so it is also classed as special, as is any prop with at least
                // one metadata entry.
                if (_xMiscBlueprints.Contains(mapProp.Blueprint) || mapProp.Metadata?.Count != 0)
                {
                    specialMapProps.Add(mapProp);
                }
                else if (mapProp.Blueprint != Guid.Empty && Assets.TryGet<Blueprint>(mapProp.Blueprint) != null)
                {
                    // Props with an empty Guid or a blueprint that does not resolve fall into
                    // neither list and are not spawned.
                    physicalMapProps.Add(mapProp);
                }
            }

            // Remove previous props too
            PropChunks?.SelectMany(x => x.Value).Where(x => x != null).ToList().ForEach(x => x.Remove());

            if (debugShowGhosts)
            {
                PropChunker_Old.SpawnGhosts(mapfile.Props);
            }

            PropChunks = new Dictionary<Vector2Int, PropChunk[]>();
            if (!Game.IsDedicatedServer)
            {
                // Rendering chunks are built only where something is drawn; the physics bodies
                // below are still created on a dedicated server.
                foreach (PropChunkInstructions propChunkInstructionse in PropChunkInstructions.GetPropChunkInstructionses(physicalMapProps, mapBounds))
                {
                    if (debugShowDescription)
                    {
                        DebugMessage.List(propChunkInstructionse.Coords, Helper.Asset<Mesh>(propChunkInstructionse.Type.Mesh).Path, Helper.Asset<Material>(propChunkInstructionse.Type.Material).Path, propChunkInstructionse.Type.Lod, Helper.DebugString(propChunkInstructionse.PropMapId.ToList(), ","));
                    }
                    CreatePropChunk(propChunkInstructionse, physicalMapProps);
                }
            }

            CreateBodies(physicalMapProps);

            // Servers and host instances create the special props themselves and then apply each
            // prop's metadata to the newly spawned Prop.
            if (!Network.IsClient)
            {
                specialMapProps.ForEach(x =>
                {
                    Prop createdProp = SuperKludge.SpawnProp(x.Transform, Helper.Asset<Blueprint>(x.Blueprint));
                    MapLoader.ProcessPropMetaData(x, createdProp);
                });

                specialMapProps.ForEach(x =>
                {
                    DebugMessage.List(x.Transform, Helper.Asset<Blueprint>(x.Blueprint).Path);
                });
            }

            // Clients do not spawn special props. They hide the entity of every prop already in
            // World.Props, then pair each special map prop with the world prop whose position
            // equals its transform and whose blueprint Guid matches. The metadata is applied to
            // that match, which is null if none is found.
            if (Network.IsClient)
            {
                World.Props.ToList().ForEach(x => Helper.SetVisible(x.Entity, false));
                specialMapProps.ForEach(x =>
                {
                    Prop matchingProp = World.Props.FirstOrDefault(prop => prop.Position.Equals(x.Transform) && prop.Blueprint.Guid == x.Blueprint);
                    MapLoader.ProcessPropMetaData(x, matchingProp);
                });
            }

            if (!Game.IsDedicatedServer)
            {
                FinaliseEntities();
            }
        }

        /// <summary>
        /// Same pipeline as SpawnProps but over every map prop, with no special-prop split, no
        /// bounds and no network or dedicated-server branches. Each stage is timed by one stopwatch
        /// that is restarted between stages, so each stat covers only its own stage.
        /// </summary>
        public static DebugInfo SpawnPropsVerbose(MapFile mapfile, DebugInfo debugInfo)
        {
            var sw = new Stopwatch();

            // Remove previous props too
            PropChunks?.SelectMany(x => x.Value).Where(x => x != null).ToList().ForEach(x => x.Remove());

            sw.Start();
            List<PropChunkInstructions> propChunkInstructionses = PropChunkInstructions.GetPropChunkInstructionses(mapfile.Props, null);
            debugInfo.LoadStat_InstructionsLoadTime = (sw.ElapsedTicks / 10000f);
            sw.Restart();

            PropChunks = new Dictionary<Vector2Int, PropChunk[]>();
            foreach (PropChunkInstructions propChunkInstructionse in propChunkInstructionses)
            {
                CreatePropChunk(propChunkInstructionse, mapfile.Props);
            }
            debugInfo.LoadStat_PropChunkCreationTime = (sw.ElapsedTicks / 10000f);
            sw.Restart();

            CreateBodies(mapfile.Props);
            debugInfo.LoadStat_BodyCreationTime = (sw.ElapsedTicks / 10000f);
            sw.Restart();

            FinaliseEntities();
            debugInfo.LoadStat_FinaliseEntitiesTime = (sw.ElapsedTicks / 10000f);
            sw.Stop();

            // Props in instructions below NormalRendererCount. For example, with a threshold of
            // 10, an instruction of 9 props adds 9 here, and one of 12 Batch props adds 12 to
            // BatchCount instead.
            debugInfo.LoadStat_NormalCount = propChunkInstructionses.Where(x => x.PropMapId.Count < NormalRendererCount).Sum(x => x.PropMapId.Count);
            debugInfo.LoadStat_BatchCount = propChunkInstructionses.Where(x => x.PropMapId.Count >= NormalRendererCount && x.Type.Type == PropChunkBlueprintInstructions.InstructionType.Batch).Sum(x => x.PropMapId.Count);
            // Vertex total for batched props is the prop count times the vertex count of that
            // instruction's mesh.
            debugInfo.LoadStat_VertexAmount = propChunkInstructionses.Where(x => x.PropMapId.Count >= NormalRendererCount && x.Type.Type == PropChunkBlueprintInstructions.InstructionType.Batch).Sum(x => x.PropMapId.Count * Helper.Asset<Mesh>(x.Type.Mesh).Vertices.Count);
            debugInfo.LoadStat_CustomCount = propChunkInstructionses.Where(x => x.PropMapId.Count >= NormalRendererCount && x.Type.Type == PropChunkBlueprintInstructions.InstructionType.Custom).Sum(x => x.PropMapId.Count);

            return debugInfo;
        }

        /// <summary>
        /// Finalises both slots of every tile. When both slots exist, their bounding volumes are
        /// replaced with the component-wise union of the two, so both entities share one bound
        /// covering the whole tile.
        /// </summary>
        private static void FinaliseEntities()
        {
            foreach (var propchunkArray in PropChunks)
            {
                propchunkArray.Value[0]?.FinaliseEntity();
                propchunkArray.Value[1]?.FinaliseEntity();
                if (propchunkArray.Value.All(x => x != null))
                {
                    BoundingVolume newBoundingVolume = new BoundingVolume(
                        new Vector3(
                            Math.Min(propchunkArray.Value[0].Entity.BoundingVolume.Min.X, propchunkArray.Value[1].Entity.BoundingVolume.Min.X),
                            Math.Min(propchunkArray.Value[0].Entity.BoundingVolume.Min.Y, propchunkArray.Value[1].Entity.BoundingVolume.Min.Y),
                            Math.Min(propchunkArray.Value[0].Entity.BoundingVolume.Min.Z, propchunkArray.Value[1].Entity.BoundingVolume.Min.Z)
                        ),
                        new Vector3(
                            Math.Max(propchunkArray.Value[0].Entity.BoundingVolume.Max.X, propchunkArray.Value[1].Entity.BoundingVolume.Max.X),
                            Math.Max(propchunkArray.Value[0].Entity.BoundingVolume.Max.Y, propchunkArray.Value[1].Entity.BoundingVolume.Max.Y),
                            Math.Max(propchunkArray.Value[0].Entity.BoundingVolume.Max.Z, propchunkArray.Value[1].Entity.BoundingVolume.Max.Z)
                        )
                    );
                    propchunkArray.Value[0].Entity.BoundingVolume = newBoundingVolume;
                    propchunkArray.Value[1].Entity.BoundingVolume = newBoundingVolume;
                }
                if (debugShowBounds)
                {
                    PropsHelper.ShowBoundary(propchunkArray.Value.First(x => x.Entity != null).Entity, true);
                }
            }
        }

        /// <summary>
        /// Creates one static physics entity per prop whose blueprint has bodies, and files it in
        /// slot 0 of its tile. The slot array and chunk are created on demand, because a tile may
        /// hold bodies without any rendered chunk.
        /// </summary>
        private static void CreateBodies(List<MapProp> props)
        {
            foreach (var mapProp in props)
            {
                Blueprint bp = Helper.Asset<Blueprint>(mapProp.Blueprint);
                if (bp == null || bp.BodyCount == 0)
                {
                    continue;
                }
                Vector2 vec2 = mapProp.Transform.Translation.XY / TileSize;
                // Floor keeps negative positions in the lower tile. With TileSize 50, a position
                // of (-30, 120) gives (-0.6, 2.4), which becomes tile (-1, 2); a plain cast would
                // have given 0 for X.
                Vector2Int ChunkCoords = new Vector2Int((int)Math.Floor(vec2.X), (int)Math.Floor(vec2.Y));
                if (!PropChunks.ContainsKey(ChunkCoords))
                {
                    PropChunks[ChunkCoords] = new PropChunk[2];
                }

                if (PropChunks[ChunkCoords][0] == null)
                {
                    PropChunks[ChunkCoords][0] = new PropChunk(ChunkCoords);
                }
                PropChunk PropChunk_ = PropChunks[ChunkCoords][0];
                if (PropChunk_.BodyEntities == null)
                {
                    PropChunk_.BodyEntities = new List<Entity>();
                }

                var currentEntity = new Entity();
                currentEntity.Scene = World.Scene;
                if (!Game.IsDedicatedServer)
                {
                    // Render-side settings only matter where views exist, so a dedicated server
                    // leaves them at their defaults.
                    currentEntity.ViewFilterFlags = ViewFilterFlags.None;
                    currentEntity.LodMode = EntityLodMode.Off;
                    currentEntity.BoundingVolume = bp.PhysicsBoundingVolume;
                }
                PropChunk_.BodyEntities.Add(currentEntity);
                currentEntity.Position = mapProp.Transform;
                // Adds each blueprint body at its own local transform as a static prop object,
                // relative to the entity's position set just above.
                for (int i = 0; i < bp.BodyCount; i++)
                {
                    currentEntity.AddBodyInstance(bp.GetBody(i), bp.GetBodyTransform(i),
                        EntityBodyPhysicsMode.Static,
                        PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.Static | PhysicsObjectFlags.Prop, 0U, false));
                }
                // Applies the physics materials once, after all bodies have been added.
                currentEntity.EndUpdate(EntityUpdateFlags.PhysicsMaterials);
            }
        }

        private static void CreatePropChunk(PropChunkInstructions entry, List<MapProp> props)
        {
            if (!PropChunks.ContainsKey(entry.Coords))
            {
                PropChunks[entry.Coords] = new PropChunk[2];
            }
            // Picks the slot. Slot 1 is used when the instruction has at least NormalRendererCount
            // props and is not Batch; everything else goes to slot 0. With a threshold of 10, 12
            // Custom props go to slot 1, while 12 Batch props or 9 props of any type go to slot 0.
            int i = ((entry.PropMapId.Count >= NormalRendererCount) && (entry.Type.Type != PropChunkBlueprintInstructions.InstructionType.Batch)) ? 1 : 0;
            if (PropChunks[entry.Coords][i] == null)
            {
                // Slot 0 may already exist from an earlier instruction on the same tile, so later
                // instructions add props to that existing chunk.
                PropChunks[entry.Coords][i] = i == 0 ? new PropChunk(entry.Coords) : new PropChunkCustomRenderer(entry.Coords);
            }
            PropChunks[entry.Coords][i].AddProps(entry, props);
        }

        public static Model ColorModels(Model model, Vector3 origin)
        {
            return model;
        }

        /// <summary>
        /// Removes every built chunk and clears the map. A later spawn builds a fresh dictionary.
        /// </summary>
        public static void Remove()
        {
            PropChunks?.SelectMany(x => x.Value).Where(x => x != null).ToList().ForEach(x => x.Remove());
            PropChunks = null;
        }

        public static bool debugShowChunked = true;
        public static bool debugShowOOB = true;
        public static bool debugShowGrouped = true;
        public static bool debugShowCustom = true;
        public static bool debugColors = false;
        public static bool debugShowBounds = false;
        public static bool debugShowGhosts = false;
        public static bool debugShowDescription = false;

        /// <summary>
        /// Holds the load settings, per-stage load statistics and benchmark results for one run.
        /// SpawnPropsVerbose fills only the LoadStat fields.
        /// </summary>
        public class DebugInfo
        {
            public float Input_TileSize;
            public int Input_NormalRendererCount;
            public int Input_MaximumBatchVertexCount;
            public float[] Input_CustomRendererLod;
            
            public float LoadStat_InstructionsLoadTime;
            public float LoadStat_PropChunkCreationTime;
            public float LoadStat_BodyCreationTime;
            public float LoadStat_FinaliseEntitiesTime;
            public int LoadStat_NormalCount;
            public int LoadStat_BatchCount;
            /// <summary>
            /// Declared long, unlike the other counts, since it holds vertex totals rather than
            /// prop counts.
            /// </summary>
            public long LoadStat_VertexAmount;
            public int LoadStat_CustomCount;

            public List<Vector3> Result_MinAvgMaxRenderMs;
            public List<Vector3> Result_MinAvgMaxLogicMs;

            public float Result_TotalScore;
        }
    }
}
