/*
 * Loads a map into the engine world and clears it again, keeping the loaded map's bounds in static
 * fields and, for some games, the MapFile itself. LoadMap clears the world, strips an optional
 * day-night variant suffix from the map name, and then reads or generates the map file. It then
 * creates the world within the map's bounds, padded on Z, and builds the terrain tiles, grass,
 * props, the window's root widget and trails in that order, logging and timing each stage. A
 * failed load is logged as fatal and ends the program. UnloadMap turns grass off and clears the
 * world unless unloading is suppressed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Movie;

namespace BelroTo.Mod
{
    public static class MapLoader
    {
        /// <summary>
        /// Controls the Grass.EnableGrass calls in LoadMap and UnloadMap; grass data is still
        /// loaded from maps that have terrain either way.
        /// </summary>
        public static bool GrassEnabled = true;

        /// <summary>
        /// Set by LoadMap only for the MapEditor, MoviePlayer and MainMenu games; for any other
        /// game it keeps whatever it held before.
        /// </summary>
        public static MapFile LoadedMapFile = null;

        /// <summary>
        /// World bounds from the last LoadMap: the map's extent pushed a further 1000 units down
        /// and up on Z.
        /// </summary>
        public static Vector3 MinBound;

        public static Vector3 MaxBound;

        /// <summary>
        /// While true, UnloadMap returns at once, so both grass and the world stay as they are.
        /// </summary>
        public static bool SuppressUnload = false;

        private static MapFile SimpleVersion(MapFile mapFile)
        {
            var newTiles = mapFile.Terrain.Tiles.Where(x =>
                Math.Abs(x.Key.X - 5) < 2
                && Math.Abs(x.Key.Y - 5) < 2).ToList();
            mapFile.Terrain.Tiles.Clear();

            newTiles.ForEach(x =>
            {
                x.Value.Coords = x.Value.Coords - newTiles.Min(n => n.Key.X);
            });

            newTiles.ForEach(x =>
            {
                mapFile.Terrain.Tiles.Add(x.Value.Coords, x.Value);
            });

            DebugMessage.Add(Helper.DebugString(newTiles.Select(x => x.Value.Coords).ToList()));

    mapFile.Terrain.Offset = new Vector2(-mapFile.Terrain.Size, -mapFile.Terrain.Size);

            mapFile.Terrain.TileCount = new Vector2Int(
                newTiles.Max(x => x.Value.Coords.X) + 1,
                newTiles.Max(x => x.Value.Coords.Y) + 1);

            return mapFile;
        }

        public static void UnloadMap()
        {
            if (SuppressUnload) return;

            if (GrassEnabled)
            {
                Grass.EnableGrass(false);
            }

            
            World.Clear();
        }

        /// <summary>
        /// worldData is a map name resolved through BelroTo.GetMapPath, or one of the special names
        /// generate and blank.
        /// </summary>
        public static void LoadMap(string worldData)
        {
            // The world is cleared here as well, so a previous map's content is dropped even when
            // UnloadMap was suppressed or never called.
            World.Clear();

            Engine.Log(LogType.Info,
              "loading map " + worldData
            );

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Reset so that a variant from an earlier load does not carry over when this name has
            // no variant.
            SuperKludge.DayNightVariant = "";

            // The suffix keeps its underscore: forest_night gives the variant _night and the map
            // forest. The variant is used only if forest/daynightcycle_night.json exists;
            // otherwise the full name forest_night is loaded as it is.
            if (worldData.Contains("_"))
            {
                string variant = worldData.Substring(worldData.LastIndexOf("_"));
                string trueMap = worldData.Substring(0, worldData.LastIndexOf("_"));
                if (System.IO.File.Exists(BelroTo.GetMapPath(trueMap + "/daynightcycle" + variant + ".json")))
                {
                    Engine.Log(LogType.Info, "found day night cycle variant " + variant);
                    worldData = trueMap;
                    SuperKludge.DayNightVariant = variant;
                }
            }


            if (GrassEnabled)
            {
                Grass.EnableGrass(true);
            }

            MapFile mapFile;
            try
            {
                mapFile = new MapFile();

                // generate builds the map through the game; blank uses an empty map only when no
                // blank.fxmap exists, so a saved file takes precedence; any other name loads
                // name.fxmap.
                if (worldData == "generate")
                {
                    BelroTo.Game.GenerateMap(mapFile);
                }
                else if (worldData == "blank" && !System.IO.File.Exists(BelroTo.GetMapPath(worldData + ".fxmap")))
                {
                    mapFile.LoadBlank();
                }
                else
                {
                    mapFile.Load(BelroTo.GetMapPath(worldData + ".fxmap"), false);
                }
            }
            catch (Exception e)
            {
                // Any exception while creating or loading the MapFile ends the program here, and
                // nothing after this point runs, although grass may already have been enabled
                // above.
                Engine.Log(LogType.Fatal,
                  $"Failed to load map {worldData}: {e}"
                );
                BelroTo.End();
                return;
            }

            Engine.Log(LogType.Info, "loading file... DONE");
            sw.Stop();

            Game.Message("Loading map took" + (sw.ElapsedMilliseconds / 1000f));
            // The same stopwatch is reset and restarted so each later stage is timed on its own,
            // reported in seconds as milliseconds divided by 1000.
            sw.Reset();
            sw.Start();
            // This is the name with any day-night suffix removed, since worldData was replaced by
            // the base map name above.
            SuperKludge.MapName = worldData;

            // The bounds extend 1000 units below and above the map on Z, e.g. a map spanning Z
            // from 0 to 50 gives a world from -1000 to 1050.
            MinBound = mapFile.Min + new Vector3(0f, 0f, -1000f);
            MaxBound = mapFile.Max + new Vector3(0f, 0f, 1000f);

            World.Create(MinBound, MaxBound);

            SuperKludge.UpdateLodFactor();

            Engine.Log(LogType.Info, "creating world... DONE");
            sw.Stop();

            Game.Message("Creating world took " + (sw.ElapsedMilliseconds / 1000f));
            sw.Reset();

            // The terrain, tile and grass stages all run only for maps that have terrain.
            if (mapFile.Terrain != null)
            {
                sw.Start();

                World.Scene.CreateTerrain(mapFile.Terrain.TileCount, mapFile.Terrain.Size, mapFile.Terrain.Offset);

                Engine.Log(LogType.Info, "creating terrain... DONE");

                foreach (var tile in mapFile.Terrain.Tiles)
                {
                    // Each tile uses its preloaded material when one is set and otherwise looks
                    // one up by name with TryGet, while physics materials are resolved with Get;
                    // EndUpdate with the materials flag runs once the tile is built.
                    new TerrainTile(
                    World.Scene.Terrain,
                    tile.Key,
                    tile.Value.Resolution,
                    tile.Value.PreloadedMaterial ?? Assets.TryGet<Material>(tile.Value.Material),
                    tile.Value.PhysicsMaterials.Select(t => Assets.Get<PhysicsMaterial>(t)).ToArray(),
                    tile.Value.HeightData,
                    tile.Value.MaterialData)
                    {
                        PhysicsInteractions = PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.Terrain),
                    }.EndUpdate(TerrainTileUpdateFlags.Materials);
                }

                Engine.Log(LogType.Info, "creating tiles... DONE");
                sw.Stop();

                Game.Message("Creating tiles took " + (sw.ElapsedMilliseconds / 1000f));
                sw.Reset();

                sw.Start();

                Grass.LoadGrass(mapFile);

                Engine.Log(LogType.Info, "creating grass... DONE");
                sw.Stop();

                Game.Message("Creating grass took " + (sw.ElapsedMilliseconds / 1000f));
                sw.Reset();
            }

            // Outside the map editor, props are handed to PropChunker; the editor spawns every
            // prop directly and attaches its metadata.
            if (BelroTo.Game.Name != "MapEditor")
            {
                PropChunker.SpawnProps(mapFile);
            }
            else
            {
                foreach (MapProp mapProp in mapFile.Props)
                {
                    try
                    {
                        // A prop whose blueprint lookup or spawn throws is skipped without
                        // logging, and the loop moves on to the next one.
                        Prop prop = SuperKludge.SpawnProp(mapProp.Transform, Assets.Get<Blueprint>(mapProp.Blueprint));

                        ProcessPropMetaData(mapProp, prop);
                    }
                    catch
                    {
                    }
                    }
                }

            Engine.Log(LogType.Info, "creating props... DONE");

            // Dedicated servers open no window; otherwise a 5000 by 5000 container widget at the
            // origin becomes the window's UserData and is added to the window.
            if (!Game.IsDedicatedServer)
            {
                World.Window.Open();
                World.Window.UserData = new ContainerWidget() { Size = new Vector2(5000, 5000), Position = new Vector2() };
                World.Window.AddWidget((World.Window.UserData as ContainerWidget));
            }
            
            // Trails are loaded only when the map file has any.
            if (mapFile.Trails != null)
            {
                Trail.TrailManager.LoadTrails(mapFile);
                Engine.Log(LogType.Info, "creating trails... DONE");
            }

            // Only these games keep the MapFile after loading; for others, LoadedMapFile is left
            // unchanged.
            if (BelroTo.Game.Name == "MapEditor" || BelroTo.Game.Name == "MoviePlayer" || BelroTo.Game.Name == "MainMenu")
                LoadedMapFile = mapFile;
        }

        /// <summary>
        /// Wraps a map prop's metadata in a PropMetaData and sets it as the prop's UserData,
        /// replacing any UserData the prop had.
        /// </summary>
        public static void ProcessPropMetaData(MapProp mapProp, Prop prop)
        {
            // A null prop, or a map prop with no metadata entries, is left as it is.
            if (mapProp.Metadata.Count == 0 || prop == null)
                return;

            var metadata = new PropMetaData();

            metadata.Metadata = mapProp.Metadata;

            prop.UserData = metadata;
        }
    }




}
