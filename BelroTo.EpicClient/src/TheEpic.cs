/*
 * Game mode entry point. The constructor stores the instance in the static Self. Start builds the
 * map, network data, grid, actions, camera and GUI panels, shows the paused panel and schedules
 * LoadGui for the next battle frame. LoadGui detaches itself, builds the GUI managers, adds the
 * panels, links tile lookup for visibility checks and starts a per-frame Escape check. The static
 * helpers read through Self.Data, so they work only after Start has created it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Common.Common.Helpers;
using BelroTo.Common.Master.Dto.Epic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.EpicClient.EpicSignalR;
using BelroTo.EpicClient.TheEpic.GUI;
using BelroTo.EpicClient.TheEpic.GUI.Elements;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.GameEntities;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui;
using BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using PGNapoleonics.HexUtilities.Pathfinding;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic
{
    internal class TheEpic : Gamemode
    {
        public EpicMapCamera Camera;
        public EpicMap Map;
        public EpicNetworkData Data;
        public EpicGrid Grid;
        public EpicActions Actions;
        public TheEpicGui Gui;
        public EpicTooltip EpicTooltip;
        public EpicPausedPanel EpicPausedPanel;
        public TheEpicGuiWindow GuiWindow;

        /// <summary>
        /// Set by the constructor; when several instances are constructed, the last one wins.
        /// </summary>
        public static TheEpic Self;

        public DynamicRenderBatch.DynamicTemplate DynamicTemplate;

        public static bool ShowMessages;

        public TheEpic()
        {
            Helper.Stopwatch("epicLaunch", false, "start");
            Name = "The Epic";
            Self = this;
        }

        public void Start()
        {
            Helper.Stopwatch("epicLaunch", false, "start");

            DebugHelper.AddMessage = o => DebugMessage.List(o);
            // Expects an object array of string, bool and string; any other shape fails the casts.
            DebugHelper.Stopwatcher = o => Helper.Stopwatch((string)o[0], (bool)o[1], (string)o[2]);

            Map = new EpicMap();
            Data = new EpicNetworkData();
            Grid = new EpicGrid();
            Actions = new EpicActions();

            // Registration runs right after Data is created and before the cameras and GUI are
            // built.
            Data.Register();

            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicCamera = new Camera(true);

            Camera = new EpicMapCamera();
            Camera.SetTheEpicCamera(new Transform(new Vector3(0, 0, 1000)), 1000f);

            Gui = new TheEpicGui();
            GuiWindow = new TheEpicGuiWindow();

            EpicTooltip = new EpicTooltip();
            EpicPausedPanel = new EpicPausedPanel();

            // The paused panel shows a deadline one day after the current UTC time.
            EpicPausedPanel.Paused("Test Mode", DateTime.UtcNow + new TimeSpan(1, 0, 0, 0));

            DelayedActionController = new DelayedActionController();

            Helper.Stopwatch("epicLaunch", false, "start finished");
            // LoadGui is attached to the battle frame event; its first call detaches it again with
            // false, so the GUI setup runs once.
            BattleEvent.BattleFrameStarted(LoadGui, true);
        }

        void LoadGui(float time)
        {
            Helper.Stopwatch("epicLaunch", false, "loadgui");
            BattleEvent.BattleFrameStarted(LoadGui, false);

            // UserData is cleared before the new GuiManager is built on the same window.
            World.Window.UserData = null;

            NewGui = new GuiManager(World.Window, true);
            NewGui.OnButtonClickedHACK += SoundSystem.PlaySoundEvent;

            GuiManager = new GuiControls.GuiManager(World.Window);

            DebugMessagesManager = new DebugMessage(0, 5, 40, 15.0d, 2.3f, 90, 1.3f);
            DebugMessage.DefaultColor = GuiColor.Orange;

            NewGui.Add(Gui);
            NewGui.Add(GuiWindow);
            NewGui.Add(EpicTooltip);
            NewGui.Add(EpicPausedPanel);
            NewGui.MouseEnabled = true;

            // Visibility checks get tiles from this game mode's terrain map.
            VisibilityHelper.GetTile = GetTile;

            BattleEvent.BattleFrameStarted(CheckEsc, true);
            Helper.Stopwatch("epicLaunch", false, "loadgui finished");
        }

        private global::BelroTo.Common.Master.Epic.ITile GetTile(global::BelroTo.Common.HexagonMap.CubeCoordinates cubeCoordinates)
        {
            // Returns null when no hex exists at the converted coordinates.
            return Grid.TerrainHexMap.GetHexByCoordinate((DiscretePointDto)cubeCoordinates)?.Tile;
        }

        void CheckEsc(float time)
        {
            // Escape marks the map unloaded, deactivates the camera and issues the "end" console
            // command.
            if (InputHandler.KeyClicked(KeyCode.Escape))
            {
                Map.MapLoaded = false;
                ((CustomCamera)Camera).Deactivate();
                ConsoleCommand.Engine_ConsoleCommand("end");
            }
        }


        #region static helpers

        public static TType Entity<TType>(long id) where TType : class
        {
            return Self.Data.GetEntity<TType>(id);
        }

        /// <summary>
        /// Null ids yield nothing, and ids with no matching entity are skipped.
        /// </summary>
        public static IEnumerable<TType> Entities<TType>(IEnumerable<long> ids) where TType : class
        {
            if (ids == null) yield break;
            foreach (var id in ids)
            {
                var entity = Self.Data.GetEntity<TType>(id);
                if (entity != null)
                    yield return entity;
            }
        }

        public static IList<TType> Entities<TType>() where TType : class
        {
            // Returns a new list of the dictionary's current values.
            return Self.Data.GetDictionary<TType>().Values.ToList();
        }

        public static DateTime FromTick(long tick)
        {
            var data = Self.Data;
            // LastTick plus TickTime times the tick distance. With TickTime = 10 s, ElapsedTicks =
            // 50 and tick = 53, the result is LastTick + 30 s; earlier ticks give earlier times.
            // The result is converted to local time.
            return (data.TickInfo.LastTick + TimeSpan.FromTicks(data.MyInstance.TickTime.Ticks * (tick - data.TickInfo.ElapsedTicks))).ToLocalTime();
        }

        public static DateTime FromTurn(long turn)
        {
            var data = Self.Data;
            // One turn lasts TickTime * TurnTime. With 10 s and 6, turn ElapsedTurns + 2 maps to
            // LastTurn + 120 s, in local time.
            return (data.TickInfo.LastTurn + TimeSpan.FromTicks(Self.Data.MyInstance.TickTime.Ticks * Self.Data.MyInstance.TurnTime * (turn - data.TickInfo.ElapsedTurns))).ToLocalTime();
        }

        public static int TicksLeft()
        {
            var data = Self.Data;
            // Returns 0 while tick info or instance data is not yet available.
            if (data?.TickInfo == null)
                return 0;
            if (data?.MyInstance == null)
                return 0;
            // With TurnTime = 6 and ElapsedTicks = 14, 14 % 6 = 2 gives 4 left. Exactly on a turn
            // boundary it gives 6, not 0.
            return data.MyInstance.TurnTime - (data.TickInfo.ElapsedTicks % data.MyInstance.TurnTime);
        }

        #endregion

    }
}
