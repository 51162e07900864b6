/*
 * Places template meshes around hex tiles and returns the render batches that hold them. The first
 * construction reads the JSON templates for each terrain type and builds a 10 by 10 grid of
 * DynamicTemplateBatch sets per type, each set with its own render batches. GetTileBatch picks a
 * set using the tile coordinates modulo 10. That set draws from a coordinate-seeded generator to
 * choose templates for spots around the hex centre, sets their instance transforms on the ground,
 * and caches the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Common.Master.Dto.EpicNew;
using System.IO;
using Newtonsoft.Json;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk.Logging;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.DynamicRenderBatch
{
    public class DynamicTemplate 
    {

        /// <summary>
        /// Shared by all instances and filled by the first constructor; indexed as [X % 10, Y %
        /// 10][(int) terrain type].
        /// </summary>
        static DynamicTemplateBatch[,][] Batches;

        public DynamicTemplate()
        {
            if (Batches == null)
                Batches = LoadBatches();
        }

        /// <summary>
        /// Each grid cell gets its own batch set per terrain, because one set holds one tile's
        /// placement at a time. Tiles whose coordinates match modulo 10 share a set, so only the
        /// most recently requested one keeps its placement.
        /// </summary>
        private DynamicTemplateBatch[,][] LoadBatches()
        {
            DebugMessage.List(1);
            var tiles = LoadFiles();
                           
            var batches =new DynamicTemplateBatch[10, 10][];
            DebugMessage.List(2);
            for (int i=0;i<10;i++)
            for (int j=0;j<10;j++)
            {   
                // Sized by the number of terrain types and indexed by (int) type, which assumes
                // the enum values run from zero without gaps.
                batches[i,j] = new  DynamicTemplateBatch[tiles.Length];
             
                    foreach (TileTerrainType terrainType in Enum.GetValues(typeof(TileTerrainType)).Cast<TileTerrainType>())
                    {
                        batches[i,j][(int) terrainType] =  new DynamicTemplateBatch(tiles[(int) terrainType]);

                        // A spot is skipped when its random draw exceeds the threshold, so Forest
                        // at 0.7 fills more spots than Hill at 0.3. Types without a case keep the
                        // default 0.6.
                        switch (terrainType)
                        {
                            case TileTerrainType.Farm:
                                batches[i,j][(int) terrainType]._randomThreshold = 0.4f;
                                break;
                            case TileTerrainType.Forest:
                                batches[i,j][(int) terrainType]._randomThreshold = 0.7f;
                                break;
                            case TileTerrainType.Mountain:
                                batches[i,j][(int) terrainType]._randomThreshold = 0.4f;
                                break;
                            case TileTerrainType.Hill:
                                batches[i,j][(int) terrainType]._randomThreshold = 0.3f;
                                break;
                        }
                    }
                    
                    
                    
            }
            DebugMessage.List(3);
            return batches;
        }

        /// <summary>
        /// Returns one list of templates per terrain type; each template is the (mesh, material,
        /// instance transforms) entries of one JSON file.
        /// </summary>
        private List<List<Tuple<Mesh, Material, List<Sdk.Internals.Transform>>>>[] LoadFiles()
        {
            
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            var tiles = new List<List<Tuple<Mesh, Material, List<Sdk.Internals.Transform>>>>[Enum.GetValues(typeof(TileTerrainType)).Length];

            foreach (TileTerrainType terrainType in Enum.GetValues(typeof(TileTerrainType)).Cast<TileTerrainType>()) {
                tiles[(int) terrainType] = new List<List<Tuple<Mesh, Material, List<Sdk.Internals.Transform>>>>();


                string terrainName = null;
                switch (terrainType) {
                    case TileTerrainType.Farm:
                        terrainName = "farm";
                        break;

                    case TileTerrainType.Forest:
                        terrainName = "forest";
                        break;

                    case TileTerrainType.Mountain:
                        terrainName = "mountain";
                        break;
                    case TileTerrainType.Hill:
                        terrainName = "hill";
                        break;
                }


                // File numbers 1 through 29 are probed and gaps are skipped. Each existing file
                // becomes one template, even if none of its entries survive.
                for (int i=1; i < 30; i++)
                {
                    var path = BelroTo.GetDataPath("epicTemplates") + "/epicTemplate_" + terrainName + i + ".json";
                    if (File.Exists(path))
                    {
                        var template = JsonConvert.DeserializeObject<List<Tuple<string, string, List<Sdk.Internals.Transform>>>>(File.ReadAllText(path));
                        var templateCopy = new List<Tuple<Mesh, Material, List<Sdk.Internals.Transform>>>();
                        foreach (var mesh in template) {
                            // The .lod2 variant of the named mesh is used; an entry whose mesh or
                            // material is not found is dropped.
                            var templateMesh = Sdk.Internals.Assets.TryGet<Mesh>(mesh.Item1+".lod2");
                            if (templateMesh == null)
                                continue;
                            var material = Sdk.Internals.Assets.TryGet<Material>(mesh.Item2);
                            if (material == null)
                                continue;

                            // Only meshes with a bounding radius over 2 are kept. Each kept entry
                            // is added three times, sharing one tuple and transform list, so it
                            // later yields three render batches.
                            if (templateMesh.BoundingVolume.Radius > 2) {
                                templateCopy.AddRange(Enumerable.Repeat(new Tuple<Mesh, Material, List<Sdk.Internals.Transform>>(
                                        templateMesh, 
                                        material,
                                        mesh.Item3), 3
                                    )
                                );
                            }
                        }

                        tiles[(int)terrainType].Add(templateCopy);
                    }
                }
                
            }
            
            
            
            stopwatch.Stop();
            DebugMessage.List("loaded files in "+stopwatch.ElapsedMilliseconds);
            return tiles;
        }

        /// <summary>
        /// Returns null before any DynamicTemplate exists and for Settlement tiles. Coordinates
        /// must be non-negative, because C# % keeps the sign and a negative index throws; for
        /// example, (23, 7) uses Batches[3, 7].
        /// </summary>
        public static Sdk.Internals.MeshRenderBatch[] GetTileBatch(DiscretePointDto coordinates, TileTerrainType type)
        {
            if (Batches == null)
                return null;
            if (type == TileTerrainType.Settlement)
                return null;
            var x = coordinates.X % 10;
            var y = coordinates.Y % 10;
            return Batches[x, y][(int) type].GetTileBatch(coordinates);
        }
    }

    class DynamicTemplateBatch
    {

        private List<Tuple<Mesh, Material, List<Sdk.Internals.Transform>>>[] Templates;
        
        private Sdk.Internals.MeshRenderBatch[][] RenderMeshes;

        private DiscretePointDto _currentCoordinates = null;
        private Sdk.Internals.MeshRenderBatch[] _currentBatch = null;
        
        public float _randomThreshold = 0.6f;
        
        /// <summary>
        /// Creates one render batch per template entry up front, so RenderMeshes[i][j] matches
        /// Templates[i][j] and GetTileBatch only has to rewrite instance transforms.
        /// </summary>
        public DynamicTemplateBatch(List<List<Tuple<Mesh, Material, List<Sdk.Internals.Transform>>>> list)
        {
            Templates = new List<Tuple<Mesh, Material, List<Sdk.Internals.Transform>>>[list.Count];
            RenderMeshes = new Sdk.Internals.MeshRenderBatch[list.Count][];
            
            for (var i = 0; i < list.Count; i++)
            {
                RenderMeshes[i] = new Sdk.Internals.MeshRenderBatch[list[i].Count];
                Templates[i] = list[i];
                for (var j = 0; j < list[i].Count; j++)
                {
                    var item = list[i][j];
                    RenderMeshes[i][j] = Sdk.Internals.World.View.CreateBatch(item.Item1, item.Item2,
                        item.Item3.ToArray());
                }
            }
        }

        public Sdk.Internals.MeshRenderBatch[] GetTileBatch(DiscretePointDto coordinates)
        {
            if (_currentCoordinates == coordinates)
            {
                if (_currentBatch == null)
                    throw new System.Exception("why null");
                return _currentBatch;
            }
            
            _currentCoordinates = coordinates;
            var transform = new Sdk.Internals.Transform(TheEpic.Self.Grid.TerrainHexMap.GetHexPositionByCoordinate(coordinates));
            var vector = transform.Translation;
            vector.Z = 0;
            // The seed comes from the squared coordinates; for tile (3, 5) the values are 9 and
            // 25. Draw order matters: every spot draws a float, accepted spots draw an index, and
            // new templates draw a rotation, so adding or moving a draw shifts every later one.
            var rand = new Random2(coordinates.X * coordinates.X, coordinates.Y * coordinates.Y);
            var chosenTemplates = new List<int>();
            var objectCount = 0;
            // Visits a 5 by 7 grid of 35 spots, 40 units apart, spanning -80 to +80 in X and -120
            // to +120 in Y around the hex centre.
            for (var i = -2; i <= 2; i++)
            for (var k = -3; k <= 3; k++)
            {
                if (rand.NextFloat() > this._randomThreshold)
                    continue;
                // A spot that picks an already chosen template stays empty rather than drawing
                // again.
                var templateIndex = rand.Next(Templates.Length);
                if (chosenTemplates.Contains(templateIndex))
                    continue;
                chosenTemplates.Add(templateIndex);
                vector.X = transform.Translation.X + (i * 40);
                vector.Y = transform.Translation.Y + (k * 40);
                
                // The spot transform is rotated about the up axis by a random amount in 0 to 100
                // and placed at the spot at height zero; template transforms are applied relative
                // to it.
                var spotTransform = transform.RotateUp(rand.NextFloat(0, 100)).ReplaceTranslation(new Sdk.Internals.Vector3(vector.XY, 0));
                for (var j = 0; j < Templates[templateIndex].Count; j++)
                {
                    var transforms = Templates[templateIndex][j].Item3;
                    
                    objectCount++;
                    for (var p = 0; p < transforms.Count; ++p)
                    {
                        var instanceTransform = transforms[p];
                        instanceTransform = spotTransform.Parent(instanceTransform);
                        // Each instance is moved by the ground height under its own position; if
                        // that ground lies below the water height, it is sunk to -1000 instead.
                        var height = TerrainHelper.GetGroundHeight(World.Scene, instanceTransform.Translation, true);
                        if (height < TheEpicVariables.WaterHeight)
                            height = -1000;
                        instanceTransform = instanceTransform.TranslateZ(height);
                        // Each template is placed at most once per tile, since its batches hold
                        // one set of transforms.
                        RenderMeshes[templateIndex][j].SetTransform(p, instanceTransform);
                    }
                }

            }


            // Collects the batches of the chosen templates in pick order. For example, if template
            // 4 (six entries) and then template 1 (three entries) were chosen, objectCount is 9
            // and the array holds 4's six batches followed by 1's three.
            var batches = new Sdk.Internals.MeshRenderBatch[objectCount];
            var batchIndex = 0;
            foreach (var chosenIndex in chosenTemplates)
            {
                foreach (var batch in RenderMeshes[chosenIndex])
                {
                    batches[batchIndex++] = batch;
                }
            }

            _currentBatch = batches;
            return _currentBatch;
        }
    }
}
