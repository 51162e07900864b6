/*
 * Builds the world for the epic map mode and fills in its terrain over several frames. The
 * constructor starts reading the map file on a background task. It then sets up the world, the
 * look settings, the water-and-props backdrop and the shadows, and hooks FillMap to each battle
 * frame start. FillMap does nothing until the task has stored the file in _mapFile, which both
 * threads share. It then creates the terrain and its tiles a few per frame, and when the tiles run
 * out it unhooks itself, loads grass, sets MapLoaded and hooks CreateHexagons, which waits for the
 * game data before building the grid once.
 */
using System.Linq;
using System.Threading.Tasks;
using BelroTo;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.DynamicRenderBatch;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic
{
    internal class EpicMap
    {
        private Entity _background;
        private bool _mapLoaded;
        /// <summary>
        /// Setting this to false also drops the parsed map file, so FillMap returns early until a
        /// file is stored again.
        /// </summary>
        public bool MapLoaded { get { return _mapLoaded; } set { _mapLoaded = value; if(value == false) { _mapFile = null; } } }
        /// <summary>
        /// Counts FillMap steps across frames: step 0 is idle, step 1 creates the terrain, and each
        /// step n from 2 on creates the tile at sorted index n - 2. It starts at -1 so the first
        /// increment lands on 0.
        /// </summary>
        int loadStep = -1;

        MapFile _mapFile;
        public EpicMap()
        {
            Helper.Stopwatch("epicLaunch", false, "loading map");
            // The map is read off the frame thread while the world is set up below; FillMap polls
            // _mapFile to learn when it is ready.
            new Task(LoadMap).Start();

            World.Clear();
            // World bounds span 377000 units on each horizontal axis and 162000 vertically,
            // centred on the origin.
            World.Create(new Vector3(-188500, -188500, -81000), new Vector3(188500, 188500, 81000));
            SuperKludge.UpdateLodFactor();
            World.Window.Open();
            
            ManualConfig.LoadConfig(BelroTo.GetDataPath("epicLook.cfg"), false);
            TheEpic.Self.SetAmbientValues(false);

            _background = CreateBackground();
            // Three shadow distance ranges, each starting where the previous one ends: 50-1000,
            // 1000-7500 and 7500-15000.
            Gamemode.SetShadows(new Vector2[] { new Vector2(50f, 1000f), new Vector2(1000f, 7500f), new Vector2(7500f, 15000f) });

            // Registered with true here and removed with false in FillMap once every tile is
            // built.
            BattleEvent.BattleFrameStarted(FillMap, true);
            Helper.Stopwatch("epicLaunch", false, "loading map FINISHED");
        }

        private void LoadMap()
        {
            // Skips the read if a map file is already held.
            if(_mapFile != null)
            {
                return;
            }
            MapFile map = new MapFile();
            map.Load(BelroTo.GetMapPath("world.fxmap"), true);
            // Stored only after Load returns, and this assignment is what FillMap's null check
            // waits on.
            _mapFile = map;
        }

        private void FillMap(float time)
        {
            Helper.Stopwatch("epicLaunch", false, "Filling map");
            // Until the background load finishes, a frame does no work and loadStep is not
            // advanced.
            if (_mapFile == null) return;
            // Up to seven steps run per frame. On the first frame with the file ready, step 0 is
            // idle, step 1 creates the terrain, and steps 2 to 6 build tiles 0 to 4; later frames
            // build seven tiles each.
            for(int f = 0; f < 7; f++)
            {
                Helper.Stopwatch("epicLaunch", false, "Filling map " +f);
                loadStep++;

                if (loadStep == 1)
                {
                    World.Scene.CreateTerrain(_mapFile.Terrain.TileCount, _mapFile.Terrain.Size, _mapFile.Terrain.Offset);
                }

                // Stays true only when loadStep has passed the last tile index, which signals that
                // every tile has been built.
                bool isLoadingTerrain = true;
                if (loadStep >= 2)
                {
                    int tileCount = _mapFile.Terrain.Tiles.ToList().Count;
                    for (int t = 0; t < tileCount; t++)
                    {
                        if (t + 2 == loadStep)
                        {
                            // Tiles are ordered by the squared distance of their key from (5, 5),
                            // so tiles around that key come first: key (5, 5) scores 0 and (7, 4)
                            // scores 4 + 1 = 5. The list is sorted again on each step.
                            var tile = _mapFile.Terrain.Tiles.OrderBy(x => (x.Key.X - 5) * (x.Key.X - 5) + (x.Key.Y - 5) * (x.Key.Y - 5)).ToList()[t];
                            new TerrainTile(World.Scene.Terrain, tile.Key, tile.Value.Resolution,
                                            Assets.TryGet<Material>(tile.Value.Material),
                                            tile.Value.PhysicsMaterials.Select(p => Assets.Get<PhysicsMaterial>(p)).ToArray(),
                                            tile.Value.HeightData, tile.Value.MaterialData)
                            {
                                PhysicsInteractions = PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.Terrain, 0u, false)
                            }.EndUpdate(TerrainTileUpdateFlags.Updated, 0, 0);
                            isLoadingTerrain = false;
                            break;
                        }
                    }

                    if (isLoadingTerrain)
                    {
                        // Reached once. With 3 tiles, steps 2 to 4 build them, step 5 finds no
                        // match and arrives here, and unhooking FillMap stops any further frames.
                        BattleEvent.BattleFrameStarted(FillMap, false);
                        Helper.Stopwatch("epicLaunch", false, "load grass");
                        Grass.LoadGrass(_mapFile);
                        Helper.Stopwatch("epicLaunch", false, "load grass FINISHED");
                        
                        // Grass has already been loaded from the map file, which is released a few
                        // lines below.
                        MapLoaded = true;
                        Helper.Stopwatch("epicLaunch", false, "filling map finish");
                        BattleEvent.BattleFrameEnded(CreateHexagons, true);
                        Grass.EnableGrass(true);

                        _mapFile = null;

                        Helper.Stopwatch("epicLaunch", false, "create dynamic template");
                        TheEpic.Self.DynamicTemplate = new DynamicTemplate();
                        Helper.Stopwatch("epicLaunch", false, "create dynamic template FINISHED");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Hooked to frame end by FillMap. Each frame it returns until the game data reports
        /// loaded, then initializes the grid and unhooks itself, so the grid is built only once.
        /// </summary>
        private void CreateHexagons(float time)
        {
            if (!TheEpic.Self.Data.Loaded) return;
            Helper.Stopwatch("epicLaunch", false, "init hex");
            TheEpic.Self.Grid.Initialize();
            Helper.Stopwatch("epicLaunch", false, "init hex finished");
            BattleEvent.BattleFrameEnded(CreateHexagons, false);
            
        }

        /// <summary>
        /// Builds one entity that holds the water plane and fixed props: four timber fences, a
        /// cabin above, a stone piece below and a table at the centre. Every model uses the same
        /// LOD range, from fenceTrans to 100000.
        /// </summary>
        private Entity CreateBackground()
        {
            // The water plane covers -7500 to 7500 on X and Y at water height; the reflection
            // plane on the next line matches it with an up normal and the negated height.
            var mesh = MeshHelper.CreatePlaneMesh(new Vector3(-7500, -7500, TheEpicVariables.WaterHeight), new Vector3(7500, 7500, TheEpicVariables.WaterHeight), 10);
            mesh.SetReflections(new Plane(Vector3.Up, -TheEpicVariables.WaterHeight));

            var ent = PropsHelper.CreateEntity(mesh, AssetsHelper.Material("/mod/icons/Map/mapWater"), uint.MaxValue);

            // Fence
            int fenceTrans = 0;
            int fenceLength = 300;
            int fenceHeight = 2700;
            int fenceDepth = 300;
            // FRONT
            var frontModel = new Model();
            // Each timber sits fenceLength outside a water edge, at ±7800 on one axis and 0 on the
            // other, raised by fenceDepth. The pieces on the X sides turn with RotateRight and
            // those on the Y sides with RotateForward.
            frontModel.AddLod(new Vector2(fenceTrans, 100000));
            frontModel.AddPart(0, AssetsHelper.Mesh("/mod/construction/timber/timber_2.1"), AssetsHelper.Material("/mod/buildings/textures/timbers/timbers_2"), uint.MaxValue);
            ent.AddModelInstance(frontModel,
                new Transform(new Vector3(-7500 - fenceLength, 0, fenceDepth)).RotateRight(Mathf.Radians(90)).Scale(fenceHeight));

            // RIGHT
            var rightModel = new Model();
            rightModel.AddLod(new Vector2(fenceTrans, 100000));
            rightModel.AddPart(0, AssetsHelper.Mesh("/mod/construction/timber/timber_2.1"), AssetsHelper.Material("/mod/buildings/textures/timbers/timbers_2"), uint.MaxValue);
            ent.AddModelInstance(rightModel,
                new Transform(new Vector3(7500 + fenceLength, 0, fenceDepth)).RotateRight(Mathf.Radians(90)).Scale(fenceHeight));

            // LEFT
            var leftModel = new Model();
            leftModel.AddLod(new Vector2(fenceTrans, 100000));
            leftModel.AddPart(0, AssetsHelper.Mesh("/mod/construction/timber/timber_2.1"), AssetsHelper.Material("/mod/buildings/textures/timbers/timbers_2"), uint.MaxValue);
            ent.AddModelInstance(leftModel,
                new Transform(new Vector3(0, -7500 - fenceLength, fenceDepth)).RotateForward(Mathf.Radians(90)).Scale(fenceHeight));

            // BACK
            var backModel = new Model();
            backModel.AddLod(new Vector2(fenceTrans, 100000));
            backModel.AddPart(0, AssetsHelper.Mesh("/mod/construction/timber/timber_2.1"), AssetsHelper.Material("/mod/buildings/textures/timbers/timbers_2"), uint.MaxValue);
            ent.AddModelInstance(backModel,
                new Transform(new Vector3(0, 7500 + fenceLength, fenceDepth)).RotateForward(Mathf.Radians(90)).Scale(fenceHeight));

            // CABIN
            var cabinModel = new Model();
            // The cabin sits 14250 above the origin, and the church piece 14000 below it, both on
            // the centre axis.
            cabinModel.AddLod(new Vector2(fenceTrans, 100000));
            cabinModel.AddPart(0, AssetsHelper.Mesh("/mod/buildings/homes/townhouse/townhouse_2_frame_shingle/townhouse_2_frame_shingle.1"), AssetsHelper.Material("/mod/icons/Map/timbers_2_noshadow"), uint.MaxValue);
            cabinModel.AddPart(0, AssetsHelper.Mesh("/mod/buildings/homes/townhouse/townhouse_2_frame_shingle/townhouse_2_frame_shingle.3"), AssetsHelper.Material("/mod/icons/Map/planks_2_noshadow"), uint.MaxValue);
            cabinModel.AddPart(0, AssetsHelper.Mesh("/mod/buildings/homes/townhouse/townhouse_frame_shingles_door/townhouse_frame_shingles_door.1"), AssetsHelper.Material("/mod/icons/Map/planks_2_noshadow"), uint.MaxValue);
            ent.AddModelInstance(cabinModel, new Transform(new Vector3(0, 0, 14250))
                .Scale(9500));

            // CHURCH
            var churchModel = new Model();
            churchModel.AddLod(new Vector2(fenceTrans, 100000));
            churchModel.AddPart(0, AssetsHelper.Mesh("/mod/buildings/town/stone_ground_square_large/stone_ground_square_large.1.lod3"), AssetsHelper.Material("/mod/buildings/textures/town_walls/town_wall_plaster_rock_3"), uint.MaxValue);
            ent.AddModelInstance(churchModel, new Transform(new Vector3(0, 0, -14000))
                .Scale(2500));

            // TABLE
            var tableModel = new Model();
            tableModel.AddLod(new Vector2(fenceTrans, 100000));
            tableModel.AddPart(0, AssetsHelper.Mesh("/mod/icons/Map/table"), AssetsHelper.Material("/mod/icons/Map/planks_2_noshadow"), uint.MaxValue);
            // 50000/2 is integer division, giving a scale of 25000.
            ent.AddModelInstance(tableModel, new Transform(new Vector3(0, 0, 0))
                .Scale(50000/2));

            return ent;
        }
    }
}
