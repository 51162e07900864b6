/*
 * Builds the map editor's middle toolbar and its asset side panel, runs the per-frame input and
 * preview logic, and makes the small labelled field rows used elsewhere in the panel.
 * CreateMiddleView wires buttons to the shared _mapEditor and fills two dictionaries of step
 * buttons, which Update() refreshes and the SetScaleValue methods keep to a single selection.
 * Update(float) sends mouse wheel input either to the ScrollMouseWheel event, which the int and
 * float fields subscribe to, or to the active painter tool. It also spawns a spinning preview of
 * whatever blueprint AssetBrowser reports as hovered. MouseOnUi walks the layout tree and gates
 * the KeyOutsideUi helpers so that presses on panels do not reach the world.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;
using static BelroTo.Mod.Helper;
using static BelroTo.Sdk.Internals.BlueprintCreationMode;

namespace BelroTo.Mod
{
    internal partial class PropMenuMainPanel : GuiPanel
    {
        /// <summary>
        /// Refreshes every step button in both dictionaries, whose visibility depends on the
        /// editor's transform mode through VisibleFunc. Both dictionaries are created in
        /// CreateMiddleView, so that method must run before this one.
        /// </summary>
        public void Update()
        {
            foreach (KeyValuePair<int, GuiButton> kv in scaleValuesMovement)
            {
                kv.Value.Refresh();
            }

            foreach (KeyValuePair<int, GuiButton> kv in scaleValuesRotation)
            {
                kv.Value.Refresh();
            }
        }

        private GuiAbstractLayout CreateMiddleView()
        {
            // MouseOnUi reads positions and sizes as percentages of UI.Size, so this strip starts
            // a third of the way across the screen and spans 33 by 20.
            GuiManualPlacingLayout area = new GuiManualPlacingLayout();
            area.Position = new GuiPoint(33, 0);
            area.SetSize(new GuiSize(33, 20));
            area.HorizontalAlignment = GuiHorizontalAlignment.Left;
            area.VerticalAlignment = GuiVerticalAlignment.Top;
            {
                area.AddChild(new GuiButton("<->", ToggleLeftButton) { BackColor = GuiColor.White, MouseOverColor = GuiColor.Gray, TextSize = 3, Position = new GuiPoint(2, 4), Size = new GuiSize(3, 3) });
                // The starting Selected values of the three toggles are literals and are not read
                // from the editor. Each click then replaces Selected with the state that the
                // editor's toggle returns.
                GuiButton toggleWireframe = new GuiButton("#", null) { BackColor = GuiColor.LightGray, MouseOverColor = GuiColor.Gray, SelectedColor = GuiColor.DimGray, Selected = true, TextSize = 3, Position = new GuiPoint(6, 4), Size = new GuiSize(3, 3), HotKey = KeyCode.KEY_WIREFRAME };
                // The click action is assigned after construction because the lambda has to
                // capture the button variable itself, which cannot be referenced inside its own
                // initializer.
                toggleWireframe.LeftMouseButtonAction = () => ToggleWireframe(toggleWireframe);
                area.AddChild(toggleWireframe);
                GuiButton toggleGizmoRelation = new GuiButton("G", null) { BackColor = GuiColor.LightGray, MouseOverColor = GuiColor.Gray, SelectedColor = GuiColor.DimGray, Selected = false, TextSize = 3, Position = new GuiPoint(10, 4), Size = new GuiSize(3, 3), HotKey = KeyCode.KEY_G };
                toggleGizmoRelation.LeftMouseButtonAction = () => ToggleGizmoRelation(toggleGizmoRelation);
                area.AddChild(toggleGizmoRelation);
                GuiButton togglePivotPoint = new GuiButton("P", null) { BackColor = GuiColor.LightGray, MouseOverColor = GuiColor.Gray, SelectedColor = GuiColor.DimGray, Selected = true, TextSize = 3, Position = new GuiPoint(14, 4), Size = new GuiSize(3, 3), HotKey = KeyCode.KEY_L };
                togglePivotPoint.LeftMouseButtonAction = () => TogglePivotPoint(togglePivotPoint);
                area.AddChild(togglePivotPoint);
                // The three mode buttons form a radio group. SetTranslationMode receives all three
                // so that it can clear them and select the one matching the chosen mode.
                GuiVBoxLayout modeChanger = new GuiVBoxLayout();
                modeChanger.Position = new GuiPoint(16.8f, 2.4f);
                modeChanger.Spacing = 0;
                modeChanger.VerticalAlignment = GuiVerticalAlignment.Top;
                modeChanger.HorizontalAlignment = GuiHorizontalAlignment.Left;
                GuiButton movement = new GuiButton("Translation [W]", null) { BackColor = GuiColor.LightGray, MouseOverColor = GuiColor.Gray, SelectedColor = GuiColor.DimGray, Selected = true, TextSize = 1.5f, Size = new GuiSize(6, 3), HotKey = KeyCode.KEY_W };
                GuiButton rotation = new GuiButton("Rotation [E]", null) { BackColor = GuiColor.LightGray, MouseOverColor = GuiColor.Gray, SelectedColor = GuiColor.DimGray, Selected = false, TextSize = 1.5f, Size = new GuiSize(6, 3), HotKey = KeyCode.KEY_E };
                GuiButton scale = new GuiButton("Scale [R2]", null) { BackColor = GuiColor.LightGray, MouseOverColor = GuiColor.Gray, SelectedColor = GuiColor.DimGray, Selected = false, TextSize = 1.5f, Size = new GuiSize(6, 3), HotKey = KeyCode.KEY_R };
                rotation.LeftMouseButtonAction = () => SetTranslationMode(MapEditor.TransformModeEntry.Rotation, movement, rotation, scale);
                movement.LeftMouseButtonAction = () => SetTranslationMode(MapEditor.TransformModeEntry.Movement, movement, rotation, scale);
                scale.LeftMouseButtonAction = () => SetTranslationMode(MapEditor.TransformModeEntry.Scale, movement, rotation, scale);
                modeChanger.AddChild(movement);
                modeChanger.AddChild(rotation);
                modeChanger.AddChild(scale);
                area.AddChild(modeChanger);
                // Movement steps are in centimetres, and both the label and the editor see them
                // divided by 100: 250 shows as " 2.50 m" and is passed on as 2.5. Keys must be
                // unique, because Dictionary.Add throws on a duplicate.
                List<int> entries = new List<int>();
                entries.Add(0);
                entries.Add(1);
                entries.Add(5);
                entries.Add(10);
                entries.Add(25);
                entries.Add(50);
                entries.Add(100);
                entries.Add(250);
                entries.Add(1000);
                scaleValuesMovement = new Dictionary<int, GuiButton>();
                GuiVBoxLayout scaleChanger = new GuiVBoxLayout();
                scaleChanger.VerticalAlignment = GuiVerticalAlignment.Top;
                // Both step lists sit at the same position (24, 4). Their VisibleFunc checks keep
                // at most one of them shown, and in Scale mode neither is shown.
                scaleChanger.Position = new GuiPoint(24, 4);
                scaleChanger.Spacing = 0.1f;
                // Each foreach iteration gets a fresh i, so every button's click lambda keeps its
                // own step value rather than the last one in the list.
                foreach (int i in entries)
                {
                    float metres = i / 100f;
                    GuiButton btn = new GuiButton($"{metres,5:###.00}" + " m", null) { BackColor = GuiColor.LightGray, MouseOverColor = GuiColor.Gray, SelectedColor = GuiColor.DimGray, Selected = false, TextSize = 1.5f, TextHorizontalAlignment = TextHorizontalAlignment.Right, Size = new GuiSize(3.5f, 1.5f), VisibleFunc = () => _mapEditor.TransformMode == MapEditor.TransformModeEntry.Movement };
                    scaleValuesMovement.Add(i, btn);
                    btn.LeftMouseButtonAction = () => SetScaleValueMovement(i);
                    scaleChanger.AddChild(btn);
                }

                // Selects the zero step and pushes 0 to the editor, so that button state and
                // editor value agree from the start. The key passed here must exist in the
                // dictionary.
                SetScaleValueMovement(0);
                area.AddChild(scaleChanger);
                // Rotation steps are whole degrees and are passed to the editor unchanged, unlike
                // the movement steps.
                List<int> rotations = new List<int>();
                rotations.Add(0);
                rotations.Add(5);
                rotations.Add(10);
                rotations.Add(15);
                rotations.Add(30);
                rotations.Add(45);
                rotations.Add(60);
                rotations.Add(90);
                rotations.Add(120);
                scaleValuesRotation = new Dictionary<int, GuiButton>();
                GuiVBoxLayout rotationChanger = new GuiVBoxLayout();
                rotationChanger.VerticalAlignment = GuiVerticalAlignment.Top;
                rotationChanger.Position = new GuiPoint(24, 4);
                rotationChanger.Spacing = 0.1f;
                foreach (int i in rotations)
                {
                    GuiButton btn = new GuiButton($"{i}" + "°", null) { BackColor = GuiColor.LightGray, MouseOverColor = GuiColor.Gray, SelectedColor = GuiColor.DimGray, Selected = false, TextSize = 1.5f, TextHorizontalAlignment = TextHorizontalAlignment.Right, Size = new GuiSize(3.5f, 1.5f), VisibleFunc = () => _mapEditor.TransformMode == MapEditor.TransformModeEntry.Rotation };
                    scaleValuesRotation.Add(i, btn);
                    btn.LeftMouseButtonAction = () => SetScaleValueRotation(i);
                    rotationChanger.AddChild(btn);
                }

                // Same start-up sync as for movement: the 0° button is selected and the editor
                // receives 0.
                SetScaleValueRotation(0);

                area.AddChild(rotationChanger);
            }
            return area;
        }

        /// <summary>
        /// Clears every movement step button and then marks the one for i, which leaves exactly one
        /// selected. i must be a key added in CreateMiddleView, or the indexer throws
        /// KeyNotFoundException. The editor receives metres, so 25 becomes 0.25.
        /// </summary>
        private void SetScaleValueMovement(int i)
        {
            foreach (KeyValuePair<int, GuiButton> kv in scaleValuesMovement)
            {
                kv.Value.Selected = false;
            }

            scaleValuesMovement[i].Selected = true;

            _mapEditor.SetMovementScaleValue(i / 100f);
        }

        /// <summary>
        /// Uses the same single-selection pattern as SetScaleValueMovement, but the degree value
        /// goes to the editor as given, so 45 stays 45.
        /// </summary>
        private void SetScaleValueRotation(int i)
        {
            foreach (KeyValuePair<int, GuiButton> kv in scaleValuesRotation)
            {
                kv.Value.Selected = false;
            }

            scaleValuesRotation[i].Selected = true;

            _mapEditor.SetRotationScaleValue(i);
        }

        /// <summary>
        /// Switches the editor first, then clears all three buttons and selects the one matching
        /// mode. A value outside the three cases throws, but only after the editor has been
        /// switched and every button cleared.
        /// </summary>
        private void SetTranslationMode(MapEditor.TransformModeEntry mode, GuiButton translation, GuiButton rotation, GuiButton scale)
        {
            _mapEditor.SetMode(mode);

            translation.Selected = false;
            rotation.Selected = false;
            scale.Selected = false;

            switch (mode)
            {
                case MapEditor.TransformModeEntry.Movement:
                    translation.Selected = true;
                    break;
                case MapEditor.TransformModeEntry.Rotation:
                    rotation.Selected = true;
                    break;
                case MapEditor.TransformModeEntry.Scale:
                    scale.Selected = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        /// <summary>
        /// Like the two toggles below, this sets the button's Selected to the bool the editor's
        /// toggle returns, so the highlight follows the editor rather than flipping on its own.
        /// </summary>
        private void TogglePivotPoint(GuiButton guiButton)
        {
            guiButton.Selected = _mapEditor.TogglePivotPoint();
        }

        private void ToggleGizmoRelation(GuiButton guiButton)
        {
            guiButton.Selected = _mapEditor.ToggleGizmoRelation();
        }

        private void ToggleWireframe(GuiButton guiButton)
        {
            guiButton.Selected = _mapEditor.ToggleWireframe();
        }

        /// <summary>
        /// Visibility is derived from _leftPanelShown rather than from _leftMenu.Visible and is
        /// then written back, so the field and the menu end up matching even if they differed
        /// before. The new state is then passed to Game.Message.
        /// </summary>
        private void ToggleLeftButton()
        {
            _leftMenu.Visible = !_leftPanelShown;
            _leftPanelShown = _leftMenu.Visible;

            Game.Message(_leftPanelShown, 0xFFFFFFFF);
        }

        private AbstractGuiPanel CreateLeftMenu()
        {
            // The background colour is packed as one uint with one byte per channel, the first
            // shift filling the top byte. The asset browser below uses the same packing with a
            // different top byte.
            GuiPanel area = new GuiPanel()
            {
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                VerticalAlignment = GuiVerticalAlignment.Top,
                Size = new GuiSize(33, 60),
                BackColor = new GuiColor(0x33u << 24 | 0xFFu << 16 | 0xFFu << 8 | 0xFFu << 0),
                Padding = 0.1f
            };
            GuiVBoxLayout layout = new GuiVBoxLayout();
            area.Layout = layout;
            layout.HorizontalAlignment = GuiHorizontalAlignment.Left;
            layout.VerticalAlignment = GuiVerticalAlignment.Top;
            {
                var label = new GuiLabel()
                {
                    Size = new GuiSize(30, 2),
                    Text = "Assets",
                    TextSize = 2,
                    TextHorizontalAlignment = TextHorizontalAlignment.Left,
                    TextBorder = new GuiTextBorder(0.3f),
                    HorizontalAlignment = GuiHorizontalAlignment.Left,
                };
                layout.AddChild(label);

                var searchBox = new GuiTextBox("")
                {
                    Size = new GuiSize(30, 2),
                    TextSize = 1.5f,
                    TextHorizontalAlignment = TextHorizontalAlignment.Left,
                    HorizontalAlignment = GuiHorizontalAlignment.Left,
                    BackColor = GuiColor.WhiteSmoke,
                };
                // The callback reads AssetBrowser, which is assigned further down. This works
                // because it only runs on text changes, by which time the browser must exist.
                // Focus is forced back only when the text is not blank.
                searchBox.TextChanged = (value) =>
                {
                    AssetBrowser.Search(value);
                    if (!String.IsNullOrWhiteSpace(value))
                    {
                        searchBox.ForceFocus();
                    }
                };
                layout.AddChild(searchBox);

                AssetBrowser = new AssetBrowserPanel();
                AssetBrowser.MinSize = new GuiSize(33, 50);
                // Setting MaxSize equal to MinSize pins the browser at 33 by 50.
                AssetBrowser.MaxSize = AssetBrowser.MinSize;
                AssetBrowser.Position = new GuiPoint(0, 0);
                AssetBrowser.Padding = 0.0f;
                AssetBrowser.Margin = 0.0f;
                AssetBrowser.BackColor = new GuiColor(0x88u << 24 | 0xFFu << 16 | 0xFFu << 8 | 0xFFu << 0);
                AssetBrowser.HorizontalAlignment = GuiHorizontalAlignment.Left;
                AssetBrowser.VerticalAlignment = GuiVerticalAlignment.Top;

                layout.AddChild(AssetBrowser);
            }
            return area;
        }

        /// <summary>
        /// Handles, in order, the mouse wheel, Tab cycling, replacing the hover preview, and
        /// placing the preview, with time driving the spin. The early return when nothing is
        /// hovered skips the placement block, which has nothing to place anyway because the preview
        /// was just cleared.
        /// </summary>
        private void Update(float time)
        {
            if (Input.MouseDelta.Z != 0)
            {
                float scrollValue = Input.MouseDelta.Z;

                // The wheel reaches field subscribers only while the mouse is over the UI and the
                // panel's invalidation state is Valid. The tool adjustments below need the mouse
                // off the UI, so one scroll goes to at most one of the two.
                if (MouseOnUi() && InvalidationState == GuiControlInvalidationState.Valid)
                    ScrollMouseWheel?.Invoke(this, Input.MouseDelta.Z);
                // Only the terrain and grass painters react here; other tools ignore the wheel.
                switch (_mapEditor.ActiveMapTool)
                {
                    case MapEditor.MapEditingTools.TerrainPainter:
                        if (!MouseOnUi())
                        {
                            // Left Shift changes strength, Left Ctrl the bezier size, and plain
                            // scrolling the radius. Each result is clamped to 0.1–10000: a radius
                            // of 0.3 scrolled by -1 gives -0.2 and ends at 0.1.
                            if (Input.KeyDown(KeyCode.KEY_LSHIFT))
                            {
                                _mapEditor.TerrainPainter.Strength += scrollValue * 5;

                                _mapEditor.TerrainPainter.Strength = Mathf.Clamp(_mapEditor.TerrainPainter.Strength, 0.1f, 10000f);
                            }
                            else if (Input.KeyDown(KeyCode.KEY_LCTRL))
                            {
                                _mapEditor.TerrainPainter.BezierSize += scrollValue * 5;

                                _mapEditor.TerrainPainter.BezierSize = Mathf.Clamp(_mapEditor.TerrainPainter.BezierSize, 0.1f, 10000f);
                            }
                            else
                            {
                                _mapEditor.TerrainPainter.Radius += scrollValue * 0.5f;

                                _mapEditor.TerrainPainter.Radius = Mathf.Clamp(_mapEditor.TerrainPainter.Radius, 0.1f, 10000f);
                            }
                            // Rebuilds the right menu so that its fields show the changed painter
                            // value.
                            CreateRightMenu();
                        }
                        break;
                    case MapEditor.MapEditingTools.GrassPainter:
                        if (!MouseOnUi())
                        {
                            if (Input.KeyDown(KeyCode.KEY_LSHIFT))
                            {
                                // Grass strength moves by 0.01 per wheel unit, far finer than
                                // terrain strength at 5, but it has the same 0.1 lower bound, so
                                // scrolling down from 0.1 leaves it at 0.1.
                                _mapEditor.GrassPainter.Strength += scrollValue * 0.01f;

                                _mapEditor.GrassPainter.Strength = Mathf.Clamp(_mapEditor.GrassPainter.Strength, 0.1f, 10000f);
                            }
                            else
                            {
                                _mapEditor.GrassPainter.Radius += scrollValue * 0.5f;

                                _mapEditor.GrassPainter.Radius = Mathf.Clamp(_mapEditor.GrassPainter.Radius, 0.1f, 10000f);
                            }
                            CreateRightMenu();
                        }
                        break;
                }
            }

            if (Input.KeyClicked(KeyCode.KEY_TAB))
            {
                // Holding Left Shift reverses the Tab direction. The grass painter cycles its
                // rules and the movie tool cycles its actors.
                int direction = Input.KeyDown(KeyCode.KEY_LSHIFT) ? -1 : 1;
                switch (_mapEditor.ActiveMapTool)
                {
                    case MapEditor.MapEditingTools.GrassPainter:
                        SwitchActiveRule(direction);
                        break;
                    case MapEditor.MapEditingTools.MovieTool:
                        SwitchActiveActor(direction);
                        break;
                }
            }

            // Runs only when the hovered blueprint changes, including a change to null. The old
            // preview and its arrows leave the scene when Scene is cleared, and the arrows are
            // removed only if a preview entity existed.
            if (_previewBlueprint != AssetBrowser.HoverBlueprint)
            {
                _previewBlueprint = AssetBrowser.HoverBlueprint;
                if (_previewEntity != null)
                {
                    _previewEntity.Scene = null;
                    _previewEntity = null;
                    foreach (Entity entity in _previewCursor)
                    {
                        entity.Scene = null;
                    }
                }
                if (_previewBlueprint == null)
                    return;
                // Entities are created inactive through CreateInactive. The three arrows come from
                // fixed blueprints, one per axis, at indices 0 to 2.
                _previewEntity = _previewBlueprint.CreateEntity(CreateInactive);
                _previewCursor[0] = Assets.Get<Blueprint>("/mod/adjustment/Arrow_X/Arrow_X").CreateEntity(CreateInactive);
                _previewCursor[1] = Assets.Get<Blueprint>("/mod/adjustment/Arrow_Y/Arrow_Y").CreateEntity(CreateInactive);
                _previewCursor[2] = Assets.Get<Blueprint>("/mod/adjustment/Arrow_Z/Arrow_Z").CreateEntity(CreateInactive);

                for (var i = 0; i < _previewCursor.Length; i++)
                {
                    var cursor = _previewCursor[i];
                    // Each arrow joins the scene right away, while the preview entity is added
                    // only after its transforms are finished.
                    cursor.Scene = World.Scene;
                    // Make children copies of the models of the cursor, to change color afterwards, without changing colors everywhere
                    cursor.SetModelInstanceModel(0, Assets.GetCopy(cursor.GetModelInstanceModel(0)));
                    cursor.SetModelInstanceTransform(0, Transform.Identity.Scale((Vector3)(i == 3 ? 0.2f : 1f)));
                }

                // Change color of the cursor
                _previewCursor[0].GetModelInstanceModel(0).SetTint(0, 0, 0xFFu << 24 | 0xFFu << 16 | 0x00u << 8 | 0x00u);
                _previewCursor[1].GetModelInstanceModel(0).SetTint(0, 0, 0xFFu << 24 | 0x00u << 16 | 0xFFu << 8 | 0x00u);
                _previewCursor[2].GetModelInstanceModel(0).SetTint(0, 0, 0xFFu << 24 | 0x00u << 16 | 0x00u << 8 | 0xFFu);

                // Scale the visual so that the diagonal of its bounding volume becomes 0.4
                Vector3 minPoint = _previewBlueprint.VisualBoundingVolume.Min;
                // For example, a volume from (0,0,0) to (1,2,2) has a diagonal of 3, so the factor
                // is 0.4 / 3 ≈ 0.133. The same factor goes to every model instance of the preview
                // and to each arrow, so they stay in proportion.
                Vector3 maxPoint = _previewBlueprint.VisualBoundingVolume.Max;
                float scaleFactor = 0.4f / (minPoint - maxPoint).Length();
                for (int i = 0; i < _previewEntity.ModelInstanceCount; i++)
                {
                    _previewEntity.SetModelInstanceTransform(i, Transform.Identity.Scale((Vector3)scaleFactor));
                }

                foreach (Entity Arrow in _previewCursor)
                {
                    Arrow.SetModelInstanceTransform(0, Transform.Identity.Scale((Vector3)scaleFactor));
                }

                // EndUpdate with the Transforms flag is called after all model transforms are set
                // and before the entity joins World.Scene.
                _previewEntity.EndUpdate(EntityUpdateFlags.Transforms);
                _previewEntity.Scene = World.Scene;
            }

            if (_previewEntity != null)
            {
                // Unprojects the fixed screen point (0.2, 0.2) into a ray and intersects it with a
                // plane that faces along the camera's Forward and passes through the camera
                // position offset by Forward. The preview is placed at that hit point.
                var ray = World.View.Unproject(new Vector2(0.2f, 0.2f));

                GeomHelper.LinePlaneIntersection(out Vector3 res, ray.Translation, ray.Forward, Camera.ViewerPosition.Forward, Camera.ViewerPosition.Translation + Camera.ViewerPosition.Forward);
                // The preview takes the camera's orientation with the hit point as translation,
                // then spins about its up axis. _previewRotation grows by three times time on each
                // call, so the spin rate follows the time values passed in.
                Transform previewTransform = Camera.ViewerPosition.ReplaceTranslation(res).RotateUp(_previewRotation);
                _previewEntity.Position = previewTransform;
                _previewRotation += time * 3f;
                foreach (Entity arrow in _previewCursor)
                {
                    arrow.Position = previewTransform;
                }

                // A left click while a preview exists hands the hovered blueprint to the editor.
                // This check is not limited to clicks outside the UI.
                if (Input.KeyClicked(KeyCode.KEY_MOUSELEFT))
                {
                    _mapEditor.AssetBrowserHoverKeyClicked(KeyCode.KEY_LEFT, _previewBlueprint);
                }
            }
        }

        /// <summary>
        /// These three helpers pair a key state with the mouse being over no UI control, so world
        /// editing ignores presses made on panels.
        /// </summary>
        public bool KeyOutsideUiClicked(KeyCode key)
        {
            return Input.KeyClicked(key) && !MouseOnUi();
        }

        public bool KeyOutsideUiDown(KeyCode key)
        {
            return Input.KeyDown(key) && !MouseOnUi();
        }

        public bool KeyOutsideUiRaised(KeyCode key)
        {
            return Input.KeyRaised(key) && !MouseOnUi();
        }

        public bool MouseOnUi()
        {
            // Starts the search from the panel's own Layout.
            return MouseOnUi(null);
        }

        /// <summary>
        /// Visits the given control, or Layout when child is null, depth first. Containers never
        /// count as a hit themselves; only visible non-layout controls do. Children are searched
        /// before the container's Visible flag is read, so a hidden container does not stop a
        /// visible child from counting.
        /// </summary>
        private bool MouseOnUi(ILayoutable child)
        {
            ILayoutable layout = Layout;
            if (child != null)
            {
                layout = child;
            }
            {
                if (layout is GuiAbstractLayout panel)
                {
                    foreach (var layoutT in panel.Children)
                    {
                        if (MouseOnUi(layoutT))
                        {
                            return true;
                        }
                    }
                }
            }
            if (layout.Visible)
            {
                GuiPoint point = layout.Position;
                // Percentages are converted to pixels with UI.Size: for X 33, width 33 and a UI
                // 1920 wide, the hit range is 633.6 to 1267.2, with both ends excluded. Each
                // control uses its own Position, not one offset by its parents.
                if (UI.MousePosition.X > point.X / 100 * UI.Size.X && UI.MousePosition.X < (point.X + layout.Size.Width) / 100 * UI.Size.X && UI.MousePosition.Y > point.Y / 100 * UI.Size.Y && UI.MousePosition.Y < (point.Y + layout.Size.Height) / 100 * UI.Size.Y && !(layout is GuiAbstractLayout))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the selection rectangle spanning two corners given as screen fractions. Layout
        /// must be a GuiManualPlacingLayout, because the as cast gives null otherwise.
        /// </summary>
        public void ResizeSelectBox(Vector2 minCorner, Vector2 maxCorner)
        {
            // Example: corners (0.1, 0.2) and (0.4, 0.5) give position (10, 20) and size (30, 30).
            // The layout is told about the new position before the size changes.
            minCorner *= 100f;
            maxCorner *= 100f;
            // Corners come in as 0 to 1 fractions and are turned into percent. GUI coordinates
            // grow upwards, as the mouse's do, so the box is placed at its lower corner.
            _selectBox.Position = new GuiPoint(minCorner.X, minCorner.Y);
            (Layout as GuiManualPlacingLayout).UpdateChildPosition(_selectBox);
            _selectBox.Size = new GuiSize(maxCorner.X - minCorner.X, maxCorner.Y - minCorner.Y);
            _selectBox.Visible = true;
        }

        /// <summary>
        /// Builds a label and a one-character button whose highlight comes from selectedFunc. The
        /// highlight colour is orange when leftClick is null and dark green otherwise. Each mouse
        /// action runs its optional callback and then calls Refresh.
        /// </summary>
        private GuiHBoxLayout BoolField(string name, Action leftClick, Func<bool> selectedFunc = null, Action rightClick = null, Action dblClick = null)
        {
            GuiHBoxLayout layout = new GuiHBoxLayout()
            {
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                Spacing = 0.2f
            };
            layout.AddChild(new GuiLabel(name)
            {
                Size = new GuiSize(18, 1.5f),
                TextHorizontalAlignment = TextHorizontalAlignment.Left,
                HorizontalAlignment = GuiHorizontalAlignment.Left
            });
            layout.AddChild(new GuiButton("x", null)
            {
                Size = new GuiSize(2, 1.5f),
                BackColor = GuiColor.DarkGray,
                SelectedColor = leftClick == null ? GuiColor.Orange : GuiColor.DarkGreen,
                SelectedFunc = selectedFunc,
                LeftMouseButtonAction = () => { leftClick?.Invoke(); Refresh(); },
                RightMouseButtonAction = () => { rightClick?.Invoke(); Refresh(); },
                DoubleLeftMouseButtonAction = () => { dblClick?.Invoke(); Refresh(); },
            });
            return layout;
        }

        /// <summary>
        /// value is only read, to seed the text box. The ref is never written, so edits reach the
        /// caller only through textChanged, already clamped to min..max.
        /// </summary>
        private GuiHBoxLayout IntField(string name, ref int value, Action<int> textChanged, int min = int.MinValue, int max = int.MaxValue, int mouseSteps = 1)
        {
            GuiHBoxLayout layout = new GuiHBoxLayout()
            {
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                Spacing = 0.2f
            };
            layout.AddChild(new GuiLabel(name)
            {
                Size = new GuiSize(16, 1.5f),
                TextHorizontalAlignment = TextHorizontalAlignment.Left,
                HorizontalAlignment = GuiHorizontalAlignment.Left,
            });
            GuiTextBox field = new GuiTextBox(value.ToString())
            {
                Size = new GuiSize(4, 1.5f),
                BackColor = GuiColor.WhiteSmoke
            };
            // The handler ignores its text argument and reads field.Value instead.
            field.TextChanged = (text) =>
            {
                float floatFromString = 0f;
                Helper.ToFloat(field.Value, ref floatFromString);
                // The text is parsed as a float and then cast, which truncates toward zero: "7.9"
                // gives 7 and "-2.5" gives -2, before clamping.
                int intFromString = MathHelper.Clamp((int)floatFromString, min, max);
                textChanged(intFromString);
            };
            layout.AddChild(field);
            // Every field built here adds its own handler to ScrollMouseWheel. A handler acts only
            // while the mouse is over its field and that field is the active text box. One wheel
            // unit moves the value by mouseSteps, or five times that with Left Shift held: 10 with
            // a step of 2 and Shift held becomes 20.
            ScrollMouseWheel += (sender, f) =>
            {
                if (!field.isMouseOnField()) return;
                if (GuiTextBox.ActiveGuiTextBox != field) return;
                float floatFromString = 0f;
                Helper.ToFloat(field.Value, ref floatFromString);
                int intFromString = (int)Mathf.Clamp((int)floatFromString + (!Input.KeyDown(KeyCode.KEY_LSHIFT) ? mouseSteps * f : mouseSteps * f * 5), min, max);
                field.Value = intFromString.ToString();
                textChanged(intFromString);
            };
            return layout;
        }

        /// <summary>
        /// Returns a vertical stack whose first row is a label and a text box. A drag bar is
        /// appended only when both min and max are given. As in IntField, value only seeds the
        /// controls.
        /// </summary>
        private GuiAbstractBoxLayout FloatField(string name, ref float value, Action<float> textChanged, float min = float.MinValue, float max = float.MaxValue, float mouseSteps = 1, bool log = false)
        {
            GuiVBoxLayout mainLayout = new GuiVBoxLayout()
            {
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                Spacing = 0f
            };
            GuiHBoxLayout layout = new GuiHBoxLayout()
            {
                HorizontalAlignment = GuiHorizontalAlignment.Left,
                Spacing = 0.2f
            };
            mainLayout.AddChild(layout);

            layout.AddChild(new GuiLabel(name)
            {
                Size = new GuiSize(16, 1.5f),
                TextHorizontalAlignment = TextHorizontalAlignment.Left,
                HorizontalAlignment = GuiHorizontalAlignment.Left,
            });
            GuiTextBox field = new GuiTextBox(value.ToString())
            {
                Size = new GuiSize(4, 1.5f),
                BackColor = GuiColor.WhiteSmoke
            };
            field.TextChanged = (text) =>
            {
                float floatFromString = 0f;
                Helper.ToFloat(field.Value, ref floatFromString);
                // Typed values are clamped and then rounded to two decimals before the callback,
                // so 3.14159 becomes 3.14.
                floatFromString = Mathf.Round(Mathf.Clamp(floatFromString, min, max) * 100f) / 100f;
                textChanged(floatFromString);
            };
            layout.AddChild(field);
            ScrollMouseWheel += (sender, f) =>
            {
                if (!field.isMouseOnField()) return;
                if (GuiTextBox.ActiveGuiTextBox != field) return;
                float floatFromString = 0f;
                Helper.ToFloat(field.Value, ref floatFromString);
                // With log set, the step grows with the distance from min. At min it is ln(e) ×
                // mouseSteps, which is mouseSteps, and at min + 10 it is about 2.54 × mouseSteps.
                float scaleFactor = mouseSteps;
                if (log)
                {
                    scaleFactor = Mathf.Log(floatFromString - min + 2.7182817f) * mouseSteps;
                }

                // The rounding precision is chosen from the value before the step: above 100 the
                // result is rounded to whole numbers, so 150.4 plus 1 gives 151, and otherwise to
                // hundredths, so 0.5 plus 0.25 stays 0.75.
                int quotient = floatFromString > 100 ? 1 : 100;
                floatFromString = (float)(Math.Round(Mathf.Clamp(floatFromString + (!Input.KeyDown(KeyCode.KEY_LSHIFT) ? scaleFactor * f : scaleFactor * f * 5), min, max) * quotient) / quotient);

                field.Value = floatFromString.ToString();
                textChanged(floatFromString);
            };

            // The float.MinValue and float.MaxValue defaults mean unbounded, so the bar appears
            // only for a fully bounded range.
            if (min != float.MinValue && max != float.MaxValue)
            {
                GuiProgressBar bar = new GuiProgressBar(null, true)
                {
                    Size = new GuiSize(20, 2),
                    Minimum = min,
                    Maximum = max,
                    Value = value,
                    BackColor = GuiColor.White,
                    BarColor = GuiColor.Black,
                    OnMouseDown = barValue =>
                {
                    // Snaps the clicked bar value to a multiple of mouseSteps, so 3.37 with steps
                    // of 0.5 becomes 3.5. field.Value is set before TextChanged is invoked because
                    // that handler reads field.Value, so clamping, rounding and textChanged run
                    // just as for typed input. The snapped value is returned from the handler.
                    barValue = Mathf.Round(barValue / mouseSteps) * mouseSteps;
                    field.Value = barValue.ToString();
                    field.TextChanged?.Invoke(barValue.ToString());
                    Refresh();
                    return barValue;
                }
                };
                mainLayout.AddChild(bar);
            }

            return mainLayout;
        }
    }
}
