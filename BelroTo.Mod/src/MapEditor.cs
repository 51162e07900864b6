/*
 * Runs an in-game map editor as a game mode. Battle_Started builds the editing tools and registers
 * Update for every battle frame. Update dispatches mouse and keyboard input from two pieces of
 * shared state: ActiveMode, which says what the editor is doing right now (idle in the menu,
 * dragging a gizmo, drawing a selection box, drag-spawning), and ActiveMapTool, which says which
 * tool the user picked. The Selected list is shared by selection, the transform gizmos,
 * duplication, deletion and scale reset. Gizmo drags, spawns, duplications, deletions and scale
 * resets are recorded in PropHistoryManager, so Ctrl+Z and Ctrl+Y can step through them. Save,
 * Load, ExportMap and the JSON variants OldSave and OldLoad move props, trails, vegetation and
 * heights between the world and map files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelroTo.Mod.Battlegrounds.Logic.Sound.Ambience;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;
using Environment = System.Environment;
using File = System.IO.File;
using GameInternals = BelroTo.Sdk.Internals.Game;
using BelroTo;

namespace BelroTo.Mod
{
    /// <summary>
    /// Gamemode whose per-frame Update is the central input dispatcher. The tool objects created in
    /// Battle_Started are driven from Update and from the public setters that the panel calls, such
    /// as SetTool, SetMode and the toggles.
    /// </summary>
    internal class MapEditor : Gamemode
    {
        /// <summary>
        /// Editor state read by Update. Menu is the idle state from which interactions start. The
        /// drag, box and spawn states return to Menu when the mouse input that began them ends, and
        /// CameraMovement returns to Menu when the right button is raised.
        /// </summary>
        public enum MapEditorMode
        {
            Menu,
            CameraMovement,
            PropMovement,
            PropRotation,
            PropScaling,
            SpawnDragProp,
            PropSelection,
            PropMetadataEditing
        }

        /// <summary>
        /// Chooses which of the three gizmos Update queries while the Main tool is active. Scale
        /// also changes the Delete key: it resets scale instead of deleting.
        /// </summary>
        public enum TransformModeEntry
        {
            Movement,
            Rotation,
            Scale
        }

        /// <summary>
        /// Tool chosen through SetTool. Update has a separate input branch for each tool except
        /// PropMetadataTool.
        /// </summary>
        public enum MapEditingTools
        {
            Main,
            PropPainting,
            FirstPerson,
            TerrainPainter,
            GrassPainter,
            PathTool,
            MovieTool,
            PropMetadataTool
        }

        #region Fields

        public GuiObject Aim;

        /// <summary>
        /// Built on the first Update frame, not in Battle_Started. Update treats null here as the
        /// signal to build it. SetTool and SetMode dereference it without a check, so they need
        /// that first frame to have run.
        /// </summary>
        private PropMenuMainPanel _propMenuMainPanel;

        /// <summary>
        /// In this file it is set by Update and SpawnDragProp. Update's sections read it in a fixed
        /// order within one frame.
        /// </summary>
        public MapEditorMode ActiveMode;

        /// <summary>
        /// Shared by hover highlighting, box selection and ActionSelectProp. UpdateProp is called
        /// after a prop is spawned, removed or rescaled so that its frame follows it.
        /// </summary>
        public PropsFramer PropsFramer;

        /// <summary>
        /// One gizmo is queried per frame, chosen by TransformMode. Ctrl with plus or minus changes
        /// the Editor_Scale of all three together.
        /// </summary>
        public PropInteractionMovement PropInteractionMovement;
        public PropInteractionRotation PropInteractionRotation;
        public PropInteractionScale PropInteractionScale;

        public PropPainter PropPainter;

        public FirstPerson FirstPerson;

        public TerrainPainter TerrainPainter;
        public GrassPainter GrassPainter;

        public TrailTool TrailTool;

        public MovieTool MovieTool;

        /// <summary>
        /// Undo and redo store. Transform edits are bracketed by SaveStartTransform and
        /// SaveEndTransform, while spawns and deletions are recorded with SaveSpawn and
        /// SaveDeletion.
        /// </summary>
        public PropHistoryManager PropHistoryManager;

        /// <summary>
        /// Current selection, kept in the order props were added. It changes through
        /// ActionSelectProp, and DeleteSelectedProps clears it.
        /// </summary>
        public List<Prop> Selected = new List<Prop>();
        /// <summary>
        /// Holds the last value passed to ShowInvisibleProps, so that Ctrl+H in Update can flip it.
        /// </summary>
        private bool invisible_props_shown = true;
        /// <summary>
        /// Flipped by ToggleWireframe and passed to PropsFramer.View.
        /// </summary>
        private bool _wireframe = true;
        public bool GizmoRelationGlobal = false;

        public MapEditingTools ActiveMapTool;

        public TransformModeEntry TransformMode;

        public float MovementScaleValue;
        public float RotationScaleValue;

        /// <summary>
        /// Preview entity and blueprint for a drag-spawn. SpawnDragProp sets both, and Update
        /// clears both when the drag ends. In the flow shown here they are non-null only while
        /// ActiveMode is SpawnDragProp.
        /// </summary>
        private Entity _spawnDragEntity;
        private Blueprint _spawnDragBlueprint;

        //PropSelection
        private double _propSelectionStartTime;
        /// <summary>
        /// Mouse position in UI pixels where a box selection began. Update divides it by UI.Size to
        /// get a corner of the box.
        /// </summary>
        private Vector2 _propSelectionStartPosition;

        public bool GizmoPivotAverage = true;

        #endregion Fields

        public PropMenuMainPanel MainPanel
        {
            get => _propMenuMainPanel;
        }

        /// <summary>
        /// Null whenever the running game is not a MapEditor, because of the as cast. This returns
        /// the same value.
        /// </summary>
        public static MapEditor ActiveMapEditor => BelroTo.Game as MapEditor;

        public static MapEditor This => ActiveMapEditor;

        /// <summary>
        /// Query filter for rays that place props on the terrain and on other props.
        /// </summary>
        public static PhysicsFilter PropsQueryFilter => PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain);

        /// <summary>
        /// The Name set here appears in the welcome message that Battle_Started shows.
        /// </summary>
        public MapEditor()
        {
            Name = "MapEditor";
        }

        /// <summary>
        /// Builds the camera, every tool object and the debug helpers. Registering Update for each
        /// battle frame is the last step, so the first Update call finds every tool constructed.
        /// The prop panel is left for Update's first frame.
        /// </summary>
        public override void Battle_Started()
        {
            base.Battle_Started();
            // Assigned before the Aim widget is added through BelroTo.Game.ClientEntity.
            this.ClientEntity = new ClientEntity();

            Gui.Message("Welcome to " + Name, uint.MaxValue);

            Aim = BelroTo.Game.ClientEntity.Gui.Add("");
            Aim.WidgetPosition = new Vector2(50, 50);
            Aim.WidgetSize = new Vector2(0.3f, 0.3f);
            Aim.BackgroundColor = 0xCCFF0000;
            Aim.UpdateWidget();

            LogicCamera = new Camera(false);

            this.PropsFramer = new PropsFramer();

            this.PropInteractionMovement = new PropInteractionMovement();
            this.PropInteractionRotation = new PropInteractionRotation();
            this.PropInteractionScale = new PropInteractionScale();

            this.PropPainter = new PropPainter();

            this.FirstPerson = new FirstPerson();
            this.TerrainPainter = new TerrainPainter();
            this.GrassPainter = new GrassPainter();

            this.TrailTool = new TrailTool();

            this.MovieTool = new MovieTool();

            this.PropHistoryManager = new PropHistoryManager();

            DebugMessagesManager = new DebugMessage(1f, 1f);
            AmbianceAreaDefiner = new AmbianceAreaDefiner();

            BattleEvent.BattleFrameStarted(Update);
        }

        /// <summary>
        /// Per-frame dispatcher. Its sections run in a fixed order: leaving camera mode, Menu
        /// input, box selection, the three transform endings, then drag-spawn. They are separate if
        /// statements rather than one chain, so a state entered in the Menu section is processed in
        /// the same frame. For example, a gizmo click sets PropMovement, and the movement section
        /// then still sees the click and keeps the drag alive. time is passed on only to
        /// TerrainPainter.Paint.
        /// </summary>
        private void Update(float time)
        {
            // The first frame only builds the panel and returns. Every later line can therefore
            // rely on _propMenuMainPanel being non-null.
            if (_propMenuMainPanel == null)
            {
                InitiateOnFirstFrame();
                return;
            }

            SetCloudRotation(0);

            _propMenuMainPanel.UpdateSelected();

            // Raising the right mouse button leaves camera movement and shows the panel again.
            // This runs before the Menu section, so Menu input is handled in the same frame.
            if (ActiveMode == MapEditorMode.CameraMovement &&
                Input.KeyRaised(KeyCode.MouseRight))
            {
                Log("mouse right cam");

                BelroTo.Game.GuiManager.HideControl("_propMenuMainPanel");
                BelroTo.Game.GuiManager.ShowControl("_propMenuMainPanel", true);
                ActiveMode = MapEditorMode.Menu;
            }

            if (ActiveMode == MapEditorMode.Menu)
            {
                // Ctrl with numpad plus or minus doubles or halves the object LOD multiplier,
                // rounded to two decimals and clamped to 0.25–128. For example, 1 becomes 2 or
                // 0.5. Halving 0.25 gives 0.125, which rounds to 0.12 or 0.13 and is clamped back
                // to 0.25.
                if (Input.KeyDown(KeyCode.ControlLeft))
                {
                    if (Input.KeyClicked(KeyCode.NumpadAdd))
                    {
                        World.View.ObjectLodMultiplier = Mathf.Clamp(Mathf.Round(World.View.ObjectLodMultiplier * 2f * 100f) / 100f, 0.25f, 128f);
                        DebugMessage.Add($"LodFactor: {World.View.ObjectLodMultiplier}", GuiColor.Red);
                    }
                    else if (Input.KeyClicked(KeyCode.NumpadMinus))
                    {
                        World.View.ObjectLodMultiplier = Mathf.Clamp(Mathf.Round(World.View.ObjectLodMultiplier / 2f * 100f) / 100f, 0.25f, 128f);
                        DebugMessage.Add($"LodFactor: {World.View.ObjectLodMultiplier}", GuiColor.Red);
                    }
                }

                // A right click outside the panel hides the panel and switches to camera movement.
                // That mode lasts until the right button is raised, which the check above handles.
                if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseRight))
                {
                    Log("mouse right cam2");
                    BelroTo.Game.GuiManager.HideControl("_propMenuMainPanel");
                    ActiveMode = MapEditorMode.CameraMovement;
                }

                #region Interactions

                // A middle click points the camera at the first selected prop from a spot offset
                // by (0,-5,2) from it. With nothing selected, the camera looks from
                // Vector3.Forward plus that offset toward the origin.
                if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseMiddle))
                {
                    var firstSelected = Selected.FirstOrDefault();
                    Transform targetTransform = Transform.CreateLookAt((firstSelected?.Position.Translation ?? Vector3.Forward) + new Vector3(0, -5, 2), firstSelected?.Position.Translation ?? Vector3.Zero);
                    LogicCamera.SetCameraPos(targetTransform, 0, 0);
                }

                // Uses KeyDown, not KeyClicked, so each frame the keys are held changes every
                // gizmo's Editor_Scale by 0.05. Ten held frames add 0.5.
                if (Input.KeyDown(KeyCode.ControlLeft) && Input.KeyDown(KeyCode.OemPlus))
                {
                    PropInteractionScale.Editor_Scale += 0.05f;
                    PropInteractionRotation.Editor_Scale += 0.05f;
                    PropInteractionMovement.Editor_Scale += 0.05f;
                }
                if (Input.KeyDown(KeyCode.ControlLeft) && Input.KeyDown(KeyCode.OemMinus))
                {
                    PropInteractionScale.Editor_Scale -= 0.05f;
                    PropInteractionRotation.Editor_Scale -= 0.05f;
                    PropInteractionMovement.Editor_Scale -= 0.05f;
                }
                // The invisible-prop toggle, undo and redo each take effect only on the frame the
                // letter key is clicked.
                if (Input.KeyDown(KeyCode.ControlLeft) && Input.KeyClicked(KeyCode.H))
                {
                    ShowInvisibleProps(!invisible_props_shown);
                }
                if (Input.KeyDown(KeyCode.ControlLeft) && Input.KeyClicked(KeyCode.Z))
                {
                    PropHistoryManager.Undo();
                }
                if (Input.KeyDown(KeyCode.ControlLeft) && Input.KeyClicked(KeyCode.Y))
                {
                    PropHistoryManager.Redo();
                }

                #endregion Interactions

                if (ActiveMapTool == MapEditingTools.Main)
                {
                    #region Propselection
                    Prop hoveredProp = null;

                    // Raycasting runs only while prop frames are visible or the left button is
                    // held. hoveredProp is the nearest prop under the mouse that is not already
                    // selected. Each selected prop other than it gets the selection color value
                    // again.
                    if (PropsFramer.Visible || Input.KeyDown(KeyCode.MouseLeft))
                    {
                        hoveredProp = GetPropByRaycast().FirstOrDefault(prop => !Selected.Contains(prop));
                        PropsFramer.SetColor(hoveredProp, Selected.Contains(hoveredProp) ? 0xFFFFFF00 : 0xFFFF0000, 2, true);
                        foreach (var prop in Selected)
                        {
                            if (prop != hoveredProp)
                            {
                                PropsFramer.SetColor(prop, 0xFF00FF00, 1, false);
                            }
                        }
                    }

                    #endregion Propselection

                    // Delete acts on the whole selection. In Scale mode it resets each prop's
                    // scale, otherwise it deletes the props. Both paths record history.
                    if (Input.KeyClicked(KeyCode.Delete))
                    {
                        if (Selected.Count > 0)
                        {
                            if (TransformMode == TransformModeEntry.Scale)
                            {
                                Log("resetScaleselection");
                                ResetSelectedPropsScale();
                            }
                            else
                            {
                                Log("deleteselection");
                                DeleteSelectedProps();
                            }
                        }
                    }

                    // Stays true unless a gizmo handle takes this click. This stops the
                    // click-to-select code below from also firing on a gizmo drag.
                    var isNotPropAction = true;

                    // GetInteractionObject returns -1 when the mouse is over no handle of the
                    // active gizmo. Any other value is passed on to start the drag on that handle.
                    if (TransformMode == TransformModeEntry.Movement)
                    {
                        var movementSelection = PropInteractionMovement.GetInteractionObject(out _);
                        if (movementSelection != -1)
                        {
                            if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseLeft))
                            {
                                // Holding D duplicates the selection first. The copies stay where
                                // the props were, and the originals stay selected and are the ones
                                // dragged.
                                if (Input.KeyDown(KeyCode.D))
                                {
                                    DuplicateSelection();
                                }
                                // The start snapshot is taken before the drag begins. The end
                                // snapshot in the PropMovement section then forms one undo step
                                // with it.
                                PropHistoryManager.SaveStartTransform();
                                PropInteractionMovement.MoveProps(movementSelection);

                                ActiveMode = MapEditorMode.PropMovement;
                                isNotPropAction = false;
                            }
                        }
                    }
                    else if (TransformMode == TransformModeEntry.Rotation)
                    {
                        var rotationSelection = PropInteractionRotation.GetInteractionObject(out _);
                        if (rotationSelection != -1)
                        {
                            if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseLeft))
                            {
                                if (Input.KeyDown(KeyCode.D))
                                {
                                    DuplicateSelection();
                                }
                                PropHistoryManager.SaveStartTransform();
                                PropInteractionRotation.RotateProps(rotationSelection);

                                ActiveMode = MapEditorMode.PropRotation;
                                isNotPropAction = false;
                            }
                        }
                    }
                    else if (TransformMode == TransformModeEntry.Scale)
                    {
                        // The scale gizmo has no D-duplicate branch, unlike movement and rotation.
                        var scaleSelection = PropInteractionScale.GetInteractionObject(out _);
                        if (scaleSelection != -1)
                        {
                            if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseLeft))
                            {
                                PropHistoryManager.SaveStartTransform();
                                PropInteractionScale.ScaleProps(scaleSelection);

                                ActiveMode = MapEditorMode.PropScaling;
                                isNotPropAction = false;
                            }
                        }
                    }

                    // A click not taken by a gizmo selects the hovered prop, or adds and toggles
                    // it when left Shift is held. Clicking empty space (hoveredProp null) clears
                    // the selection when Shift is up and starts a box selection from the current
                    // mouse position.
                    if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseLeft) && isNotPropAction)
                    {
                        Log("manual select ");

                        ActionSelectProp(hoveredProp, Input.KeyDown(KeyCode.LeftShift));

                        if (hoveredProp == null)
                        {
                            ActiveMode = MapEditorMode.PropSelection;
                            _propSelectionStartTime = World.Time;
                            _propSelectionStartPosition = UI.MousePosition;
                        }
                    }
                }
                else if (ActiveMapTool == MapEditingTools.PropPainting)
                {
                    // Paint
                    if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseLeft))
                    {
                        // A left click starts a stroke: painting, or erasing if left Shift is
                        // held. Later frames read PropPainter.EraseMode, so the mode stays fixed
                        // for the whole stroke.
                        Log("start paint");
                        if (Input.KeyDown(KeyCode.LeftShift))
                        {
                            PropPainter.StartEraser();
                        }
                        else
                        {
                            PropPainter.StartPaint();
                        }
                    }
                    else if (_propMenuMainPanel.KeyOutsideUiDown(KeyCode.MouseLeft))
                    {
                        // While the button is held, each frame paints or erases according to the
                        // mode set when the stroke began.
                        Log("painting");
                        if (PropPainter.IsPainting && !PropPainter.EraseMode)
                        {
                            PropPainter.Paint();
                        }
                        else if (PropPainter.IsPainting && PropPainter.EraseMode)
                        {
                            PropPainter.Erase();
                        }
                    }
                    else if (PropPainter.IsPainting && (!Input.KeyDown(KeyCode.MouseLeft) || Input.KeyClicked(KeyCode.MouseRight)))
                    {
                        // mouse up event
                        if (!PropPainter.EraseMode)
                        {
                            // The stroke ends when the left button is up or the right button is
                            // clicked. A painted stroke is recorded as one spawn step. A right
                            // click then undoes it at once, so right-clicking mid-stroke cancels
                            // the whole stroke.
                            Log("end paint");
                            var paintedProps = PropPainter.EndPaint();
                            PropsFramer.Update();
                            PropHistoryManager.SaveSpawn(paintedProps);
                            if (Input.KeyClicked(KeyCode.MouseRight))
                            {
                                PropHistoryManager.Undo();
                            }
                        }
                        else if (PropPainter.EraseMode)
                        {
                            // Erasing returns the props the stroke touched. DeleteSelectedProps
                            // records them as one deletion and removes them, which also clears
                            // Selected. A right click undoes that deletion.
                            Log("end eraser");
                            var paintedProps = PropPainter.EndPaint();
                            DeleteSelectedProps(paintedProps);
                            PropsFramer.Update();
                            if (Input.KeyClicked(KeyCode.MouseRight))
                            {
                                PropHistoryManager.Undo();
                            }
                        }
                    }
                }
                else if (ActiveMapTool == MapEditingTools.TerrainPainter)
                {
                    // Paint
                    if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseLeft))
                    {
                        // Terrain painting follows the same click, hold and release pattern. Only
                        // Paint receives the frame time, and the strokes are not recorded in
                        // PropHistoryManager here.
                        Log("start terrain paint");
                        TerrainPainter.StartPaint();
                    }
                    else if (_propMenuMainPanel.KeyOutsideUiDown(KeyCode.MouseLeft))
                    {
                        if (TerrainPainter.IsPainting)
                        {
                            TerrainPainter.Paint(time);
                        }
                    }
                    else if (TerrainPainter.IsPainting && (!Input.KeyDown(KeyCode.MouseLeft) || Input.KeyClicked(KeyCode.MouseRight)))
                    {
                        // mouse up event
                        TerrainPainter.EndPaint();
                    }
                }
                else if (ActiveMapTool == MapEditingTools.GrassPainter)
                {
                    // Paint
                    if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseLeft))
                    {
                        // The KeyRaised test on the hold branch means a frame on which the left
                        // button is released does not paint. That frame falls through to the
                        // ending check instead.
                        GrassPainter.StartPaint();
                    }
                    else if (_propMenuMainPanel.KeyOutsideUiDown(KeyCode.MouseLeft) && !Input.KeyRaised(KeyCode.MouseLeft))
                    {
                        if (GrassPainter.IsPainting)
                        {
                            GrassPainter.Paint();
                        }
                    }
                    else if (GrassPainter.IsPainting && (!Input.KeyDown(KeyCode.MouseLeft) || Input.KeyClicked(KeyCode.MouseRight)))
                    {
                        // mouse up event
                        GrassPainter.EndPaint();
                    }
                }
                else if (ActiveMapTool == MapEditingTools.PathTool)
                {
                    // Left and right buttons are dispatched independently, each as either a click
                    // or a hold, so both can be handled in the same frame.
                    if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseLeft))
                    {
                        TrailTool.LeftButtonClick();
                    }
                    else if (_propMenuMainPanel.KeyOutsideUiDown(KeyCode.MouseLeft))
                    {
                        TrailTool.LeftButtonDown();
                    }
                    if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseRight))
                    {
                        TrailTool.RightButtonClick();
                    }
                    else if (_propMenuMainPanel.KeyOutsideUiDown(KeyCode.MouseRight))
                    {
                        TrailTool.RightButtonDown();
                    }

                    // Tool shortcut keys are skipped while a GUI text box is active, so typing
                    // into a text box does not trigger them.
                    if (GuiTextBox.ActiveGuiTextBox == null)
                    {
                        TrailTool.KeyPressCheck();
                    }
                }
                else if (ActiveMapTool == MapEditingTools.MovieTool)
                {
                    if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseLeft))
                    {
                        MovieTool.LeftButtonClick();
                    }
                    else if (_propMenuMainPanel.KeyOutsideUiDown(KeyCode.MouseLeft))
                    {
                        MovieTool.LeftButtonDown();
                    }
                    if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseRight))
                    {
                        MovieTool.RightButtonClick();
                    }
                    else if (_propMenuMainPanel.KeyOutsideUiDown(KeyCode.MouseRight))
                    {
                        MovieTool.RightButtonDown();
                    }

                    // Same text box guard as the path tool.
                    if (GuiTextBox.ActiveGuiTextBox == null)
                    {
                        MovieTool.KeyPressCheck();
                    }
                }
                else if (ActiveMapTool == MapEditingTools.FirstPerson)
                {
                    if (_propMenuMainPanel.KeyOutsideUiClicked(KeyCode.MouseLeft))
                    {
                        if (FirstPerson.Editing)
                        {
                            // Places the character at the first selected prop, or passes null when
                            // nothing is selected. This happens only while FirstPerson.Editing is
                            // set.
                            FirstPerson.PlaceChar(Selected.FirstOrDefault());
                        }
                    }
                }
            }

            if (ActiveMode == MapEditorMode.PropSelection)
            {
                // Box selection runs every frame while the button is held. It resets frame colors,
                // recolors props inside the box and resizes the on-screen rectangle.
                PropsFramer.ResetColor(10);

                var selectedPropsInFrame = new List<Prop>();

                // Corners are the start and current mouse positions divided by UI.Size, taking min
                // and max per axis so the box works in any drag direction. Dragging from (200,100)
                // to (100,300) on a 1000x500 UI gives top-left (0.1,0.2) and bottom-right
                // (0.2,0.6).
                var checkFrameTopLeftCorner = new Vector2(Math.Min(_propSelectionStartPosition.X / UI.Size.X, UI.MousePosition.X / UI.Size.X),
                                                        Math.Min(_propSelectionStartPosition.Y / UI.Size.Y, UI.MousePosition.Y / UI.Size.Y));
                var checkFrameBottomRightCorner = new Vector2(Math.Max(_propSelectionStartPosition.X / UI.Size.X, UI.MousePosition.X / UI.Size.X),
                                                            Math.Max(_propSelectionStartPosition.Y / UI.Size.Y, UI.MousePosition.Y / UI.Size.Y));

                _propMenuMainPanel.ResizeSelectBox(checkFrameTopLeftCorner, checkFrameBottomRightCorner);

                foreach (var prop in World.Props)
                {
                    // Only each prop's origin is projected and tested, not its bounds. The tests
                    // use strict inequalities, so a point exactly on an edge is left out.
                    var propPoint = World.View.Project(prop.Position.Translation);
                    if (propPoint.X > checkFrameTopLeftCorner.X && propPoint.X < checkFrameBottomRightCorner.X &&
                        propPoint.Y > checkFrameTopLeftCorner.Y && propPoint.Y < checkFrameBottomRightCorner.Y)
                    {
                        selectedPropsInFrame.Add(prop);
                        PropsFramer.SetColor(prop, 0xFF00FF00, 10, false);
                    }
                }

                // On release the box result is applied and the panel refreshed. Without Shift, the
                // selection is replaced by the props inside the box.
                if (!Input.KeyDown(KeyCode.MouseLeft))
                {
                    ActiveMode = MapEditorMode.Menu;
                    _propMenuMainPanel.Refresh();

                    // With left Shift: if every boxed prop is already selected, they are all
                    // toggled off. If none is, they are all toggled on. In a mixed box only the
                    // unselected ones are added. An empty box satisfies All, so its loop does
                    // nothing.
                    if (Input.KeyDown(KeyCode.LeftShift))
                    {
                        if (selectedPropsInFrame.All(x => Selected.Contains(x)))
                        {
                            foreach (var prop in selectedPropsInFrame)
                            {
                                ActionSelectProp(prop, true);
                            }
                        }
                        else if (!selectedPropsInFrame.Any(x => Selected.Contains(x)))
                        {
                            foreach (var prop in selectedPropsInFrame)
                            {
                                ActionSelectProp(prop, true);
                            }
                        }
                        else
                        {
                            foreach (var prop in selectedPropsInFrame)
                            {
                                if (!Selected.Contains(prop)) ActionSelectProp(prop, true);
                            }
                        }
                    }
                    else
                    {
                        ActionSelectProp(null);
                        foreach (var prop in selectedPropsInFrame)
                        {
                            ActionSelectProp(prop, true);
                        }
                    }
                }
            }

            // Ends the drag when the left button is neither clicked nor held, or on a right click,
            // since && binds tighter than ||. The end snapshot is saved before the gizmo's closing
            // call. A right click then undoes the step just recorded, which cancels the drag.
            if (ActiveMode == MapEditorMode.PropMovement)
            {
                if (!Input.KeyClicked(KeyCode.MouseLeft) && !Input.KeyDown(KeyCode.MouseLeft) || Input.KeyClicked(KeyCode.MouseRight))
                {
                    PropHistoryManager.SaveEndTransform();
                    PropInteractionMovement.MoveProps();
                    ActiveMode = MapEditorMode.Menu;
                    if (Input.KeyClicked(KeyCode.MouseRight))
                    {
                        PropHistoryManager.Undo();
                    }
                }
            }
            // Same ending rule and right-click cancel as movement.
            if (ActiveMode == MapEditorMode.PropRotation)
            {
                if (!Input.KeyClicked(KeyCode.MouseLeft) && !Input.KeyDown(KeyCode.MouseLeft) || Input.KeyClicked(KeyCode.MouseRight))
                {
                    PropHistoryManager.SaveEndTransform();
                    PropInteractionRotation.RotateProps();
                    ActiveMode = MapEditorMode.Menu;
                    if (Input.KeyClicked(KeyCode.MouseRight))
                    {
                        PropHistoryManager.Undo();
                    }
                }
            }
            // Same ending rule and right-click cancel as movement.
            if (ActiveMode == MapEditorMode.PropScaling)
            {
                if (!Input.KeyClicked(KeyCode.MouseLeft) && !Input.KeyDown(KeyCode.MouseLeft) || Input.KeyClicked(KeyCode.MouseRight))
                {
                    PropHistoryManager.SaveEndTransform();
                    PropInteractionScale.ScaleProps();
                    ActiveMode = MapEditorMode.Menu;
                    if (Input.KeyClicked(KeyCode.MouseRight))
                    {
                        PropHistoryManager.Undo();
                    }
                }
            }

            // Each frame, moves the phantom preview to where the mouse ray from the camera hits
            // terrain or props, up to 10000 units away. On a miss, the preview is placed 20 units
            // along the ray.
            if (ActiveMode == MapEditorMode.SpawnDragProp)
            {
                var ray = World.Scene;
                var rayBeginning = Camera.ViewerPosition.Translation;
                var rayVector = Helper.GetMouseVector();
                RaycastHit hit;
                if (!ray.Raycast(
                    rayBeginning,
                    rayVector.Forward * 10000f,
                    RaycastFlags.IncludeFarClipObjects,
                    PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain),
                    out hit))
                {
                    hit.Position = Camera.ViewerPosition.Translation + rayVector.Forward * 20;
                }

                // The camera's transform is turned upright, rotated 180 degrees about the up axis
                // and moved to the hit point. This gives the preview and the spawned prop an
                // upright orientation taken from the camera heading.
                var spawnPosition = Camera.ViewerPosition;
                spawnPosition = TransformHelper.TurnPositionUpright(spawnPosition);
                spawnPosition = spawnPosition.RotateUp(Mathf.Radians(180f));
                spawnPosition = spawnPosition.ReplaceTranslation(hit.Position);

                _spawnDragEntity.Position = spawnPosition;

                // Releasing the left button ends the drag. Blueprints under the warriors_presets
                // path prefix go to MovieTool as presets instead of being spawned as props. The
                // preview is detached from the scene before the preset spawns.
                if (!Input.KeyClicked(KeyCode.MouseLeft) && !Input.KeyDown(KeyCode.MouseLeft))
                {
                    if (_spawnDragBlueprint.Path.StartsWith("/mod/x-devbuild/characters/warriors_presets"))
                    {
                        var fakeBlueprint = _spawnDragBlueprint;

                        _spawnDragEntity.Scene = null;

                        _spawnDragEntity = null;
                        _spawnDragBlueprint = null;
                        ActiveMode = MapEditorMode.Menu;

                        // SpawnPreset receives the computed transform and the preset blueprint,
                        // and MovieTool is restarted afterwards.
                        MovieTool.SpawnPreset(spawnPosition, fakeBlueprint, false);
                        MovieTool.Restart();
                    }
                    else
                    {
                        Log("dragged " + _spawnDragBlueprint.Path);
                        // Releasing over the panel cancels the drop. No prop is spawned, but the
                        // preview is still removed and the mode returns to Menu.
                        if (!_propMenuMainPanel.MouseOnUi())
                        {
                            SpawnProp(_spawnDragBlueprint, spawnPosition, true);
                        }

                        _spawnDragEntity.Scene = null;
                        _spawnDragEntity = null;
                        _spawnDragBlueprint = null;
                        ActiveMode = MapEditorMode.Menu;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the text as a game message, then shows the full current stack trace as a second
        /// message, so each Log call also reports where it came from.
        /// </summary>
        public static void Log(object text)
        {
            GameInternals.Message(text, uint.MaxValue);
            GameInternals.Message($"{Environment.StackTrace}", 0);
        }

        private MapEditorMode GetDefaultMode()
        {
            return MapEditorMode.Menu;
        }

        /// <summary>
        /// Writes map_{mapname}.fxmapdata inside the current map's folder; an empty name gives
        /// map_.fxmapdata. Bounds come from the loaded map, props and trails from the live world.
        /// Terrain tiles carry only coordinates and vegetation layers, not heights. The name
        /// autosave suppresses the on-screen message and writes on a background task. The MapFile
        /// is fully built before that task starts, so the task only calls Save.
        /// </summary>
        public void Save(string mapname = "")
        {
            var filename = BelroTo.GetMapPath($"{SuperKludge.MapName}/map_{mapname}" + ".fxmapdata");
            if (mapname != "autosave")
            {
                DebugMessage.Add("Saving map to:" + filename, GuiColor.Green);
            }

            var map = new MapFile()
            {
                Max = MapLoader.LoadedMapFile.Max,
                Min = MapLoader.LoadedMapFile.Min,
                Name = mapname,
            };

            foreach (var prop in World.Props)
            {
                // Holding right Ctrl while saving leaves out props that are currently invisible.
                if (Input.KeyDown(KeyCode.ControlRight) && Helper.IsVisible(prop.Entity) == false)
                    continue;

                var props = new MapProp()
                {
                    Blueprint = prop.Blueprint.Guid,
                    Transform = prop.Position
                };
                // Metadata is stored only for props whose UserData is a PropMetaData.
                var metaData = prop.UserData as PropMetaData;
                if (metaData != null)
                {
                    props.Metadata = metaData.Metadata;
                }

                map.Props.Add(props);
            }

            GameInternals.Message("saving " + MapEditor.This.TrailTool.Trails.Count + " trails");
            foreach (var trail in MapEditor.This.TrailTool.Trails)
            {
                map.Trails.Add(new MapTrail(trail));
            }

            map.Terrain = new MapTerrain()
            {
                Size = MapLoader.LoadedMapFile.Terrain.Size,
                Offset = MapLoader.LoadedMapFile.Terrain.Offset,
                TileCount = MapLoader.LoadedMapFile.Terrain.TileCount
            };
            foreach (var tile in MapLoader.LoadedMapFile.Terrain.Tiles)
            {
                var mapTile = new MapTerrainTile(1) { Coords = tile.Key };
                mapTile.VegetationLayers.AddRange(tile.Value.VegetationLayers);
                map.Terrain.Tiles[tile.Key] = mapTile;
            }

            if (mapname == "autosave")
            {
                Task.Factory.StartNew(() => { map.Save(filename); });
            }
            else
            {
                map.Save(filename);
            }
        }

        /// <summary>
        /// JSON variant: a list of blueprint GUID and transform pairs, with no metadata, trails or
        /// terrain. After writing, ExportMap runs if grass was edited, and the Edited flag is reset
        /// either way.
        /// </summary>
        public void OldSave(string mapname = "")
        {
            var filename = BelroTo.GetMapPath($"{SuperKludge.MapName}/map_{mapname}" + ".json");
            if (mapname != "autosave")
            {
                DebugMessage.Add("Saving map to:" + filename);
            }

            var data = new List<KeyValuePair<Guid, Transform>>();
            foreach (Prop prop in World.Props)
            {
                data.Add(new KeyValuePair<Guid, Transform>(prop.Blueprint.Guid, prop.Position));
            }
            if (mapname == "autosave")
            {
                Task.Factory.StartNew(() => { File.WriteAllText(filename, Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented)); });
            }
            else
            {
                File.WriteAllText(filename, Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented));
            }

            if (GrassPainter.Edited)
                ExportMap();
            GrassPainter.Edited = false;
        }

        /// <summary>
        /// Sets visibility on every prop whose name contains INVISIBLE_OBJECT_NAME. The value is
        /// remembered so that Ctrl+H in Update can flip it.
        /// </summary>
        public void ShowInvisibleProps(bool show)
        {
            invisible_props_shown = show;
            var invisibleProps = World.Props.Where((Prop a) => Helper.Name(a).Contains(INVISIBLE_OBJECT_NAME)).ToList();
            for (int i = 0; i < invisibleProps.Count(); i++)
            {
                Helper.SetVisible(invisibleProps[i].Entity, invisible_props_shown);
            }
        }

        /// <summary>
        /// Rewrites the loaded MapFile in place, replacing its props and trails from the live
        /// world, and saves it as {MapName}.fxmap. Without terrain, TrailManager.ResetTerrain is
        /// called. With terrain, every tile's heights are copied from the scene, and the battle
        /// ends after saving.
        /// </summary>
        public void ExportMap(bool terrain = false)
        {
            var map = MapLoader.LoadedMapFile;
            map.Props.Clear();
            foreach (var prop in World.Props)
            {
                var props = new MapProp()
                {
                    Blueprint = prop.Blueprint.Guid,
                    Transform = prop.Position
                };
                var metaData = prop.UserData as PropMetaData;
                if (metaData != null) props.Metadata = metaData.Metadata;

                map.Props.Add(props);
            }

            map.Trails.Clear();
            foreach (var trail in MapEditor.This.TrailTool.Trails)
            {
                map.Trails.Add(new MapTrail(trail));
            }

            if (!terrain)
            {
                TrailManager.ResetTerrain();
            }
            else if (terrain)
            {
                for (int x = 0; x < World.Scene.Terrain.NumTiles.X; x++)
                {
                    for (int y = 0; y < World.Scene.Terrain.NumTiles.Y; y++)
                    {
                        var coords = new Vector2Int(x, y);
                        var t = World.Scene.Terrain.GetTile(coords);
                        var res = t.Resolution;

                        for (int px = 0; px < res; px++)
                        {
                            for (int py = 0; py < res; py++)
                            {
                                // Heights are stored row by row. With resolution 4, sample (px=1,
                                // py=2) goes to index 2*4+1 = 9. Each tile must already exist in
                                // the map's dictionary with room for res*res values.
                                int ind = py * res + px;
                                map.Terrain.Tiles[coords].HeightData[ind] = t.GetHeight(new Vector2Int(px, py));
                            }
                        }
                    }
                }
            }

            var exportFilename = BelroTo.GetMapPath($"{SuperKludge.MapName}.fxmap");
            map.Save(exportFilename);

            GameInternals.Message("exported map to: " + exportFilename);

            if (terrain)
                BelroTo.End(false);
        }

        /// <summary>
        /// Loads map_{mapname}.fxmapdata. merge picks what is loaded. null replaces props, grass
        /// and paths. prop, grass, path or all merge that part into the current map without
        /// clearing it. Any other value counts as null. The name ? only lists the files in the map
        /// folder.
        /// </summary>
        public void Load(string mapname = "", string merge = null)
        {

            if (mapname == "?")
            {
                var files = Directory.GetFiles(BelroTo.GetMapPath(SuperKludge.MapName));
                foreach (var file in files)
                {
                    DebugMessage.Add("loadmap " + file);
                }
                return;
            }

            if (merge != null && merge != "prop" && merge != "grass" && merge != "path" && merge != "all")
            {
                merge = null;
            }

            string filename = BelroTo.GetMapPath($"{SuperKludge.MapName}/map_{mapname}");

            // With no .fxmapdata file, a full load falls back to the JSON reader, while a merge
            // returns without changes.
            if (!File.Exists(filename + ".fxmapdata"))
            {
                if (merge == null)
                {
                    OldLoad(mapname);
                }
                return;
            }

            var mapFile = new MapFile();
            mapFile.Load(filename + ".fxmapdata", false);

            // Grass is switched off while vegetation changes and switched back on in the grass
            // section below. For a full load, the loaded map's tiles receive the file's layers,
            // and mapFile.Terrain is pointed at the loaded terrain. The later max-merge therefore
            // finds each layer by its own name and leaves densities as they are. Every tile key in
            // the file must exist in the loaded terrain.
            if (merge == null || merge == "grass" || merge == "all")
            {
                Grass.EnableGrass(false);
                if (merge == null)
                {
                    foreach (var tile in mapFile.Terrain.Tiles)
                    {
                        var baseTile = MapLoader.LoadedMapFile.Terrain.Tiles[tile.Key];
                        baseTile.VegetationLayers.Clear();
                        baseTile.VegetationLayers.AddRange(tile.Value.VegetationLayers);
                    }
                    mapFile.Terrain = MapLoader.LoadedMapFile.Terrain;
                }
            }

            if (merge == null)
            {
                // A full load removes every existing prop before spawning the file's props.
                foreach (var prop in World.Props) prop.Remove(false);
            }


            if (merge == null || merge == "prop" || merge == "all")
            {
                foreach (var prop in mapFile.Props)
                {
                    var blueprint = Assets.Get<Blueprint>(prop.Blueprint);
                    // When merging, an existing prop of the same blueprint within 0.1 of the
                    // incoming transform is removed first. Merging the same file twice therefore
                    // does not stack duplicates.
                    if (merge != null)
                    {
                        PropsHelper.FindClosestPropByBlueprint(prop.Transform, 0.1f, blueprint, false)?.Remove(false);
                    }
                    // Props beyond the loaded map's Max on X or Y are not spawned; only the Max
                    // bound is compared here.
                    if (prop.Transform.Translation.X <= MapLoader.LoadedMapFile.Max.X &&
                        prop.Transform.Translation.Y <= MapLoader.LoadedMapFile.Max.Y)
                    {
                        var newprop = SuperKludge.SpawnProp(prop.Transform, blueprint);
                        if (newprop.Entity.ModelInstanceCount > 0)
                        {
                            var model = newprop.Entity.GetModelInstanceModel(0);
                        }
                    }
                }
            }

            PropsFramer.Update();

            if (merge == null || merge == "path" || merge == "all")
            {
                TrailManager.LoadTrails(mapFile);
            }

            // The trail tool is reloaded from TrailManager on every load, whether or not paths
            // were merged, so it matches the manager's current trails.
            TrailTool.Reload(new List<Trail.Trail3D>(TrailManager.Trails.Cast<Trail.Trail3D>()));

            if (merge == null || merge == "grass" || merge == "all")
            {
                var currentLoadedMap = MapLoader.LoadedMapFile.Terrain;
                foreach (var tile in mapFile.Terrain.Tiles)
                {
                    // Layers with a matching name keep the higher density per cell: 3 and 7 give
                    // 7. Layers new to a tile are added as they are. The incoming array is read at
                    // each index of the existing one, so it must be at least as long.
                    var destTile = currentLoadedMap.Tiles[tile.Key];
                    foreach (var layer in tile.Value.VegetationLayers)
                    {
                        var clayer = destTile.VegetationLayers.FirstOrDefault(x => x.Name == layer.Name);
                        if (clayer != null)
                        {
                            for (int i = 0; i < clayer.DensityData.Length; i++)
                            {
                                clayer.DensityData[i] = Math.Max(clayer.DensityData[i], layer.DensityData[i]);
                            }
                        }
                        else
                        {
                            destTile.VegetationLayers.Add(layer);
                        }
                    }
                }

                // Points mapFile.Terrain at the merged terrain before Grass.LoadGrass reads it.
                mapFile.Terrain = currentLoadedMap;

                Grass.EnableGrass(true);
                Grass.LoadGrass(mapFile);
            }


            // Material libraries are rebuilt for all grass tiles on every load. MainPanel is null
            // until the first Update frame, so the right menu is rebuilt only once the panel
            // exists.
            foreach (var tile in Grass.GetGrassTiles())
            {
                tile.CreateMaterialLibrary();
            }

            MainPanel?.CreateRightMenu();
        }

        /// <summary>
        /// Reads the JSON list written by OldSave, removes every prop, then spawns each entry. Each
        /// new prop's first model instance is recolored with PropChunker.ColorModels based on its
        /// position. A missing file only shows a message and leaves the world unchanged.
        /// </summary>
        public void OldLoad(string mapname = "")
        {
            string filename = BelroTo.GetMapPath($"{SuperKludge.MapName}/map_{mapname}" + ".json");

            if (!File.Exists(filename))
            {
                DebugMessage.Add("File not found:" + filename);
                return;
            }

            var prefab =
                Newtonsoft.Json.JsonConvert.DeserializeObject<List<KeyValuePair<Guid, Transform>>>(
                    File.ReadAllText(filename));

            foreach (var prop in World.Props)
            {
                prop.Remove(false);
            }

            foreach (var tile in Grass.GetGrassTiles())
            {
                tile.CreateMaterialLibrary();
            }

            foreach (var lkv in prefab)
            {
                Prop newprop = SuperKludge.SpawnProp(lkv.Value,
                    Assets.Get<Blueprint>(lkv.Key));
                if (newprop.Entity.ModelInstanceCount > 0)
                {
                    var model = newprop.Entity.GetModelInstanceModel(0);
                    model = PropChunker.ColorModels(model, newprop.Entity.Position.Translation);
                    newprop.Entity.SetModelInstanceModel(0, model);
                }
            }

            PropsFramer.Update();
        }

        #region Actions

        /// <summary>
        /// Spawns a copy of each selected prop at the same transform and records the copies as one
        /// spawn step. The originals stay selected. Update calls this just before a gizmo drag, so
        /// the originals move and the copies stay behind.
        /// </summary>
        private void DuplicateSelection()
        {
            // The copy is needed because ActionSelectProp(null) below clears Selected before the
            // loop re-adds each original.
            var tempselection = new List<Prop>(Selected);
            var newProps = new List<Prop>();
            ActionSelectProp(null);
            foreach (var propSelected in tempselection)
            {
                var newProp = SuperKludge.SpawnProp(propSelected.Position, propSelected.Blueprint);
                PropsFramer.UpdateProp(newProp, false);
                newProps.Add(newProp);
                ActionSelectProp(propSelected, true);
            }
            PropHistoryManager.SaveSpawn(newProps);
        }

        /// <summary>
        /// Spawns a prop at the given position
        /// </summary>
        /// <param name="blueprint">Desired Blueprint</param>
        /// <param name="pos">Position where the prop should spawn</param>
        /// <param name="select">Unused; the spawned prop is always selected.</param>
        private Prop SpawnProp(Blueprint blueprint, Transform pos, bool select)
        {
            Log("spawn prop " + blueprint.Path);

            // The new prop replaces the current selection and is recorded as one spawn step.
            var prop = SuperKludge.SpawnProp(pos, blueprint);
            PropsFramer.UpdateProp(prop, false);
            ActionSelectProp(prop);

            PropHistoryManager.SaveSpawn(prop);

            return prop;
        }

        /// <summary>
        /// Records the deletion before the props are removed, then removes each one and refreshes
        /// its frame. Selected is cleared even when a separate list, such as the eraser's props, is
        /// passed.
        /// </summary>
        private void DeleteSelectedProps(List<Prop> selected = null)
        {
            if (selected == null)
            {
                selected = MapEditor.This.Selected;
            }

            PropHistoryManager.SaveDeletion(selected);
            foreach (var propSelected in selected)
            {
                propSelected.Remove(false);
                PropsFramer.UpdateProp(propSelected, false);
            }

            Selected.Clear();
        }

        /// <summary>
        /// Clears scaling on the given props, or on the selection by default, and refreshes each
        /// prop's frame.
        /// </summary>
        private void ResetSelectedPropsScale(List<Prop> selected = null)
        {
            if (selected == null)
            {
                selected = MapEditor.This.Selected;
            }

            // Clearing each prop's scaling between start and end snapshots records the reset as one
            // undoable step.
            PropHistoryManager.SaveStartTransform();

            foreach (var prop in selected)
            {
                prop.Position = prop.Position.ClearScaling();
                PropsFramer.UpdateProp(prop, true);
            }

            PropHistoryManager.SaveEndTransform();
        }

        /// <summary>
        /// Without additional, replaces the selection with p, or clears the selection and resets
        /// all frames when p is null. With additional, toggles p in or out, and ignores null.
        /// Update passes left Shift as additional, so Shift-clicking empty space keeps the
        /// selection.
        /// </summary>
        public void ActionSelectProp(Prop p, bool additional = false)
        {
            Log("select " + p?.Blueprint.Path);

            if (!additional)
            {
                Selected.Clear();
                if (p != null)
                {
                    DebugMessage.Add(Helper.CleanPath(p.Blueprint), GuiColor.DarkOliveGreen);
                    GameInternals.Message($"select {p.Blueprint.Path} at {p.Position}");

                    Selected.Add(p);
                    PropsFramer.SetColor(p, 0xFF00FF00, 1, true);
                }
                else
                {
                    PropsFramer.ResetColor(-1);
                }
            }
            else
            {
                if (p == null) return;
                if (Selected.Contains(p))
                {
                    Selected.Remove(p);
                    PropsFramer.SetColor(p, 0xFFFFFFFF, 1, false);
                }
                else
                {
                    Selected.Add(p);
                    PropsFramer.SetColor(p, 0xFF00FF00, 1, false);
                }
            }
        }

        #endregion Actions

        #region Raycast

        /// <summary>
        /// Lazily yields props under the mouse ray, nearest first. Each blueprint's visual bounds
        /// are scaled by the prop's scaling and tested against the ray, and each hit is keyed by
        /// its squared distance. No hit yields nothing, and one hit yields that prop. With several
        /// hits, byBoundingBox yields all of them by distance; otherwise a physics raycast filters
        /// them. The full scan runs on first enumeration, and FirstOrDefault stops after the first
        /// yield.
        /// </summary>
        public static IEnumerable<Prop> GetPropByRaycast(bool byBoundingBox = false, bool visibleOnly = false)
        {
            var boundingBoxInfo = new Dictionary<Prop, float>();

            var mouseRay = Helper.GetMouseVector();
            foreach (var prop in World.Props)
            {
                if (visibleOnly && Helper.IsVisible(prop.Entity) == false)
                    continue;

                var meshMin = prop.Blueprint.VisualBoundingVolume.Min;
                var meshMax = prop.Blueprint.VisualBoundingVolume.Max;
                meshMin = meshMin * prop.Position.Scaling;
                meshMax = meshMax * prop.Position.Scaling;
                var hitSomething = PropsHelper.FindBasicPropIntersection(mouseRay, prop, meshMin, meshMax);
                if (hitSomething)
                {
                    boundingBoxInfo.Add(prop, PropsHelper.FindBasicPropIntersectionLengthSq(mouseRay, prop, meshMin, meshMax));
                }
            }

            if (boundingBoxInfo.Count == 1)
            {
                yield return boundingBoxInfo.First().Key;
                yield break;
            }

            if (boundingBoxInfo.Count > 1)
            {
                var sortedBoundingBoxInfo = boundingBoxInfo.OrderBy(kvp => kvp.Value).ToList();

                if (byBoundingBox)
                {
                    foreach (var prop in sortedBoundingBoxInfo)
                    {
                        yield return prop.Key;
                    }
                }
                else
                {
                    // One physics ray against dynamic, static and prop bodies finds the first
                    // physical hit.
                    World.Scene.Raycast(mouseRay.Translation, mouseRay.Forward * 10000000f, RaycastFlags.None,
                        PhysicsHelper.GetQueryFilter(
                            PhysicsObjectFlags.Dynamic | PhysicsObjectFlags.Static | PhysicsObjectFlags.Prop,
                            PhysicsQueryFlags.None, 0, PhysicsFilterType.None), out var hit);

                    // Find the closest hit among the selectable objects
                    foreach (var prop in sortedBoundingBoxInfo)
                    {
                        // Candidates nearer than the physics hit are skipped unless their
                        // blueprint has no bodies. Once the hit prop is reached, or if nothing was
                        // hit, hit.Entity is null, and that prop and every farther one are
                        // yielded. Example: sorted A, B, C, with the ray hitting B; A is skipped
                        // if it has bodies, then B and C are yielded. If the ray hits no
                        // candidate, only bodiless candidates come out.
                        if (hit.Entity == null || hit.Entity == prop.Key.Entity)
                        {
                            hit.Entity = null;
                            yield return prop.Key;
                        }
                        else if (prop.Key.Blueprint.BodyCount <= 0)
                        {
                            yield return prop.Key;
                        }
                    }


                }

            }
        }

        #endregion Raycast

        #region Widgets

        /// <summary>
        /// Creates the panel and registers it under the name that Update uses to hide and show it,
        /// then shows it.
        /// </summary>
        private void InitiateOnFirstFrame()
        {
            _propMenuMainPanel = new PropMenuMainPanel();
            BelroTo.Game.GuiManager.AddControl("_propMenuMainPanel", _propMenuMainPanel);
            BelroTo.Game.GuiManager.ShowControl("_propMenuMainPanel", true);
        }

        /// <summary>
        /// Each toggle flips its flag and returns the new value for the caller to display.
        /// </summary>
        public bool ToggleWireframe()
        {
            _wireframe = !_wireframe;
            PropsFramer.View(_wireframe);
            return _wireframe;
        }

        public bool ToggleGizmoRelation()
        {
            GizmoRelationGlobal = !GizmoRelationGlobal;
            return GizmoRelationGlobal;
        }

        public bool TogglePivotPoint()
        {
            GizmoPivotAverage = !GizmoPivotAverage;
            return GizmoPivotAverage;
        }

        /// <summary>
        /// Choosing the current tool does nothing. Otherwise the path and movie tools are
        /// deactivated when left. The asset browser is shown only for Main, and filtered to
        /// blueprints. The terrain painter hides grass tiles and layers, and the grass painter
        /// shows them again. Finally the panel is refreshed. An undefined enum value throws before
        /// ActiveMapTool changes.
        /// </summary>
        public void SetTool(MapEditingTools mode)
        {
            if (ActiveMapTool != mode)
            {
                if (ActiveMapTool == MapEditingTools.PathTool)
                {
                    TrailTool.Deactivate();
                }
                if (ActiveMapTool == MapEditingTools.MovieTool)
                {
                    MovieTool.Deactivate();
                }

                switch (mode)
                {
                    case MapEditor.MapEditingTools.Main:
                        _propMenuMainPanel.AssetBrowser.Visible = true;
                        _propMenuMainPanel.AssetBrowser.SetFilter(typeof(Blueprint));
                        break;

                    case MapEditor.MapEditingTools.PropPainting:
                        _propMenuMainPanel.AssetBrowser.Visible = false;
                        break;

                    case MapEditor.MapEditingTools.FirstPerson:
                        _propMenuMainPanel.AssetBrowser.Visible = false;
                        break;

                    case MapEditor.MapEditingTools.TerrainPainter:
                        _propMenuMainPanel.AssetBrowser.Visible = false;
                        foreach (var tile in Grass.GetGrassTiles())
                        {
                            tile.Remove();
                            foreach (var layer in tile.GrassLayers)
                            {
                                layer.Hidden = true;
                            }
                        }
                        break;

                    case MapEditor.MapEditingTools.GrassPainter:
                        _propMenuMainPanel.AssetBrowser.Visible = false;
                        foreach (var tile in Grass.GetGrassTiles())
                        {
                            tile.Show();
                            foreach (var layer in tile.GrassLayers)
                            {
                                layer.Hidden = false;
                            }
                        }
                        break;

                    case MapEditor.MapEditingTools.PathTool:
                        _propMenuMainPanel.AssetBrowser.Visible = false;
                        TrailTool.Activate();
                        break;

                    case MapEditor.MapEditingTools.MovieTool:
                        _propMenuMainPanel.AssetBrowser.Visible = false;
                        MovieTool.Activate();
                        break;

                    case MapEditingTools.PropMetadataTool:
                        _propMenuMainPanel.AssetBrowser.Visible = false;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
                }

                ActiveMapTool = mode;

                _propMenuMainPanel.Update();
            }
        }

        /// <summary>
        /// Only an actual change refreshes the panel.
        /// </summary>
        public void SetMode(TransformModeEntry mode)
        {
            if (TransformMode != mode)
            {
                TransformMode = mode;
                _propMenuMainPanel.Update();
            }
        }
        #endregion Widgets

        public void SetMovementScaleValue(float f)
        {
            MovementScaleValue = f;
        }

        public void SetRotationScaleValue(float f)
        {
            RotationScaleValue = f;
        }

        /// <summary>
        /// Starts a drag-spawn. It stores the blueprint, enters SpawnDragProp mode and creates a
        /// phantom entity that Update moves each frame. Null is ignored and leaves the mode
        /// unchanged. The entity is attached to the scene last, after its lights are added.
        /// </summary>
        public void SpawnDragProp(Blueprint previewBlueprint)
        {
            if (previewBlueprint == null)
                return;

            _spawnDragBlueprint = previewBlueprint;
            ActiveMode = MapEditorMode.SpawnDragProp;
            _spawnDragEntity = _spawnDragBlueprint.CreateEntity(BlueprintCreationMode.Phantom);

            for (int lm = 0; lm < _spawnDragEntity.ModelInstanceCount; lm++)
            {
                var mod = _spawnDragEntity.GetModelInstanceModel(lm);
                // Model instances whose path contains point_light or fireplane_01 get a point
                // light at that instance's transform. Its falloff is 20 when the blueprint path
                // contains point_light_2x and 10 otherwise.
                if (mod.Path.Contains("point_light") || mod.Path.Contains("fireplane_01"))
                {
                    float dist = previewBlueprint.Path.Contains("point_light_2x") ? 20 : 10;
                    _spawnDragEntity.AddLightInstance(
                        new Light()
                        {
                            Type = LightType.Point,
                            Falloff = new Vector2(1f, dist)
                        },
                        _spawnDragEntity.GetModelInstanceTransform(lm),
                        new Rgb(255, 100, 100).ToVector4()
                    );
                    _spawnDragEntity.EndUpdate(EntityUpdateFlags.Lights);
                }
            }

            _spawnDragEntity.Scene = World.Scene;
        }

        /// <summary>
        /// Only the Main tool starts a drag from the asset browser. Assets that are not Blueprints
        /// become null, which SpawnDragProp ignores.
        /// </summary>
        public void AssetBrowserHoverKeyClicked(KeyCode keyLeft, Asset asset)
        {
            if (ActiveMapTool == MapEditingTools.Main)
            {
                SpawnDragProp(asset as Blueprint);
            }
        }

        /// <summary>
        /// Writes epicTemplate_{name}.json to the data folder. For each distinct pair of mesh and
        /// material paths found in any prop's models, it lists the transforms of the props using
        /// that pair. Positions are made relative to the props' average X and Y and to the ground
        /// under each prop. At least one prop is needed, because Aggregate without a seed throws on
        /// an empty sequence.
        /// </summary>
        public void EpicTemplate(string name)
        {
            var center = World.Props.Select(x => x.Position.Translation).Aggregate((a, b) => (a + b)) / World.Props.Count();
            center.Z = 0;
            var tpldata = new List<Tuple<string, string, List<Transform>>>();
            foreach (var prop in World.Props)
            {
                for (int mi = 0; mi < prop.Entity.ModelInstanceCount; mi++)
                {
                    var model = prop.Entity.GetModelInstanceModel(mi);

                    var meshes_and_mats = MeshHelper.GetMeshesAndMaterials(model);

                    foreach (var mam in meshes_and_mats)
                    {
                        var entrytpl = tpldata.FirstOrDefault(x => x.Item1 == mam.Item1.Path && x.Item2 == mam.Item2.Path);
                        if (entrytpl == null)
                        {
                            entrytpl = new Tuple<string, string, List<Transform>>(mam.Item1.Path, mam.Item2.Path, new List<Transform>());
                            tpldata.Add(entrytpl);
                        }
                        // Example: center (100,50,0) and a prop at (110,60,5) over ground at
                        // height 4 give a stored translation of (10,10,1). A prop is added once
                        // per mesh it contains, so a model with two meshes puts its transform into
                        // two entries.
                        entrytpl.Item3.Add(prop.Position.Translate(-center).TranslateZ(-TerrainHelper.GetGroundHeight(World.Scene, prop.Position.Translation, true)));
                    }
                }
            }

            File.WriteAllText(BelroTo.DataFolder + "/epicTemplate_" + name + ".json", Newtonsoft.Json.JsonConvert.SerializeObject(tpldata));
        }
    }
}
