/*
 * Runs the strategic map as a single-player game mode on a square terrain with a hex grid, data
 * model, fog of war and props. Start builds the grid and model for a data center id and launches
 * the "generate" session. GenerateMap then builds terrain, fog of war and props. BattleFirstFrame
 * sets lighting and fog, creates the UI from grid, model and fog of war, and starts the model.
 * StartWithDataCenterGuess switches to this mode and picks a data center before calling Start,
 * possibly after a matchmaking lookup. ClientCleanupOnQuit resets camera, input and barracks flags
 * on leaving.
 */
using System;
using System.Linq;
using BelroTo.Mod.Systems.StrategicMap;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using static BelroTo.Sdk.Internals.World;

namespace BelroTo.Mod.GameModes.StrategicMap
{
    class StrategicMapGameMode : Gamemode
    {
        StrategicMapTerrain terrain;
        StrategicMapHexGrid hexGrid;
        /// <summary>
        /// With offset -500 and size 1000, the terrain covers -500 to 500 on both axes; the grid
        /// and the terrain get these same values.
        /// </summary>
        Vector2 terrainOffset = new Vector2(-500, -500);
        const float terrainSize = 1000;

        StrategicMapUI ui;

        StrategicMapDataModel model;
        StrategicMapProps props;
        StrategicMapFogOfWar fogOfWar;

        float hazeDensity = 0.0017f;
        float hazeFallOff = 0.05f;
        float fogHeight = 70;

        /// <summary>
        /// Static; Start sets it, and BattleFirstFrame passes it to the UI.
        /// </summary>
        public static bool FromGameServer = false;
        
        public StrategicMapGameMode()
        {
            Name = "StrategicMap";
        }

        /// <summary>
        /// Builds the hex grid and data model, then starts the single-player session. GenerateMap
        /// and BattleFirstFrame read the grid and model, and BattleFirstFrame FromGameServer, so all
        /// must be set before StartSingleplayer runs.
        /// </summary>
        public void Start(int dataCenterID, bool fromGameServer)
        {
            hexGrid = new StrategicMapHexGrid(terrainOffset, terrainSize);

            model = new StrategicMapDataModel(dataCenterID);
            
            FromGameServer = fromGameServer;
            BelroTo.StartSingleplayer("generate");
            SoundSystem.PlayStrategicMapAmbience();

        }

        public static void StartWithDataCenterGuess(bool fromGameServer)
        {
            // The current network mode is ended and this mode switched in first, so every path
            // below can cast My.Gamemode to StrategicMapGameMode.
            BelroTo.EndCurrentNetworkGameMode(false);
            Gamemode.SwitchGamemode(typeof(StrategicMapGameMode));

            // A game server's last data center is tried first when coming from one. Otherwise, or
            // if it is unknown, the clan's preferred one is used; -1 throughout means none was
            // found.
            int dataCenterID = fromGameServer ? BelroTo.LastConnectedDataCenterID : -1;
            if(dataCenterID == -1)dataCenterID = My.Barracks?.ClanController?.GetPreferredDataCenterID() ?? -1;

            if (dataCenterID == -1)
            {
                // The three callbacks share the dataCenterID local. StartZeroOne and
                // StartClosestServer start only while it is still -1, so they skip once another
                // callback has set it.
                Action StartZeroOne = () =>
                {
                    if (dataCenterID == -1)
                    {
                        dataCenterID = 1;
                        ((My.Gamemode as StrategicMapGameMode)).Start(dataCenterID, fromGameServer);
                    }
                };

                Action StartRegion = () =>
                {
                    // Matches the configured region name to a data center name, ignoring case; an
                    // empty or "Default" preference, or no match, starts nothing here.
                    if (!string.IsNullOrEmpty(ManualConfig.MyConfig.RegionPreference) && ManualConfig.MyConfig.RegionPreference != "Default")
                    {
                        dataCenterID = MatchmakingPinger._dataCentersInfo?.FirstOrDefault(d => string.Equals(d.Name, ManualConfig.MyConfig.RegionPreference, StringComparison.InvariantCultureIgnoreCase))?.Id ?? -1;

                        if (dataCenterID != -1)
                        {
                            ((My.Gamemode as StrategicMapGameMode)).Start(dataCenterID, fromGameServer);
                        }
                    }
                };

                Action StartClosestServer = () =>
                {
                    if (dataCenterID == -1)
                    {
                        // Picks the key with the lowest value, so entries {2: 80, 5: 35} give id
                        // 5; with no entries the id falls back to 1.
                        if (dataCenterID == -1) if (MatchmakingPinger._serverPingLocations?.Count > 0) dataCenterID = MatchmakingPinger._serverPingLocations.OrderBy(d => d.Value).FirstOrDefault().Key;

                        if (dataCenterID == -1) dataCenterID = 1;
                        ((My.Gamemode as StrategicMapGameMode)).Start(dataCenterID, fromGameServer);
                    }
                };
                
                MatchmakingPinger.UseOrFetch(() => { StartRegion(); }, () => { StartZeroOne(); }, () => { StartClosestServer(); });

                // Returns so the direct Start below doesn't run; on this path, starting happens
                // only inside the callbacks.
                return;
                
            }

            ((My.Gamemode as StrategicMapGameMode)).Start(dataCenterID, fromGameServer);
        }

        public override void ClientCleanupOnQuit()
        {
            Game.Message("StrategicMap: ClientCleanupOnQuit", uint.MaxValue);
            base.ClientCleanupOnQuit();
            // ui is null when quitting before BattleFirstFrame has created it.
            ui?.CleanupOnQuit();

            // Turns the overview camera off and sets the control, attack, input and barracks flags
            // back to their usable values.
            OverviewMapCamera.TurnOff();
            PlayerControl.EnableControl = true;
            PlayerControl.EnableAttacks = true;
            InputHandler.InputLocked = false;
            PlayerControl.SupressCharacterInputs = false;
            InputHandler.InputPermanentlyLocked = false;
            My.Barracks.SupressBarracksOpenning = false;

            SoundSystem.StopStrategicMapAmbience();
        }


        public override void BattleFirstFrame(float time)
        {
            base.BattleFirstFrame(time);

            Window window = new Window();
            window.BackgroundTint = Color.Transparent.Value;
            window.IsSolid = false;
            
            var environmentTexture = Assets.Get<Texture>("/core/env/env_plain_2_sunset");
            var environmentTexture2 = Assets.Get<Texture>("/core/env/env_plain_2_sunset");
            var irradianceTexture = Assets.Get<Texture>("/core/env/irr_plain_2_sunset");
            var irradianceTexture2 = Assets.Get<Texture>("/core/env/irr_plain_2_sunset");

            World.View.SetAmbientLighting(new Rgb(16, 16, 20).ToVector4(), environmentTexture, environmentTexture2, irradianceTexture, irradianceTexture2);
            SetLighting(new Vector3(-0.577f, 0.577f, -0.577f), new Vector4(1, 0.6f, 0.6f, 1), ManualConfig.MyConfig.MoonDirection, ManualConfig.MyConfig.MoonColor.ToVector4());
            
            World.View.SetFog(0, new Rgb(4, 4, 4).ToVector4(), fogHeight, 1);
            World.View.SetHaze(0, new Rgb(4, 4, 4).ToVector4(), new Rgb(4, 4, 4).ToVector4(), 1);

            // fogOfWar comes from GenerateMap, so that must have run first; the model starts only
            // once the UI exists.
            ui = new StrategicMapUI(hexGrid, model, fogOfWar, FromGameServer);
            model.Start();
        }

        public override void Battle_Started()
        {
            base.Battle_Started();
            
            // A fresh camera whose update runs each frame; the overview camera is then bounded to
            // -300..300, -400..250 and -100..100 on its three axes.
            LogicCamera = new Camera(false);
            BattleEvent.BattleFrameStarted(LogicCamera.BasicCameraUpdateFrameStart);

            OverviewMapCamera.TurnOn(Vector3.Zero, new Vector3(-300, -400, -100), new Vector3(300, 250, 100), Vector3.Forward, Vector3.Right, 120, 120, 60, true, false, false, 45f);
        }


        public override void GenerateMap(MapFile mapFile)
        {
            base.GenerateMap(mapFile);

            // The terrain uses the grid built in Start, fog of war needs the terrain, and props
            // need both, so this construction order is fixed.
            terrain = new StrategicMapTerrain(mapFile, hexGrid, terrainOffset, terrainSize);
            fogOfWar = new StrategicMapFogOfWar(hexGrid, model, terrain);
            props = new StrategicMapProps(hexGrid, model, terrain, fogOfWar);

            // Props are told whenever the fog changes; the terrain is committed only after all
            // three are built.
            fogOfWar.OnFogChanged += props.FogChanged;

            terrain.Commit();
        }
    }
}
