/*
 * Rebuilds the trail-driven state of a loaded map: the untouched terrain heights, the mesh trails
 * and the area polygons. LoadTrails runs the steps in a fixed order. It snapshots the map file's
 * heights, collects the trails, undoes earlier terrain edits from that snapshot, builds the mesh
 * trails, which may terraform, and finally builds the areas. The results are kept in public static
 * fields. ResetTerrain treats _modifiedTerrainIndices as the per-tile set of height samples to
 * restore.
 */
namespace BelroTo.Mod.Trail
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::BelroTo.Sdk.Internals;

    public static class TrailManager
    {
        public static List<Trail2D> Trails;

        public static List<Logic.Trail.TrailMesh.TrailMesh> MeshTrails;
        public static List<Logic.Trail.TrailMesh.TrailAreaPolygon> AreaTrails;

        public static Dictionary<Polygon, Entity> AreaEntities;
        public static List<Polygon> AreaPolygons;
        public static Dictionary<Vector2Int, HashSet<Vector2Int>> _modifiedTerrainIndices = new Dictionary<Vector2Int, HashSet<Vector2Int>>();
        private static Dictionary<Vector2Int, float[]> _originalHeight; 
        public static void LoadTrails(MapFile mapFile)
        {
            //cache original heightData of terrain file
            InitiateTerrainCache(mapFile);
           
            Trails = mapFile.Trails.Select(x => x.Trail).ToList();

            // The exact type test leaves out subclasses of TrailMesh.
            MeshTrails = Trails.Where(x=> x.GetType() == typeof(Logic.Trail.TrailMesh.TrailMesh)).Cast<Logic.Trail.TrailMesh.TrailMesh>().ToList();

            //reset terrain from previous modifications
            ResetTerrain();
            Engine.Log(LogType.Message, "trails: resetting terrain... DONE");

            //creating the mesh trails (entities with meshes on them)
            CreateMeshTrails();
            Engine.Log(LogType.Message, "trails: creating meshtrails... DONE");

            System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
            s.Start();

            //clear prebaked polygon data before creating new ones
            
            CreateAreas();
        }


        /// <summary>
        /// creates areas from trail3d
        /// </summary>
        public static void CreateAreas()
        {
            //clear old area polygon data
            AreaTrails = new List<Logic.Trail.TrailMesh.TrailAreaPolygon>();

            // Earlier area entities are detached from the scene, by clearing their Scene, before
            // the collections are replaced.
            if (AreaEntities != null)
            {
                AreaEntities.ToList().ForEach(x =>
                {
                    x.Value.Scene = null;
                });
            }

            AreaEntities = new Dictionary<Polygon, Entity>();
            AreaPolygons = new List<Polygon>();

            //create areas
            foreach (Trail3D areaTrail in Trails.Where(x => x.Name.StartsWith("area")).Cast<Trail3D>())
            {
                // Trails are picked by an "area" name prefix and must be Trail3D, or the Cast
                // throws during enumeration.
                Logic.Trail.TrailMesh.TrailAreaPolygon areaPolygon = new Logic.Trail.TrailMesh.TrailAreaPolygon(areaTrail);
                try
                {
                    // The Id is the text after the last underscore, so "area_12" gives 12. A name
                    // with no underscore, or with an ending that is not a number, fails to parse,
                    // and Id stays as created.
                    areaPolygon.Id = int.Parse(areaTrail.Name.Substring(areaTrail.Name.LastIndexOf("_", StringComparison.Ordinal) + 1));
                }
                catch
                {
                    //ignored
                }
                // Clients get a hidden entity keyed by its polygon, and an existing key makes Add
                // throw. A dedicated server keeps only the polygon.
                if (!Game.IsDedicatedServer)
                {
                    areaPolygon.CreateEntity();
                    Helper.SetVisible(areaPolygon.Entity, false);

                    AreaEntities.Add(areaPolygon.Polygon, areaPolygon.Entity);
                }
                else
                {
                    AreaPolygons.Add(areaPolygon.CreatePolygon());
                }
                AreaTrails.Add(areaPolygon);
            }
        }
        
        public static void InitiateTerrainCache(MapFile mapFile)
        {
            // Copies each tile's height array, so later terrain edits do not change this snapshot.
            // The grid size comes from the live scene, while the heights come from the map file.
            _originalHeight = new Dictionary<Vector2Int, float[]>();

            for (int xIndex = 0; xIndex < World.Scene.Terrain.NumTiles.X; xIndex++)
            {
                for (int yIndex = 0; yIndex < World.Scene.Terrain.NumTiles.Y; yIndex++)
                {
                    Vector2Int index = new Vector2Int(xIndex, yIndex);
                    
                    _originalHeight[index] = new float[mapFile.Terrain.Tiles[index].HeightData.Length];
                    mapFile.Terrain.Tiles[index].HeightData.CopyTo(_originalHeight[index], 0);
                }
            }
        }

        public static void ResetTerrain()
        {
            for (int xRangeIndex = 0; xRangeIndex < World.Scene.Terrain.NumTiles.X; xRangeIndex++)
            {
                for (int yRangeIndex = 0; yRangeIndex < World.Scene.Terrain.NumTiles.Y; yRangeIndex++)
                {
                    Vector2Int rangeIndex = new Vector2Int(xRangeIndex, yRangeIndex);

                    // Tiles with no recorded edits are skipped.
                    if (!_modifiedTerrainIndices.ContainsKey(rangeIndex) || _modifiedTerrainIndices[rangeIndex].Count == 0)
                    {
                        continue;
                    }

                    TerrainTile tile = World.Scene.Terrain.GetTile(rangeIndex);

                    int width = tile.Resolution;
                    foreach (Vector2Int index in _modifiedTerrainIndices[rangeIndex])
                    {
                      // Height samples are stored row by row: with Resolution 65, sample (3,2) is
                      // at 2*65+3 = 133.
                      int actualIndex = index.Y * width + index.X;
                      tile.SetHeight(index, _originalHeight[rangeIndex][actualIndex]);
                    }

                    // Only the bounding rectangle of the restored samples is refreshed, for
                    // heights and light map. The entry is then removed, so a second reset does
                    // nothing for this tile.
                    tile.EndUpdate(TerrainTileUpdateFlags.Height | TerrainTileUpdateFlags.LightMap, new Vector2Int(_modifiedTerrainIndices[rangeIndex].Min(_x => _x.X),_modifiedTerrainIndices[rangeIndex].Min(_y => _y.Y)),new Vector2Int( _modifiedTerrainIndices[rangeIndex].Max(_x => _x.X), _modifiedTerrainIndices[rangeIndex].Max(_y => _y.Y)) );
                    _modifiedTerrainIndices.Remove(rangeIndex);
                }
            }
        }
        public static void CreateMeshTrails(bool terraforming = true)
        {
            foreach (Logic.Trail.TrailMesh.TrailMesh trail in MeshTrails.Where(x => x.Active))
            {
                trail.CreateEntity();
            }

            // Terraforming runs unless terraforming is false inside the map editor, and it starts
            // only after every active trail has its entity.
            if (terraforming || !(BelroTo.Game is MapEditor))
            {
                foreach (Logic.Trail.TrailMesh.TrailMesh trail in MeshTrails.Where(x => x.Active))
                {
                    trail.ApplyTerraforming(false);
                }
            }
        }
    }
}
