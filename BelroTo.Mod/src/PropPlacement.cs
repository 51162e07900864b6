/*
 * Provides an in-game map editor that picks, spawns, moves, rotates, clones, deletes and undoes
 * edits to world props by polling keyboard and mouse state. The constructor registers F_PropUpdate
 * as a per-frame handler. That handler sends mouse and keyboard input to selection, dragging,
 * keyboard nudging, cloning, deleting and undo, while ContextualString handles hotkeys for sync
 * mode, the road tool, saved prop lists and distance measuring. Selection is one primary prop plus
 * extra props stored with their offsets in the primary's local space, and every edit pushes an
 * entry onto the PropUndo stack. Optional sync mode mirrors edits into a shared folder, one JSON
 * data file per prop and one append-only log per user, and polls the other users' logs to replay
 * their changes. End unregisters the frame handlers and releases GUI state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// Holds every piece of editor state; most methods read or change the shared selection, undo
    /// and sync fields directly.
    /// </summary>
    internal class PropPlacement
    {
        /// <summary>
        /// Key under which _selectedPropPanel is registered with GuiManager; the panel starts
        /// hidden.
        /// </summary>
        private const string SelectedPropPanel = "SelectedPropPanel";
        /// <summary>
        /// Key under which _propMenuMainPanel is registered with GuiManager; the panel starts
        /// visible.
        /// </summary>
        private const string MainPropMenuPanel = "MainPropMenuPanel";
        /// <summary>
        /// Set by End; F_PropUpdate checks it so R or T can no longer lock the camera afterwards.
        /// </summary>
        private bool _ended;

        private readonly SelectedPropPanel _selectedPropPanel = new SelectedPropPanel();
        private readonly PropMenuMainPanel _propMenuMainPanel = new PropMenuMainPanel();

        /// <summary>
        /// Filled once in the constructor from SuperKludge.GetPropNames; GetPropsByNames matches
        /// exact names and wildcard patterns against it.
        /// </summary>
        public readonly string[] PropListAll;
        /// <summary>
        /// Non-null only while the picker ring from ShowSelectionProps is shown; several methods
        /// treat null as "no picker open".
        /// </summary>
        public List<Prop> PickTemplateList;
        public Prop SelectedPropObject;
        /// <summary>
        /// Maps each extra selected prop to its pose in the primary prop's local space, taken when
        /// it was added; SetSelectedPropObject parents these offsets onto the primary's new pose so
        /// the group moves as one rigid body.
        /// </summary>
        public Dictionary<Prop, Transform> AdditionalPropsSelection;
        /// <summary>
        /// Maps a key to a list of prop names or wildcard patterns; Tab holds the working list, and
        /// digit keys hold copies saved with Ctrl+Shift+digit. The whole dictionary is persisted as
        /// JSON in _favoritesFile.
        /// </summary>
        public Dictionary<KeyCode, string[]> SavedSearch = new Dictionary<KeyCode, string[]>();
        /// <summary>
        /// Key whose list the picker is showing; PropSelectionFrame closes the picker once this key
        /// is no longer held.
        /// </summary>
        public KeyCode PressedKey = KeyCode.None;
        /// <summary>
        /// A prop's pose in camera-local space, captured when a drag, clone or picker spawn starts;
        /// it is re-applied to the current camera pose so the prop follows the view.
        /// </summary>
        public Transform SelectedPropTransform = Transform.Identity;
        /// <summary>
        /// -1 means no decal is selected; F_PropUpdate only runs prop editing while it is -1, and
        /// SelectProp resets it.
        /// </summary>
        public int SelectedDecal = -1;
        public GuiObject Aim;
        /// <summary>
        /// Transform from the upright version of the dragged prop to its real pose, so a tilted
        /// prop stays tilted while dragged; R and T adjust it during a drag.
        /// </summary>
        public Transform SelectedPropOffset = new Transform(new Vector3(0, 0, 0));
        /// <summary>
        /// Measurement points in the order they were placed; MeasureDistance reports distances
        /// around them as a closed loop.
        /// </summary>
        public List<Transform> Measure = new List<Transform>();
        /// <summary>
        /// Undo stack, one dictionary per operation; each value is the transform to restore, or
        /// null when the operation created that prop, in which case undo deletes it.
        /// </summary>
        public List<Dictionary<Prop, Transform?>> PropUndo;
        /// <summary>
        /// Name of each prop removed by delete or undo, keyed by the removed Prop object, so
        /// UndoLastOperation can respawn it.
        /// </summary>
        public Dictionary<Prop, string> PropUndoReference;
        /// <summary>
        /// True while a run of held keyboard-transform keys continues, so the whole run produces a
        /// single undo entry.
        /// </summary>
        public bool PropUndoSave;

        private bool _showSnapPoints;
        private string _favoritesFile;
        /// <summary>
        /// Pairs each picker prop with its label so PropSelectionFrame can project the prop to the
        /// screen and move the label there.
        /// </summary>
        private readonly List<Tuple<Prop, TextWidget>> _propsSelectionLabels = new List<Tuple<Prop, TextWidget>>();
        /// <summary>
        /// World.Time of the last Ctrl-click that added a prop to the selection; zero turns off
        /// hold-to-sweep selection in F_PropUpdate.
        /// </summary>
        private float _massSelectionTimer;
        private List<Tuple<Vector3, uint>> _snapPoints = new List<Tuple<Vector3, uint>>();
        private readonly List<GuiObject> _visualise = new List<GuiObject>();

        /// <summary>
        /// While true, SaveSync writes edits to the shared folder and F_PropUpdate polls the other
        /// users' logs.
        /// </summary>
        public bool SyncMode;
        /// <summary>
        /// Shared folder for the current map, ending in a slash; it holds "log" and "Data"
        /// subfolders.
        /// </summary>
        private string _syncPath;
        /// <summary>
        /// Seconds until the next quick poll of changed logs; reset to 1 after each poll.
        /// </summary>
        private float _syncTimer;
        /// <summary>
        /// Seconds until the next full rescan of the log folder for new users; reset to 60 after
        /// each rescan.
        /// </summary>
        private float _syncTimerUsers;
        /// <summary>
        /// Sync key to local Prop; SaveSync looks keys up in reverse through this map and
        /// UpdateSyncProp spawns, moves or removes props through it.
        /// </summary>
        private Dictionary<string, Prop> _syncPropList = new Dictionary<string, Prop>();
        /// <summary>
        /// User name to (number of log lines already read, last write time seen) for every other
        /// user's log file.
        /// </summary>
        private Dictionary<string, Tuple<int, DateTime>> _syncUserList = new Dictionary<string, Tuple<int, DateTime>>();
        /// <summary>
        /// Sync key to the log timestamp whose data file has not yet been seen with that same
        /// timestamp; these keys are retried on later polls.
        /// </summary>
        private Dictionary<string, long> _syncAsyncList = new Dictionary<string, long>();
        /// <summary>
        /// Non-null while the road tool is active; Ctrl+Shift+R creates it or exits it.
        /// </summary>
        private RoadTool _roadTool;

        /// <summary>
        /// Decal names that SetDecalToSpawn accepts without the trailing "!" override.
        /// </summary>
        private readonly List<string> _existingDecals = new List<string>()
        {
            "test",
            "road_forward_0",
            "road_forward_1",
            "road_forward_2",
            "road_forward_3",
            "road_turn_0_left",
            "road_turn_0_right",
        };

        /// <summary>
        /// Decals chosen by SetDecalToSpawn; it falls back to "test" when none are accepted.
        /// </summary>
        public List<string> SpawnDecalNames = new List<string>()
        {
            "test"
        };
            
        private readonly Random _rand = new Random();
        /// <summary>
        /// Order matters: AdditionalPropsSelection must exist before ToggleSpawnPoints runs,
        /// because with no primary prop selected it looks up every spawn point in that dictionary.
        /// </summary>
        public PropPlacement()
        {
            Aim = BelroTo.Game.ClientEntity.Gui.Add("");
            Aim.WidgetPosition = new Vector2(50, 50);
            Aim.WidgetSize = new Vector2(0.3f, 0.3f);
            Aim.BackgroundColor = 0xCCFF0000;
            Aim.UpdateWidget();
            PropUndo = new List<Dictionary<Prop, Transform?>>();
            PropUndoReference = new Dictionary<Prop, string>();

            // Default Tab list; if the favourites file exists, the deserialized dictionary
            // replaces this whole dictionary, so this default survives only when the file has no
            // file at all to load.
            SavedSearch.Add(KeyCode.Tab, new[] {"house*"});
            _favoritesFile = BelroTo.GetMapPath(SuperKludge.MapName + "/mapeditor_favorites.txt");
            if (File.Exists(_favoritesFile))
            {
                string favs = File.ReadAllText(_favoritesFile);
                SavedSearch = JsonConvert.DeserializeObject<Dictionary<KeyCode, string[]>>(favs);
            }

            // Registers F_PropUpdate as a frame handler; End passes false to unregister it.
            BattleEvent.BattleFrameStarted(F_PropUpdate, true);
            PropListAll = SuperKludge.GetPropNames();
            AdditionalPropsSelection = new Dictionary<Prop, Transform>();
            // Draws markers for spawn points already in the world.
            ToggleSpawnPoints();

            BelroTo.Game.GuiManager.AddControl(SelectedPropPanel, _selectedPropPanel);
            BelroTo.Game.GuiManager.ShowControl(SelectedPropPanel, false);

            BelroTo.Game.GuiManager.AddControl(MainPropMenuPanel, _propMenuMainPanel);
            BelroTo.Game.GuiManager.ShowControl(MainPropMenuPanel, true);
        }

        /// <summary>
        /// Handles editor hotkeys each time it is called and always returns an empty string.
        /// </summary>
        public string ContextualString()
        {
            // Ctrl+Shift+S toggles sync mode.
            if (InputHandler.KeyDown(KeyCode.LeftShift) && InputHandler.KeyDown(KeyCode.LeftControl) &&
                InputHandler.KeyClicked(KeyCode.S))
            {
                SetSyncMode(!SyncMode);
            }

            if (InputHandler.KeyDown(KeyCode.LeftShift) && InputHandler.KeyDown(KeyCode.LeftControl) &&
                InputHandler.KeyClicked(KeyCode.R))
            {
                // Ctrl+Shift+R starts a road tool at the camera's ground point, or exits and drops
                // the active one.
                if (_roadTool == null)
                {
                    _roadTool = new RoadTool(Helper.GetCameraGroundPoint(true, true));
                }
                else
                {
                    _roadTool.Exit();
                    _roadTool = null;
                }
            }

            // Snap points are shown while Ctrl is held and hidden once, on the first call after
            // release, if they were showing.
            if (InputHandler.KeyDown(KeyCode.LeftControl))
            {
                VisualiseSnapPoints();
            }
            else
            {
                if (_showSnapPoints)
                {
                    VisualiseSnapPoints(false);
                }
            }

            if (InputHandler.KeyClicked(KeyCode.Tab))
            {
                ShowSelectionProps(KeyCode.Tab);
            }

            // Set when Period is clicked while a digit key is held; this blocks both measure
            // actions below, so digit plus Period neither adds nor clears a point.
            bool measure = false;
            for (KeyCode xcode = KeyCode.Alpha0; xcode <= KeyCode.Alpha9; xcode += 1)
            {
                // Ctrl+Shift+digit copies the Tab list into that digit's slot; a plain digit click
                // opens that slot's list in the picker.
                if (InputHandler.KeyDown(KeyCode.LeftControl) && InputHandler.KeyDown(KeyCode.LeftShift) && InputHandler.KeyClicked(xcode))
                {
                    SaveSelectionProps(KeyCode.Tab, xcode);
                }
                else if (InputHandler.KeyClicked(xcode))
                {
                    ShowSelectionProps(xcode);
                }
                if (InputHandler.KeyDown(xcode) && InputHandler.KeyClicked(KeyCode.Period))
                {
                    measure = true;
                }
            }
            // Shift+Period clears all measurement points; Period alone adds one at the camera's
            // ground point.
            if (!measure && InputHandler.KeyDown(KeyCode.LeftShift) && InputHandler.KeyClicked(KeyCode.Period))
            {
                ClearMeasureDistance();
            }
            else if(!measure && InputHandler.KeyClicked(KeyCode.Period))
            {
                MeasureDistance();
            }
            return "";
        }

        /// <summary>
        /// Turning sync on deselects everything and builds the shared folder path from the config
        /// parent path and map name. If that folder does not exist yet, it creates it with its log
        /// and Data folders, writes a creation entry and an entry for each world prop that
        /// IsSaveableProp accepts. Otherwise it wipes the local map, rebuilds it from the data
        /// files and reads every user log. Turning sync off drops all sync mappings, so props keep
        /// their current local state and later edits are not written.
        /// </summary>
        private void SetSyncMode(bool sync)
        {
            if (sync)
            {
                SyncMode = true;
                SelectProp(null);
                Gui.Message("SYNC MODE ENABLED", 0xFFFF0000);
                _syncPath = ManualConfig.MyConfig.ParentPath + "/MapsBackup/" + SuperKludge.MapName + "/_sync/";
                if (!Directory.Exists(_syncPath))
                {
                    Directory.CreateDirectory(_syncPath);
                    Directory.CreateDirectory(_syncPath + "log");
                    Directory.CreateDirectory(_syncPath + "Data");
                    // SyncMode was set to true above, which SaveSync requires before it writes
                    // anything.
                    SaveSync("createdSync");
                    foreach (Prop prop in World.Props)
                    {
                        if (IsSaveableProp(prop))
                        {
                            SaveSync("createdProp", prop);
                        }
                    }
                }
                else
                {
                    LoadSyncMap();
                    UpdateSyncUserList(true);
                }
            }
            else
            {
                Gui.Message("SYNC MODE DISABLED; all stuff you do will NOT BE synced", 0xFFFF0000);
                SyncMode = false;
                _syncPropList = new Dictionary<string, Prop>();
                _syncUserList = new Dictionary<string, Tuple<int, DateTime>>();
                _syncAsyncList = new Dictionary<string, long>();
            }
        }

        private void LoadSyncMap()
        {
            ((Development)BelroTo.Game).WipeMap();

            foreach (var f in Directory.GetFiles(_syncPath + "Data/"))
            {
                if (f.EndsWith(".txt"))
                {
                    string key = Path.GetFileNameWithoutExtension(f);
                    UpdateSyncProp(key);
                }
            }

            // Redraws spawn point markers for the props just spawned.
            ToggleSpawnPoints();
        }

        private void UpdateSyncUserList(bool reload = false)
        {
            if (reload)
            {
                foreach (var f in Directory.GetFiles(_syncPath + "log/"))
                {
                    if (f.EndsWith(".txt"))
                    {
                        string key = Path.GetFileNameWithoutExtension(f);
                        // The local user's own log is skipped, since those edits are already
                        // applied locally.
                        if (key != Network.MyPlayer.Name)
                        {
                            if (!_syncUserList.ContainsKey(key))
                            {
                                _syncUserList.Add(key, new Tuple<int, DateTime>(0, default(DateTime)));
                            }
                        }
                    }
                }
            }
            // Iterates a copy because the loop assigns _syncUserList[kvp.Key], and changing a
            // Dictionary while enumerating it throws.
            var syncUserListCopy = new Dictionary<string, Tuple<int, DateTime>>(_syncUserList);
            bool newStuffCreated = false;
            foreach (var kvp in syncUserListCopy)
            {
                int r = 0;
                DateTime dt = File.GetLastWriteTimeUtc(_syncPath + "log/" + kvp.Key + ".txt");
                // A log whose write time matches the stored time is skipped without being opened.
                if (dt != kvp.Value.Item2)
                {
                    using (StreamReader file = File.OpenText(_syncPath + "log/" + kvp.Key + ".txt"))
                    {
                        string line;
                        while ((line = file.ReadLine()) != null)
                        {
                            if (r >= kvp.Value.Item1)
                            {
                                // Each log line is "timestamp,description" with an optional
                                // ",key"; Convert.ToInt64 throws if the first field is not a
                                // number.
                                string[] sp = line.Split(new char[] { ',' });
                                long timestamp = Convert.ToInt64(sp[0]);
                                string description = sp[1];
                                string param1 = null;
                                if (sp.Count() >= 3)
                                {
                                    param1 = sp[2];
                                }
                                // A stored count of 0 marks the first read of this log, so
                                // existing lines are only counted; the current state was already
                                // loaded from the data files.
                                if (param1 != null && kvp.Value.Item1 != 0)
                                {
                                    UpdateSyncProp(param1, timestamp);
                                    newStuffCreated = true;
                                    Gui.Message(string.Format("{0}: {1} {2}", kvp, description, param1), uint.MaxValue);
                                }
                            }
                            r++;
                        }
                        // The count and time are stored only when the line count changed; if only
                        // the write time changed, the old time stays and the file is read again on
                        // the next poll.
                        if (kvp.Value.Item1 != r)
                        {
                            _syncUserList[kvp.Key] = new Tuple<int, DateTime>(r, dt);
                            ToggleSpawnPoints();
                        }
                    }
                }
            }
            // Pending keys are retried only on polls that replayed nothing new.
            if (!newStuffCreated && _syncAsyncList.Count > 0)
            {
                foreach (var kvp in new Dictionary<string, long>(_syncAsyncList))
                {
                    UpdateSyncProp(kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Applies one shared data file, a JSON tuple (timestamp, prop name, transform or null for
        /// deleted), to the local map. With a timestamp, the key is first recorded as pending, and
        /// it stays pending until the file's timestamp equals the log's. Then: an unknown key with
        /// a transform spawns a prop and records it; a known key with null removes the local prop;
        /// a known key with a transform moves it. An unknown key with null does nothing.
        /// </summary>
        private void UpdateSyncProp(string key, long timestamp = -1)
        {
            // The default of -1 skips the pending bookkeeping and the timestamp comparison;
            // LoadSyncMap relies on this.
            if (timestamp >= 0)
            {
                if (!_syncAsyncList.ContainsKey(key))
                {
                    _syncAsyncList.Add(key, timestamp);
                }
                else
                {
                    _syncAsyncList[key] = timestamp;
                }
            }
            string path = _syncPath + "Data/" + key + ".txt";
            // A missing file leaves the key pending when a timestamp was given, so a later poll
            // retries it.
            if (!File.Exists(path))
            {
                return;
            }
            var syncProp = JsonConvert.DeserializeObject<Tuple<long, string, Transform?>>(File.ReadAllText(path));
            if (syncProp == null)
            {
                return;
            }
            if (timestamp >= 0)
            {
                // Example: the log line says 100 but the file holds 90, so the file is from
                // another write and the key stays pending.
                if (syncProp.Item1 != timestamp)
                {
                    Gui.Message("still waiting for " + key, uint.MaxValue);
                    return;
                }
                else
                {
                    _syncAsyncList.Remove(key);
                }
            }
            if (syncProp.Item3.HasValue)
            {
                Vector3 syncPropData = syncProp.Item3.Value.Translation;
                // Transforms with a negative X or Y translation are rejected and not placed.
                if (syncPropData.X < 0 || syncPropData.Y < 0)
                {
                    Gui.Message("faild to place prop " + syncProp.Item2 + ", out of offset", uint.MaxValue);
                    return;
                }
            }
            if (!_syncPropList.ContainsKey(key))
            {
                if (syncProp.Item3.HasValue)
                {
                    _syncPropList.Add(key, SuperKludge.SpawnProp(syncProp.Item3.Value, syncProp.Item2));
                    return;
                }
            }
            if (_syncPropList.ContainsKey(key))
            {
                if (!syncProp.Item3.HasValue)
                {
                    // The Valid check skips props that are already gone locally.
                    if (_syncPropList[key].Valid)
                    {
                        _syncPropList[key].Remove(false);
                    }
                    return;
                }
            }
            if (syncProp.Item3.HasValue)
            {
                _syncPropList[key].Position = syncProp.Item3.Value;
            }
        }

        private bool IsSaveableProp(Prop p)
        {
            throw new Exception("deprecated");
        }

        /// <summary>
        /// Records a change in the shared folder: it first polls the other users' logs, then, for a
        /// prop, writes that prop's data file, and finally appends a line to the local user's log.
        /// The timestamp is UTC ticks since a fixed epoch, and the same value goes into both files
        /// so readers can match them in UpdateSyncProp. Data files are overwritten on every save,
        /// while log lines are only appended.
        /// </summary>
        private void SaveSync(string description, Prop p = null)
        {
            if (!SyncMode)
            {
                Gui.Message("not in sync mode", 0xFFFFFF00);
                return;
            }
            long timestamp = DateTime.UtcNow.Subtract(new DateTime(2014, 1, 1)).Ticks;
            UpdateSyncUserList();
            string key = null;
            if (p != null)
            {
                // FirstOrDefault over the dictionary returns a default pair whose Key is null when
                // no entry maps to this prop.
                key = _syncPropList.FirstOrDefault(x => x.Value == p).Key;
                if (key == null)
                {
                    // New key built from the timestamp, player name, prop name and prop Id; it is
                    // registered so later saves of the same prop reuse it.
                    key = timestamp + "_" + Network.MyPlayer.Name + "_" + Helper.Name(p) + "_" + p.Id;
                    _syncPropList.Add(key, p);
                }

                // Cleans the live prop's position in place before saving, so the local prop and
                // the saved copy stay the same.
                p.Position = TransformHelper.CleanPosition(p.Position);
                Transform? transform = p.Position;
                if (description == "deleteProp")
                {
                    // A deletion is written as a null transform; UpdateSyncProp removes the prop
                    // when it reads this.
                    transform = null;
                }
                File.WriteAllText(_syncPath + "Data/" + key + ".txt", JsonConvert.SerializeObject(new Tuple<long, string, Transform?>(timestamp, Helper.Name(p), transform), Formatting.Indented));
            }

            using (var sw = File.AppendText(_syncPath + "log/" + Network.MyPlayer.Name + ".txt"))
            {
                sw.WriteLineAsync(timestamp + "," + description + (key == null ? "" : "," + key));
            }
        }

        private void VisualiseSnapPoints(bool show = true)
        {
        }

        /// <summary>
        /// Removes the arrow drawn for each point, keyed by "measurepoint" plus the point's hash;
        /// hide=true keeps the points so ShowMeasureDistance can redraw them.
        /// </summary>
        public void ClearMeasureDistance(bool hide = false)
        {
            Measure.ForEach(x => PropsHelper.RemoveArrow("measurepoint" + x.GetHashCode()));
            if (!hide)
            {
                Measure.Clear();
            }
        }

        /// <summary>
        /// Redraws an arrow for each stored point, aligned to the ground and upright, under the
        /// same keys that ClearMeasureDistance removes.
        /// </summary>
        public void ShowMeasureDistance()
        {
            foreach (Transform transform in Measure)
            {
                var tr = transform.GetAlignedToGround().TurnPositionUpright();
                PropsHelper.SetArrowPosition("measurepoint" + transform.GetHashCode(), tr, 0xFFFF0000, "palisade_single");
            }
        }

        /// <summary>
        /// Adds the camera's ground point and reports each distance around the loop of points.
        /// Example: with points A, B, C it reports A to B, B to C and C to A; with one point it
        /// reports that point to itself.
        /// </summary>
        private void MeasureDistance()
        {
            Transform groundPoint = Helper.GetCameraGroundPoint(false, true);
            Measure.Add(groundPoint);
            // The hash is taken before the point is aligned, so the arrow key matches the hash of
            // the transform actually stored in Measure.
            int yt = groundPoint.GetHashCode();
            groundPoint = groundPoint.GetAlignedToGround().TurnPositionUpright();
            PropsHelper.SetArrowPosition("measurepoint" + yt, groundPoint, 0xFFFF0000, "palisade_single");
            foreach (Transform transform in Measure)
            {
                int index = Measure.IndexOf(transform); Transform trueTransform = transform;
                // The last point pairs with the first, which closes the loop.
                if (Measure.Count == index + 1)
                {
                    trueTransform = Measure[0];
                }
                else
                {
                    trueTransform = Measure[index + 1];
                }
                Gui.Message("Distance from " + transform.Translation + " to " + trueTransform.Translation + ": " +
                            transform.GetDistance(trueTransform));
            }
        }

        /// <summary>
        /// Puts origString's pattern array into newString's slot and writes the whole dictionary to
        /// the favourites file; the array is assigned by reference, not copied.
        /// </summary>
        private void SaveSelectionProps(KeyCode origString, KeyCode newString)
        {
            if (!SavedSearch.ContainsKey(origString))
            {
                SavedSearch.Add(newString, SavedSearch[origString]);
            }
            else
            {
                SavedSearch[newString] = SavedSearch[origString];
            }
            Gui.Message("saved '" + string.Join(" ", SavedSearch[origString]) + "' to " + newString);
            Gui.Message("edit favs by hand in: " + _favoritesFile);
            string json = JsonConvert.SerializeObject(SavedSearch, Formatting.Indented);
            System.IO.File.WriteAllText(_favoritesFile, json);
        }

        /// <summary>
        /// Expands the key's saved patterns into prop names, spawns each one at the camera position
        /// with a text label, then arranges them in a ring around the camera with each facing the
        /// centre. The ring radius is 6 + 2 × count and the angles are spread evenly: 4 props give
        /// radius 14 at 0, 90, 180 and 270 degrees. It then registers PropSelectionFrame to drive
        /// the picker.
        /// </summary>
        private void ShowSelectionProps(KeyCode key)
        {
            if (SavedSearch.ContainsKey(key) == false)
            {
                Gui.Message("no list stored in " + key);
                return;
            }
            List<string> found = GetPropsByNames(SavedSearch[key]);
            Transform transform = new Transform(Camera.ViewerPosition.Translation);
            // Clears any earlier picker first; this also resets PressedKey, which is why
            // PressedKey is set only after this call.
            HideSelectionProps();
            PickTemplateList = new List<Prop>();
            foreach (string s in found)
            {
                Prop prop = SuperKludge.SpawnProp(transform, s);
                PickTemplateList.Add(prop);
                TextWidget lb = new TextWidget() { Text = s, TextSize = new Vector2(0.04f, 0.04f) };
                lb.Size = new Vector2(0.2f, 0.1f);
                BelroTo.Game.GuiManager.AddWidget(lb);
                _propsSelectionLabels.Add(new Tuple<Prop, TextWidget>(prop, lb));
            }
            int count = PickTemplateList.Count;
            foreach (Prop templateProp in PickTemplateList)
            {
                int index = PickTemplateList.IndexOf(templateProp);
                float gap = 6 + (count) * 2;
                float needle = (float)index / count * 360;
                Transform placement = transform.Translate(new Vector3(Vector2.FromPolar(Mathf.Radians(needle), gap), 0));
                placement = placement.LookAt(transform.Translation);
                templateProp.Position = placement;
            }
            ToggleSpawnPoints();
            PressedKey = key;
            BattleEvent.BattleFrameStarted(PropSelectionFrame);
        }

        /// <summary>
        /// Returns at once when no picker is open. Otherwise it removes the template props and
        /// their labels, unregisters PropSelectionFrame and resets PressedKey.
        /// </summary>
        public void HideSelectionProps()
        {
            if (PickTemplateList == null)
                return;
            foreach (Prop t in PickTemplateList)
            {
                t.Remove(false);
            }
            foreach (Tuple<Prop, TextWidget> keren in _propsSelectionLabels)
            {
                BelroTo.Game.GuiManager.RemoveWidget(keren.Item2);
            }
            _propsSelectionLabels.Clear();
            PickTemplateList = null;
            BattleEvent.BattleFrameStarted(PropSelectionFrame, false);
            PressedKey = KeyCode.None;
            // Hiding and then showing removes markers belonging to removed props and redraws the
            // rest.
            ToggleSpawnPoints(false);
            ToggleSpawnPoints();
        }

        /// <summary>
        /// Exact names found in PropListAll are kept; entries containing "*" are expanded through
        /// Helper.WildcardToRegex against every name; anything else is dropped. The result follows
        /// pattern order and then PropListAll order, and it can hold duplicates when patterns
        /// overlap.
        /// </summary>
        private List<string> GetPropsByNames(string[] search)
        {
            List<string> matched = new List<string>();
            foreach (string searchKey in search)
            {
                if (PropListAll.Contains(searchKey))
                {
                    matched.Add(searchKey);
                }
                else if (searchKey.Contains("*"))
                {
                    Regex rg = Helper.WildcardToRegex(searchKey);

                    foreach (string p in PropListAll)
                    {
                        if (rg.IsMatch(p))
                        {
                            matched.Add(p);
                        }
                    }
                }
            }
            return matched;
        }

        /// <summary>
        /// Runs each frame while the picker is open: moves every label to its prop's projected
        /// screen position, then highlights the template prop nearest the centre of the view.
        /// Releasing PressedKey closes the picker. A left click instead spawns a real copy of the
        /// highlighted prop where it appears relative to the camera, selects it and closes the
        /// picker.
        /// </summary>
        private void PropSelectionFrame(float time)
        {
            if (PickTemplateList == null)
                return;
            foreach (var tuple in _propsSelectionLabels)
            {
                Prop prop = tuple.Item1;
                TextWidget label = tuple.Item2;
                Vector2 pos = World.View.Project(prop.Position.Translation).XY;
                label.Position = pos;
            }

            Prop chosen = null;
            Dictionary<Prop, float> box1 = new Dictionary<Prop, float>();
            foreach (Prop p in PickTemplateList)
            {
                // The direction points from the prop to the camera, so a prop straight ahead gives
                // 180 degrees; the absolute difference from 180 is how far it sits from the view
                // centre.
                float pos = Camera.ViewerPosition.Forward.Dot((Camera.ViewerPosition.Translation - p.Position.Translation).Normalize());
                var dot = Mathf.Degrees(MathHelper.SafeAcos(pos));
                box1.Add(p, Math.Abs(dot - 180));
                // Every template prop is reset to the default tint before the chosen one is
                // highlighted.
                Helper.SetColor(p.Entity, uint.MaxValue);
            }
            if (box1.Count > 0)
            {
                chosen = box1.OrderBy(kvp => kvp.Value).First().Key;
                if (chosen.Valid)
                {
                    Transform t = chosen.Position;
                    t = t.TranslateZ(10f);
                    t = t.LookAt(chosen.Position.Translation);
                    t.Translate(chosen.Position.Forward * 3);
                    Helper.SetColor(chosen.Entity, 0xFFFFFF00);
                }
            }

            if (PickTemplateList != null && !InputHandler.KeyDown(PressedKey))
            {
                HideSelectionProps();
            }
            else if (PickTemplateList != null && chosen != null && InputHandler.KeyClicked(KeyCode.LeftMouseButton))
            {
                // Stores the chosen prop's camera-local pose so SpawnProp places the new prop at
                // the same spot relative to the view.
                SelectedPropTransform = Camera.ViewerPosition.Local(chosen.Position);
                SelectProp(SpawnProp(Helper.Path(chosen)));
                // A null value marks the prop as created by this operation, so undo deletes it.
                PropUndo.Add(new Dictionary<Prop, Transform?>() { { SelectedPropObject, null } });
                HideSelectionProps();
            }
        }

        /// <summary>
        /// Spawns a prop of the given name at SelectedPropTransform applied to the current camera
        /// and turned upright, then refreshes spawn markers and marks the map edited. A null name
        /// returns null after printing the message.
        /// </summary>
        private Prop SpawnProp(string selectedPropName)
        {
            Gui.Message("spawning prop: " + selectedPropName);
            if (selectedPropName == null)
                return null;
            Prop prop = SuperKludge.SpawnProp(AdjustPropPositionToPosition(SelectedPropTransform, Camera.ViewerPosition), selectedPropName);
            ToggleSpawnPoints();
            Development.SetEdited();
            return prop;
        }

        /// <summary>
        /// Without additional, or when no primary prop exists, the prop becomes the primary and all
        /// extras are dropped. With additional, a click toggles an extra prop in or out, addOnly
        /// stops it from removing, and the primary itself is ignored. Afterwards every world prop
        /// is retinted by its selection state. Clicking a spawn point's visual helper selects the
        /// real spawn point found within 1 unit of it instead.
        /// </summary>
        private void SelectProp(Prop prop, bool additional = false, bool addOnly = false)
        {
            Prop previousProp = SelectedPropObject;
            List<Prop> deselectedProps = new List<Prop>();
            SelectedDecal = -1;
            if (prop != null && Helper.Name(prop) == "_spawn_point_visual")
            {
                prop = PropsHelper.FindClosestProp(prop.Position, 1f, "spawn_point", false);
            }
            if (prop != null && Helper.Name(prop) == "_spawn_point_horse_visual")
            {
                prop = PropsHelper.FindClosestProp(prop.Position, 1f, "spawn_point_horse", false);
            }
            // The panel is updated before the early returns below, so it shows the clicked prop
            // even when the selection stays the same.
            _selectedPropPanel.SelectedProp = prop;
            if (SelectedPropObject != null && additional)
            {
                // A null prop in additional mode keeps the selection and skips the retinting
                // below.
                if (prop == null)
                    return;
                if (AdditionalPropsSelection.ContainsKey(prop))
                {
                    if (addOnly)
                        return;
                    deselectedProps.Add(prop);
                    AdditionalPropsSelection.Remove(prop);
                }
                else if (prop != SelectedPropObject)
                {
                    // Example: an extra prop 2 units along the primary's right axis keeps that
                    // offset, so turning the primary 90 degrees carries it round.
                    Transform offset = SelectedPropObject.Position.Local(prop.Position);
                    offset = TransformHelper.CleanPosition(offset);
                    AdditionalPropsSelection.Add(prop, offset);
                }
            }
            else
            {
                SelectedPropObject = prop;
                deselectedProps = AdditionalPropsSelection.Keys.ToList();
                AdditionalPropsSelection.Clear();
                if (prop != null)
                {
                    Gui.Message("selected prop: " + Helper.Name(prop));
                }
            }
            foreach (Prop worldProp in World.Props)
            {
                // The previous primary and deselected props are reset first; the checks below can
                // tint the same prop again if it is still selected.
                if (previousProp == worldProp || deselectedProps.Contains(worldProp))
                {
                    Helper.SetColor(worldProp.Entity, uint.MaxValue);
                }
                if (SelectedPropObject == worldProp)
                {
                    Helper.SetColor(worldProp.Entity, 0xFF88FF88);
                }
                else if (AdditionalPropsSelection.ContainsKey(worldProp))
                {
                    Helper.SetColor(worldProp.Entity, 0xFF00FFFF);
                }
            }
            ToggleSpawnPoints();
            // Snap points are hidden and shown again so they match the new selection.
            if (_showSnapPoints)
            {
                VisualiseSnapPoints(false);
                VisualiseSnapPoints();
            }
        }

        /// <summary>
        /// Per-frame handler that does nothing while the game window is not on top. In sync mode it
        /// polls logs every second and rescans the log folder for new users every 60 seconds; a
        /// rescan frame skips the quick poll. It then handles Ctrl+Z and camera locking. Mouse and
        /// keyboard editing runs only while F is neither held nor just released and no decal is
        /// selected, and the order of checks sets the priority: Alt-click clone, click select,
        /// right button plus Backspace delete, start drag, continue drag, sync on release, and
        /// otherwise keyboard nudging.
        /// </summary>
        private void F_PropUpdate(float time)
        {
            if (!World.Window.OnTop)
                return;
            if (SyncMode)
            {
                _syncTimer -= time;
                _syncTimerUsers -= time;
                if (_syncTimerUsers < 0)
                {
                    UpdateSyncUserList(true);
                    _syncTimerUsers = 60;
                }
                else if (_syncTimer < 0)
                {
                    UpdateSyncUserList();
                    _syncTimer = 1;
                }
            }
            if (InputHandler.KeyDown(KeyCode.LeftControl) && InputHandler.KeyClicked(KeyCode.Z))
            {
                UndoLastOperation();
            }
            // Holding R or T locks the camera; DragSelectedProps reads the mouse movement under
            // these keys to turn or shift the drag offset.
            if (!_ended && (InputHandler.KeyDown(KeyCode.R) || InputHandler.KeyDown(KeyCode.T)))
            {
                Camera.LockCamera = true;
            }
            else
            {
                Camera.LockCamera = false;
            }
            Camera.LockCameraX = false;
            if (!InputHandler.KeyDown(KeyCode.F) && !InputHandler.KeyRaised(KeyCode.F) && SelectedDecal == -1)
            {
                if (InputHandler.KeyClicked(KeyCode.LeftMouseButton) && SelectedPropObject != null &&
                    !InputHandler.KeyDown(KeyCode.LeftControl) && InputHandler.KeyDown(KeyCode.LeftAlt))
                {
                    // Alt-click clones the selection; the clone becomes selected, so the next call
                    // moves the cloned group to the camera's ground point.
                    CloneSelectedProps();
                    SetSelectedPropObject(Helper.GetCameraGroundPoint(true, true), true);
                    return;
                }
                // Besides plain clicks, holding the button more than one second after a Ctrl-click
                // selection sweeps: each frame adds the prop under the view. Example: after a
                // Ctrl-click at World.Time 10, holding at 11.5 keeps adding props. Clicks are left
                // to PropSelectionFrame while the picker is open.
                if (InputHandler.KeyClicked(KeyCode.LeftMouseButton) ||
                    InputHandler.KeyDown(KeyCode.LeftMouseButton) && _massSelectionTimer != 0 && _massSelectionTimer < World.Time - 1)
                {
                    if (PickTemplateList == null)
                    {
                        // Without Ctrl, selection uses the precise ray test; with Ctrl, it uses
                        // the angle from the view centre.
                        TriggerPropSelection(!InputHandler.KeyDown(KeyCode.LeftControl));
                        return;
                    }
                }
                // Checked before the drag cases so that Backspace with the right button held
                // deletes rather than drags.
                if (InputHandler.KeyDown(KeyCode.RightMouseButton) && SelectedPropObject != null && InputHandler.KeyClicked(KeyCode.Backspace))
                {
                    DeleteSelectedProps();
                    return;
                }
                if (InputHandler.KeyClicked(KeyCode.RightMouseButton) && SelectedPropObject != null)
                {
                    DragSelectedProps(true);
                    return;
                }
                if (InputHandler.KeyDown(KeyCode.RightMouseButton) && SelectedPropObject != null)
                {
                    DragSelectedProps();
                    return;
                }
                // Releasing the right button after a drag in sync mode writes the final positions
                // of the whole selection.
                if (SyncMode && InputHandler.KeyRaised(KeyCode.RightMouseButton) && SelectedPropObject != null)
                {
                    SaveSync("moveProp", SelectedPropObject);
                    foreach (var additionalProp in AdditionalPropsSelection)
                    {
                        SaveSync("moveProp", additionalProp.Key);
                    }
                }
                else if (SelectedPropObject != null)
                {
                    TriggerKeyboardPropTransform();
                }
            }
        }

        /// <summary>
        /// Returns -1, the value SelectedDecal uses for "no decal".
        /// </summary>
        private int GetDecalLookedAt(Prop prop)
        {
            return -1;
        }

        /// <summary>
        /// Nudges the primary prop, and the extras with it, by a fixed step per frame that is not
        /// scaled by frame time. Modifiers scale the 0.0015 base: Shift+Alt gives 0.15, Shift
        /// 0.00975, Ctrl about 0.00033 and Alt 0.045. Only the first pressed key in the chain
        /// applies each frame. The first frame of a run saves one undo entry; the first frame
        /// without a key ends the run and, in sync mode, writes the final positions.
        /// </summary>
        private void TriggerKeyboardPropTransform()
        {
            float step = 0.0015f;
            if (InputHandler.KeyDown(KeyCode.LeftShift) && InputHandler.KeyDown(KeyCode.LeftAlt))
            {
                step *= 100f;
            }
            else if (InputHandler.KeyDown(KeyCode.LeftShift))
            {
                step *= 6.5f;
            }
            else if (InputHandler.KeyDown(KeyCode.LeftControl))
            {
                step /= 4.5f;
            }
            else if (InputHandler.KeyDown(KeyCode.LeftAlt))
            {
                step *= 30f;
            }
            // Transform is a value type, since it is used as Transform?, so this is a copy; the
            // change is applied through SetSelectedPropObject.
            Transform position = SelectedPropObject.Position;
            bool moved = true;
            if (InputHandler.KeyDown(KeyCode.Delete))
            {
                position = position.RotateRight(-step);
            }
            else if (InputHandler.KeyDown(KeyCode.Insert))
            {
                position = position.RotateRight(step);
            }
            else if (InputHandler.KeyDown(KeyCode.Home))
            {
                position = position.RotateUp(step);
            }
            else if (InputHandler.KeyDown(KeyCode.End))
            {
                position = position.RotateUp(-step);
            }
            else if (InputHandler.KeyDown(KeyCode.ScrollLock))
            {
                position = position.RotateForward(step);
            }
            else if (InputHandler.KeyDown(KeyCode.Pause))
            {
                position = position.RotateForward(-step);
            }
            else if (InputHandler.KeyDown(KeyCode.Right))
            {
                position = position.TranslateRight(-step);
            }
            else if (InputHandler.KeyDown(KeyCode.Left))
            {
                position = position.TranslateRight(step);
            }
            else if (InputHandler.KeyDown(KeyCode.Up))
            {
                position = position.TranslateForward(step);
            }
            else if (InputHandler.KeyDown(KeyCode.Down))
            {
                position = position.TranslateForward(-step);
            }
            else if (InputHandler.KeyDown(KeyCode.PageDown))
            {
                position = position.TranslateZ(step);
            }
            else if (InputHandler.KeyDown(KeyCode.PageUp))
            {
                position = position.TranslateZ(-step);
            }
            else if (InputHandler.KeyClicked(KeyCode.Backspace))
            {
                // Backspace uses KeyClicked, so it turns the prop upright once per press, while
                // the other keys act every frame they are held.
                position = position.TurnPositionUpright();
            }
            else
            {
                moved = false;
            }
            if (moved)
            {
                // The undo entry is taken before anything moves, so it holds the poses from before
                // the run.
                if (!PropUndoSave)
                {
                    Gui.Message("add undo");
                    PropUndoSave = true;
                    PropUndo.Add(new Dictionary<Prop, Transform?>() { { SelectedPropObject, SelectedPropObject.Position } });
                    SaveSync("moveProp", SelectedPropObject);
                    foreach (var additionalProp in AdditionalPropsSelection)
                    {
                        PropUndo[PropUndo.Count - 1].Add(additionalProp.Key, additionalProp.Key.Position);
                        SaveSync("moveProp", additionalProp.Key);
                    }
                }
                // clean=false leaves the primary's pose as computed, while SetSelectedPropObject
                // still passes the extras through CleanPosition.
                SetSelectedPropObject(position, false);
                return;
            }
            // Runs on the first frame with no transform key after a run.
            if (PropUndoSave && SyncMode)
            {
                SaveSync("moveProp", SelectedPropObject);
                foreach (var additionalProp in AdditionalPropsSelection)
                {
                    SaveSync("moveProp", additionalProp.Key);
                }
            }
            PropUndoSave = false;
        }

        /// <summary>
        /// On the first right-button frame it stores the prop's camera-local pose, and either
        /// clones the selection with Alt held or saves an undo entry; it then records the offset
        /// from the upright pose. On later frames the prop follows the camera: target = camera ×
        /// stored local pose, turned upright, then combined with the offset. R turns the offset by
        /// 0.1 × horizontal mouse movement in degrees, and T shifts it along the camera's level
        /// forward and right axes.
        /// </summary>
        private void DragSelectedProps(bool startDrag = false)
        {
            if (startDrag)
            {
                // Camera.ViewerPosition.Local gives the prop's pose relative to the camera, which
                // is re-applied every frame below.
                SelectedPropTransform = Camera.ViewerPosition.Local(SelectedPropObject.Position);
                if (InputHandler.KeyDown(KeyCode.LeftAlt))
                {
                    CloneSelectedProps();
                }
                else
                {
                    PropUndo.Add(new Dictionary<Prop, Transform?>() { { SelectedPropObject, SelectedPropObject.Position } });
                    SaveSync("moveProp", SelectedPropObject);
                    foreach (var additionalProp in AdditionalPropsSelection)
                    {
                        PropUndo[PropUndo.Count - 1].Add(additionalProp.Key, additionalProp.Key.Position);
                        SaveSync("moveProp", additionalProp.Key);
                    }
                }
                Transform upright = SelectedPropObject.Position.TurnPositionUpright();
                SelectedPropOffset = upright.Local(SelectedPropObject.Position);
                return;
            }

            Transform original = SelectedPropObject.Position;
            Transform target = AdjustPropPositionToPosition(SelectedPropTransform, Camera.ViewerPosition);
            if (InputHandler.KeyDown(KeyCode.R))
            {
                float angle = Mathf.Radians(InputHandler.MouseDelta.X);
                SelectedPropOffset = SelectedPropOffset.RotateUp(angle * 0.1f);
            }
            if (InputHandler.KeyDown(KeyCode.T))
            {
                Transform cameraUpright = Camera.ViewerPosition.TurnPositionUpright();
                SelectedPropOffset = SelectedPropOffset.Translate(cameraUpright.Forward * InputHandler.MouseDelta.Y * -0.1f);
                SelectedPropOffset = SelectedPropOffset.Translate(cameraUpright.Right * InputHandler.MouseDelta.X * 0.1f);
            }
            target = target.Parent(SelectedPropOffset);
            if (InputHandler.KeyDown(KeyCode.G))
            {
                SetSelectedPropObject(target.TranslateZ(10000f), true);
            }
            // With the middle button held, the prop keeps its rotation and horizontal position and
            // only its height follows the camera. Otherwise it keeps its height while its
            // horizontal position and rotation follow.
            if (InputHandler.KeyDown(KeyCode.MiddleMouseButton))
            {
                Transform rotated = target.ReplaceRotation(original.Rotation);
                target = rotated.ReplaceTranslation(new Vector3(original.Translation.XY, target.Translation.Z));
                Camera.LockCameraX = true;
            }
            else
            {
                Camera.LockCameraX = false;
                target = target.ReplaceTranslation(new Vector3(target.Translation.XY, original.Translation.Z));
            }
            SetSelectedPropObject(target, false);
        }

        /// <summary>
        /// Deletes the primary and every extra prop within one undo entry, storing each prop's name
        /// so undo can respawn it, and writes each deletion to sync before removing the prop. It
        /// then clears the selection and redraws spawn markers.
        /// </summary>
        private void DeleteSelectedProps()
        {
            PropUndo.Add(new Dictionary<Prop, Transform?>() { { SelectedPropObject, SelectedPropObject.Position } });
            PropUndoReference.Add(SelectedPropObject, Helper.Name(SelectedPropObject));
            SaveSync("deleteProp", SelectedPropObject);
            SelectedPropObject.Remove(false);
            foreach (var additionalProp in AdditionalPropsSelection)
            {
                PropUndo[PropUndo.Count - 1].Add(additionalProp.Key, additionalProp.Key.Position);
                PropUndoReference.Add(additionalProp.Key, Helper.Name(additionalProp.Key));
                SaveSync("deleteProp", additionalProp.Key);
                additionalProp.Key.Remove(false);
            }
            SelectProp(null);
            ToggleSpawnPoints(false);
            ToggleSpawnPoints();
        }

        /// <summary>
        /// advanced (Ctrl not held) ray-tests every prop, a bounding-box check followed by a
        /// precise hit, and ranks hits by distance from the camera. Otherwise every prop is ranked
        /// by its angle from the view centre, and the best one must lie within 40 degrees. A click
        /// selects the nearest candidate, with Ctrl adding it and starting the sweep timer; held
        /// sweeps only add.
        /// </summary>
        private void TriggerPropSelection(bool advanced = false)
        {
            if (InputHandler.KeyClicked(KeyCode.LeftMouseButton))
            {
                // A fresh click stops any earlier sweep; the timer is set again only after a Ctrl
                // selection below.
                _massSelectionTimer = 0;
            }
            Dictionary<Prop, float> candidates = new Dictionary<Prop, float>();
            foreach (Prop prop in World.Props)
            {
                float angle = Math.Abs(Mathf.Degrees(MathHelper.SafeAcos(Camera.ViewerPosition.Forward.Dot((Camera.ViewerPosition.Translation - prop.Position.Translation).Normalize()))) - 180);
                if (advanced)
                {
                    if (PropsHelper.FindBasicPropIntersection(Camera.ViewerPosition, prop, prop.Blueprint.VisualBoundingVolume.Min, prop.Blueprint.VisualBoundingVolume.Max, 10000f))
                    {
                        Transform? hit = PropsHelper.FindPropIntersection(Camera.ViewerPosition, prop, false, -1f);
                        if (hit.HasValue)
                        {
                            candidates.Add(prop, hit.Value.GetDistance(Camera.ViewerPosition));
                        }
                    }
                }
                else
                {
                    candidates.Add(prop, angle);
                }
            }
            bool additional = InputHandler.KeyDown(KeyCode.LeftControl);
            if (candidates.Count > 0)
            {
                var nearest = candidates.OrderBy(kvp => kvp.Value).First();
                // The 40-degree limit applies only to angle ranking; ray-mode values are
                // distances, so a hit is always accepted.
                if (nearest.Value <= 40 || advanced)
                {
                    Prop chosen = nearest.Key;
                    if (chosen.Valid)
                    {
                        if (InputHandler.KeyClicked(KeyCode.LeftMouseButton))
                        {
                            SelectProp(chosen, additional);
                            if (additional)
                            {
                                _massSelectionTimer = (float)World.Time;
                            }
                        }
                        else if (additional)
                        {
                            SelectProp(chosen, additional, true);
                        }
                    }
                }
                else
                {
                    // Nothing within range clears the selection; in additional mode with a primary
                    // already selected, SelectProp returns without changes.
                    SelectProp(null, additional);
                }
            }
            else if (InputHandler.KeyClicked(KeyCode.LeftMouseButton))
            {
                SelectProp(null, additional);
            }
        }

        /// <summary>
        /// Pops the latest undo entry and reverses it prop by prop. A null value means the
        /// operation created the prop, so it is deleted (name stored, sync written) and the
        /// selection cleared. An invalid prop was deleted, so it is respawned by its stored name at
        /// the saved pose. Any other prop is moved back to its saved pose.
        /// </summary>
        private void UndoLastOperation()
        {
            if (PropUndo.Count > 0)
            {
                Dictionary<Prop, Transform?> lastOperation = PropUndo[PropUndo.Count - 1];
                PropUndo.RemoveAt(PropUndo.Count - 1);
                foreach (var entry in lastOperation)
                {
                    if (!entry.Value.HasValue)
                    {
                        PropUndoReference.Add(entry.Key, Helper.Name(entry.Key));
                        SaveSync("deleteProp", entry.Key);
                        entry.Key.Remove(false);
                        SelectProp(null);
                    }
                    else if (!entry.Key.Valid)
                    {
                        // SpawnProp places the prop relative to the camera first; the next line
                        // moves it to the saved pose.
                        Prop restored = SpawnProp(PropUndoReference[entry.Key]);
                        restored.Position = entry.Value.Value;
                        SaveSync("moveProp", restored);
                        // Remaining undo entries still refer to the removed Prop object; they are
                        // switched to the respawned one so older undos keep working. The entry
                        // being iterated has already been taken off the list, so changing the list
                        // here does not disturb that loop.
                        for (int i = 0; i < PropUndo.Count; i++)
                        {
                            if (PropUndo[i].ContainsKey(entry.Key))
                            {
                                PropUndo[i].Add(restored, PropUndo[i][entry.Key]);
                                PropUndo[i].Remove(entry.Key);
                            }
                        }
                    }
                    if (entry.Key.Valid)
                    {
                        entry.Key.Position = entry.Value.Value;
                        SaveSync("moveProp", entry.Key);
                    }
                }
            }
            else
            {
                Gui.Message("sorry, no undos left :(");
            }
        }

        /// <summary>
        /// Spawns a copy of the primary and of each extra prop at the same pose, records all copies
        /// as created in one undo entry and writes them to sync. It then makes the copies the
        /// selection, so the originals stay where they are. SelectedPropTransform is set first
        /// because SpawnProp uses it for the initial placement.
        /// </summary>
        private void CloneSelectedProps()
        {
            SelectedPropTransform = Camera.ViewerPosition.Local(SelectedPropObject.Position);
            Prop clone = SpawnProp(Helper.Path(SelectedPropObject));
            clone.Position = SelectedPropObject.Position;
            PropUndo.Add(new Dictionary<Prop, Transform?>() { { clone, null } });
            SaveSync("moveProp", clone);
            Dictionary<Prop, Transform> clonedAdditional = new Dictionary<Prop, Transform>();
            foreach (var additionalProp in AdditionalPropsSelection)
            {
                Prop additionalClone = SpawnProp(Helper.Path(additionalProp.Key));
                additionalClone.Position = additionalProp.Key.Position;
                clonedAdditional.Add(additionalClone, additionalProp.Value);
                SaveSync("moveProp", additionalClone);
                PropUndo[PropUndo.Count - 1].Add(additionalClone, null);
            }
            // Making the clone the primary drops the original extras; adding the cloned extras
            // afterwards recomputes their offsets from the clone's actual pose.
            SelectProp(clone);
            foreach (var clonedProp in clonedAdditional)
            {
                SelectProp(clonedProp.Key, true);
            }
        }

        /// <summary>
        /// Moves the whole selection to a new primary pose: each extra is placed at pos combined
        /// with its stored offset and always cleaned, while the primary is cleaned only when clean
        /// is true. Requires a selected primary prop.
        /// </summary>
        private void SetSelectedPropObject(Transform pos, bool clean = true)
        {
            if (AdditionalPropsSelection.Count > 0)
            {
                foreach (var additionalProp in AdditionalPropsSelection)
                {
                    Transform additionalPosition = pos.Parent(additionalProp.Value);
                    additionalProp.Key.Position = TransformHelper.CleanPosition(additionalPosition);
                }
            }
            SelectedPropObject.Position = clean ? TransformHelper.CleanPosition(pos) : pos;
            ToggleSpawnPoints();
            Development.SetEdited();
        }

        /// <summary>
        /// Converts a camera-local pose back to world space relative to parent and turns it
        /// upright.
        /// </summary>
        private Transform AdjustPropPositionToPosition(Transform selectedPropTransform, Transform parent)
        {
            return parent.Parent(selectedPropTransform).TurnPositionUpright();
        }

        /// <summary>
        /// Closes the picker and clears the selection before the frame handlers are unregistered,
        /// removes the aim widget and unlocks the camera; _ended stops F_PropUpdate from locking
        /// the camera again.
        /// </summary>
        internal void End()
        {
            HideSelectionProps();
            SelectProp(null);
            PropsHelper.RemoveArrow(null);
            Aim.Remove();
            Aim = null;
            BattleEvent.BattleFrameStarted(PropSelectionFrame, false);
            BattleEvent.BattleFrameStarted(F_PropUpdate, false);
            Camera.LockCamera = false;
            Camera.LockCameraX = false;
            _ended = true;
        }

        /// <summary>
        /// Expands the patterns into concrete prop names, stores them in the Tab slot, prints each
        /// name and saves the favourites file; the Tab slot then holds exact names instead of
        /// patterns.
        /// </summary>
        internal void SetFavorite(KeyCode keyCode, string[] p)
        {
            SavedSearch[KeyCode.Tab] = p;
            List<string> matched = GetPropsByNames(p);
            SavedSearch[KeyCode.Tab] = matched.ToArray();
            foreach (string name in matched)
            {
                Gui.Message(name, 0xFFFFFF00);
            }
            SaveSelectionProps(KeyCode.Tab, KeyCode.Tab);
        }

        /// <summary>
        /// With show, draws an arrow for each prop whose name contains "spawn_point", keyed by name
        /// plus "_" plus its hash and coloured by selection state; calling it again updates the
        /// same keys. Without show, it removes every arrow whose key contains "spawn_point_".
        /// Example: a prop named "spawn_point" gets the key "spawn_point_&lt;hash&gt;", which
        /// matches, while "measurepoint" keys never match.
        /// </summary>
        public void ToggleSpawnPoints(bool show = true)
        {
            if (show)
            {
                foreach (Prop prop in World.Props)
                {
                    if (Helper.Name(prop).Contains("spawn_point"))
                    {
                        uint color = 0xFFFFFF00;
                        if (SelectedPropObject == prop)
                        {
                            color = 0xFF00FF00;
                        }
                        else if (AdditionalPropsSelection.ContainsKey(prop))
                        {
                            color = 0xFF00FFFF;
                        }
                        PropsHelper.SetArrowPosition(Helper.Name(prop) + "_" + prop.GetHashCode(), prop.Position, color, "/mod/helper/_spawn_point_visual");
                    }
                }
            }
            else
            {
                foreach (string key in PropsHelper.ArrowPosition.Keys.ToArray())
                {
                    if (key.Contains("spawn_point_"))
                    {
                        PropsHelper.RemoveArrow(key);
                    }
                }
            }
        }

        /// <summary>
        /// For each valid prop, removes every other valid prop with the same name whose position
        /// lies within 0.0001 of it, so the copy reached first by the outer loop survives. Example:
        /// three copies A, B, C at one spot leave only A, and B and C are skipped later because
        /// they are no longer valid.
        /// </summary>
        internal void DeleteDuplicates()
        {
            foreach (var p in World.Props.ToList())
            {
                if (p.Valid)
                {
                    string name = Helper.Name(p);
                    foreach (var snd in World.Props.Where(x => Helper.Name(x) == name))
                    {
                        if (snd.Valid && p != snd)
                        {
                            Transform xd = p.Position;
                            Transform dx = snd.Position;
                            if (xd.GetDistance(dx) < 0.0001f)
                            {
                                Gui.Message("FOUND DUPLICATE " + Helper.Name(p) + ", DELETING!", 0xFFFF0000);
                                snd.Remove(false);
                            }
                        }
                    }
                }
            }
        }

        internal void CrashTest()
        {
        }

        /// <summary>
        /// Passes every world prop's position through TransformHelper.CleanPosition.
        /// </summary>
        internal void CleanMap()
        {
            foreach (var p in World.Props)
            {
                p.Position = TransformHelper.CleanPosition(p.Position);
            }
        }

        /// <summary>
        /// For props named propName: a null list removes the first match and returns. A single
        /// entry that parses as a float turns each match about its up axis by that many degrees, so
        /// ["90"] gives a 90-degree turn. Any other list replaces each match with a prop picked at
        /// random from the list at the same pose and tints the new one. Example: ["a", "b"] picks
        /// separately for each prop.
        /// </summary>
        internal void ReplaceProps(string propName, string[] replacementNames)
        {
            foreach (var prop in World.Props)
            {
                if (Helper.Name(prop) == propName)
                {
                    if (replacementNames == null)
                    {
                        prop.Remove(false);
                        return;
                    }
                    else
                    {
                        float turnDegrees;
                        if (replacementNames.Count() == 1 && float.TryParse(replacementNames[0], out turnDegrees))
                        {
                            Transform replace = prop.Position;
                            replace = replace.RotateUp(Mathf.Radians(turnDegrees));
                            prop.Position = replace;
                        }
                        else
                        {
                            string selection = replacementNames[new Random().Next(0, replacementNames.Length)];
                            Transform oldPosition = prop.Position;
                            prop.Remove(false);
                            Prop restoreProp = SuperKludge.SpawnProp(oldPosition, selection);
                            Helper.SetColor(restoreProp.Entity, 0xFF0000FF);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection, then adds every prop whose name is listed; because no primary
        /// exists after the clear, the first match becomes the primary and later matches become
        /// extras.
        /// </summary>
        internal void SelectPropsByName(string[] p)
        {
            SelectProp(null);
            List<string> names = p.ToList();
            foreach (Prop prop in World.Props)
            {
                if (names.Contains(Helper.Name(prop)))
                {
                    SelectProp(prop, true, true);
                }
            }
        }

        /// <summary>
        /// Keeps names found in _existingDecals; a trailing "!" forces an unknown name, which is
        /// stored without the "!"; other names are rejected with a hint. Example:
        /// ["road_forward_0", "x!", "y"] yields road_forward_0 and x. When nothing is accepted,
        /// "test" is used and the known names are listed.
        /// </summary>
        internal void SetDecalToSpawn(string[] p)
        {
            SpawnDecalNames.Clear();
            foreach (string d in p)
            {
                if (_existingDecals.Contains(d))
                {
                    Gui.Message("setting decal to " + d);
                    SpawnDecalNames.Add(d);
                }
                else if (d.EndsWith("!"))
                {
                    string denovo = d.Substring(0, d.Length - 1);
                    Gui.Message("setting decal to " + denovo, 0xFFFF0000);
                    SpawnDecalNames.Add(denovo);
                }
                else
                {
                    Gui.Message("decal " + d + " not found - if you are sure it exists, add ! to the end:", 0xFFFFFF00);
                    Gui.Message("d " + d + "!", 0xFFFFFF00);
                }
            }
            if (SpawnDecalNames.Count == 0)
            {
                SpawnDecalNames.Add("test");
                Gui.Message("existing decals (hardcoded): " + string.Join(", ", _existingDecals));
            }
        }

        /// <summary>
        /// Translates the primary and each extra prop by the same vector through
        /// Transform.Translate, without CleanPosition, an undo entry or a sync write; requires a
        /// selected primary prop.
        /// </summary>
        internal void MoveSelection(float x, float y, float z)
        {
            SelectedPropObject.Position = SelectedPropObject.Position.Translate(new Vector3(x, y, z));
            foreach (var additionalProp in AdditionalPropsSelection)
            {
                additionalProp.Key.Position = additionalProp.Key.Position.Translate(new Vector3(x, y, z));
            }
        }
    }
}
