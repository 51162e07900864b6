/*
 * Runs a development game mode that sets up a battle's game logic and gives client users a
 * keyboard-driven overlay for switching between test tools. On clients, Battle_Started registers
 * CheckDevInput for every frame; it builds the overlay label once, then refreshes it, and the
 * label's text callback both reads keys and returns the active tool's help text. DevMode decides
 * which tool object supplies that text, so a mode and its tool object are set together. Map files
 * are backed up and restored as gzip copies whose write times match their sources, which lets
 * CheckMapUpdateMelee spot the stored copy of the current map by timestamp. Three nested network
 * actions carry camera overrides, skeleton changes and colour changes between server and clients.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.GZip;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

// ReSharper disable once CheckNamespace
namespace BelroTo.Mod
{
    class Development:Gamemode
    {
        #region Fields

        /// <summary>
        /// Overlay panel built on the first CheckDevInput call on a client; null means it still has
        /// to be built, and Battle_Started resets it to null.
        /// </summary>
        private GuiPanel _devInput;
        /// <summary>
        /// Chooses which branch of DevelopmentContextualText supplies the overlay text; new modes
        /// can only be picked from None.
        /// </summary>
        public DevModeType DevMode;
        public PropPlacement PropPlacement;
        public TerrainEditing TerrainEditing;
        public HitTest HitTest;
        public ConstructionTest ConstructionTest;
        public EpicCameraTest EpicCameraTest;
        public RoadTest RoadTest;
        public MovieMode MovieMode;
        public ArmorCheck ArmorCheck;
        public AnimationCheck AnimationCheck;
        public GuiTest GuiTest;
        public BodyMorph BodyMorph;

        public bool ShowHelp;
        /// <summary>
        /// Static World.Time of the first edit since the last reset, or 0 when nothing is edited;
        /// shared by every instance and only written by SetEdited and Battle_Started.
        /// </summary>
        public static float LastAutoSave;
        public static bool Edited;

        public enum DevModeType
        {
            None=0, HitTest, PropPlacement, TerrainEditing, MapLoaded,
            MovieMode, ArmorCheck,AnimationCheck,GuiTest,BodyMorph
        }

        public AbstractNetmsgAction OverrideCamera;
        public AbstractNetmsgAction SetAgentSkeleton;
        public AbstractNetmsgAction SetAgentColor; 

        #endregion

        #region Battle Events

        public Development()
        {
            Name = "Development";
        }

        /// <summary>
        /// Sets the mode back to a blank state and builds a fresh set of logic objects for each
        /// battle. The cross-links after construction need every logic object to exist first, so
        /// they must stay below all the constructors.
        /// </summary>
        public override void Battle_Started()
        {
            base.Battle_Started();

            Gui.Message("Welcome to " + Name);
            _devInput = null;
            DevMode = DevModeType.None;
            PropPlacement = null;
            TerrainEditing = null;
            HitTest = null;
            MovieMode = null;

            LogicRespawnSteady = new RespawnSteady(false);
            LogicAgentAi = new AgentAi();
            LogicWeaponDamageSystem = new WeaponDamageSystem();
            LogicCombat = new Combat();
            LogicMovement = new Movement();
            LogicWeaponData = new WeaponData();
            LogicItems = new Items();
            LogicPlayerControl = new PlayerControl();
            LogicPropAnimation = new PropAnimation();
            LogicCarryAgents = new CarryAgents();
            LogicCamera = new Camera(false);
            DebugMessagesManager = new DebugMessage(1.0f, 1.0f, 40, 15.0d, 2.3f, 90, 1.3f);

            LastAutoSave = 0;

            LogicRespawnSteady.LogicWeaponDamageSystem = LogicWeaponDamageSystem;
            LogicRespawnSteady.LogicWeaponAi = LogicAgentAi;
            LogicAgentAi.LogicRespawnSteady = LogicRespawnSteady;
            LogicWeaponDamageSystem.LogicAgentAi = LogicAgentAi;

            OverrideCamera = new OverrideCameraNetworkAction();
            SetAgentSkeleton = new SetAgentSkeletonNetworkAction();
            SetAgentColor = new SetAgentColorNetworkAction();


            // Only clients get the per-frame input hook, a player data entry and a ClientEntity;
            // ToggleShowHelp relies on ClientEntity, so it works only on clients. A dedicated
            // server has no overlay and starts straight in movie mode.
            if (!Game.IsDedicatedServer)
            {
                BattleEvent.BattleFrameStarted(CheckDevInput, true);
                Network.MyPlayer.GetOrCreate<PlayerData>();
                ClientEntity = new ClientEntity();
                
                LogicShowPlayerName = new ShowPlayerName(
                    delegate { return true; },
                    delegate { return GuiColor.Green.Value; }
                );
             }
            else
            {
                DevMode = DevModeType.MovieMode;
                MovieMode = new MovieMode();
            }

            // Team 0 is the unassigned team, built with a false flag; teams 1 and 2 use the
            // constructor's default for that flag.
            Teams = new[]
            {
                new Team(0, "unassigned", false),
                new Team(1, "Team 1"),
                new Team(2, "Team 2")
            };

        }

        /// <summary>
        /// Dictionary-based handler that applies a colour code to an agent, and only when the
        /// message comes from the server. A missing "id" or "color" key throws
        /// KeyNotFoundException, and a value that is not a boxed int throws InvalidCastException.
        /// </summary>
        private void ReceiveSetAgentColor(Dictionary<string, object> args, Player player, NetmsgConnection connection)
        {
            if(connection != NetmsgConnection.Server) return;

            var agentId = (int)args["id"];
            var agentColor = (int)args["color"];
            var agent = World.GetAgentById(agentId);
            // Codes 0, 1 and 2 map to fixed colour values; any other code leaves the agent
            // unchanged.
            switch (agentColor)
            {
                case 0:
                    agent.Get<HumanAgentData>().SetColor(uint.MaxValue);
                    break;
                case 1:
                    agent.Get<HumanAgentData>().SetColor(0xFF0000);
                    break;
                case 2:
                    agent.Get<HumanAgentData>().SetColor(0xFFFF00);
                    break;
            }            
        }

        /// <summary>
        /// Same server-only check as the colour handler; the "msg" string is passed to
        /// HumanAgentData.SetUserDataBySkeleton for the agent with the given id.
        /// </summary>
        private void ReceiveSetAgentSkeleton(Dictionary<string, object> args, Player player, NetmsgConnection connection)
        {
            if (connection != NetmsgConnection.Server) return;
            
            var agentId = (int) args["id"];
            var agent = World.GetAgentById(agentId);
            HumanAgentData.SetUserDataBySkeleton(agent, (string)args["msg"]);
        }

        /// <summary>
        /// A server sends the current viewer transform and the two camera values to every
        /// initialized client except itself. A client sends them to the server, whose
        /// OverrideCameraNetworkAction handler passes them on to the other clients.
        /// </summary>
        private void SendOverrideCamera()
        {
            if (Network.IsServer)
                OverrideCamera.SendToInitializedClientsExcludeServer(
                    Camera.ViewerPosition,
                    LogicCamera.GetCameraHack(true),
                    LogicCamera.GetCameraHack(false));
                else OverrideCamera.SendToServer(
                    Camera.ViewerPosition,
                    LogicCamera.GetCameraHack(true),
                    LogicCamera.GetCameraHack(false));
        }

        /// <summary>
        /// Called once per battle frame. On clients, Up and Down change EpicDistance in steps of
        /// 100, clamped to the range 100–100000000. For example, from 150, Down gives 50, which is
        /// clamped to 100.
        /// </summary>
        private void CheckDevInput(float time)
        {
            if (!Game.IsDedicatedServer)
            {
                if (InputHandler.KeyClicked(KeyCode.Down))
                {
                    ManualConfig.MyConfig.EpicDistance = Mathf.Clamp(ManualConfig.MyConfig.EpicDistance - 100,
                        100, 100000000);
                    Profile.Message("epicDistance: " + ManualConfig.MyConfig.EpicDistance, GuiColor.Green.Value);
                }
                if (InputHandler.KeyClicked(KeyCode.Up))
                {
                    ManualConfig.MyConfig.EpicDistance = Mathf.Clamp(ManualConfig.MyConfig.EpicDistance + 100,
                        100, 100000000);
                    Profile.Message("epicDistance: " + ManualConfig.MyConfig.EpicDistance, GuiColor.Green.Value);
                }

                // Builds the overlay once. On later frames Refresh re-evaluates the label's
                // TextFunction, and that call runs all of DevelopmentContextualText's key
                // handling.
                if (_devInput == null)
                {
                    GuiPanel panel = new GuiPanel();
                    panel.HorizontalAlignment = GuiHorizontalAlignment.Left;
                    panel.VerticalAlignment = GuiVerticalAlignment.Top;
                    panel.Position = new GuiPoint(0, 0);
                    GuiVBoxLayout root = new GuiVBoxLayout()
                    {
                        HorizontalAlignment = GuiHorizontalAlignment.Left,
                        VerticalAlignment = GuiVerticalAlignment.Top
                    };

                    // The label's text comes from DevelopmentContextualText every time it is
                    // evaluated, not from the "test" string given here.
                    var text = new GuiLabel("test")
                    {
                        VerticalAlignment = GuiVerticalAlignment.Top,
                        HorizontalAlignment = GuiHorizontalAlignment.Left,
                        Size = new GuiSize(40, 100),
                        TextFunction = DevelopmentContextualText,
                        BackColor = new GuiColor(0),
                        Position = new GuiPoint(0, 0),
                        TextHorizontalAlignment = TextHorizontalAlignment.Left,
                        TextVerticalAlignment = TextVerticalAlignment.Top
                    };

                    root.AddChild(text);
                    panel.Layout = root;
                    GuiManager.AddControl("development", panel);
                    GuiManager.ShowControl("development", false);
                    _devInput = panel;
                }
                else _devInput.Refresh();
            }
        }

        #endregion

        /// <summary>
        /// With edit true, only the first call after a reset records the time, so later edits keep
        /// the original timestamp. With edit false, both values go back to their reset state. If
        /// edit is true and Edited is already true, neither branch runs.
        /// </summary>
        public static void SetEdited(bool edit = true)
        {
            if (!Edited & edit)
            {
                LastAutoSave = (float)World.Time;
                Edited = true;
            }
            else if (!edit)
            {
                LastAutoSave = 0;
                Edited = false;
            }
        }

        /// <summary>
        /// Serves as the overlay label's text callback, so it runs on every refresh and also
        /// handles key input. "F1" is the default text, and it stays in place for body-morph mode,
        /// which sets no text of its own.
        /// </summary>
        private string DevelopmentContextualText()
        {
            // switch help on/off
            var text = "F1";
            if (InputHandler.KeyClicked(KeyCode.F1))
            {
                ToggleShowHelp(!ShowHelp);
            }

            // set camera on server if desired
            if (!Game.IsDedicatedServer && InputHandler.KeyDown(KeyCode.Decimal))
                SendOverrideCamera();

            // if window isn't on top, don't go off generating log entries
            // in the external console window
            if (!World.Window.OnTop)
                return "console";
            
            // logic camera set
            if (InputHandler.KeyDown(KeyCode.L) && InputHandler.KeyDown(KeyCode.LeftControl) && InputHandler.KeyDown(KeyCode.LeftShift))
            {
                // Ctrl+Shift+L sets the focal length to the distance from the camera to its ground
                // point, or to a raycast-hit prop when that prop is closer. For example, with
                // ground at 40 and a prop at 25, the focal length becomes 25.
                var groundTransform = Helper.GetCameraGroundPoint(true);
                var focalDistance = GeomHelper.GetDistance(Camera.ViewerPosition.Translation, groundTransform.Translation);
                ManualConfig.MyConfig.FocalLense = focalDistance;
                var prop = PropsHelper.ReturnPropByRaycast(Camera.ViewerPosition);
                if (prop != null)
                {
                    var propdistance = GeomHelper.GetDistance(Camera.ViewerPosition.Translation, prop.Position.Translation);
                    if (propdistance < focalDistance)
                    {
                        ManualConfig.MyConfig.FocalLense = propdistance;
                    }
                }
            }
            else if (InputHandler.KeyDown(KeyCode.L) && InputHandler.KeyDown(KeyCode.LeftControl))
            {
                // Ctrl+L without Shift turns the camera to look the opposite way, by aiming at a
                // point one unit behind its current position.
                Camera.ViewerPosition.LookAt(Camera.ViewerPosition.Translation - Camera.ViewerPosition.Forward);
            }

          
            // top level context
            if (DevMode == DevModeType.None)
            {
                if (InputHandler.KeyClicked(KeyCode.Number1))
                {
                    DevMode = DevModeType.HitTest;
                    HitTest = new HitTest(LogicAgentAi);
                }
                if (InputHandler.KeyClicked(KeyCode.Number2))
                {
                    DevMode = DevModeType.PropPlacement;
                    ConstructionTest = new ConstructionTest(true);
                    _devInput.Refresh();                  
                }
                if (InputHandler.KeyClicked(KeyCode.Number3))
                {
                    DevMode = DevModeType.TerrainEditing;
                    RoadTest = new RoadTest();
                    _devInput.Refresh();                  
                }
                if (InputHandler.KeyClicked(KeyCode.Number4))
                {
                    DevMode = DevModeType.MovieMode;
                    EpicCameraTest = new EpicCameraTest();
                    _devInput.Refresh();                 
                }
                if (InputHandler.KeyClicked(KeyCode.Number5))
                {
                    DevMode = DevModeType.ArmorCheck;
                    ArmorCheck = new ArmorCheck();
                }
                if (InputHandler.KeyClicked(KeyCode.Number6))
                {
                    DevMode = DevModeType.AnimationCheck;
                    AnimationCheck = new AnimationCheck(LogicAgentAi);
                }
                if (InputHandler.KeyClicked(KeyCode.Number8))
                {
                    DevMode = DevModeType.GuiTest;
                    GuiTest = new GuiTest();
                }
                if (InputHandler.KeyClicked(KeyCode.Number9))
                {
                    DevMode = DevModeType.BodyMorph;
                }
                text = "[F1] Toggle Help\n[0] None\n[1] Hit Test Mode\n[2] " +
                       "Construction Demo\n[3] Road Tool\n[4] Movie Mode\n[5] Armor Check\n[6] Animation Check\n[8] Radial GUI\n[9] Body Morph Test\n";
            }
            else if (DevMode == DevModeType.HitTest)
            {
                text = HitTest.ContextualString();
            }
            else if (DevMode == DevModeType.AnimationCheck)
            {
                text = AnimationCheck.ContextualString();
            }
            else if (DevMode == DevModeType.GuiTest)
            {
                text = GuiTest.ContextualString();
            }
            else if (DevMode == DevModeType.MovieMode)
            {
                text = EpicCameraTest.ContextualString();
            }
            else if (DevMode == DevModeType.BodyMorph)
            {
            }
            else if (DevMode == DevModeType.PropPlacement)
            {
                text = ConstructionTest.ContextualString();
            }
            else if (DevMode == DevModeType.TerrainEditing)
            {
                text = RoadTest.ContextualString();
            }
                // if map was loaded, activate this context menu
            else if (DevMode == DevModeType.MapLoaded)
            {
                text = "Map load successful. quit and rehost to see changes!\n\nPress F12 to reload textures if you want";
            }
            else text = "";


            return text;
        }

        /// <summary>
        /// Shows or hides every GUI object of the client entity together; it needs the ClientEntity
        /// created in Battle_Started.
        /// </summary>
        public void ToggleShowHelp(bool show)
        {
            ShowHelp = show;
            foreach (var guiObject in ClientEntity.Gui.Objects)
            {
                guiObject.Show = ShowHelp;
            }
        }


        /// <summary>
        /// Saves (load false) or restores (load true) a map and its folder as gzip copies per
        /// player. With mapName "forest" and playerName "p1", the main file goes to
        /// ParentPath/MapsBackup/forest/forest.p1.fxmap.gz. The other files go under
        /// MapsBackup/forest/p1/ with the same relative paths. Returns false for an empty map name
        /// or a missing backup.
        /// </summary>
        public bool BackupMapToMelee(string playerName, bool load = false, string mapName = null)
        {
            Gui.Message(playerName);
            Gui.Message(mapName); 
            // Without an explicit name, the map in SuperKludge.MapName is used; its length is then
            // checked, so an empty name ends the call before any file work.
            if (mapName == null) mapName = SuperKludge.MapName;
            if (mapName.Length == 0) return false;
            
            var editingmapPath = BelroTo.GetMapPath(mapName);

            var backupMapPath = ManualConfig.MyConfig.ParentPath +"/MapsBackup/" + mapName + "/";
            if (!load)
            {
                WriteGzipFile(editingmapPath + ".fxmap", backupMapPath + mapName + "." + playerName + ".fxmap");
            }
            else
            {
                if (!File.Exists(backupMapPath + mapName + "." + playerName + ".fxmap.gz"))
                {
                    Gui.Message("usermap " + playerName + " does not exist");
                    return false;
                }
                ReadGzipFile(backupMapPath + mapName + "." + playerName + ".fxmap", editingmapPath + ".fxmap");
            }

            if (!load)
            {
                // Saving walks the whole editing folder, skipping files ending in .gz or starting
                // with "_sync". Each file is written at the backup path plus the part of its path
                // after the editing map path.
                var files = Directory.GetFiles(Path.GetDirectoryName(editingmapPath + "/"), "*.*", SearchOption.AllDirectories);
                foreach (var filePath in files)
                {
                    if (filePath.EndsWith(".gz") || filePath.StartsWith("_sync")) continue;
                    WriteGzipFile(filePath, backupMapPath + playerName +filePath.Replace(editingmapPath, ""));
                }
            }
            else
            {
                // Restoring walks the player's backup folder and only takes .gz files. It strips
                // the backup folder and its separator from each path, and ReadGzipFile removes the
                // .gz ending from the output name.
                var backupDir = Path.GetDirectoryName(backupMapPath + playerName + "/");
                var files = Directory.GetFiles(backupDir, "*.*", SearchOption.AllDirectories);
                foreach (var filePath in files)
                {
                    if (!filePath.EndsWith(".gz") || filePath.StartsWith("_sync")) continue;
                    ReadGzipFile(filePath, editingmapPath + "/" + filePath.Replace(backupDir + Path.DirectorySeparatorChar, ""));
                }
            }
            return true;
        }


        /// <summary>
        /// Restores the named player's backup. It changes the mode to MapLoaded only when the
        /// restore succeeded, so the overlay shows the reload message, and ends any tool object
        /// still present.
        /// </summary>
        public void LoadMap(string userName, string mapName = null)
        {
            if (!BackupMapToMelee(userName, true, mapName)) return;
            DevMode = DevModeType.MapLoaded;
            // stop the props development.
            if (PropPlacement != null) PropPlacement.End();
            // stop the hitTest, if it ran for some reason.
            if (HitTest != null) HitTest.End();
            // stop the terrain editing, if it ran for some reason.
            if (TerrainEditing != null) TerrainEditing.End();
        }


        /// <summary>
        /// Compares the current map's UTC write time with each stored player copy. Because the gzip
        /// helpers copy write times, an equal time marks the backup of the current state. The
        /// player name is the second dot-separated part of the file name, e.g. "p1" from
        /// "forest.p1.fxmap.gz". The method returns silently when the map has no backup folder.
        /// </summary>
        private static void CheckMapUpdateMelee()
        {
            var editingmapPath = BelroTo.GetMapPath(SuperKludge.MapName);
            var backupMapPath = ManualConfig.MyConfig.ParentPath +"/MapsBackup/" + SuperKludge.MapName + "/";
            var mapTime = File.GetLastWriteTimeUtc(editingmapPath + ".fxmap");
            var foundNewer = false;
            var foundEqual = false;
            var equalName = "";

            if (!Directory.Exists(backupMapPath)) return;
            Gui.Message("current map version: \n" + File.GetLastWriteTime(editingmapPath + ".fxmap"), GuiColor.Green.Value);
            foreach (var file in Directory.EnumerateFiles(backupMapPath))
                if (file.EndsWith(".fxmap.gz"))
                {
                    var backupTime = File.GetLastWriteTimeUtc(file);
                    var filename = new FileInfo(file).Name;
                    var filenameSplit = filename.Split('.');
                    if (mapTime == backupTime)
                    {
                        foundEqual = true;
                        equalName = filenameSplit[1];
                    }
                    else if (mapTime < backupTime)
                    {
                        Gui.Message("newer map version available: \n" + filenameSplit[1] + " ('loadMap " + filenameSplit[1] + "')"
                                    + ", Date " + File.GetLastWriteTime(file), GuiColor.Red.Value);
                        foundNewer = true;
                    }
                    else if (mapTime > backupTime)
                    {
                        Gui.Message("older map version available: \n" + filenameSplit[1] + " ('loadMap " + filenameSplit[1] + "')"
                                    + ", Date " + File.GetLastWriteTime(file), GuiColor.Yellow.Value);
                        foundNewer = true;
                    }
                }
            // foundNewer is set by both the newer and the older branch, so this hint shows
            // whenever any differing copy exists. The final message depends only on whether a copy
            // with an equal time was found.
            if (foundNewer) Gui.Message("You can check out other versions \nby using the command 'loadMap (username)'");
            if (!foundEqual) Gui.Message("WARNING: your current version is NOT STORED! \nUsing that command will delete any changes made on your side", GuiColor.Red.Value);
                else Gui.Message("Your current version is backed up, \nyou can always revert to it by writing \n'loadMap " + equalName + "'", GuiColor.Green.Value);
        }


        /// <summary>
        /// Reads the whole input into a memory buffer of its exact length and writes it through a
        /// gzip stream to the output path, with ".gz" added if it is missing. Any folders the
        /// output needs are created first.
        /// </summary>
        private static void WriteGzipFile(string inPath, string outPath)
        {
            if (!outPath.EndsWith(".gz")) outPath = outPath + ".gz";
            Directory.CreateDirectory(new FileInfo(outPath).Directory.FullName); 
            MemoryStream streamIn;
            int len;
            using (var fileReader = File.OpenRead(inPath))
            {
                len = (int)fileReader.Length;
                streamIn = new MemoryStream(len);
                fileReader.Read(streamIn.GetBuffer(), 0, len);
                streamIn.Position = 0;
            }

            var streamOut = new GZipOutputStream(File.Open(outPath, FileMode.Create));
            streamOut.Write(streamIn.GetBuffer(), 0, len);
            streamOut.Close();
            // Timestamps are important for the sync-plugin to work!
            File.SetLastWriteTimeUtc(outPath, File.GetLastWriteTimeUtc(inPath));
        }


        /// <summary>
        /// Normalizes the paths so the input ends in ".gz" and the output does not, then
        /// decompresses the input into the output. The output gets the gzip file's write time,
        /// which WriteGzipFile had copied from the source, so a restored map keeps its original
        /// timestamp.
        /// </summary>
        private static void ReadGzipFile(string inPath, string outPath)
        {
            if(!inPath.EndsWith(".gz")) inPath= inPath + ".gz";
            if (outPath.EndsWith(".gz")) 
                outPath = outPath.Remove(outPath.Length - 3, 3);
            Directory.CreateDirectory(new FileInfo(outPath).Directory.FullName);
            using (Stream fileReader = File.OpenRead(inPath))
            {
                using (Stream streamIn = new GZipInputStream(fileReader))
                {
                    var fileStream = File.Open(outPath, FileMode.Create);
                    streamIn.CopyTo(fileStream);
                    fileStream.Close();
                    streamIn.Close();
                }
                fileReader.Close();
            }
            // Timestamps are important for the sync-plugin to work!
            File.SetLastWriteTimeUtc(outPath, File.GetLastWriteTimeUtc(inPath));
        }



        /// <summary>
        /// With "nature", props whose names contain tree, rock, stone, flora or grass are kept and
        /// snapped to the ground, and all others are removed. Any other argument, including null,
        /// removes every prop. The arrow is removed first in both cases.
        /// </summary>
        public void WipeMap(string additional = null)
        {
            PropsHelper.RemoveArrow();
            foreach (var prop in World.Props)
            {
                if (additional == "nature")
                {
                    if (prop.Name().Contains("tree") || 
                        prop.Name().Contains("rock") ||
                        prop.Name().Contains("stone") ||
                        prop.Name().Contains("flora") ||
                        prop.Name().Contains("grass"))
                    {
                        var tempTrans = prop.Position;
                        tempTrans = TransformHelper.GetAlignedToGround(tempTrans);
                        prop.Position = tempTrans;
                    }
                    else prop.Remove();
                }
                else prop.Remove();
            }

        }

        /// <summary>
        /// The created EpicCreateMap object is not kept, so only the effects of its constructor
        /// matter.
        /// </summary>
        internal void FillMap(string filename = null)
        {
            new EpicCreateMap(filename);
 
        }


        #region Network Actions
        /// <summary>
        /// Carries a transform and two integer camera values; each integer is sent with a bit count
        /// derived from 1000000 and an offset of -500000.
        /// </summary>
        private class OverrideCameraNetworkAction : AbstractNetmsgAction
        {
            private TransformNetworkElement _position;
            private IntNetworkElementBits _horizontal;
            private IntNetworkElementBits _vertical;

            public OverrideCameraNetworkAction()
            {
                _position = new TransformNetworkElement(this);
                _horizontal = new IntNetworkElementBits(this, Netmsg.CalculateMessageSize(1000000), -500000);
                _vertical = new IntNetworkElementBits(this, Netmsg.CalculateMessageSize(1000000), -500000);
            }

            public override string Name
            {
                get { return "overrideCamera"; }
            }

            /// <summary>
            /// The received integers are divided by 1000 before use, e.g. 1500 becomes 1.5. A
            /// server passes the raw integers on to the other clients before applying the values
            /// locally, so a client request reaches every client.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                float horiz = (_horizontal.Value) / 1000.0f;
                float vert = (_vertical.Value) / 1000.0f;
                if (Network.IsServer) SendToInitializedClientsExcludeServer(_position.Value, _horizontal.Value, _vertical.Value);
                BelroTo.Game.LogicCamera.SetCameraPos(_position.Value, horiz, vert);
            }
        }


        /// <summary>
        /// Sends an agent id (10 bits, offset -1) and a string, which receivers apply as skeleton
        /// data. Receivers ignore any message that does not come from the server.
        /// </summary>
        private class SetAgentSkeletonNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _id;
            private StringNetworkElement _msg;

            public SetAgentSkeletonNetworkAction()
            {
                _id = new IntNetworkElementBits(this, 10, -1);
                _msg = new StringNetworkElement(this);
            }

            public override string Name
            {
                get { return "setAgentSkeleton"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server) return;
                var agent = World.GetAgentById(_id.Value);
                HumanAgentData.SetUserDataBySkeleton(agent, _msg.Value);
            }
        }


        /// <summary>
        /// Sends an agent id (10 bits, offset -1) and a 4-bit colour code. Receivers apply it only
        /// when the message comes from the server.
        /// </summary>
        private class SetAgentColorNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _id;
            private IntNetworkElementBits _color;

            public SetAgentColorNetworkAction()
            {
                _id = new IntNetworkElementBits(this, 10, -1);
                _color = new IntNetworkElementBits(this, 4, 0);
            }

            public override string Name
            {
                get { return "setAgentColor"; }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server) return;

                var agentColor = _color.Value;
                var agent = World.GetAgentById(_id.Value);

                // Uses the same code-to-colour mapping as ReceiveSetAgentColor: 0, 1 and 2 set
                // fixed values, and any other code changes nothing.
                switch (agentColor)
                {
                    case 0:
                        agent.Get<HumanAgentData>().SetColor(uint.MaxValue);
                        break;
                    case 1:
                        agent.Get<HumanAgentData>().SetColor(0xFF0000);
                        break;
                    case 2:
                        agent.Get<HumanAgentData>().SetColor(0xFFFF00);
                        break;
                }
            }
        }
        #endregion
    }
}
