/*
 * Builds the map editor's prop menu as one full-size, manually placed layout. It holds a left
 * menu, a middle view, a right tool menu, a selection marker, a "Selected:" label, and a find box
 * with Sel and Go buttons. The tool buttons on the right switch the MapEditor's active tool and
 * call Refresh; the Interact and Metadata buttons also rebuild the right menu, which recreates the
 * panel of whichever tool is active. The metadata panel lists the key/value pairs that every
 * selected prop shares and writes edits back into each prop's PropMetaData. Many widgets get
 * visibility or highlight from lambdas that read the editor's current mode or tool, so they follow
 * changes without a rebuild.
 */
using BelroTo.Sdk.Internals;
using System;
using System.Linq;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    internal partial class PropMenuMainPanel : GuiPanel
    {
        #region Fields

        /// <summary>
        /// Built by CreateLeftMenu in the constructor and added to the main layout first.
        /// </summary>
        private AbstractGuiPanel _leftMenu;
        private GuiAbstractLayout _middleView;
        /// <summary>
        /// Assigned only in CreateRightMenu, always as a GuiVBoxLayout; later calls clear and
        /// refill the same instance, so the main layout's child reference stays valid.
        /// </summary>
        private GuiAbstractLayout _rightMenu;

        /// <summary>
        /// _selectBox is a translucent 12 by 12 square at (13,13) shown only in PropSelection mode;
        /// _selectedPropName is shown only while the Main tool is active.
        /// </summary>
        private GuiLabel _selectBox, _selectedPropName;
        private GuiTextBox _findTextBox;

        /// <summary>
        /// Casts the global game object on every access, so any use throws InvalidCastException
        /// whenever BelroTo.Game is not a MapEditor.
        /// </summary>
        private MapEditor _mapEditor => (MapEditor)BelroTo.Game;

        /// <summary>
        /// Asset Browser Caching
        /// </summary>
        public AssetBrowserPanel AssetBrowser;

        private Entity _previewEntity;         //Generic Entity used for visual preview.
        private Blueprint _previewBlueprint;   //Generic Entity Description used for visual preview.
        private float _previewRotation;       //Rotation for preview entity.
        private bool _leftPanelShown = true;
        private Entity[] _previewCursor = new Entity[3];

        /// <summary>
        /// Every subscriber is removed whenever CreateRightMenu runs, so handlers from a previous
        /// build don't stay attached.
        /// </summary>
        private EventHandler<float> ScrollMouseWheel;

        private Dictionary<int, GuiButton> scaleValuesMovement, scaleValuesRotation;

        Dictionary<string, int> _selectedButton = new Dictionary<string, int>();

        private readonly Dictionary<object, object> _selectedAssetPickerEntry = new Dictionary<object, object>();
        private readonly Dictionary<object, AbstractGuiPanel> _dropdownPanel = new Dictionary<object, AbstractGuiPanel>();


        // propmetadata editing
        private GuiScrollablePanel _metadataEditingPanel;

        // propPainting
        private GuiScrollablePanel _propPaintingPanel;

        //Movie 
        private GuiScrollablePanel _movieToolPanel;
        public GuiProgressBar TimeProgressBar;
        public GuiLabel TimeProgressValue;

        //path
        private GuiScrollablePanel _pathToolPanel;

        //grasspainter
        private GuiScrollablePanel _grassPaintingPanel;
        #endregion


        //terrainmod
        private GuiScrollablePanel _terrainEditingPanel;


        #region Constructor

        public PropMenuMainPanel()
        {
            #region Setting

            GuiManualPlacingLayout mainlayout = new GuiManualPlacingLayout();

            mainlayout.SetSize(new GuiSize(100, 100));
            // Margin and Padding here belong to this panel itself, not to mainlayout.
            Margin = 0;
            Padding = 0;

            mainlayout.VerticalAlignment = GuiVerticalAlignment.Top;
            mainlayout.HorizontalAlignment = GuiHorizontalAlignment.Left;

            #endregion

            _leftMenu = CreateLeftMenu();
            _middleView = CreateMiddleView();
            // CreateRightMenu stores _rightMenu itself instead of returning it, so it must run
            // before _rightMenu is added below, or AddChild would receive null.
            CreateRightMenu();

            // VisibleFunc is a lambda, so the marker appears and disappears with the editor mode
            // without rebuilding the panel.
            _selectBox = new GuiLabel
            {
                BackColor = new GuiColor(0x22FFFFFFu),
                Size = new GuiSize(12, 12),
                Position = new GuiPoint(13, 13),
                HorizontalAlignment = GuiHorizontalAlignment.Disabled,
                VerticalAlignment = GuiVerticalAlignment.Disabled,
                VisibleFunc = () => _mapEditor.ActiveMode == MapEditor.MapEditorMode.PropSelection,
            };

            mainlayout.AddChild(_leftMenu);
            mainlayout.AddChild(_middleView);
            mainlayout.AddChild(_rightMenu);
            mainlayout.AddChild(_selectBox);

            _selectedPropName = new GuiLabel
            {
                Position = new GuiPoint(35, 10),
                TextHorizontalAlignment = TextHorizontalAlignment.Centered,
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                Text = "Selected:",
                BackColor = GuiColor.LightGray,
                Size = new GuiSize(10, 5),
                TextBorder = new GuiTextBorder(0),
                VisibleFunc = () => _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.Main,
            };
            mainlayout.AddChild(_selectedPropName);

            // Find row, a 25 by 3 layout at (35,15) just below the "Selected:" label at (35,10);
            // inside it the text box sits at x 0, Sel at 18 and Go at 21.5.
            GuiManualPlacingLayout selectLayout = new GuiManualPlacingLayout();
            selectLayout.Position = new GuiPoint(35, 15);
            selectLayout.SetSize(new GuiSize(25, 3));
            selectLayout.HorizontalAlignment = GuiHorizontalAlignment.Left;
            selectLayout.VerticalAlignment = GuiVerticalAlignment.Top;

            _findTextBox = new GuiTextBox("")
            {
                Position = new GuiPoint(0,0),
                TextHorizontalAlignment = TextHorizontalAlignment.Centered,
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                BackColor = GuiColor.LightGray,
                TextSize = 1.5f,
                Size = new GuiSize(20,3),
            };
            selectLayout.AddChild(_findTextBox);

            selectLayout.AddChild(new GuiButton("Sel")
            {
                BackColor = GuiColor.White,
                MouseOverColor = GuiColor.Gray,
                TextSize = 1.5f,
                Position = new GuiPoint(18,0),
                Size = new GuiSize(3.5f,3),
                LeftMouseButtonAction = () => {

                    // Exact, case-insensitive name matches come first; the prefix search below
                    // runs only when nothing matched exactly, so typing "tree" selects only props
                    // named "Tree" if any exist, otherwise every prop whose name starts with
                    // "tree".
                    var props = World.Props.Where(p => Helper.Name(p).Equals(_findTextBox.Value, StringComparison.InvariantCultureIgnoreCase)).ToList();

                    if (props.Count == 0)
                    {
                        // With an empty text box and no prop that has an empty name,
                        // StartsWith("") is true for every name, so every prop gets selected.
                        props = World.Props.Where(p => Helper.Name(p).StartsWith(_findTextBox.Value, StringComparison.InvariantCultureIgnoreCase)).ToList();
                    }

                    if (props.Count > 1)
                    {
                        // Reports only when several props matched; zero matches also select
                        // nothing, because the loop below then never runs.
                        Game.Message(props.Count() + " objects were found for " + _findTextBox.Value);
                    }

                    for (int i = 0; i < props.Count; i++)
                    {
                        // Passes false for the first prop and true for each later one, so three
                        // matches give calls (p0,false), (p1,true), (p2,true).
                        _mapEditor.ActionSelectProp(props[i], i > 0);
                    }
                }
            });

            selectLayout.AddChild(new GuiButton("Go")
            {
                BackColor = GuiColor.White,
                MouseOverColor = GuiColor.Gray,
                TextSize = 1.5f,
                Position = new GuiPoint(21.5f,0),
                Size = new GuiSize(3.5f,3),
                LeftMouseButtonAction = () => {

                    // Same exact-then-prefix lookup as Sel, but it keeps only the first match in
                    // World.Props order.
                    var prop = World.Props.FirstOrDefault(p => Helper.Name(p).Equals(_findTextBox.Value, StringComparison.InvariantCultureIgnoreCase));

                    if (prop == null)
                    {
                        prop = World.Props.FirstOrDefault(p => Helper.Name(p).StartsWith(_findTextBox.Value, StringComparison.InvariantCultureIgnoreCase));
                    }

                    // When no prop matches, nothing happens and no message is shown.
                    if ( prop != null)
                    {
                        _mapEditor.ActionSelectProp(prop, false);
                        // Places the camera 5 units along -Y and 2 units up from the prop, looking
                        // at its translation; a prop at (10,20,0) puts the camera at (10,15,2).
                        var t = Transform.CreateLookAt(prop.Position.Translation + new Vector3(0, -5, 2), prop.Position.Translation);
                        _mapEditor.LogicCamera.SetCameraPos(t);
                    }
                }
            });
            mainlayout.AddChild(selectLayout);

            Position = new GuiPoint(0, 0);
            HorizontalAlignment = GuiHorizontalAlignment.Disabled;
            VerticalAlignment = GuiVerticalAlignment.Top;
            Layout = mainlayout;

            // AssetBrowser must be non-null by this point, or these subscriptions throw
            // NullReferenceException.
            AssetBrowser.DoubleClick += AssetBrowser_DoubleClick;
            AssetBrowser.Click += AssetBrowser_Click;

            // Refresh runs only after the layout and the AssetBrowser handlers are in place.
            Refresh();

            // Hands Update to BattleEvent.BattleFrameStarted as the last constructor step, once
            // the panel is fully built.
            BattleEvent.BattleFrameStarted(Update, true);
        }
        #endregion

        #region Create Right Menu


        /// <summary>
        /// Rebuilds the right menu in place: it clears the reused VBox, adds two rows of four tool
        /// buttons, then appends the six tool panels. It runs from the constructor and again from
        /// the Interact and Metadata buttons, and each call replaces the previous children.
        /// </summary>
        public void CreateRightMenu()
        {
            if (_rightMenu == null)
            {
                _rightMenu = new GuiVBoxLayout();
            }

            // The as-cast yields a GuiVBoxLayout here because that is the only type ever assigned
            // to _rightMenu.
            GuiVBoxLayout rl = _rightMenu as GuiVBoxLayout;
            // Clearing drops the previous build's rows and panels, so repeated calls don't stack
            // duplicate children.
            rl.Clear();
            rl.Invalidate(true);
            rl.Position = new GuiPoint(75, 0);
            rl.HorizontalAlignment = GuiHorizontalAlignment.Left;
            rl.VerticalAlignment = GuiVerticalAlignment.Top;

            GuiHBoxLayout toolOptionsG1 = new GuiHBoxLayout();
            GuiHBoxLayout toolOptionsG2 = new GuiHBoxLayout();

            // Selected captures the tool at build time, while SelectedFunc re-reads ActiveMapTool
            // so the highlight follows later tool changes without a rebuild.
            GuiButton interactTool = new GuiButton("Interact")
            {
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Gray,
                SelectedColor = GuiColor.DimGray,
                Selected = _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.Main,
                SelectedFunc = () => _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.Main,
                TextSize = 2,
                Size = new GuiSize(6, 3),
                LeftMouseButtonAction = () =>
                {
                    // Interact also rebuilds the right menu against the new tool; PropPaint, 1stP,
                    // Terrain, Grass, Path and Movie only call Refresh.
                    _mapEditor.SetTool(MapEditor.MapEditingTools.Main);
                    Refresh();
                    CreateRightMenu();
                },
            };

            GuiButton propPaintTool = new GuiButton("PropPaint")
            {
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Gray,
                SelectedColor = GuiColor.DimGray,
                Selected = _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PropPainting,
                SelectedFunc = () => _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PropPainting,
                TextSize = 1.5f,
                Size = new GuiSize(6, 3),
                LeftMouseButtonAction = () =>
                {
                    _mapEditor.SetTool(MapEditor.MapEditingTools.PropPainting);
                    Refresh();
                },
            };


            GuiButton firstPTool = new GuiButton("1stP")
            {
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Gray,
                SelectedColor = GuiColor.DimGray,
                Selected = _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.FirstPerson,
                SelectedFunc = () => _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.FirstPerson,
                TextSize = 1.5f,
                Size = new GuiSize(6, 3),
                LeftMouseButtonAction = () =>
                {
                    _mapEditor.SetTool(MapEditor.MapEditingTools.FirstPerson);
                    Refresh();
                },
            };

            GuiButton terrainTool = new GuiButton("Terrain")
            {
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Gray,
                SelectedColor = GuiColor.DimGray,
                Selected = _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.TerrainPainter,
                SelectedFunc = () => _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.TerrainPainter,
                TextSize = 1.5f,
                Size = new GuiSize(6, 3),
                LeftMouseButtonAction = () =>
                {
                    _mapEditor.SetTool(MapEditor.MapEditingTools.TerrainPainter);
                    Refresh();
                },
            };

            GuiButton grassTool = new GuiButton("Grass")
            {
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Gray,
                SelectedColor = GuiColor.DimGray,
                Selected = _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.GrassPainter,
                SelectedFunc = () => _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.GrassPainter,
                TextSize = 1.5f,
                Size = new GuiSize(6, 3),
                LeftMouseButtonAction = () =>
                {
                    _mapEditor.SetTool(MapEditor.MapEditingTools.GrassPainter);
                    Refresh();
                },
            };

            GuiButton pathTool = new GuiButton("Path")
            {
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Gray,
                SelectedColor = GuiColor.DimGray,
                Selected = _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PathTool,
                SelectedFunc = () => _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PathTool,
                TextSize = 1.5f,
                Size = new GuiSize(6, 3),
                LeftMouseButtonAction = () =>
                {
                    _mapEditor.SetTool(MapEditor.MapEditingTools.PathTool);
                    Refresh();
                },
            };

            GuiButton movieTool = new GuiButton("Movie")
            {
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Gray,
                SelectedColor = GuiColor.DimGray,
                Selected = _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.MovieTool,
                SelectedFunc = () => _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.MovieTool,
                TextSize = 1.5f,
                Size = new GuiSize(6, 3),
                LeftMouseButtonAction = () =>
                {
                    _mapEditor.SetTool(MapEditor.MapEditingTools.MovieTool);
                    Refresh();
                },
            };

            GuiButton propMetadataTool = new GuiButton("Metadata")
            {
                BackColor = GuiColor.LightGray,
                MouseOverColor = GuiColor.Gray,
                SelectedColor = GuiColor.DimGray,
                Selected = _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PropMetadataTool,
                SelectedFunc = () => _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PropMetadataTool,
                TextSize = 1.5f,
                Size = new GuiSize(6, 3),
                LeftMouseButtonAction = () =>
                {
                    // Rebuilding after the switch makes CreateRightMenu recreate the metadata
                    // panel, because that panel's tool is now the active one, so the panel picks
                    // up the current selection.
                    _mapEditor.SetTool(MapEditor.MapEditingTools.PropMetadataTool);
                    Refresh();
                    CreateRightMenu();
                },
            };
            
            
            // Row one holds Interact, PropPaint, 1stP and Metadata; row two holds Terrain, Grass,
            // Path and Movie, each in AddChild order.
            toolOptionsG1.AddChild(interactTool);
            toolOptionsG1.AddChild(propPaintTool);
            toolOptionsG1.AddChild(firstPTool);
            toolOptionsG1.AddChild(propMetadataTool);

            toolOptionsG2.AddChild(terrainTool);
            toolOptionsG2.AddChild(grassTool);
            toolOptionsG2.AddChild(pathTool);
            toolOptionsG2.AddChild(movieTool);

            toolOptionsG1.HorizontalAlignment = GuiHorizontalAlignment.Left;
            toolOptionsG1.VerticalAlignment = GuiVerticalAlignment.Top;
            toolOptionsG2.HorizontalAlignment = GuiHorizontalAlignment.Left;
            toolOptionsG2.VerticalAlignment = GuiVerticalAlignment.Top;

            // Subtracting each entry of the invocation list already leaves the delegate null; the
            // assignment below guarantees that state when the loop is skipped too.
            if (ScrollMouseWheel != null)
            {
                foreach (var subscriber in ScrollMouseWheel.GetInvocationList())
                {
                        ScrollMouseWheel -= (EventHandler<float>)subscriber;
                }
            }
            ScrollMouseWheel = null;

            rl.AddChild(toolOptionsG1);
            rl.AddChild(toolOptionsG2);

            // Each tool panel is created on the first call, and on later calls it is rebuilt only
            // while its tool is active; panels of inactive tools keep their last widgets. For
            // example, switching from Path to Metadata rebuilds only the metadata panel.
            if (_propPaintingPanel == null || _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PropPainting)
            {
                CreatePropPaintingUi();
            }


            if (_grassPaintingPanel == null || _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.GrassPainter)
            {
                CreateGrassPaintingUi();
            }

            if (_pathToolPanel == null || _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PathTool)
            {
                CreatePathToolUi();
            }

            if (_movieToolPanel == null || _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.MovieTool)
            {
                CreateMovieToolUi();
            }


            if (_terrainEditingPanel == null || _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.TerrainPainter)
            {
                CreateTerrainEditingUi();
            }

            if (_metadataEditingPanel == null || _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PropMetadataTool)
            {
                CreateMetadataEditingUi();
            }

            // All six panels are added on every call whatever the tool; the metadata panel hides
            // itself through its VisibleFunc when its tool isn't active.
            rl.AddChild(_propPaintingPanel);

            rl.AddChild(_grassPaintingPanel);

            rl.AddChild(_pathToolPanel);

            rl.AddChild(_movieToolPanel);

            rl.AddChild(_terrainEditingPanel);

            rl.AddChild(_metadataEditingPanel);
        }


        /// <summary>
        /// Fills the metadata panel with a count label, an Add metadata button, and one editable
        /// row per key that all selected props share, with values taken from the first selected
        /// prop. The panel object is reused, and each call gives it a new layout that replaces the
        /// old one.
        /// </summary>
        private void CreateMetadataEditingUi()
        {
            if (_metadataEditingPanel == null)
            {
                _metadataEditingPanel = new GuiScrollablePanel();
            }

            _metadataEditingPanel.Invalidate(true);

            // Width is fixed at 24 by equal minimum and maximum; height may range from 20 to 90
            // and starts at 60.
            _metadataEditingPanel.MinSize = new GuiSize(24, 20);
            _metadataEditingPanel.MaxSize = new GuiSize(24, 90);
            _metadataEditingPanel.Size = new GuiSize(24, 60);
            _metadataEditingPanel.BackColor = GuiColor.Gray;
            _metadataEditingPanel.VisibleFunc = () => _mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PropMetadataTool;

            GuiVBoxLayout layout = new GuiVBoxLayout();
            _metadataEditingPanel.Layout = layout;

            // The count is read at build time, so the label updates only when the panel is
            // rebuilt, for example by clicking the Metadata tool button.
            layout.AddChild(new GuiLabel("Selected props: " + _mapEditor.Selected.Count));
            // Each click appends a blank key/value row to the live layout; the row's callbacks act
            // on whatever is selected when they fire, not on the selection at the time the row was
            // added.
            layout.AddChild(Button("Add metadata", null, null, null, () =>
            {
                // Blank locals are needed because KeyValueFields2 takes the key and value by ref.
                var newKey = "";
                var newVal = "";
                layout.AddChild(KeyValueFields2(ref newKey, ref newVal,
                    (key, val) =>
                    {
                        foreach (var selected in _mapEditor.Selected)
                        {
                            Game.Message("Adding " + key + " " + val);
                            // A prop without UserData gets a fresh PropMetaData, and a prop whose
                            // UserData is some other type is passed over.
                            if (selected.UserData == null)
                            {
                                selected.UserData = new PropMetaData();
                                ((PropMetaData) selected.UserData).Metadata.Add(key, val);
                            }
                            else if (selected.UserData is PropMetaData d)
                            {
                                // Setting by key overwrites a value already stored under this key
                                // on the prop, as the edit rows below do.
                                d.Metadata[key] = val;
                            }
                        }
                    },
                    (key) =>
                    {
                        // Removes the key from every selected prop that holds a PropMetaData; the
                        // null-conditional skips the others.
                        foreach (var selected in _mapEditor.Selected)
                        {
                            Game.Message("Removing " + key);
                            (selected.UserData as PropMetaData)?.Metadata.Remove(key);
                        }
                    }
                ));
            }));

            // Finds the keys shared by all selected props. For example, A {x:1, y:2} and B {y:3,
            // z:4} give {y:2}: the key set is the intersection, and the values always come from
            // the first prop because each step copies from lastCommonMetadata, which starts as A's
            // dictionary.
            var lastCommonMetadata = new Dictionary<string, string>();
            Dictionary<string,string> metadata = new Dictionary<string, string>();
            for (var i = 0; i < _mapEditor.Selected.Count; i++)
            {
                var selectedProp = _mapEditor.Selected[i];
                var propMeta = selectedProp.UserData as PropMetaData;
                if (propMeta == null)
                {
                    // If any selected prop lacks PropMetaData, the method ends here, and the panel
                    // keeps only the count label and the Add button, with no rows for existing
                    // keys.
                    return;
                }

                if (i == 0)
                {
                    // This is the first prop's own dictionary, not a copy; with a single
                    // selection, rest is empty, so the rows below are built straight from it.
                    metadata = propMeta.Metadata;

                    lastCommonMetadata = metadata;
                }
                

                // Except compares props by default equality and yields distinct items, so each
                // other selected prop is checked once against the running intersection.
                var rest = _mapEditor.Selected.Except(new List<Prop> {selectedProp}).Select(p => p.UserData as PropMetaData);
                
                foreach (var e in rest)
                {
                    // Because rest covers all other props on the first pass, a prop missing
                    // PropMetaData is found here at i == 0 unless it is the first prop itself.
                    if (e == null)
                    {
                        return;
                    }

                    var commonKeys = lastCommonMetadata.Keys.Intersect(e.Metadata.Keys);

                    metadata = commonKeys.ToDictionary(key => key, key => lastCommonMetadata[key]);

                    // Later passes intersect the already narrowed key set again, so they leave it
                    // unchanged after i == 0.
                    lastCommonMetadata = metadata;
                }
            }

            // An empty selection or no common keys leaves metadata empty, so no rows are added.
            foreach (var kv in metadata)
            {
                // Copied into locals because KeyValuePair properties can't be passed by ref; each
                // row gets its own pair of variables.
                var existingKey = kv.Key;
                var existingVal = kv.Value;
                layout.AddChild(KeyValueFields2(ref existingKey, ref existingVal,
                    (key, val) =>
                    {
                        foreach (var selected in _mapEditor.Selected)
                        {
                            Game.Message("Adding " + key + " " + val);
                            if (selected.UserData == null)
                            {
                                selected.UserData = new PropMetaData();
                                ((PropMetaData) selected.UserData).Metadata.Add(key, val);
                            }
                            else
                            {
                                // A prop whose UserData is some other type ends this callback, so
                                // selected props after it in the list are not written.
                                if (!(selected.UserData is PropMetaData d))
                                {
                                    return;
                                }
                                
                                // Adds the key when the prop lacks it and overwrites it when
                                // present, so each prop processed ends up holding the edited
                                // value.
                                if (!d.Metadata.ContainsKey(key))
                                { 
                                    d.Metadata.Add(key,val);
                                }
                                else
                                {
                                    d.Metadata[key] = val;
                                }
                            }
                        }
                    },
                    (key) =>
                    {
                        // Removes the key from every selected prop that holds a PropMetaData; the
                        // null-conditional skips the others.
                        foreach (var selected in _mapEditor.Selected)
                        {
                            Game.Message("Removing " + key);
                            (selected.UserData as PropMetaData)?.Metadata.Remove(key);
                        }
                    }
                ));
            }
        }

        #endregion






    }


}
