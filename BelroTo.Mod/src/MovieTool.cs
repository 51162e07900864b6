/*
 * Keeps the movies of the current map and plays them back. Each movie is a named set of trails
 * stored as one JSON file in the map's movie folder, and playback moves actors, camera paths and
 * environment settings along their trails by an accumulated time. LoadAll registers a placeholder
 * per file, and Load (also reached by setting ActiveData) deserializes it after checking every
 * embedded type name, then passes the trails to the TrailTool. Restart rebuilds all actors from
 * the active movie. While its one-time flag is clear, it also runs the import, torch and army
 * setup. OnFrameEnded, registered in the constructor, previews settings each frame and, once Play
 * is set, advances the time and positions every trail. Editing helpers snap construction points to
 * props, spawn preset warriors and armies, record camera frames, fit camera speeds to timestamps
 * and merge trails between movies, and Save writes the active movie back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Movie;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Console = System.Console;
using Math = System.Math;

namespace BelroTo.Mod
{
    /// <summary>
    /// Reached from elsewhere through This, which looks it up on the current map editor or movie
    /// player; the static members are shared by every instance.
    /// </summary>
    public class MovieTool
    {
        /// <summary>
        /// One movie: a display name, the file it lives in and its trails. LoadAll creates
        /// instances with Paths set to null as placeholders, and Load treats a null Paths as not
        /// yet read from Filename.
        /// </summary>
        public class MovieData
        {
            /// <summary>
            /// A new movie starts with an empty trail list and the name UNNAMED; the constructor
            /// adds one such movie when no file was found.
            /// </summary>
            public MovieData()
            {
                Paths = new List<Trail.Trail3D>();
                Name = "UNNAMED";
            }

            /// <summary>
            /// File name without folder, relative to the movie folder; Save fills it from the
            /// player name and Name when it is null.
            /// </summary>
            public string Filename;
            /// <summary>
            /// Null marks a placeholder whose file has not been read; the casts in Save, Restart
            /// and ShowAll expect each element to be a MovieTrail.
            /// </summary>
            public List<Trail.Trail3D> Paths;

            /// <summary>
            /// LoadAll derives it from the last underscore-separated part of the file name, and
            /// ToString shows it in lists.
            /// </summary>
            public string Name { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }


        /// <summary>
        /// TypeNameHandling.Objects writes a $type for each object and follows it when reading,
        /// which is why DeserializeMovieData checks those names first. Replace makes collections
        /// read from the file replace those a constructor created, such as the default Paths list,
        /// instead of being appended to. With reference handling None, an object reached twice is
        /// written twice and read back as two instances; the name-based relinking of
        /// AttachToMovieTrail in LoadHack and Restart maps such copies back to the trail in the
        /// list.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
                                                                {
                                                                    TypeNameHandling = TypeNameHandling.Objects,
                                                                    ConstructorHandling =
                                                                        ConstructorHandling.AllowNonPublicDefaultConstructor,
                                                                    DefaultValueHandling = DefaultValueHandling.Include,
                                                                    ObjectCreationHandling = ObjectCreationHandling.Replace,
                                                                    PreserveReferencesHandling =
                                                                        PreserveReferencesHandling.None
                                                                };

        /// <summary>
        /// All movies of the map in folder enumeration order; Load replaces a placeholder at its
        /// own index, so the indexes that MergeMovie prints and takes stay stable.
        /// </summary>
        public List<MovieData> DataList;

        /// <summary>
        /// Army command text compared in Restart; an army is rebuilt only when a trail's army
        /// command differs from this string.
        /// </summary>
        private string _lastArmyString = "";

        /// <summary>
        /// Movie that playback and editing work on; set through Load, or directly by MergeMovie
        /// without reloading the TrailTool.
        /// </summary>
        private MovieData
            _activeData;

        /// <summary>
        /// Static, so every MovieTool shares the instance made by the most recent constructor.
        /// </summary>
        internal static ConstructionTest ConstructionTest;

        /// <summary>
        /// Trail editor to which mouse and key handling is forwarded; Load passes it the active
        /// movie's trails.
        /// </summary>
        private TrailTool
            _trailTool;

        /// <summary>
        /// Order matters: the settings handler is attached before any tools are built, LoadAll
        /// fills DataList before the empty check, and the frame callback is registered last, after
        /// the rest of the instance is set up.
        /// </summary>
        public MovieTool()
        {
            _trailTool = new TrailTool(null) { Terraforming = false };
            // ToolSettings runs each time the trail tool builds its transform tools and adds
            // construction snapping for construction paths.
            _trailTool.OnToolsCreated += ToolSettings;
            LoadAll();

            // Guarantees at least one entry even for a map without movie files; this default movie
            // has a Paths list and needs no file.
            if (DataList.Count == 0)
                DataList.Add(new MovieData());

            ConstructionTest = new ConstructionTest(false);
            // OnFrameEnded is called after each battle frame with that frame's time step.
            BattleEvent.BattleFrameEnded(OnFrameEnded, true);
        }

        /// <summary>
        /// Setting this goes through Load, which may read the file and always reloads the
        /// TrailTool; reading just returns the current movie.
        /// </summary>
        public MovieData ActiveData
        {
            get => _activeData;
            set => Load(value);
        }

        /// <summary>
        /// Null whenever the current game is not a MapEditor, for example in the movie player, so
        /// most uses check it first.
        /// </summary>
        private MapEditor _mapEditor => BelroTo.Game as MapEditor;
        /// <summary>
        /// Camera index chosen with the number keys in OnFrameEnded: One to Nine give 0 to 8, Zero
        /// gives -1.
        /// </summary>
        public static int SelectedCamera = 0;


        public TrailTool TrailTool => _trailTool;

        /// <summary>
        /// Looks on the current game for the tool: a MapEditor's tool first, then a MoviePlayer's;
        /// null when the game is neither or holds none.
        /// </summary>
        public static MovieTool This
        {
            get
            {
                var tool = (BelroTo.Game as MapEditor)?.MovieTool;

                if (tool == null)
                {
                    var player = BelroTo.Game as MoviePlayer;

                    if (player == null)
                        return null;

                    tool = player.MovieTool;
                }

                return tool;
            }
        }

        /// <summary>
        /// Wireframe preview of a construction trail; PreviewConstructionTrail detaches the
        /// referenced preview by clearing its Scene before building a new one.
        /// </summary>
        private Entity _constructionDisplay;

        /// <summary>
        /// Per grass cell, constructions finished so far in playback; zeroed by ResetGrassHack and
        /// raised by AddConstructionCheck.
        /// </summary>
        Dictionary<Vector2Int, int> _animationHackFinishedConstructions = new Dictionary<Vector2Int, int>();
        /// <summary>
        /// Per grass cell, constructions planned by all construction paths; counted by
        /// ResetGrassHack.
        /// </summary>
        Dictionary<Vector2Int, int> _animationHackTotalConstructions = new Dictionary<Vector2Int, int>();
        /// <summary>
        /// Recreated empty by ResetGrassHack.
        /// </summary>
        Dictionary<MovieTrail, int> _animationAgentRequirementPoints = new Dictionary<MovieTrail, int>();

        /// <summary>
        /// Records one finished construction at pos. It raises the finished count of the grass cell
        /// under pos, marks the cell in _animationHackSwitchGrass, and queues torch positions for
        /// models that have torch transforms.
        /// </summary>
        public void AddConstructionCheck(Transform pos, Model model = null)
        {
            // hackGrassLayer is set by ResetGrassHack at the end of Restart; before that it is
            // null and calls are ignored.
            if (hackGrassLayer == null)
                return;

            var coord = hackGrassLayer.GetCoordinate(pos);
            // The cell must already be a key, which ResetGrassHack ensures for each planned
            // construction position; an unknown cell makes the indexer throw KeyNotFoundException.
            _animationHackFinishedConstructions[coord]++;
            // The first check of a cell stores false for it; Restart recreates these flags.
            if (!_animationHackSwitchGrass.ContainsKey(coord))
                _animationHackSwitchGrass[coord] = false;

            // A model listed in _torchTransform queues one world position per stored local
            // transform, placed relative to pos; a null list or an unknown model queues none.
            if (model != null)
                if (_torchTransform.ContainsKey(model))
                    if (_torchTransform[model] != null)
                        _torchTransform[model].ForEach(x => _torchPositions.Enqueue(pos.Parent(x)));
        }

        /// <summary>
        /// Counts the constructions per grass cell over all construction paths, main blueprint plus
        /// Additional props, and zeroes the finished counts. Requires a first path with at least
        /// one point; otherwise the grass layer falls back to a dummy, and the final
        /// ShowAllGrassHack is skipped.
        /// </summary>
        private void ResetGrassHack()
        {
            // Fresh dictionaries rather than Clear, so counts from an earlier run or movie never
            // carry over.
            _animationHackFinishedConstructions = new Dictionary<Vector2Int, int>();
            _animationHackTotalConstructions = new Dictionary<Vector2Int, int>();
            _animationAgentRequirementPoints = new Dictionary<MovieTrail, int>();

            try
            {
                // Uses grass layer 0 of the tile under the first point of the first path; any
                // failure, such as no path or no point, lands in the catch.
                hackGrassLayer =
                    Grass.GetGrassTile(TerrainHelper.PosToTerrainPixel(ActiveData.Paths[0].Points[0].p.XYY).Tile)
                         .GrassLayers[0];
            }
            catch (Exception e)
            {
                // A standalone layer over an empty terrain tile, so GetCoordinate in the loops
                // below still yields coordinates.
                hackGrassLayer = new GrassLayer(new GrassTile(new MapTerrain(), new MapTerrainTile(1)),
                                                new MapVegetationLayer());
            }

            // Only construction paths count; every point that names a blueprint adds its main
            // position and each Additional position.
            foreach (var t in ActiveData.Paths)
            {
                var x = t as MovieTrail;

                if (!x.IsConstructionPath)
                    continue;

                foreach (var y in x.Points)
                {
                    var d = MoviePointData.PointData(y);

                    if (d.ConstructionBlueprint == Guid.Empty)
                        continue;

                    try
                    {
                        // The finished count is set before the total is touched, so the key exists
                        // for AddConstructionCheck even when the increment below throws.
                        _animationHackFinishedConstructions[hackGrassLayer.GetCoordinate(d.ConstructionPosition)] =
                            0;
                        // The increment reads the key first, so the first construction in a cell
                        // throws KeyNotFoundException and the catch starts that cell at 1. For
                        // example, three blueprints in one cell end with total 3 and finished 0.
                        _animationHackTotalConstructions[hackGrassLayer.GetCoordinate(d.ConstructionPosition)]++;
                    }
                    catch (Exception e)
                    {
                        _animationHackTotalConstructions[hackGrassLayer.GetCoordinate(d.ConstructionPosition)] = 1;
                    }

                    if (d.Additional == null)
                        continue;

                    // Additional holds extra prop positions and blueprints captured by
                    // SnapToProps; they are counted exactly like the main construction.
                    foreach (var z in d.Additional)
                    {
                        try
                        {
                            _animationHackFinishedConstructions[hackGrassLayer.GetCoordinate(z.Key)] =
                                0;
                            _animationHackTotalConstructions[hackGrassLayer.GetCoordinate(z.Key)]++;
                        }
                        catch (Exception e)
                        {
                            _animationHackTotalConstructions[hackGrassLayer.GetCoordinate(z.Key)] = 1;
                        }
                    }
                }
            }

            // Hides the hack grass chunks only when grass tiles exist and the first path has a
            // point that locates the tile.
            if (Grass.GetGrassTiles().Any() && ActiveData.Paths[0].Points.Count > 0)
                ShowAllGrassHack(Grass.GetGrassTile(TerrainHelper
                                                        .PosToTerrainPixel(ActiveData.Paths[0].Points[0].p.XYY).Tile));
        }

        /// <summary>
        /// Empty trails act as import commands. A name starting "00" or "syvatec_" pulls the actor
        /// trails from the movie file of the same name. A name starting "map_" merges that map's
        /// vegetation layers into the loaded terrain with a "__" prefix, so they do not clash with
        /// existing layer names.
        /// </summary>
        private void LoadHack()
        {
            // Index loop over a list it appends to: the appended trails are visited too, but their
            // name importhack matches neither import prefix, so they are not imported again.
            for (var i = 0; i < ActiveData.Paths.Count; i++)
            {
                var trail = ActiveData.Paths[i] as MovieTrail;

                if (trail == null)
                    continue;

                // An import trail must have no points; the file must be in the movie folder under
                // the trail's own name plus .json.
                if (trail.Points.Count == 0 &&
                    (trail.Name.StartsWith("00") || trail.Name.StartsWith("syvatec_")) &&
                    File.Exists(Folder + "/movie/" + trail.Name + ".json"))
                {
                    // Goes through DeserializeMovieData, so the imported file passes the same type
                    // check as a normal load.
                    var imported =
                        DeserializeMovieData(File.ReadAllText(Folder + "/movie/" + trail.Name + ".json"));

                    // Attachments that point to a trail outside the imported list are relinked to
                    // the imported trail with the same name, or set to null when none matches, so
                    // imported trails hang on imported trails.
                    foreach (var path in imported.Paths)
                    {
                        var movieTrail = path as MovieTrail;

                        if (movieTrail?.AttachToMovieTrail != null &&
                            !imported.Paths.Contains(movieTrail.AttachToMovieTrail))
                        {
                            movieTrail.AttachToMovieTrail =
                                imported.Paths.FirstOrDefault(x => x.Name == movieTrail.AttachToMovieTrail.Name) as
                                    MovieTrail;
                        }
                    }

                    // Only plain actor trails are taken; camera, camera target, environment and
                    // construction trails of the imported movie are left out.
                    foreach (var path in imported.Paths)
                    {
                        var movieTrail = path as MovieTrail;

                        if (!movieTrail.IsCameraPath && !movieTrail.IsEnvironmentSetting &&
                            !movieTrail.IsCameraTarget && !movieTrail.IsConstructionPath)
                        {
                            // The importhack name makes Restart skip recalculating these trails
                            // and makes Save drop them. Imports are therefore rebuilt from their
                            // file on each first Restart and are never saved into this movie.
                            movieTrail.Name = "importhack";
                            ActiveData.Paths.Add(movieTrail);
                            movieTrail.CalculatePath();
                        }
                    }
                }

                // Map import: an empty trail named map_... pulls the vegetation of the .fxmapdata
                // file of that name in the map folder.
                if (trail.Points.Count == 0 && trail.Name.StartsWith("map_") &&
                    File.Exists(Folder + "/" + trail.Name + ".fxmapdata"))
                {
                    var mapFile = new MapFile();
                    mapFile.Load(Folder + "/" + trail.Name + ".fxmapdata", false);
                    // Grass is switched off while the loaded terrain's layer lists change, and
                    // switched on again before LoadGrass.
                    Grass.EnableGrass(false);

                    foreach (var tile in mapFile.Terrain.Tiles)
                    {
                        tile.Value.VegetationLayers.ForEach(x => x.Name = "__" + x.Name);
                        // Looks up the loaded map by the imported tile's key, so both maps must
                        // share tile keys; a missing key throws.
                        MapLoader.LoadedMapFile.Terrain.Tiles[tile.Key].VegetationLayers
                                 .AddRange(tile.Value.VegetationLayers);
                    }

                    // After the merge the imported map object carries the loaded terrain, so
                    // LoadGrass builds grass from the combined layer lists.
                    mapFile.Terrain = MapLoader.LoadedMapFile.Terrain;
                    Grass.EnableGrass(true);
                    Grass.LoadGrass(mapFile);

                    // Same first-point condition as in ResetGrassHack.
                    if (ActiveData.Paths[0].Points.Count > 0)
                        ShowAllGrassHack(Grass.GetGrassTile(TerrainHelper
                                                                .PosToTerrainPixel(ActiveData.Paths[0].Points[0].p.XYY)
                                                                .Tile));
                }
            }
        }

        /// <summary>
        /// Hides every chunk of each grass layer named hack on the given tile. The range of 1e10
        /// around the first point of the first path means distance is no practical limit, but that
        /// point must exist.
        /// </summary>
        private void ShowAllGrassHack(GrassTile grassTile)
        {
            if (grassTile == null)
                return;

            foreach (var layer in grassTile.GrassLayers)
            {
                foreach (var coord in layer.GetCoordinatesInRange(
                             new Transform(GeomHelper.ToGround(ActiveData.Paths[0].Points[0].p.XYY, true)), 1e10f))
                {
                    if (layer.LayerInfo.Name == "hack")
                        layer.HideChunk(coord);
                }
            }
        }

        /// <summary>
        /// Snaps a construction point to the prop under the mouse. While dragging it only moves the
        /// point and marks nearby props; with final set it also stores the prop and the gathered
        /// props on the point's data.
        /// </summary>
        private void SnapToProps(Transform pos, TransformTool tool, Trail.TrailPoint point, bool final = false)
        {
            // Takes the first prop hit under the mouse; with no hit, the point stays where the
            // tool moved it.
            var prop = MapEditor.GetPropByRaycast(true, true).FirstOrDefault();

            if (prop == null)
                return;

            // Keeps the prop's rotation but moves the translation to the centre of its visual
            // bounding volume, converted from local to world space.
            var transform = prop.Position.ReplaceTranslation(prop.Position.ParentPos(
                                                                 prop.Blueprint.VisualBoundingVolume
                                                                     .Center));

            // The point takes the centre's XY and its height as HeightOverride, and the tool is
            // moved to the same transform.
            point.p = transform.Translation.XY;
            point.HeightOverride = transform.Translation.Z;
            tool.Position = transform;

            PropsHelper.RemoveArrow(null);

            List<Prop> p = null;


            // Holding B gathers visible props whose XY distance is less than the snapped prop's
            // radius and whose own radius is smaller. For example, a piece of radius 1 standing
            // inside a tower of radius 6 is gathered.
            if (Input.KeyDown(KeyCode.B))
            {
                var check = prop.Blueprint.VisualBoundingVolume.Radius;
                p = World.Props.Where(q => Helper.IsVisible(q.Entity) && (q.Position.Translation.XY - prop.Position.Translation.XY).Length() < check && q != prop && q.Blueprint.VisualBoundingVolume.Radius < prop.Blueprint.VisualBoundingVolume.Radius).ToList();
            }

            // Holding N gathers visible props within 10 units in XY whose radius is below 2; with
            // both keys held, this list replaces the B list.
            if (Input.KeyDown(KeyCode.N))
            {
                var check = 10;
                p = World.Props.Where(q => Helper.IsVisible(q.Entity) && (q.Position.Translation.XY - prop.Position.Translation.XY).Length() < check && q != prop && q.Blueprint.VisualBoundingVolume.Radius < 2).ToList();
            }

            // While dragging, the gathered props are only marked with arrows; nothing is stored
            // until the final call.
            if (p != null && !final)
                foreach (var n in p)
                {
                    Helper.ShowArrowAtPoint(n.Position, 0);
                }


            // On release the point records the prop transform and blueprint GUID, which
            // PreviewConstructionTrail and ResetGrassHack read.
            if (final)
            {
                var data = MoviePointData.PointData(point);

                data.ConstructionPosition = prop.Position;
                data.ConstructionBlueprint = prop.Blueprint.Guid;

                // Additional is replaced only when B or N was held; otherwise the point keeps its
                // earlier list. Props are sorted ascending by the larger of the two Z values taken
                // from their bounding box minimum and maximum, and stored as transform and GUID
                // pairs.
                if (p != null)
                    data.Additional = p
                                      .OrderBy(n => Math.Max(
                                                 n.Position.LocalPos(n.Blueprint.VisualBoundingVolume.Min).Z,
                                                 n.Position.LocalPos(n.Blueprint.VisualBoundingVolume.Max).Z))
                                      .Select(x => new KeyValuePair<Transform, Guid>(x.Position, x.Blueprint.Guid))
                                      .ToList();
            }
        }

        /// <summary>
        /// Shows wireframe copies of the planned constructions of a trail, or of one point when
        /// point is given, using the first mesh of each blueprint plus each Additional prop.
        /// </summary>
        public void PreviewConstructionTrail(MovieTrail movieTrail,
                                             Trail.TrailPoint point = null)
        {
            // Clearing Scene takes the earlier preview out of the world before the reference is
            // replaced.
            if (_constructionDisplay != null)
                _constructionDisplay.Scene = null;

            _constructionDisplay = new Entity
                                   {
                                       Scene = World.Scene,
                                       Culling = false
                                   };

            foreach (var x in movieTrail.Points)
            {
                // With a point given, only that point is shown; without one, each point of the
                // trail.
                if (point != null && point != x)
                    continue;

                var y = MoviePointData.PointData(x);

                if (y == null)
                    continue;

                if (y.ConstructionBlueprint == Guid.Empty)
                    continue;

                var model = new Model();
                // One LOD covering 0 to 1000, with the blueprint's first mesh drawn in the
                // wireframe material.
                model.AddLod(new Vector2(0, 1000));
                model.AddPart(0, Assets.Get<Blueprint>(y.ConstructionBlueprint).GetModel(0).GetMesh(0, 0),
                               Assets.Get<Material>("/mod/x-misc/wireframe"));
                _constructionDisplay.AddModelInstance(model, y.ConstructionPosition);
                model.EndUpdate();

                // Without Additional props the loop moves on before the tint and the single-point
                // hand-off below, so that preview stays referenced and is finished by the last
                // line.
                if (y.Additional == null)
                    continue;

                // A single-point preview tints its models from the hash of the construction
                // transform, so the same transform gives the same tint.
                if (point != null)
                    model.SetTint(0, 0, (uint) y.ConstructionPosition.GetHashCode());


                foreach (var n in y.Additional)
                {
                    model = new Model();
                    model.AddLod(new Vector2(0, 1000));
                    model.AddPart(0, Assets.Get<Blueprint>(n.Value).GetModel(0).GetMesh(0, 0),
                                   Assets.Get<Material>("/mod/x-misc/wireframe"));
                    _constructionDisplay.AddModelInstance(model, n.Key);
                    
                    if (point != null)
                        model.SetTint(0, 0, (uint) y.ConstructionPosition.GetHashCode());

                    model.EndUpdate();
                }

                // For a single point the entity is finished and the field is cleared, so later
                // calls, which detach only the referenced entity, leave this preview in the scene.
                if (point != null)
                    _constructionDisplay.EndUpdate();

                if (point != null)
                    _constructionDisplay = null;
            }

            // Finishes the whole-trail preview; does nothing after a single-point hand-off.
            _constructionDisplay?.EndUpdate();
        }

        /// <summary>
        /// Runs when the trail tool builds its transform tools. Construction trails get snapping
        /// handlers on their point tools, and any other trail removes the construction preview.
        /// </summary>
        private void ToolSettings(List<TransformTool> list)
        {
            var movieTrail = _trailTool.ActiveTrail as MovieTrail;

            if (movieTrail == null)
                return;

            // Construction trails get a fresh preview, and ToggleConstructionPathOriginal(false)
            // runs before handlers are added.
            if (movieTrail.IsConstructionPath)
            {
                PreviewConstructionTrail(movieTrail);
                movieTrail.ToggleConstructionPathOriginal(false);
                // Tool 0 gets no handler. Each other tool finds its point by its index in the full
                // list, so tool k drives point k.
                foreach (var tool in list.Skip(1))
                {
                    // While dragging, a point that already has a blueprint is pinned: tool and
                    // point go back to the stored construction position, which is returned. Only
                    // points without a blueprint snap to props, and then null is returned.
                    tool.OnTransformActive += transform =>
                                              {
                                                  if (MoviePointData.PointData(
                                                          movieTrail.Points[list.IndexOf(tool)])
                                                                    .ConstructionBlueprint != Guid.Empty)
                                                  {
                                                      tool.Position =
                                                          MoviePointData.PointData(
                                                                            movieTrail.Points[list.IndexOf(tool)])
                                                                        .ConstructionPosition;
                                                      movieTrail.Points[list.IndexOf(tool)].p =
                                                          tool.Position.Translation.XY;
                                                      movieTrail.Points[list.IndexOf(tool)].HeightOverride =
                                                          tool.Position.Translation.Z;
                                                      return tool.Position;
                                                  }

                                                  SnapToProps(transform, tool,
                                                              movieTrail.Points[list.IndexOf(tool)]);

                                                  return null;
                                              };

                    // On release the same pinning applies. Otherwise the final snap stores the
                    // construction, and the preview and the toggle are refreshed for that point.
                    tool.OnTransformFinished += transform =>
                                                {
                                                    if (MoviePointData.PointData(
                                                            movieTrail.Points[list.IndexOf(tool)])
                                                                      .ConstructionBlueprint != Guid.Empty)
                                                    {
                                                        tool.Position =
                                                            MoviePointData.PointData(
                                                                              movieTrail.Points[list.IndexOf(tool)])
                                                                          .ConstructionPosition;
                                                        movieTrail.Points[list.IndexOf(tool)].p =
                                                            tool.Position.Translation.XY;
                                                        movieTrail.Points[list.IndexOf(tool)].HeightOverride =
                                                            tool.Position.Translation.Z;
                                                        return tool.Position;
                                                    }

                                                    SnapToProps(transform, tool,
                                                                movieTrail.Points[list.IndexOf(tool)], true);

                                                    PreviewConstructionTrail(movieTrail);
                                                    movieTrail.ToggleConstructionPathOriginal(false,
                                                                                              movieTrail.Points[
                                                                                                  list.IndexOf(tool)]);
                                                    return null;
                                                };
                }
            }
            else
            {
                // Any trail that is not a construction path removes the construction preview.
                if (_constructionDisplay != null)
                {
                    _constructionDisplay.Scene = null;
                    _constructionDisplay = null;
                }
            }
        }

        /// <summary>
        /// Exports every sample that carries point data of an environment trail as its own .cfg
        /// file, then writes all of them as one JSON map next to those files.
        /// </summary>
        internal void ExportEnvironmentSettings(MovieTrail actor)
        {
            // Each element pairs a sampled transform with point data; the data is null on samples
            // between trail points.
            var dataList = actor.SplitIntoMovieTransforms();

            var dict = new Dictionary<int, MoviePointData>();

            for (int i = 0; i < dataList.Count; i++)
            {
                var data = dataList[i].Item2;

                if (data == null)
                    continue;

                // The file index is the sample index, not the point index; for example, points at
                // samples 0, 37 and 80 write files ending _0, _37 and _80.
                string path =
                    BelroTo.GetDataPath("presetExport\\" + SuperKludge.MapName + "_" + ActiveData.Name + "_" +
                                              actor.Name + "_" + i + ".cfg");
                DebugMessage.Add("exporting " + path, GuiColor.Blue);

                // The same sample index keys the JSON map written after the loop.
                dict.Add(i, data);
                ExportEnvironmentSettings(data, path);
            }

            File.WriteAllText(
                BelroTo.GetDataPath("presetExport\\" + SuperKludge.MapName + "_" + ActiveData.Name + "_" +
                                          actor.Name + ".json"), JsonConvert.SerializeObject(dict));
        }

        /// <summary>
        /// Copies the point's environment values into the shared ManualConfig and saves it under
        /// name. Vector-like settings keep only X, and colours become Rgb or Rgba from ColorFloat.
        /// Values are unscaled, unlike the live preview in OnFrameEnded, and the config keeps them
        /// after the call.
        /// </summary>
        public void ExportEnvironmentSettings(MoviePointData data, string name = null)
        {
            if (data == null)
                return;

            ManualConfig.MyConfig.GroundAmbientColor = new Rgb(data.GroundAmbientColor.ColorFloat.XYZ);
            ManualConfig.MyConfig.WindVelocity = data.WindVelocity;
            ManualConfig.MyConfig.FogDensity = data.FogDensity.X;
            ManualConfig.MyConfig.FogColor = new Rgb(data.FogColor.ColorFloat.XYZ);
            ManualConfig.MyConfig.FogHeight = data.FogHeight.X;
            ManualConfig.MyConfig.FogHeightFalloff = data.FogHeightFalloff.X;
            ManualConfig.MyConfig.HazeDensity = data.HazeDensity.X;
            ManualConfig.MyConfig.HazeGroundColor = new Rgb(data.HazeGroundColor.ColorFloat.XYZ);
            ManualConfig.MyConfig.HazeSkyColor = new Rgb(data.HazeSkyColor.ColorFloat.XYZ);
            ManualConfig.MyConfig.HazeColorFalloff = data.HazeColorFalloff.X;
            ManualConfig.MyConfig.SunDirection = data.SunDirection.Direction;
            ManualConfig.MyConfig.SunColor = new Rgb(data.SunColor.ColorFloat.XYZ);
            ManualConfig.MyConfig.MoonDirection = data.MoonDirection.Direction;
            ManualConfig.MyConfig.MoonColor = new Rgb(data.MoonColor.ColorFloat.XYZ);
            ManualConfig.MyConfig.ColorGradingSettings = data.ColorGradingSettings;
            ManualConfig.MyConfig.ColorGradingColor = new Rgba(data.ColorGradingColor.ColorFloat);
            ManualConfig.MyConfig.ColorGradingSettings2 = data.ColorGradingSettings2;

            // Creates the target folder first; a name without a directory part skips this.
            if (name != null)
                if (Path.GetDirectoryName(name) != null)
                    if (!Directory.Exists(Path.GetDirectoryName(name)))
                        Directory.CreateDirectory(Path.GetDirectoryName(name));

            
            ManualConfig.SaveConfig(name);
        }

        /// <summary>
        /// Adds an actor trail at pos that walks to the first point of the trail named lookat, with
        /// equipment, animations and speed picked from a seeded random style. With H held and an
        /// explicit blueprint, it also spawns a horse, attaches the actor as rider and returns the
        /// horse trail.
        /// </summary>
        public MovieTrail SpawnPreset(Transform pos, Blueprint warriorBluePrint = null, bool isHorse = false)
        {
            bool debug = true;

            if (ActiveData == null)
            {
                DebugMessage.Add("need to select a movie trail first", GuiColor.Red);
                return null;
            }

            // The lookat trail's first point is where each spawned actor walks to; without that
            // trail the call stops.
            var lookat = ActiveData.Paths.OfType<MovieTrail>().FirstOrDefault(n => n.Name == "lookat");

            if (lookat == null)
            {
                DebugMessage.Add("add a point named 'lookat'", GuiColor.Red);
                return null;
            }

            // Without a blueprint, a random preset from the warrior presets folder is used.
            var bp = warriorBluePrint ?? Helper.GetRandom(
                                                          Assets.GetMany<Blueprint>(
                                                                    "/mod/x-devbuild/characters/warriors_presets/", true)
                                                              .ToList());

            DebugMessage.Add("clicked" + bp.Path);

            // The trail name comes from the cleaned blueprint path, made unique against the
            // existing trail names by GetCloneName.
            var trail = new MovieTrail(Helper.GetCloneName(Helper.CleanPath(bp, false),
                                                     ActiveData.Paths.OfType<MovieTrail>().Where(n => n != null)
                                                               .Select(v => v.Name).ToList()))
                        {
                            // Random seed between 0 and 10000 for each trail.
                            Seed = Helper.GetRandomValue(0, 10000)
                        };

            // First point at the spawn position; the lookat block adds the rest.
            trail.Add(new MoviePointBiArc(pos.Translation.XY));

            trail.ReplaceModels(bp);

            // The style code edits this first point's data, and the last point later takes its
            // animation lists.
            var data = MoviePointData.PointData(trail.Points[0]);

            // The entry 1h appears four times among seven, so a pick by entry favours one-handed
            // gear four to one over each other style.
            var randomList = new List<string>();

            randomList.Add("1h");
            randomList.Add("1h");
            randomList.Add("1h");
            randomList.Add("1h");
            randomList.Add("1h_alt");
            randomList.Add("2h");
            randomList.Add("polearm");

            // Seeded from the absolute integer parts of the position, so one spot always yields
            // the same style. For example, (12.7, -40.2) seeds 12 and 40, and so does (-12.3,
            // 40.9).
            var rnd = new Random2((int) Math.Abs(pos.Translation.X), (int) Math.Abs(pos.Translation.Y));

            var randomEqp = Helper.GetRandom(randomList, new Random(rnd.seedHash));

            // Style speeds: sprint and normal are both 4, and the alternative is 4.3.
            float normalSpeed = 4, sprintSpeed = 4, alternativeSpeed = 4.3f;

            // Holding J gives the style an attack impact animation in its stand list; horse
            // presets never get it.
            bool sprintingling = Input.KeyDown(KeyCode.J) && !isHorse;

            if (debug)
                switch (randomEqp)
                {
                    // One-handed with shield: sprint locomotion and a random two-key weapon set.
                    // The weapon parts are attached to their bones, and the shield too unless H is
                    // held.
                    case "1h":
                        data.WalkAnimation[0].ActionGuid =
                            Assets.Get<AgentAction>("/mod/characters/newmale/Animations/1h+shield/locomotion/sprint_fwd")
                                  .Guid;
                        data.Speed = sprintSpeed;

                        if (sprintingling)
                        {
                            data.StandAnimation.Add(
                                new MovieActorAnimation(
                                    Helper.GetRandom(WeaponData.MainCombatSystem.Weapons[WeaponType.OneHand].Attacks).ImpactAction.Path, 1)
                                { HorseRiderAnimation = true });
                        }

                        // Only weapon sets with exactly two keys qualify; key 0 is cast as the
                        // weapon and key 1 as the shield.
                        var sword =
                            Helper.GetRandom(RandomItems.AvailableWeapons.Where(x => x.Length == 2).ToList());

                        ((SimpleWeaponBlueprint) Items.BlueprintByKey(sword[0])).Parts.Values.ToList().ForEach(n =>
                                                                                         trail.Models.Add(
                                                                                             new MovieActorModel(
                                                                                                 n.Item1
                                                                                                  .GetDefaultModel(0)
                                                                                                  .Path)
                                                                                             {
                                                                                                 bone =
                                                                                                     n.Item1
                                                                                                       .AttachmentBone
                                                                                             }));

                        // Holding H, which also triggers the horse below, leaves the shield off.
                        if (!Input.KeyDown(KeyCode.H))
                            ((ShieldItemBlueprint) Items.BlueprintByKey(sword[1])).Parts.Values.ToList()
                                                                                  .ForEach(n =>
                                                                                               trail.Models.Add(
                                                                                                   new MovieActorModel(
                                                                                                       n.Item1
                                                                                                           .GetDefaultModel(0)
                                                                                                           .Path)
                                                                                                       {
                                                                                                           bone =
                                                                                                               n.Item1
                                                                                                                .AttachmentBone
                                                                                                       }));

                        break;
                    // Like 1h but without a shield: any one-handed weapon from the available sets,
                    // at the alternative speed.
                    case "1h_alt":
                        data.WalkAnimation[0].ActionGuid =
                            Assets.Get<AgentAction>("/mod/characters/newmale/Animations/1h/locomotion/sprint_fwd").Guid;
                        data.Speed = alternativeSpeed;

                        if (sprintingling)
                        {
                            data.StandAnimation.Add(
                                new MovieActorAnimation(
                                    Helper.GetRandom(WeaponData.MainCombatSystem.Weapons[WeaponType.OneHand].Attacks).ImpactAction.Path, 1)
                                { HorseRiderAnimation = true });
                        }

                        // Casts key 0 of each available set to SimpleWeaponBlueprint before
                        // filtering by weapon type, so each set's first key must resolve to that
                        // type.
                        Helper.GetRandom(RandomItems.AvailableWeapons.Select(s => (SimpleWeaponBlueprint) Items
                                                                     .BlueprintByKey(s[0]))
                                                  .Where(x => x.WeaponType == WeaponType.OneHand)
                                                  .ToList()).Parts.Values.ToList().ForEach(n =>
                                                                                               trail.Models.Add(
                                                                                                   new MovieActorModel(
                                                                                                       n.Item1
                                                                                                           .GetDefaultModel(0)
                                                                                                           .Path)
                                                                                                       {
                                                                                                           bone =
                                                                                                               n.Item1
                                                                                                                .AttachmentBone
                                                                                                       }));

                        break;
                    case "2h":
                        data.WalkAnimation[0].ActionGuid = Assets
                                                           .Get<AgentAction>(
                                                               "/mod/characters/newmale/Animations/2h/Locomotions/normal/sprint_fwd")
                                                           .Guid;
                        data.Speed = normalSpeed;

                        if (sprintingling)
                        {
                            data.StandAnimation.Add(
                                new MovieActorAnimation(
                                    Helper.GetRandom(WeaponData.MainCombatSystem.Weapons[WeaponType.TwoHand].Attacks).ImpactAction.Path, 1)
                                { HorseRiderAnimation = true });
                        }

                        Helper.GetRandom(RandomItems.AvailableWeapons.Select(s => (SimpleWeaponBlueprint) Items
                                                                     .BlueprintByKey(s[0]))
                                                  .Where(x => x.WeaponType == WeaponType.TwoHand)
                                                  .ToList()).Parts.Values.ToList().ForEach(n =>
                                                                                               trail.Models.Add(
                                                                                                   new MovieActorModel(
                                                                                                       n.Item1
                                                                                                           .GetDefaultModel(0)
                                                                                                           .Path)
                                                                                                       {
                                                                                                           bone =
                                                                                                               n.Item1
                                                                                                                .AttachmentBone
                                                                                                       }));
                        break;
                    case "polearm":
                        data.WalkAnimation[0].ActionGuid = Assets
                                                           .Get<AgentAction>(
                                                               "/mod/characters/newmale/Animations/polearm/Locomotions/normal/sprint_fwd")
                                                           .Guid;
                        data.Speed = alternativeSpeed;

                        if (sprintingling)
                        {
                            data.StandAnimation.Add(
                                new MovieActorAnimation(Helper.GetRandom(WeaponData.MainCombatSystem.Weapons[WeaponType.Polearm]
                                                       .Attacks).ImpactAction.Path, 1) { HorseRiderAnimation = true });
                        }

                        Helper.GetRandom(RandomItems.AvailableWeapons.Select(s => (SimpleWeaponBlueprint) Items
                                                                     .BlueprintByKey(s[0]))
                                                  .Where(x => x.WeaponType == WeaponType.Polearm)
                                                  .ToList()).Parts.Values.ToList().ForEach(n =>
                                                                                               trail.Models.Add(
                                                                                                   new MovieActorModel(
                                                                                                       n.Item1
                                                                                                           .GetDefaultModel(0)
                                                                                                           .Path)
                                                                                                       {
                                                                                                           bone =
                                                                                                               n.Item1
                                                                                                                .AttachmentBone
                                                                                                       }));

                        break;
                    case "bow":
                        data.WalkAnimation[0].ActionGuid = Assets
                                                           .Get<AgentAction>(
                                                               "/mod/characters/newmale/Animations/ranged/bow/Locomotions/sprint_fwd")
                                                           .Guid;
                        data.Speed = alternativeSpeed;

                        if (sprintingling)
                        {
                            data.StandAnimation.Add(
                                new MovieActorAnimation(WeaponData.BowCombatSystem.Weapons[WeaponType.Bow].AttackReady.Path, 1)
                                { HorseRiderAnimation = false });
                        }

                        Helper.GetRandom(RandomItems.AvailableWeapons.Select(s => (SimpleWeaponBlueprint) Items
                                                                     .BlueprintByKey(s[0]))
                                                  .Where(x => x.WeaponType == WeaponType.Bow)
                                                  .ToList()).Parts.Values.ToList().ForEach(n =>
                                                                                               trail.Models.Add(
                                                                                                   new MovieActorModel(
                                                                                                       n.Item1
                                                                                                           .GetDefaultModel(0)
                                                                                                           .Path)
                                                                                                       {
                                                                                                           bone =
                                                                                                               n.Item1
                                                                                                                .AttachmentBone
                                                                                                       }));
                        break;
                    // Crossbow: a random model whose path contains /medium_, attached to bone 13
                    // at the origin, plus an upper-body walk layer.
                    case "crossbow":
                        data.WalkAnimation[0].ActionGuid = Assets
                                                           .Get<AgentAction>(
                                                               "/mod/x-devbuild/characters/newmale/Animations/teaser/charge_shield_2")
                                                           .Guid;
                        data.WalkAnimation.Add(
                            new MovieActorAnimation(
                                "/mod/x-devbuild/characters/newmale/Animations/teaser/Walk FWD_XBOW_upperbody", 1));
                        data.Speed = alternativeSpeed;

                        trail.Models.Add(new MovieActorModel(Helper.GetRandom(
                                                                       Assets.GetMany<Model>(
                                                                                 "/mod/equipment/weapons/ranged/crossbow", true)
                                                                             .Where(x => x.Path.Contains("/medium_"))
                                                                             .ToList()).Path)
                                         {
                                             bone = 13,
                                             Origin = new Vector3(0, 0, 0)
                                         });

                        break;
                    // The torch style changes models through the point's ModelChange instead of
                    // trail.Models: a torch on bone 13 raised by 0.55, and a random one-handed
                    // model on bone 8.
                    case "torch":
                        data.Speed = normalSpeed;

                        data.WalkAnimation[0].ActionGuid = Assets
                                                           .Get<AgentAction>(
                                                               "/mod/x-devbuild/characters/newmale/Animations/teaser/charge_2h")
                                                           .Guid;
                        data.WalkAnimation.Add(
                            new MovieActorAnimation(
                                "mod/x-devbuild/characters/newmale/Animations/teaser/torchholding", 1));
                        data.ModelChange.Add(new MovieActorModel("/mod/equipment/tools/torch/torch")
                                             {
                                                 bone = 13,
                                                 Origin = new Vector3(0, 0.55f, 0)
                                             });
                        data.ModelChange.Add(new MovieActorModel(Helper.GetRandom(
                                                                         Assets.GetMany<Model>(
                                                                                   "/mod/equipment/weapons/1hand", true)
                                                                               .ToList()).Path)
                                             {
                                                 bone = 8,
                                             });
                        break;
                    // Any style name without a case throws, with the name as the message.
                    default:
                        throw new Exception(randomEqp);
                }

            

            // The trail joins the movie before the menu is rebuilt, so the new actor appears in
            // it.
            ActiveData.Paths.Add(trail);
            _mapEditor?.MainPanel.CreateRightMenu();

            // lookat is never null here, because of the early return above. The actor passes two
            // units short of the lookat point, ends on it and waits 100 there.
            if (lookat != null)
            {
                // The first point faces the lookat point.
                trail.Points[0].a = trail.Points[0].CalculateAngleFromPos(lookat.Points[0].p);

                // Builds a transform at the spawn height that looks from the spawn position toward
                // lookat and is then moved onto lookat, so its Forward is the approach direction.
                var newTransform = new Transform(pos.Translation);
                newTransform = newTransform.LookAt(new Vector3(lookat.Points[0].p, pos.Translation.Z));
                newTransform = newTransform.ReplaceTranslation(new Vector3(lookat.Points[0].p, pos.Translation.Z));

                // Marks the lookat point with an arrow 20 units above the spawn height.
                Helper.ShowArrowAtPoint("asdf", new Vector3(lookat.Position.Translation.XY, pos.Translation.Z + 20), 0);
                trail.Add(new MoviePoint((newTransform.Translation - newTransform.Forward * 2).XY));
                // The final point shares the first point's animation lists and facing.
                trail.Add(new MoviePoint(newTransform.Translation.XY)
                          {
                              Data =
                              {
                                  StandAnimation = data.StandAnimation,
                                  WalkAnimation = data.WalkAnimation,
                                  WaitAtPoint = 100
                              },
                              a = trail.Points[0].a
                          });
                trail.Recalculate();
            }

            // Horse mode needs an explicit blueprint, as CreateArmy passes, and H held. The
            // recursive call passes no blueprint and isHorse true, so it neither recurses again
            // nor adds the J impact animation.
            if (Input.KeyDown(KeyCode.H))
                if (warriorBluePrint != null)

                    if (!isHorse)
                    {
                        // The horse is spawned as its own preset trail at the same position, so it
                        // also walks to lookat.
                        var horseTrail = SpawnPreset(pos, null, true);
                        horseTrail.AlignSideways = true;
                        horseTrail.Creature[0] = new MovieActorCreature("/mod/characters/creatures/horses/Horse");

                        // The preset's models are replaced by a random horse model on bone -1 and
                        // a random saddle on bone 16, with a fixed offset and rotation.
                        horseTrail.Models.Clear();

                        horseTrail.Models.Add(new MovieActorModel(Helper.GetRandom(
                                                                       Assets.GetMany<Model>(
                                                                                 "/mod/characters/creatures/horses/Models"
                                                                             , true)
                                                                             .ToList()).Path)
                                       {
                                           bone = -1
                                       });

                        horseTrail.Models.Add(new MovieActorModel(Helper.GetRandom(
                                                                       Assets
                                                                          .GetMany<Model>(
                                                                              "/mod/equipment/other/saddlevariations",
                                                                              true)
                                                                          .ToList()).Path)
                                       {
                                           bone = 16,
                                           Origin = new Vector3(-.4f, -1.25f, -.01f),
                                           Rotation = new Vector3(180, 90, 87)
                                       });

                        // The rider is attached to the horse at bone 5 with an offset and tilt,
                        // and is aligned sideways like the horse.
                        trail.AttachToMovieTrail = horseTrail;

                        trail.AttachmentBone = 5;
                        trail.AttachmentOrigin = new Vector3(0, -.25f, -1);
                        trail.AttachmentRotation = new Vector3(-30, 0, 0);
                        trail.AlignSideways = true;
                        // Each rider point switches both animations to the riding animation and
                        // has 1 added to its p.
                        foreach (var mp in trail.Points)
                        {
                            MoviePointData.PointData(mp).StandAnimation[0] =
                                new MovieActorAnimation(
                                    "/mod/x-devbuild/characters/newmale/Animations/teaser/lolriding", 0);
                            MoviePointData.PointData(mp).WalkAnimation[0] =
                                new MovieActorAnimation(
                                    "/mod/x-devbuild/characters/newmale/Animations/teaser/lolriding", 0);
                            mp.p = mp.p + 1;
                        }

                        // From here data is the horse's first point: speed 10, idle and gallop
                        // animations flagged as horse animations, and no model changes.
                        data = MoviePointData.PointData(horseTrail.Points[0]);
                        data.Speed = 10;
                        data.StandAnimation[0] = new MovieActorAnimation(
                                                     "/mod/characters/creatures/horses/Animations/idle", 0)
                                                 { HorseAnimation = true };
                        data.WalkAnimation[0] = new MovieActorAnimation(
                                                        "/mod/characters/creatures/horses/Animations/gallop", 0)
                                                    { HorseAnimation = true };
                        data.ModelChange.Clear();

                        // The rider keeps only its first point.
                        trail.Points.RemoveRange(1, trail.Points.Count - 1);

                        // Callers get the horse trail, not the rider; CreateArmy then renames and
                        // reseeds the horse.
                        return horseTrail;
                    }

            return trail;
        }


        /// <summary>
        /// Fills a grid of rows by columns with preset actors that start around point 0 of original
        /// and end around its point 1. Each actor's start and end slots are jittered from a seeded
        /// generator, so the same original in the same place rebuilds the same army.
        /// </summary>
        public void CreateArmy(MovieTrail original, int rows, int columns, float distance, float offset,
                               float endDistance = -1f, float endOffset = -1f)
        {
            // Caps rows times columns at 500; a larger grid is shrunk keeping its ratio.
            const int _maxcount = 500;

            // A negative rows or columns value switches to a widening formation and is made
            // positive.
            bool sure = false;
            int halfRow = 999999;
            if (columns < 0)
            {
                sure = true;
                columns = -columns;
            }

            if (rows < 0)
            {
                sure = true;
                rows = -rows;
            }

            // halfRow = rows - columns. For example, rows 10 and columns 4 give 6, so rows 0 to 6
            // have 4 columns and the later rows have 6, 8 and 10. Without negatives halfRow stays
            // 999999, which row indexes, capped at 100, never reach.
            if (sure)
            {
                halfRow = rows - columns;
            }

            if (rows*columns > _maxcount)
            {
                DebugMessage.Add("cant do more than 1000", GuiColor.Red);
                // Example: 40 rows by 20 columns is 800; disFactor is 2 and root = sqrt(250) ≈
                // 15.81, giving 31 rows and 15 columns, 465 actors.
                float disFactor = ((float) rows) / columns;
                float root = Mathf.Sqrt(_maxcount / disFactor);
                rows = (int) (root * disFactor);
                columns = (int) (root);
            }

            if (ActiveData == null)
            {
                DebugMessage.Add("need to select a movie trail first", GuiColor.Red);
                return;
            }

            // A negative end spacing or end jitter means the same value as at the start.
            if (endDistance < 0)
            {
                endDistance = distance;
            }

            if (endOffset < 0)
            {
                endOffset = offset;
            }

            if (original == null)
                return;

            // The original needs at least two points: point 0 anchors the start formation and
            // point 1 the end formation.
            var t1 = original.Points[0].GetGroundTransform();
            var t2 = original.Points[1].GetGroundTransform();

            // Seeded from the absolute integer parts of the start position.
            var rnd = new Random2((int) Math.Abs(t1.Translation.X), (int) Math.Abs(t1.Translation.Y));

            // Only presets whose cleaned name starts with Rider or VillageGuard are used.
            var blueprints = Assets.GetMany<Blueprint>("/mod/x-devbuild/characters/warriors_presets", true)
                                   .Where(x => Helper.CleanPath(x.Path, false).StartsWith("Rider") ||
                                               Helper.CleanPath(x.Path, false).StartsWith("VillageGuard")).ToList();

            DebugMessage.List("starting rnd, ", t1.Translation.XY, rnd.seedHash);


            var ss = new Stopwatch();
            int i = 0;
            Helper.LoopBreaker(0);
            // Rows are clamped to 1..100. Columns run from -columns/2 up to columns/2 - 1 with
            // integer division, so 4 columns give k = -2..1 and 5 columns give the same four. One
            // column gives only k = 0.
            for (var n = 0; n < MathHelper.Clamp(rows, 1, 100); n++)
            {
                for (var k = MathHelper.Clamp(-columns / 2, -1000, 0);
                     k < MathHelper.Clamp(columns / 2, 1, 1000);
                     k++)
                {
                    // While right Control is held, each remaining slot is skipped without an
                    // actor.
                    if (Input.KeyDown(KeyCode.RightControl))
                        continue;

                    ss.Restart();

                    DebugMessage.List(columns, rows, k, n);
                    // A per-actor generator drawn once from the shared one, so the retries below
                    // do not shift the shared sequence.
                    var rn = new Random2(rnd.Next());

                    Vector3 pos;
                    // Jitters the grid slot by up to offset in X and Y. It retries while any
                    // trail's first point lies closer than sqrt(0.6), about 0.77, to the resulting
                    // position.
                    do
                    {
                        pos = new Vector3((k) * distance, -n * distance, 0);
                        pos.X += rn.NextFloat(-offset, +offset);
                        pos.Y += rn.NextFloat(-offset, +offset);
                        Helper.LoopBreaker(10000);
                    } while (ActiveData.Paths.Where(x => x.Points.Any())
                                       .Any(c => (c.Points[0].p - pos.XY).LengthSqr() < 0.6f));


                    // Grid X runs along the start point's right vector and grid Y along its
                    // forward vector. Rows have negative Y, so later rows lie behind the front
                    // row.
                    var transform = t1.Translate(t1.Right * pos.X + t1.Forward * pos.Y);

                    // With H held, SpawnPreset returns a horse trail, which this loop then treats
                    // as the actor.
                    var actorWalker = SpawnPreset(transform, Helper.GetRandom(blueprints, new Random(rnd.seedHash)));

                    actorWalker.Name = "armyguy_" + actorWalker.Name;

                    actorWalker.Seed = rnd.Next(10000);

                    // The end slot uses the same grid with end spacing, placed around point 1 of
                    // the original, and draws its jitter from the shared generator.
                    transform = t2;
                    pos = new Vector3((k) * endDistance, -n * endDistance, 0);
                    pos.X += rnd.NextFloat(-endOffset, +endOffset);
                    pos.Y += rnd.NextFloat(-endOffset, +endOffset);

                    transform = transform.Translate(t2.Right * pos.X + t2.Forward * pos.Y);


                    // Appends the end point with the original's point-1 angle and first control
                    // point, and hands it the first point's data object.
                    actorWalker.Add(new MoviePointBiArc(transform.Translation.XY, original.Points[1].a,
                                                        original.Points[1].GetControlPoints().First())
                                    {
                                        Data = MoviePointData.PointData(actorWalker.Points[0])
                                    }
                                    );
                    // Each actor copies the original's wait time at its start point.
                    MoviePointData.PointData(actorWalker.Points[0]).WaitAtPoint = MoviePointData
                                                                                  .PointData(original.Points[0])
                                                                                  .WaitAtPoint;

                    // Random start phase for each walk animation, so neighbours do not step in
                    // unison.
                    foreach (var x in MoviePointData.PointData(actorWalker.Points[0]).WalkAnimation)
                    {
                        x.AnimationStart = rnd.NextFloat(0, 1);
                    }


                    actorWalker.Recalculate();

                    actorWalker.CalculateSimpleWarriorPath();
                    ss.Stop();
                    DebugMessage.Add("finished nr" + i + " in " + ss.Elapsed.TotalSeconds);
                    i++;
                    actorWalker.CalculatePath();
                }

                // Widening step of the negative-input formation, applied after the row is filled.
                if (n >= halfRow)
                {
                    columns += 2;
                }
            }

            DebugMessage.List("ending rnd, ", t1.Translation.XY, rnd.seedHash);
            // Refreshes the trail editor after all new trails are added.
            TrailTool.UpdateActiveTrail();
        }

        /// <summary>
        /// Copies trails between movies by index. commands[1] selects the mode (actor, points, all,
        /// or ? for a listing), commands[2] names the source and commands[3] the target, as movie
        /// or movie:trail indexes.
        /// </summary>
        public void MergeMovie(params string[] commands)
        {
            // The usage text is printed on every call.
            Game.Message("mergemovie <actor|points|all> <#id|#id:#index>");

            // The listing first loads each movie so it can show trail counts; it iterates over a
            // copy because Load replaces placeholders in DataList.
            if (commands[1] == "?")
            {
                var index = 0;

                foreach (var data in DataList.ToArray())
                {
                    Load(data);
                }

                var summary = new List<string>();

                foreach (var data in DataList)
                {
                    var line = "> " + index + " <" + data.Name + " (" + data.Paths.Count + ")";
                    Game.Message(line, GuiColor.LightSeaGreen.Value);
                    summary.Add(line);

                    foreach (var path in data.Paths)
                    {
                        Game.Message("> " + index + ":" + data.Paths.IndexOf(path) + " <" + path.Name + " (" +
                                     path.Points.Count + " points)");
                    }

                    index++;
                }

                // The movie summary lines are printed again after all trail lines so they end up
                // together at the bottom.
                foreach (var line in summary)
                {
                    Game.Message(line, GuiColor.LightSeaGreen.Value);
                }

                return;
            }

            // Each id is split on ':' and each part is parsed as a number and cast to int, so 1.9
            // reads as 1; at least two ids are needed.
            var ids = commands.Skip(2)
                              .Select(x => x.Split(':').Select(n => (int) Convert.ToDouble(n)).ToArray())
                              .ToList();
            var target = ids[1];
            var source = ids[0];

            var sourcePaths = new List<Trail.Trail3D>();
            var targetPaths = new List<Trail.Trail3D>();

            var dataIndex = 0;
            // A source of m takes all trails of movie m, and m:p takes only trail p. The movie
            // must be loaded, because Paths of a placeholder is null.
            foreach (var data in DataList)
            {
                if (dataIndex == source[0] && source.Length == 2)
                    sourcePaths.Add(data.Paths[source[1]]);
                else if (dataIndex == source[0])
                    sourcePaths.AddRange(data.Paths);

                dataIndex++;
            }

            dataIndex = 0;
            // A target of m:p names one trail. A target of m is matched by name for each source
            // trail, adding null where movie m has no such name.
            foreach (var data in DataList)
            {
                if (dataIndex == target[0] && target.Length == 2)
                {
                    targetPaths.Add(data.Paths[target[1]]);
                }
                else if (dataIndex == target[0])
                {
                    foreach (var sourcePath in sourcePaths)
                    {
                        targetPaths.Add(data.Paths.FirstOrDefault(x => x.Name == sourcePath.Name));
                    }
                }

                dataIndex++;
            }

            // Counts differ, for example, when a whole movie meets a single target trail or an
            // index matches no movie; nothing changes then.
            if (sourcePaths.Count != targetPaths.Count)
            {
                Game.Message("not equal", GuiColor.Red.Value);

                foreach (var sourcePath in sourcePaths)
                    DebugMessage.Add("source: " + sourcePath.Name);

                foreach (var targetPath in targetPaths)
                    DebugMessage.Add("target: " + targetPath?.Name);

                return;
            }

            var targetData = DataList[target[0]];

            for (var i = 0; i < sourcePaths.Count; i++)
            {
                var sourcePath = sourcePaths[i];
                var targetPath = targetPaths[i];

                // actor: the source trail takes the target's points and replaces it at the same
                // list position, so the actor setup changes while the movement stays.
                if (commands[1] == "actor")
                {
                    Game.Message("Replacing " + commands[1] + " from " + sourcePath.Name + " to " + targetPath?.Name);

                    // A missing target trail is appended instead, as in the other modes.
                    if (targetPath == null)
                    {
                        targetData.Paths.Add(sourcePath);
                    }
                    else
                    {
                        sourcePath.Points = targetPath.Points;
                        targetData.Paths.Insert(targetData.Paths.IndexOf(targetPath), sourcePath);
                        targetData.Paths.Remove(targetPath);
                    }
                }
                else if (commands[1] == "points")
                {
                    // points: the target keeps its setup and takes the source's points.
                    if (targetPath == null)
                        targetData.Paths.Add(sourcePath);
                    else
                        targetPath.Points = sourcePath.Points;
                }
                else if (commands[1] == "all")
                {
                    // all: the source trail replaces the target completely at its position.
                    if (targetPath == null)
                    {
                        targetData.Paths.Add(sourcePath);
                    }
                    else
                    {
                        targetData.Paths.Insert(targetData.Paths.IndexOf(targetPath), sourcePath);
                        targetData.Paths.Remove(targetPath);
                    }
                }
                else
                {
                    Game.Message("nothing done for " + sourcePath.Name);
                    continue;
                }

                Game.Message("Completed: " + sourcePath.Name);
                Game.Message("restart your game before you continue working!");
            }

            // The target becomes active without Load, so the TrailTool is not reloaded here.
            _activeData = DataList[target[0]];
            Save();
            // Clearing the flag makes the next Restart run the one-time setup again for the merged
            // movie.
            loadHack = false;
        }

        /// <summary>
        /// Adds a recalculated clone of the actor to the trail editor, selects it and rebuilds the
        /// editor menu; the cast needs the game to be a MapEditor.
        /// </summary>
        public void Duplicate(MovieTrail actor)
        {
            var clone = actor.GetClone();

            clone.Recalculate();

            TrailTool.Trails.Add(clone);
            // Named from the count after adding; for example, seven trails before give clone_8.
            clone.Name = "clone_" + TrailTool.Trails.Count;

            TrailTool.ActiveTrail = clone;
            TrailTool.FinalTrailUpdate(true);
            ((MapEditor) BelroTo.Game).MainPanel.CreateRightMenu();
        }

        /// <summary>
        /// Sets color from the first matching name suffix and returns true. With no match it
        /// returns false and leaves color as passed; _kestrel and _valreto give the same value.
        /// </summary>
        public static bool GetStrategicColor(string name, ref uint color)
        {
            if (name.EndsWith("_syvatec"))
            {
                color = 0x22B5B5A3;
            }
            else if (name.EndsWith("_kestrel"))
            {
                color = 0x22C7C6DE;
            }
            else if (name.EndsWith("_talretix"))
            {
                color = 0x22877887;
            }
            else if (name.EndsWith("_heron"))
            {
                color = 0x2282BA57;
            }
            else if (name.EndsWith("_solvoto"))
            {
                color = 0x227B8A7B;
            }
            else if (name.EndsWith("_valreto"))
            {
                color = 0x22C7C6DE;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each attack slot, the order in which that slot's mesh vertices are recoloured;
        /// OnFrameEnded reads slot k together with _strategicAttackColorStarted[k].
        /// </summary>
        public static int[][] _strategicAttackColorVertexOrder = new int[3][];
        /// <summary>
        /// For each slot, the mesh to recolour and its start time; a start time of 0 or less means
        /// idle or finished, and a null list turns the effect off.
        /// </summary>
        public static List<Tuple<Mesh, float>> _strategicAttackColorStarted = null;
        /// <summary>
        /// For each slot, the first position in the vertex order to colour on the next frame.
        /// </summary>
        public static List<int> _strategicAttackColorLast = new List<int> {0, 0, 0};
        /// <summary>
        /// Materials that mark an icon as a chess icon in ShowStrategicIconOld; loaded once, when
        /// the class is first used.
        /// </summary>
        static Material byTintMaterial = Assets.Get<Material>("/mod/icons/a_chess");
        static Material byTintMaterial2 = Assets.Get<Material>("/mod/icons/areas/tileCover");
        /// <summary>
        /// Shared fade value from 0 to 255 read by each strategic icon renderer; 0 skips drawing.
        /// </summary>
        public static byte tintAlpha = 255;

        /// <summary>
        /// Draws all parts of every model instance of the entity with one transform, that of
        /// instance 0 placed by the entity position. Chess icons fade by alpha, and other icons
        /// sink by their height: with tintAlpha 128, an icon whose top is at 4 moves down 4 × (1 -
        /// 128/255) ≈ 1.99.
        /// </summary>
        public static void ShowStrategicIconOld(Entity entity, View view)
        {
            if (tintAlpha == 0)
                return;

            // The icon kind is taken from material 0 of instance 0 only.
            var mat = entity.GetModelInstanceModel(0).GetMaterial(0, 0);

            var transform = entity.Position.Parent(entity.GetModelInstanceTransform(0));

            bool isChess = mat == byTintMaterial || mat == byTintMaterial2;

            if (!isChess)
                transform = transform.Translate(-new Vector3(0, 0,
                                                             entity.BoundingVolume.Max.Z *
                                                             (1 - (tintAlpha / 255.0f))));

            // Player name icons set CustomRendering to false once tintAlpha is above 10.
            if (mat.Path.StartsWith("/mod/icons/player_names/") && tintAlpha > 10)
            {
                entity.CustomRendering = false;
            }

            for (var i = 0; i < entity.ModelInstanceCount; i++)
            {
                var model = entity.GetModelInstanceModel(i);
                for (var j = 0; j < model.GetPartCount(0); j++)
                {
                    var tint = model.GetTint(0, j);
                    // Replaces the tint's top byte and keeps its low 24 bits. tileCover icons
                    // scale to at most 34 (alpha 128 gives 17), and other chess icons take
                    // tintAlpha itself.
                    if (isChess)
                        tint = (((uint) (mat == byTintMaterial2 ? 34 * (tintAlpha / 255.0f) : tintAlpha)) << 24) |
                               (tint & 0x00FFFFFF);
                    view.Render(model.GetMesh(0, j), model.GetMaterial(0, j), transform, tint);
                }
            }
        }

        /// <summary>
        /// Same draw loop, with the top byte of each tint set to tintAlpha.
        /// </summary>
        public static void ShowStrategicIconAlpha(Entity entity, View view)
        {
            if (tintAlpha == 0)
                return;
            
            var transform = entity.Position.Parent(entity.GetModelInstanceTransform(0));
            
            for (var i = 0; i < entity.ModelInstanceCount; i++)
            {
                var model = entity.GetModelInstanceModel(i);
                for (var j = 0; j < model.GetPartCount(0); j++)
                {
                    var tint = model.GetTint(0, j);
                   
                    tint = ((uint) (tintAlpha) << 24) | (tint& 0x00FFFFFF);

                    view.Render(model.GetMesh(0, j), model.GetMaterial(0, j), transform, tint);
                }
            }
        }

        /// <summary>
        /// Area variant: the top byte becomes 34 × tintAlpha / 255, so 255 gives 34 and 64 gives 8.
        /// </summary>
        public static void ShowStrategicIconAlphaArea(Entity entity, View view)
        {
            if (tintAlpha == 0)
                return;

            var transform = entity.Position.Parent(entity.GetModelInstanceTransform(0));

            for (var i = 0; i < entity.ModelInstanceCount; i++)
            {
                var model = entity.GetModelInstanceModel(i);
                for (var j = 0; j < model.GetPartCount(0); j++)
                {
                    var tint = model.GetTint(0, j);

                    tint = (((uint)(34 * (tintAlpha / 255.0f))) << 24) | (tint & 0x00FFFFFF);

                    view.Render(model.GetMesh(0, j), model.GetMaterial(0, j), transform, tint);
                }
            }
        }

        /// <summary>
        /// Sinks the icon by its height times (1 - tintAlpha / 255) and keeps the tints: 255 leaves
        /// it in place, and 0 is not drawn at all.
        /// </summary>
        public static void ShowStrategicIconPosition(Entity entity, View view)
        {
            if (tintAlpha == 0)
                return;

            var transform = entity.Position.Parent(entity.GetModelInstanceTransform(0));

            transform = transform.Translate(-new Vector3(0, 0,
                                                         entity.BoundingVolume.Max.Z * (1 - (tintAlpha / 255.0f))));

            for (var i = 0; i < entity.ModelInstanceCount; i++)
            {
                var model = entity.GetModelInstanceModel(i);
                for (var j = 0; j < model.GetPartCount(0); j++)
                {
                    var tint = model.GetTint(0, j);

                    view.Render(model.GetMesh(0, j), model.GetMaterial(0, j), transform, tint);
                }
            }
        }
        /// <summary>
        /// Like ShowStrategicIconPosition; also, while tintAlpha is between 11 and 254, custom
        /// rendering is switched off for the entity.
        /// </summary>
        public static void ShowStrategicIconPositionSign(Entity entity, View view)
        {
            if (tintAlpha == 0)
                return;

            var transform = entity.Position.Parent(entity.GetModelInstanceTransform(0));

            transform = transform.Translate(-new Vector3(0, 0,
                                                         entity.BoundingVolume.Max.Z * (1 - (tintAlpha / 255.0f))));

            for (var i = 0; i < entity.ModelInstanceCount; i++)
            {
                var model = entity.GetModelInstanceModel(i);
                for (var j = 0; j < model.GetPartCount(0); j++)
                {
                    var tint = model.GetTint(0, j);

                    view.Render(model.GetMesh(0, j), model.GetMaterial(0, j), transform, tint);
                }
            }

            if (tintAlpha > 10 && tintAlpha < 255)
            {
                entity.CustomRendering = false;
            }
        }


        /// <summary>
        /// Rebuilds playback of the active movie at time 0. It runs the one-time setup, resets the
        /// torch and grass state, recalculates trails, rebuilds an army when the command changed,
        /// creates the actors, sets up construction trails, and counts grass cells last.
        /// </summary>
        public void Restart()
        {
            // Time goes back to 0 even when there is no active movie.
            _time = 0;

            if (ActiveData == null)
                return;

            if (ActiveData.Paths == null)
                throw new Exception("Activedata.paths == null");

            // One-time setup, run while loadHack is false: on the instance's first Restart and
            // after MergeMovie. It covers imports, torch placement tables, map torches and the
            // timelapse flag.
            if (!loadHack)
            {
                _torchTransform = new Dictionary<Model, List<Transform>>();
                _mapTorchPositions = new List<Transform>();
                loadHack = true;
                LoadHack();

                // Home models with a bounding radius above 3 get one torch at their own origin.
                foreach (var x in Assets.GetMany<Model>("/mod/buildings/homes", true))
                {
                    var bounds = x.BoundingVolume;
                    if (bounds.Radius > 3)
                        _torchTransform.Add(x, new List<Transform> {Transform.Identity});
                }

                // These three fortification models get torches computed from their geometry
                // instead.
                var towerDict = new Model[]
                                {
                                    Assets.Get<Model>(
                                        "/mod/buildings/fortifications/OLD_walls/new_tower_a"),
                                    Assets.Get<Model>(
                                        "/mod/buildings/fortifications/stronghold_gatehouse/stronghold_gatehouse"),
                                    Assets.Get<Model>("/mod/buildings/fortifications/keep/keep"),
                                };

                foreach (var ox in towerDict)
                {
                    // Takes the part with the largest mesh volume and keeps its vertices above the
                    // model's bounding centre height.
                    var vertices = ox.GetMesh(0, Enumerable.Range(0, ox.GetPartCount(0))
                                                           .OrderByDescending(x => PropsHelper.MeshVolume(ox.GetMesh(0, x)))
                                                           .First()).Vertices
                                     .Where(x => x.Position.Z > ox.BoundingVolume.Center.Z).ToList();
                    // Sorted by distance from the top centre point (0, 0, max Z), farthest first,
                    // so the first hit in each quadrant below is an outer upper vertex.
                    var boundingVertices = vertices.OrderByDescending(x => (new Vector3(0, 0, ox.BoundingVolume.Max.Z) - x.Position).LengthSqr()).ToList();
                    // One vertex per quadrant of the model's XY plane, each replaced by the
                    // highest vertex within 1 unit in XY. A quadrant without a vertex makes First
                    // throw.
                    var bounds = new Vector3[]
                    {
                        boundingVertices.First(x => x.Position.X > 0 && x.Position.Y < 0).Position,
                        boundingVertices.First(x => x.Position.X < 0 && x.Position.Y > 0).Position,
                        boundingVertices.First(x => x.Position.X > 0 && x.Position.Y > 0).Position,
                        boundingVertices.First(x => x.Position.X < 0 && x.Position.Y < 0).Position,
                    }.Select(n => vertices.Where(x => (x.Position.XY - n.XY).LengthSqr() < 1f)
                                          .OrderByDescending(x => x.Position.Z).First().Position)
                       .ToArray();

                    bounds.ToList().ForEach(x =>
                                            {
                                                Helper.ShowArrowAtPoint(new Transform(x),0);
                                            });

                    // Each corner is turned into a transform through Scale(0.96f), and only the
                    // resulting translation is kept.
                    _torchTransform.Add(ox, bounds.Select(x => new Transform(new Transform(x).Scale(0.96f).Translation)).ToList());
                }

                // Distinct blueprints of map props whose first model has torch transforms, so each
                // blueprint is looked up once.
                var propBp = MapLoader.LoadedMapFile.Props.Select(x => x.Blueprint).Distinct()
                                      .Where(x =>
                                             {
                                                 var blueprint = Assets.Get<Blueprint>(x);

                                                 if (blueprint.ModelCount < 1)
                                                     return false;

                                                 return _torchTransform.ContainsKey(blueprint.GetModel(0));
                                             })
                                      .ToList();

                
                // Each such prop on the loaded map adds its transform; these are queued as torch
                // positions on every Restart below.
                MapLoader.LoadedMapFile.Props.Where(x => propBp.Contains(x.Blueprint)).ToList()
                         .ForEach(x =>
                                  {
                                      _mapTorchPositions.Add(x.Transform);
                                  });


                DebugMessage.List(ActiveData);
                DebugMessage.List(ActiveData.Paths);
                DebugMessage.List(ActiveData.Paths.Count);
                DebugMessage.List(ActiveData.Paths.Select(x => x as MovieTrail));

                // More than 15 construction paths mark the movie as a construction timelapse.
                IsConstructionTimelapse = ActiveData.Paths.Select(x => x as MovieTrail).Count(x => x.IsConstructionPath) > 15;
            }


            // These queues are rebuilt on every restart. The map prop torch positions collected
            // during the first pass are queued again each time.
            _torchAgents = new Queue<Agent>();
            _torchPositions = new Queue<Transform>();
            _mapTorchPositions.ForEach(x => _torchPositions.Enqueue(x));
            _spawnedTorchAgents = new Queue<Agent>();
            _spawnedTorches = new Queue<Entity>();
            __torchStatus = 0;
            _animationHackSwitchGrass = new Dictionary<Vector2Int, bool>();
            MovieTrail.existing = new HashSet<Transform>();

            // Torches from the previous run are removed before the queues start over.
            Torches.RemoveTorches();

            // Actors are deleted before any path is recalculated. An attachment that points to a
            // trail outside the list is relinked by name, or cleared when no name matches.
            foreach (var path in ActiveData.Paths)
            {
                var actor = path as MovieTrail;
                actor?.DeleteActor();
                if (actor?.AttachToMovieTrail != null &&
                    !ActiveData.Paths.Contains(actor.AttachToMovieTrail))
                {
                    actor.AttachToMovieTrail =
                        ActiveData.Paths.FirstOrDefault(x => x.Name == actor.AttachToMovieTrail.Name) as MovieTrail;
                }
            }

            // When several trails carry an army command, the last one in list order wins.
            MovieTrail armyCheck = null;

            foreach (var path in ActiveData.Paths)
            {
                var actor = path as MovieTrail;

                // Import and army trails were calculated when they were created and are skipped
                // here.
                if (actor != null && (!actor.Name.StartsWith("importhack") && !actor.Name.StartsWith("armyguy_")))
                {
                    actor.CalculatePath();

                    if (actor != null && actor.Points.Count > 0 &&
                        MoviePointData.PointData(actor.Points[0]).CustomFunction
                                      .StartsWith("army "))
                    {
                        armyCheck = actor;
                    }
                }
            }

            // The army is rebuilt only when the command text differs from _lastArmyString; the old
            // armyguy_ trails are removed first.
            if (armyCheck != null && _lastArmyString != (MoviePointData.PointData(armyCheck.Points[0]).CustomFunction))
            {
                ActiveData.Paths.Where(x => x.Name.StartsWith("armyguy_")).ToList()
                          .ForEach(x => ActiveData.Paths.Remove(x));

                // Seven slots default to -1, and the numbers after army fill them from the start.
                // For example, army 4 6 2 0.5 gives rows 4, columns 6, distance 2 and offset 0.5,
                // with end spacing and end jitter left to default. More than seven numbers make
                // CopyTo throw, and a non-number makes Parse throw.
                var defaultarmy = Enumerable.Repeat(-1f, 7).ToArray();
                MoviePointData.PointData(armyCheck.Points[0]).CustomFunction.Trim().Split(' ').Skip(1).ToList()
                              .Select(x => (float) double.Parse(x)).ToArray()
                              .CopyTo(defaultarmy, 0);

                CreateArmy(armyCheck, (int) defaultarmy[0], (int) defaultarmy[1], defaultarmy[2],
                           defaultarmy[3], defaultarmy[4], defaultarmy[5]);
            }


            // Progress bar maximum: the longest path's sample count divided by 10, the ten samples
            // per time unit used elsewhere; 250 samples give 25.
            if (_mapEditor != null)
                _mapEditor.MainPanel.TimeProgressBar.Maximum =
                    ActiveData.Paths.Select(x => x as MovieTrail).Max(y => y.Path.Count) / 10f;


            // Actors are created only after every path has its final shape and the army trails
            // exist.
            foreach (var path in ActiveData.Paths)
            {
                (path as MovieTrail)?.CreateActor();
            }


            // Construction trails show their original state and build their reverse construction
            // after all actors exist.
            foreach (var path in ActiveData.Paths)
            {
                (path as MovieTrail)?.ToggleConstructionPathOriginal(true);
                (path as MovieTrail)?.CreateReverseConstruction();
            }


            // Runs last, so grass counts come from the paths as they now stand.
            ResetGrassHack();
        }


        /// <summary>
        /// Called after every battle frame with the frame's time step. Editing input and previews
        /// run every frame. Only while playing does it advance time, run the attack recolouring and
        /// torch states, then position every trail, the attached trails, the cameras and the
        /// environment, in that order.
        /// </summary>
        private void OnFrameEnded(float time)
        {
            // Right mouse held plus Space records the current view as a timed camera frame.
            if (Input.KeyDown(KeyCode.RightButton) && Input.KeyClicked(KeyCode.Space))
            {
                SetCameraFrame(Camera.ViewerPosition, true);
            }


            if (InputHandler.KeyDown(KeyCode.One)) SelectedCamera = 0;
            if (InputHandler.KeyDown(KeyCode.Two)) SelectedCamera = 1;
            if (InputHandler.KeyDown(KeyCode.Three)) SelectedCamera = 2;
            if (InputHandler.KeyDown(KeyCode.Four)) SelectedCamera = 3;
            if (InputHandler.KeyDown(KeyCode.Five)) SelectedCamera = 4;
            if (InputHandler.KeyDown(KeyCode.Six)) SelectedCamera = 5;
            if (InputHandler.KeyDown(KeyCode.Seven)) SelectedCamera = 6;
            if (InputHandler.KeyDown(KeyCode.Eight)) SelectedCamera = 7;
            if (InputHandler.KeyDown(KeyCode.Nine)) SelectedCamera = 8;
            // Zero selects -1; further down, -1 also clears the local player's agent link.
            if (InputHandler.KeyDown(KeyCode.Zero)) SelectedCamera = -1;


            if (_mapEditor?.ActiveMapTool == MapEditor.MapEditingTools.MovieTool)
            {
                if (Input.KeyDown(KeyCode.LeftControl))
                {
                    // Left Control with numpad plus doubles and minus halves the time scale,
                    // rounded to two decimals. Halving rounds away from zero, so 0.01 becomes
                    // 0.005 and rounds back to 0.01; the scale does not fall below 0.01 this way.
                    if (Input.KeyClicked(KeyCode.Add))
                    {
                        World.TimeScale =
                            (float) Math.Round(
                                              World.TimeScale *
                                              2 * 100) / 100;
                        DebugMessage.Add("Timescale: " + World.TimeScale, GuiColor.Red);
                    }
                    else if (Input.KeyClicked(KeyCode.Subtract))
                    {
                        World.TimeScale =
                            (float) Math.Round(
                                              World.TimeScale /
                                              2 * 100, MidpointRounding.AwayFromZero) / 100;
                        DebugMessage.Add("Timescale: " + World.TimeScale, GuiColor.Red);
                    }
                }

                // With Left Control held, the selected point's camera or environment values are
                // applied live, without playback.
                if (TrailTool?.ActivePoint != null &&
                    TrailTool.ActiveTrail is MovieTrail actor &&
                    Input.KeyDown(KeyCode.LeftControl))
                {
                    var movieData = MoviePointData.PointData(TrailTool.ActivePoint);

                    if (actor.IsCameraPath && movieData != null)
                    {
                        World.View.SetCamera(Camera.ViewerPosition, movieData.FieldOfView.X, movieData.Near.X,
                                             movieData.Far.X);
                        Helper.SetDepthOfField(World.View, movieData.FocusDistance.X, movieData.DepthOfField.X,
                                               movieData.CocSize.X);
                    }

                    if (actor.IsEnvironmentSetting && movieData != null)
                    {
                        World.View.SetAmbientLighting(movieData.GroundAmbientColor.ColorFloat,
                                                      movieData.EnvironmentTexture.FirstOrDefault()?.Texture,
                                                      movieData.EnvironmentTexture2.FirstOrDefault()?.Texture,
                                                      movieData.IrradianceTexture.FirstOrDefault()?.Texture,
                                                      movieData.IrradianceTexture2.FirstOrDefault()?.Texture
                                                     );

                        // Stored values are scaled for the view: fog density / 1000, falloffs /
                        // 100, haze density / 100000. A stored fog density of 2 applies 0.002;
                        // ExportEnvironmentSettings writes the unscaled values.
                        World.View.SetFog(movieData.FogDensity.X / 1000f,
                                          movieData.FogColor.ColorFloat,
                                          movieData.FogHeight
                                                   .X,
                                          movieData.FogHeightFalloff.X / 100f
                                         );
                        World.View.SetHaze(movieData.HazeDensity
                                                    .X / 100000,
                                           movieData.HazeGroundColor.ColorFloat,
                                           movieData.HazeSkyColor.ColorFloat,
                                           movieData.HazeColorFalloff.X / 100f
                                          );
                        World.View.SetSunLighting(movieData.SunColor.ColorFloat,
                                                  movieData.SunDirection.Direction,
                                                  movieData.CloudShadowsTexture
                                                           .FirstOrDefault()?
                                                           .Texture
                                                , movieData.CloudShadowsSettings);
                        World.View.SetColorGrading(movieData.ColorGradingSettings,
                                                   movieData.ColorGradingColor.ColorFloat,
                                                   movieData
                                                      .ColorGradingSettings2);
                        World.View.SetWind(movieData.WindVelocity);

                        DebugMessage.List(
                            movieData.GroundAmbientColor.ColorFloat, movieData.FogDensity
                                                                              .X / 1000f,
                            movieData.FogColor.ColorFloat, movieData.HazeGroundColor.ColorFloat,
                            movieData.HazeSkyColor.ColorFloat, movieData.SunColor.ColorFloat,
                            movieData.MoonColor.ColorFloat);

                        Gamemode.SetLighting(movieData.SunDirection
                                                      .Direction,
                                             movieData.SunColor.ColorFloat,
                                             movieData.MoonDirection.Direction,
                                             movieData.MoonColor.ColorFloat);
                    }
                }
            }
            // Everything below runs only while playing.
            if (!_play)
                return;


            // time is the frame step; _time is the position in the movie that every trail samples.
            _time += time;

            if (_strategicAttackColorStarted != null)
            {
                for (var k = 0; k < _strategicAttackColorStarted.Count; k++)
                {
                    var item = _strategicAttackColorStarted[k];
                    // Slots with a start time of 0 or less are idle or finished.
                    if (item.Item2 <= 0)
                        continue;

                    var totalTime = 1;
                    // Colours the whole vertex order within one time unit of the start; 300
                    // vertices started at 5.0 reach position 150 at 5.5.
                    var newValue = (int) (((_time - item.Item2) / totalTime) *
                                          _strategicAttackColorVertexOrder[k].Length);
                    // Past the end, the count is capped and the slot is marked finished by a start
                    // time of 0.
                    if (newValue > _strategicAttackColorVertexOrder[k].Length)
                    {
                        newValue = _strategicAttackColorVertexOrder[k].Length;
                        _strategicAttackColorStarted[k] = new Tuple<Mesh, float>(item.Item1, 0);
                    }

                    for (var i = _strategicAttackColorLast[k]; i < newValue; i++)
                    {
                        MeshVertex vetex =
                            item.Item1.Vertices[_strategicAttackColorVertexOrder[k][i]];
                        vetex.Color = 0xFFFF0000;
                        item.Item1.Vertices[_strategicAttackColorVertexOrder[k][i]] = vetex;
                    }

                    // Stores newValue - 1, so the next frame starts one vertex back and colours it
                    // again; the value never goes below 0.
                    _strategicAttackColorLast[k] = newValue - 1;
                    if (_strategicAttackColorLast[k] < 0)
                        _strategicAttackColorLast[k] = 0;

                    // Sends the changed vertex colours to the mesh.
                    item.Item1.EndUpdate(MeshUpdateFlags.Color);
                }
            }

            

            // State 1 hands out torches and state 2 takes them back. Each drains at random so that
            // the whole set finishes in about the given duration.
            if (_torchStatus == 1)
            {
                // State 1 ends once every waiting agent and position has been used.
                if (_torchAgents.Count == 0 && _torchPositions.Count == 0)
                {
                    _torchStatus = 0;
                }

                // Chance per frame = (waiting + handed out) / duration × frame step. For example,
                // 20 agents, duration 10 and a step of 0.05 give 0.1 per frame; at most one agent
                // is handled per frame.
                if (_torchAgents.Count > 0 &&
                    _rnd.NextFloat() <
                    (_torchAgents.Count + _spawnedTorchAgents.Count) / _torchTimerFinished * time)
                {
                    // The agent gets a torch and the torch holding action under 2, then moves to
                    // the handed-out queue so state 2 can undo it.
                    var agent = _torchAgents.Dequeue();
                    agent.AddTorch();
                    agent.PlayAction(
                        2, Assets.Get<AgentAction>("/mod/x-devbuild/characters/newmale/Animations/teaser/torchholding"));
                    _spawnedTorchAgents.Enqueue(agent);
                }

                // Placed torches follow the same rule with positions; map torches and the
                // positions queued by AddConstructionCheck both end up here.
                if (_torchPositions.Count > 0 &&
                    _rnd.NextFloat() <
                    (_torchPositions.Count + _spawnedTorches.Count) / _torchTimerFinished * time)
                {
                    var position = _torchPositions.Dequeue();
                    _spawnedTorches.Enqueue(Torches.AddTorch(position));
                }
            }
            else if (_torchStatus == 2)
            {
                if (_spawnedTorchAgents.Count == 0 && _spawnedTorches.Count == 0)
                {
                    _torchStatus = 0;
                }

                // Reverse of state 1: an agent goes back to the waiting queue, loses its torch,
                // and its action under 2 is cancelled.
                if (_spawnedTorchAgents.Count > 0 &&
                    _rnd.NextFloat() <
                    (_torchAgents.Count + _spawnedTorchAgents.Count) / _torchTimerFinished * time)
                {
                    var agent = _spawnedTorchAgents.Dequeue();
                    _torchAgents.Enqueue(agent);
                    Torches.RemoveTorches(agent);
                    agent.CancelAction(2, 0xFF, 0);
                }

                // A placed torch is removed and its position queued again, so a later state 1 can
                // light it once more.
                if (_spawnedTorches.Count > 0 &&
                    _rnd.NextFloat() <
                    (_torchPositions.Count + _spawnedTorches.Count) / _torchTimerFinished * time)
                {
                    var position = _spawnedTorches.Dequeue();
                    _torchPositions.Enqueue(position.Position);
                    Torches.RemoveTorches(position);
                }
            }

            if (_mapEditor != null)
            {
                _mapEditor.MainPanel.TimeProgressBar.Value = _time;
                _mapEditor.MainPanel.TimeProgressValue.Text =
                    Math.Round(_time).ToString();
            }

            // Per-frame lists of camera paths, camera targets and attached trails; the environment
            // trail is the last one found.
            var tlist = new List<MovieTrail>();
            var clist = new List<MovieTrail>();
            MovieTrail ladderList = null;
            var ulist = new List<MovieTrail>();

            foreach (Trail.Trail3D
                trl in ActiveData.Paths)
            {
                var actor = trl as MovieTrail;

                // A path that is not a MovieTrail is logged together with the type of every path,
                // then skipped.
                if (actor == null)
                {
                    DebugMessage.Add("ERROR: list is off? send log", GuiColor.Red);
                    var i = 0;
                    foreach (var x in ActiveData.Paths)
                    {
                        Engine.Log(LogType.Logic, i++ + "" + x.GetType());
                    }

                    continue;
                }

                // Every trail is placed at _time before attachments and cameras read positions
                // from it.
                actor.SetPosition(_time, time);

                if (actor.IsCameraPath)
                    clist.Add(actor);
                else if (actor.IsCameraTarget)
                    tlist.Add(actor);
                else if (actor.IsEnvironmentSetting)
                    ladderList = actor;

                if (actor.AttachToMovieTrail != null)
                    ulist.Add(actor);
            }

            // Attached trails are positioned after all SetPosition calls, so the trail they hang
            // on has already moved this frame.
            foreach (var kv in ulist)
            {
                kv.SetAttachedPos();
            }

            // Camera i aims at target i, and a camera without a target of the same index gets the
            // identity transform; the Clamp on y leaves i unchanged because i is below the count.
            if (clist.Count > 0)
            {
                for (var i = 0; i < clist.Count; i++)
                {
                    var y = MathHelper.Clamp(i, 0, clist.Count);
                    var x = MathHelper.Clamp(i, 0, tlist.Count);

                    if (x > tlist.Count - 1)
                    {
                        clist[y].SetCamera(_time, Transform.Identity, i);
                    }
                    else
                    {
                        clist[y].SetCamera(_time, tlist[x].Position, i);
                    }
                }
            }

            // With camera -1, the local player's agent loses its player link.
            if (SelectedCamera == -1 && Network.MyPlayer.Agent != null)
            {
                Network.MyPlayer.Agent.Player = null;
            }

            // Environment values are applied last, after the cameras.
            ladderList?.SetEnvironment(_time);
        }

        /// <summary>
        /// Map folder built from the current map name with a trailing backslash; movie files live
        /// in its movie subfolder.
        /// </summary>
        private string Folder => BelroTo.GetMapPath(SuperKludge.MapName + @"\");

        /// <summary>
        /// Setting Time restarts first, because Restart resets _time to 0, and only then jumps to
        /// the value; setting 12 rebuilds every actor and continues at 12.
        /// </summary>
        public float
            Time
        {
            get => _time;
            set
            {
                Restart();
                _time = value;
            }
        }

        /// <summary>
        /// Writes the active movie to its file. Actors are deleted first, and import and army
        /// trails are removed from the list, so the file holds only authored trails; the active
        /// movie has no actors until the next Restart.
        /// </summary>
        public void
            Save()
        {
            if (!Directory.Exists(Folder + "/movie/"))
                Directory.CreateDirectory(Folder + "/movie/");

            var data = _activeData;

            for (var i = 0; i < data.Paths.Count; i++)
            {
                // Each path must be a MovieTrail here; otherwise the cast throws.
                var trl = (MovieTrail) data.Paths[i];


                trl.DeleteActor();
            }

            data.Paths.Where(x => x.Name.StartsWith("importhack")).ToList().ForEach(x => data.Paths.Remove(x));
            data.Paths.Where(x => x.Name.StartsWith("armyguy")).ToList().ForEach(x => data.Paths.Remove(x));
            // A new movie gets the file name <player name>_<movie name>.json, which LoadAll turns
            // back into the movie name.
            if (data.Filename == null)
                data.Filename = Network.MyPlayer.Name + "_" + data.Name + ".json";

            // Indented JSON with a $type on each object, which DeserializeMovieData checks when
            // reading it back.
            File.WriteAllText(Folder + "/movie/" + data.Filename,
                              JsonConvert.SerializeObject(data, Formatting.Indented, _jsonSettings));
            DebugMessage.Add("saving " + data.Paths.Count, GuiColor.Orange);
        }

        /// <summary>
        /// Makes a movie active. A placeholder is first read from its file, and the result replaces
        /// it at the same index in DataList.
        /// </summary>
        public void Load(MovieData data)
        {
            Game.Message("loading file " + data.Name);

            // The trail tool is deactivated before its trail list changes, even when the load
            // later stops early.
            _trailTool.Deactivate();

            if (data.Paths == null)
            {
                var dataOld = data;
                var path = Folder + "/movie/" + data.Filename;
                data = DeserializeMovieData(File.ReadAllText(path));
                if (data != null)
                {
                    // A file without trails ends the call here; the placeholder stays in DataList
                    // and the previous movie stays active.
                    if (data.Paths == null || data.Paths.Count == 0)
                        return;
                    data.Filename = Path.GetFileName(path);
                }

                // The placeholder is replaced in place so indexes stay the same. When
                // deserialization yields null, null takes its slot and becomes active.
                DataList.Insert(DataList.IndexOf(dataOld), data);
                DataList.Remove(dataOld);
            }

            _activeData = data;

            // The TrailTool gets the movie's trail list, or null when there is no movie.
            TrailTool.Reload(data == null ? null : data.Paths);
        }

        /// <summary>
        /// Parses the text as a JToken tree and checks each $type property in it before
        /// deserializing with _jsonSettings. Any name that does not resolve or fails
        /// IsMovieDataType raises JsonSerializationException before any object is built;
        /// whitespace-only text skips the check.
        /// </summary>
        private MovieData DeserializeMovieData(string json)
        {
            var root = string.IsNullOrWhiteSpace(json) ? null : JToken.Parse(json) as JContainer;

            if (root != null)
                foreach (var property in root.Descendants().OfType<JProperty>().Where(p => p.Name == "$type"))
                {
                    // The resolver matches loaded assemblies by simple name only, ignoring version
                    // and key; with throwOnError false, an unknown name yields null, which the
                    // check rejects.
                    var type = Type.GetType(property.Value.ToString(),
                                            name => AppDomain.CurrentDomain.GetAssemblies()
                                                             .FirstOrDefault(a => a.GetName().Name == name.Name),
                                            null, false);

                    if (!IsMovieDataType(type))
                        throw new JsonSerializationException("Type not allowed in movie file: " + property.Value);
                }

            return JsonConvert.DeserializeObject<MovieData>(json, _jsonSettings);
        }

        /// <summary>
        /// Accepts types from assemblies outside the global assembly cache, string, and value types
        /// from the core library such as int, float or Guid. A generic type passes only when it is
        /// outside the cache or in System.Collections.Generic, and each type argument passes too;
        /// List&lt;T&gt; of an accepted T passes.
        /// </summary>
        private static bool IsMovieDataType(Type type)
        {
            if (type == null)
                return false;

            if (type.IsGenericType)
                return (!type.Assembly.GlobalAssemblyCache || type.Namespace == "System.Collections.Generic") &&
                       type.GetGenericArguments().All(IsMovieDataType);

            return !type.Assembly.GlobalAssemblyCache || type == typeof(string) ||
                   (type.IsValueType && type.Assembly == typeof(object).Assembly);
        }

        /// <summary>
        /// Builds DataList from file names in the movie folder without reading any file; each entry
        /// is a placeholder that Load reads on first use.
        /// </summary>
        private void LoadAll()
        {
            DataList = new List<MovieData>();

            // A file named moviedata.json directly in the map folder is deleted on every
            // construction.
            if (File.Exists(Folder + "moviedata.json"))
                File.Delete(Folder + "moviedata.json");


            if (Directory.Exists(Folder + "/movie/"))
                foreach (var file in Directory.EnumerateFileSystemEntries(Folder + "/movie/"))
                {
                    // Any entry whose name ends in json is taken.
                    if (file.EndsWith("json"))
                    {
                        // The movie name is the last underscore-separated part of the file name:
                        // player_intro.json gives intro, and a_b_c.json gives c.
                        var data = new MovieData
                                   {
                                       Filename = Path.GetFileName(file),
                                       Name =
                                           Path.GetFileNameWithoutExtension(file).Split('_').Last(),
                                       Paths = null
                                   };

                        DataList.Add(data);
                    }
                }
        }

        /// <summary>
        /// These handlers forward to the TrailTool and do nothing while it is null.
        /// </summary>
        public void RightButtonDown()
        {
            _trailTool?.RightButtonDown();
        }

        public void RightButtonClick()
        {
            _trailTool?.RightButtonClick();
        }

        public void LeftButtonDown()
        {
            _trailTool?.LeftButtonDown();
        }

        /// <summary>
        /// Ctrl+Shift+left click off the UI spawns a preset where the mouse ray hits the terrain;
        /// every other click goes to the TrailTool.
        /// </summary>
        public void LeftButtonClick()
        {
            if (Input.KeyDown(KeyCode.LeftControl) && Input.KeyDown(KeyCode.LeftShift) && Input.KeyClicked(KeyCode.LeftButton) && !(_mapEditor.MainPanel.MouseOnUi()))
            {
                // Ray of length 10000 along the mouse direction, tested against terrain only.
                if (World.Scene.Raycast(Helper.GetMouseVector().Translation,
                                        Helper.GetMouseVector().Forward * 10000,
                                        RaycastFlags.Terrain,
                                        PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain, PhysicsQueryFlags.None, 0,
                                                                     PhysicsFilterType.Any),
                                        out RaycastHit raycastHit))
                {
                    // No blueprint is passed, so the preset is random and no horse is added.
                    SpawnPreset(new Transform(raycastHit.Position));
                }



            }
            else
                _trailTool?.LeftButtonClick();
        }
        

        public void KeyPressCheck()
        {
            _trailTool?.KeyPressCheck();
        }

        public void Deactivate()
        {
            _trailTool?.Deactivate();
        }

        public void Activate()
        {
            _trailTool?.Activate();
        }


        /// <summary>
        /// Runs a panel command by name: Reset, Play, Stop, ShowAll or HideAll; any other name does
        /// nothing.
        /// </summary>
        public void Execute(string value)
        {
            if (value == "Reset")
            {
                Play = false;
                Restart();

                // Reports the active trail's length after the rebuild.
                DebugMessage.Add("path " + TrailTool.ActiveTrail?.Name + " lasts " +
                                 (TrailTool.ActiveTrail as MovieTrail)?.Length() +
                                 " seconds");
            }

            if (value == "Play")
            {
                // Play rebuilds only while the one-time setup has not run; otherwise it continues
                // from the current time without restarting.
                if (!loadHack)
                {
                    Restart();
                    // Before playing, construction trails are toggled with false, the opposite of
                    // Restart's true.
                    foreach (var x in ActiveData.Paths)
                    {
                        (x as MovieTrail)?.ToggleConstructionPathOriginal(false);
                    }
                }

                Play = true;
            }

            if (value == "Stop")
            {
                Play = false;
            }

            // ShowAll rebuilds and places an arrow at every sampled position of every path.
            if (value == "ShowAll")
            {
                Play = false;
                Restart();

                if (_showAll != null)
                    _showAll.Scene = null;

                _showAll = new Entity();
                _showAll.Scene = World.Scene;

                var moduleSize = _mapEditor.MainPanel.TimeProgressBar.Maximum;

                // The arrow is copied with the default material as a template, and each sample
                // gets its own copy so the tints can differ.
                var model =
                    Assets.GetCopy<Model>(Assets.Get<Model>("/mod/adjustment/Arrow_Z/Arrow_Z"));
                model.SetMaterial(0, 0, Assets.Get<Material>("/core/default"));

                foreach (var path in ActiveData.Paths)
                {
                    for (var i = 0; i < ((MovieTrail) path).Path.Count; i++)
                    {
                        var data = ((MovieTrail) path).Path[i];

                        var modell = Assets.GetCopy<Model>(model);

                        // Heat colour by sample index mod 30, so the scale repeats every 30
                        // samples, three time units at ten samples each.
                        modell.SetTint(0, 0, MarkersHelper.GetHeatMapColor(i % 30, 0, 30));

                        _showAll.AddModelInstance(modell, data.Item1);
                    }
                }

                _showAll.EndUpdate();
            }

            // HideAll removes the arrows; a second call finds null and does nothing.
            if (value == "HideAll")
            {
                if (_showAll != null)
                    _showAll.Scene = null;

                _showAll = null;
            }
        }

        /// <summary>
        /// Each change is logged with the old value and the current time.
        /// </summary>
        private int _torchStatus

        {
            get => __torchStatus;
            set
            {
                DebugMessage.Add("setting torchstatus to " + value + " from " + __torchStatus + ", " +_time);
                __torchStatus = value;
            }
        }

            //2 = end
            //1 = start
        private int __torchStatus;
        /// <summary>
        /// Duration from ToggleTorches; it divides the hand-out and take-back chances.
        /// </summary>
        private float _torchTimerFinished;
        /// <summary>
        /// Time of the last ToggleTorches call.
        /// </summary>
        private float _torchTimerStarted;

        /// <summary>
        /// Starts (state 1) or reverses (state 2) the spread of torches over duration time units;
        /// OnFrameEnded does the work while playing.
        /// </summary>
        public void ToggleTorches(bool start, float duration)
        {
            if (start)
            {
                _torchStatus = 1;

                var humanBlueprint = Assets.Get<Creature>("/mod/characters/newmale/guy_rigged/guy3_skeleton").Guid;
                // Agents are collected only when both agent queues are empty, so a later start
                // reuses the agents that state 2 returned. Candidates are human actors on plain
                // trails with points, ordered from the lowest starting ground up.
                if (_torchAgents.Count == 0 && _spawnedTorchAgents.Count == 0)
                    TrailTool.Trails.Cast<MovieTrail>()
                             .Where(x =>
                                        !x.IsConstructionPath &&
                                        !x.IsCameraPath &&
                                        !x.IsEnvironmentSetting &&
                                        x._actor != null &&
                                        x.Creature.FirstOrDefault()?.CreatureGuid == humanBlueprint
                                        && x.Points.Count > 0
                             )
                             .OrderBy(x =>
                                          x.Points.FirstOrDefault()?.GetGroundTransform().Translation.Z).ToList().ForEach(
                                 x => _torchAgents.Enqueue(x._actor));


                _torchTimerStarted = _time;
                _torchTimerFinished = duration;
            }
            else if (!start)
            {
                _torchStatus = 2;
                _torchTimerStarted = _time;
                _torchTimerFinished = duration;
            }
        }

        /// <summary>
        /// Without setTime, stores the view as the camera rotation of the selected point. With
        /// setTime, it adds or updates a frame on a camera path at the current time, creates camera
        /// and target paths as needed, and keeps the camera and target point counts equal.
        /// </summary>
        public void SetCameraFrame(Transform viewerPosition, bool setTime = false)
        {
            if (!setTime)
            {
                var path = TrailTool.ActiveTrail as MovieTrail;
                var data = MoviePointData.PointData(TrailTool.ActivePoint);

                if (data != null)
                    data.CamRotation = viewerPosition;
            }
            else
            {
                DebugMessage.Add("trying to add frame");
                var camList =
                    new List<MovieTrail>(TrailTool.Trails.Cast<MovieTrail>()
                                                  .Where(x => x.IsCameraPath));
                var targetList =
                    new List<MovieTrail>(TrailTool.Trails.Cast<MovieTrail>()
                                                  .Where(x => x.IsCameraTarget));

                var actor = TrailTool.ActiveTrail as MovieTrail;

                // The active trail is used when it is a camera or target path; otherwise the last
                // camera path is used, and with only target paths the call stops. With no camera
                // or target path at all, index 0 is used and both are created below.
                if (camList.Count > 0 || targetList.Count > 0)
                {
                    if (actor == null || (!actor.IsCameraPath && !actor.IsCameraTarget))
                    {
                        if (camList.Count > 0)
                        {
                            actor = camList.Last();
                        }
                        else
                        {
                            DebugMessage.Add("select a cam or target path");
                            return;
                        }
                    }
                }

                // index is the chosen trail's position among camera paths, else among targets,
                // else 0; target 2 therefore pairs with camera path 2.
                var index = camList.IndexOf(actor);
                if (index == -1)
                {
                    index = targetList.IndexOf(actor);

                    if (index == -1)
                    {
                        index = 0;
                    }
                }


                // Missing camera paths up to index are created; for example, index 2 with one
                // camera path adds CAMERAPATH1 and CAMERAPATH2.
                if (camList.Count - 1 < index)
                {
                    for (var i = camList.Count; i < index + 1; i++)
                    {
                        actor = new MovieTrail("CAMERAPATH" + i)
                                {
                                    IsCameraPath = true,
                                    Models = new List<MovieActorModel>(),
                                    Creature = new List<MovieActorCreature>()
                                };
                        TrailTool.Trails.Add(actor);
                        camList.Add(actor);
                    }
                }

                // Missing targets are created the same way, as CAMERATARGET_ plus the index.
                if (targetList.Count - 1 < index)
                {
                    for (var i = targetList.Count; i < index + 1; i++)
                    {
                        actor = new MovieTrail("CAMERATARGET_" + i)
                                {
                                    IsCameraTarget = true,
                                    Models = new List<MovieActorModel>(),
                                    Creature = new List<MovieActorCreature>()
                                };
                        TrailTool.Trails.Add(actor);
                        targetList.Add(actor);
                    }
                }

                actor = camList[index];
                var targetTrail = targetList[index];

                // point is the selected point's index in the camera or its target trail, or -1 to
                // append a new frame.
                var point = -1;

                if (actor.Points.Contains(TrailTool.ActivePoint))
                {
                    point = actor.Points.IndexOf(TrailTool.ActivePoint);
                }
                else if (targetTrail.Points.Contains(TrailTool.ActivePoint))
                {
                    point = targetTrail.Points.IndexOf(TrailTool.ActivePoint);
                }

                if (point == -1)
                {
                    var transform = viewerPosition;

                    // With earlier points, the view looks at the last point and is turned by half
                    // a turn, so its forward runs from the last point toward the new one.
                    if (actor.Points.Count > 0)
                    {
                        transform = transform.LookAt(new Vector3(actor.Points.Last().p, actor.Points.Last().HeightOverride));
                        transform = transform.RotateUp(Mathf.PI);
                    }
                    else if (setTime)
                    {
                        // An empty camera path first gets two lead-in points offset by -2 and -1
                        // from the view, with speed 1 and elapsed times 0 and 1, so the new frame
                        // is not the first point.
                        var point2 = (TrailPoint)Activator.CreateInstance(TrailTool.AddType ?? typeof(MoviePoint));

                        point2.p = transform.Translation.XY - 2;
                        point2.a = GeomHelper.Get2DAngleFromX(transform.Forward.XY - 2);
                        point2.HeightOverride = Camera.ViewerPosition.Translation.Z - 2;

                        MoviePointData.PointData(point2).Speed = 1;
                        MoviePointData.PointData(point2).ElapsedTimeAtPosition = 0;

                        actor.Points.Add(point2);
                        actor.CalculatePath();
                        actor.Recalculate();
                        point2 = (TrailPoint)Activator.CreateInstance(TrailTool.AddType ?? typeof(MoviePoint));
                        point2.p = transform.Translation.XY - 1;
                        point2.a = GeomHelper.Get2DAngleFromX(transform.Forward.XY - 1);
                        point2.HeightOverride = Camera.ViewerPosition.Translation.Z - 1;

                        MoviePointData.PointData(point2).Speed = 1;
                        MoviePointData.PointData(point2).ElapsedTimeAtPosition = 1;

                        actor.Points.Add(point2);

                        actor.CalculatePath();
                        actor.Recalculate();
                    }

                    // The new frame copies the last point and keeps its settings, then takes the
                    // view's position, angle and height; point1 is used only when there are no
                    // points.
                    var point1 = (TrailPoint)Activator.CreateInstance(TrailTool.AddType ?? typeof(MoviePoint));
                    point1.p = transform.Translation.XY;
                    point1.a = GeomHelper.Get2DAngleFromX(transform.Forward.XY);

                    var point1p = actor.Points.Count > 0 ? actor.Points.Last().Clone() : point1;

                    point1p.p = point1.p;
                    point1p.a = point1.a;
                    point1p.HeightOverride = Camera.ViewerPosition.Translation.Z;
                    point1p.HeightOverrideSigmoid = point1.HeightOverrideSigmoid;

                    var md = MoviePointData.PointData(point1p);

                    // Speed is read from the last point before the new one is appended.
                    md.Speed =
                        MoviePointData.PointData(actor.Points.Last()).Speed;
                    // Full target strength, the configured field of view, no wait, and the view as
                    // camera rotation.
                    md.CamTargetStrength = new Vector2(0, 1);
                    md.FieldOfView.X = ManualConfig.MyConfig.CameraFieldOfView;
                    md.WaitAtPoint = 0;
                    md.CamRotation = viewerPosition;
                    actor.Points.Add(point1p);
                    point = actor.Points.IndexOf(point1p);
                    // The frame is stamped with the current playback time.
                    md.ElapsedTimeAtPosition = _time;
                    DebugMessage.Add("added point to cam");
                    actor.Recalculate();

                    if (setTime)
                    {
                        var data = MoviePointData.PointData(actor.Points[actor.Points.Count - 1]);

                        // The previous point and the new one are set to speed 1 to measure the
                        // travel time.
                        var last2Points = actor.Points.AsEnumerable().Reverse().Take(2).Reverse()
                                               .Select(MoviePointData.PointData).ToList();
                        last2Points.ForEach(x => x.Speed = 1);
                        actor.Recalculate();
                        actor.CalculateLineSegments();
                        actor.CalculatePath();
                        var result = actor.SplitIntoMovieTransforms();

                        var indexPreviousPoint = result.IndexOf(result.First(x => x.Item2 == last2Points[0]));

                        // Travel time at speed 1: the sample distance between the two points
                        // divided by 10; 40 samples give 4.
                        var timeDif = (result.IndexOf(result.First(x => x.Item2 == data)) -
                                       indexPreviousPoint) / 10f;

                        // Time left for the move; a negative value falls back to 10.
                        var timeLeft = _time - timeDif;

                        if (timeLeft < 0)
                        {
                            timeLeft = 10;
                        }


                        // Sums segment lengths from the end back to the last segment owned by
                        // another point, which is the distance of the new move.
                        var lineSegments = actor.CalculateLineSegments(out var segmentPoints).ToList();

                        float distance = 0, newSpeed = 1;
                        var i = segmentPoints.Count;
                        while (i-- > 0)
                        {
                            if (segmentPoints[i] == point1p || segmentPoints[i] == null)
                            {
                                distance += lineSegments[i - 1].Length();
                            }
                            else
                            {
                                // Speed = distance / time; 30 units over 10 gives 3.
                                newSpeed = distance / timeLeft;

                                DebugMessage.Add("added new timed shot, time " + _time + ", speed " + newSpeed +
                                                 ", distance " + distance);
                                break;
                            }
                        }

                        actor.Recalculate();
                        actor.CalculatePath();
                        result = actor.SplitIntoMovieTransforms();

                        // Both points take the new speed.
                        last2Points.ForEach(x => x.Speed = newSpeed);

                        for (var sampleIndex = 0; sampleIndex < result.Count; sampleIndex++)
                        {
                            var tuple = result[sampleIndex];
                            
                            if (tuple.Item2 != null)
                                DebugMessage.List(sampleIndex, tuple.Item2.ElapsedTimeAtPosition, tuple.Item1, tuple.Item2, tuple.Item2.Speed, _time,
                                                  timeLeft, timeDif);
                        }
                    }
                }
                else
                {
                    // Updating an existing frame moves that camera point to the view, with the
                    // configured field of view and the view as camera rotation.
                    var p = camList[index].Points[point];

                    // A throwaway BiArc point built from the view transform supplies p and a.
                    var dummyPoint = new MoviePointBiArc(viewerPosition) {HeightOverrideSigmoid = true};
                    p.p = dummyPoint.p;
                    p.a = dummyPoint.a;
                    p.HeightOverride = Camera.ViewerPosition.Translation.Z;
                    var md = MoviePointData.PointData(p);
                    md.FieldOfView.X = ManualConfig.MyConfig.CameraFieldOfView;
                    md.CamRotation = viewerPosition;
                    actor.Recalculate();
                }

                // Missing target points are added 100 units ahead of the frame's camera rotation,
                // all at the same spot; frame 3 with one target point adds three.
                if (targetTrail.Points.Count - 1 < point)
                {
                    for (var i = targetTrail.Points.Count; i < point + 1; i++)
                    {
                        var point1 = MoviePointData.PointData(actor.Points[point]).CamRotation.Translation + MoviePointData.PointData(actor.Points[point]).CamRotation.Forward*100;
                        var targetPoint = new MoviePoint(point1.XY) { HeightOverrideSigmoid = true, HeightOverride = point1.Z };
                        targetTrail.Points.Add(targetPoint);
                    }

                    targetTrail.Recalculate();
                }

                // Camera and target must end with equal counts; otherwise a message asks for
                // points to be added by hand.
                if (actor.Points.Count != targetTrail.Points.Count)
                {
                    DebugMessage.List("count is off, try adding points manually", actor.Points.Count,
                                      targetTrail.Points.Count);
                    return;
                }
            }
        }

        /// <summary>
        /// Fits camera point speeds so the path reaches each point at sample index
        /// ElapsedTimeAtPosition × 10. It first aligns the first three data samples, then bisects
        /// speeds until a full pass finds no mismatch, and finally refreshes the trail tool.
        /// </summary>
        public void RecalculateCamPath(MovieTrail cam)
        {
            // Anything but a camera path returns at once.
            if (!cam.IsCameraPath)
                return;
            
            foreach (var point in cam.Points)
            {
                var md = MoviePointData.PointData(point);

                DebugMessage.List(point, md.Speed, md.ElapsedTimeAtPosition, md.CamRotation, md.WaitAtPoint);
            }

            cam.Recalculate();
            cam.CalculatePath();
            var result = cam.SplitIntoMovieTransforms();

            // At least three data samples are needed for the lead-in alignment below.
            var leadPoints = result.Where(x => x.Item2 != null).Take(3).ToList();

            // The first lead point waits 0, and both lead points take the third point's camera
            // rotation; the second reaches its position one time unit before the third, clamped to
            // 0..10000.
            leadPoints[0].Item2.WaitAtPoint = 0;
            var cpl = cam.Points[0];

            // The first trail point is moved to the XY of the third lead sample's translation
            // minus that sample's elapsed time.
            cpl.p = (leadPoints[2].Item1.Translation - leadPoints[2].Item2.ElapsedTimeAtPosition).XY;
            
            leadPoints[0].Item2.CamRotation = leadPoints[2].Item2.CamRotation;

            leadPoints[1].Item2.ElapsedTimeAtPosition = Mathf.Clamp(leadPoints[2].Item2.ElapsedTimeAtPosition - 1, 0, 10000);
            leadPoints[1].Item2.CamRotation = leadPoints[2].Item2.CamRotation;


            cam.Recalculate();
            cam.CalculatePath();

            result = cam.SplitIntoMovieTransforms();

            int j = -1;
            for (int i = 0; i < result.Count; i++)
            {
                var l = result[i];

                if (l.Item2 != null)
                {
                    j++;
                    DebugMessage.List(i,result.Count, j, l.Item2.ElapsedTimeAtPosition, l.Item2.Speed, l.Item2.GetHashCode());
                }
            }

            // Speed bounds [0, 10000] for each point, keyed by camera rotation text plus elapsed
            // time; two points with the same pair make ToDictionary throw.
            var dict = result.Where(y => y.Item2 != null).ToDictionary(x => x.Item2.CamRotation.ToString() + x.Item2.ElapsedTimeAtPosition, y => new float[]
                                                                                                                       {
                                                                                                                           0,
                                                                                                                           10000
                                                                                                                       });

            Helper.LoopBreaker(0);

            // Each pass recalculates the path, finds the first data sample that is off its index,
            // narrows that point's bounds with the previous point's speed, and starts over.
            while (true)
            {
                Helper.LoopBreaker(100000);
                cam.CalculatePath();
                var check = cam.Path;

                DebugMessage.Add(check.Count);
                DebugMessage.Add(Helper.DebugString(check.Where(x => x.Item2 != null).Select(x => x.GetHashCode()).ToList(), ","));
               
                MoviePointData previousPoint = null;
                var iterator = 0;
                int error = 0;
                for (var i = 0; i < check.Count; i++)
                {
                    var kv = check[i];

                    if (kv.Item2 != null)
                    {
                        DebugMessage.List("-------", iterator, i, result.Count, kv.Item2.Speed, kv.Item2.ElapsedTimeAtPosition, kv.Item2.GetHashCode());
                        // Expected sample index: elapsed time × 10, rounded; 4.96 gives 50.
                        var next = (int) Math.Round(kv.Item2.ElapsedTimeAtPosition * 10);
                        MoviePointData ps = kv.Item2;

                        var key = kv.Item2.CamRotation.ToString() + kv.Item2.ElapsedTimeAtPosition;
                        Helper.LoopBreaker(100000);
                        if (i == next)
                        {
                            previousPoint = ps;
                            continue;
                        }

                        error++;

                        // Arriving later than expected means the previous point was too slow, so
                        // its speed becomes the lower bound; arriving early makes it the upper
                        // bound.
                        if (i > next)
                        {
                            DebugMessage.List("too slow", i, next, previousPoint?.Speed, dict[key][0],
                                              dict[key][1]);
                            dict[key][0] = previousPoint.Speed;
                        }
                        else
                        {
                            DebugMessage.List("too fast", i, next, previousPoint?.Speed, dict[key][0], dict[key][1]);
                            dict[key][1] = previousPoint.Speed;
                        }

                        // The previous point takes the midpoint. Late at speed 2 gives bounds [2,
                        // 10000] and speed 5001; early after that gives [2, 5001] and speed
                        // 2501.5.
                        var middle = dict[key].Sum() / 2;

                        DebugMessage.List(iterator, i, previousPoint.Speed, ps.Speed, dict[key][0], dict[key][1], middle);

                        previousPoint.Speed = middle;
                        break;
                    }
                }
                
                // A pass without any mismatch ends the loop.
                if(error == 0)
                    break;
            }

            DebugMessage.Add("done");
            TrailTool.FinalTrailUpdate(false);
        }

        /// <summary>
        /// Per grass cell flag, set false by AddConstructionCheck on first sight; Restart recreates
        /// it.
        /// </summary>
        private Dictionary<Vector2Int, bool> _animationHackSwitchGrass =
            new Dictionary<Vector2Int, bool>();

        /// <summary>
        /// Fixed seeds, and Restart does not reseed it, so torch timing draws continue across
        /// restarts.
        /// </summary>
        private Random2 _rnd = new Random2(1, 2);
        /// <summary>
        /// Agents waiting for a torch, filled by ToggleTorches and refilled by state 2.
        /// </summary>
        private Queue<Agent> _torchAgents = new Queue<Agent>();
        /// <summary>
        /// World positions waiting for a torch: Restart queues map torches, and
        /// AddConstructionCheck adds building torches.
        /// </summary>
        private Queue<Transform> _torchPositions = new Queue<Transform>();
        /// <summary>
        /// Map prop torch positions found during the one-time setup.
        /// </summary>
        private List<Transform> _mapTorchPositions = new List<Transform>();
        /// <summary>
        /// Set by Restart when there are more than 15 construction paths.
        /// </summary>
        public bool IsConstructionTimelapse;
        /// <summary>
        /// Agents that hold a torch, in hand-out order, so state 2 takes back the earliest first.
        /// </summary>
        private Queue<Agent> _spawnedTorchAgents = new Queue<Agent>();
        /// <summary>
        /// Torch entities placed by state 1, in placement order.
        /// </summary>
        private Queue<Entity> _spawnedTorches = new Queue<Entity>();
        /// <summary>
        /// Arrow entity of ShowAll; null while hidden.
        /// </summary>
        private Entity _showAll = null;
        /// <summary>
        /// Model to local torch transforms, built in the one-time setup; AddConstructionCheck
        /// places torches from it.
        /// </summary>
        Dictionary<Model, List<Transform>> _torchTransform = new Dictionary<Model, List<Transform>>();

        public bool Play
        {
            get => _play;
            set => _play = value;
        }

        private bool _play;
        /// <summary>
        /// Playback time in time units, with ten path samples per unit.
        /// </summary>
        private float _time;
        /// <summary>
        /// Static, so one instance's ResetGrassHack sets it and AddConstructionCheck reads it on
        /// any instance.
        /// </summary>
        static GrassLayer hackGrassLayer = null;
        /// <summary>
        /// True once Restart's one-time setup has run; only MergeMovie clears it.
        /// </summary>
        private bool loadHack;
    }
}
