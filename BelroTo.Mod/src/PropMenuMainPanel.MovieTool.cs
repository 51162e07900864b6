/*
 * Builds the movie tool section of the prop menu: a scrollable panel with file and path pickers,
 * command buttons, a time bar, and a row of five tabs whose boxes hold path, actor, point, camera
 * and environment fields. Each field is bound through a getter or ref plus a setter lambda
 * straight to the active MovieTrail, its active point, or that point's movie data, so edits need
 * no apply step. Choices that decide which controls exist, such as a new file, path, point,
 * attachment, asset or role flag, call CreateRightMenu afterwards. MovieModelFields and
 * MovieAnimationFields add the shared fields of one selected model or animation.
 */
using BelroTo.Mod.Movie;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;
using System.Linq;

namespace BelroTo.Mod
{
    internal partial class PropMenuMainPanel : GuiPanel
    {
        /// <summary>
        /// The scrollable panel is created on the first call only and kept in _movieToolPanel.
        /// Every call then gives it a fresh layout and fills that layout again, so the controls
        /// reflect the selection at the time of the call.
        /// </summary>
        void CreateMovieToolUi()
        {
            if (_movieToolPanel == null)
            {
                _movieToolPanel = new GuiScrollablePanel();
            }

            var movieTool = _mapEditor.MovieTool;

            _movieToolPanel.Invalidate(true, true);
            _movieToolPanel.MinSize = new GuiSize(24, 20);
            _movieToolPanel.MaxSize = new GuiSize(24, 90);
            _movieToolPanel.Size = new GuiSize(24, 60);
            _movieToolPanel.BackColor = GuiColor.Gray;
            // VisibleFunc is evaluated later, not now. It tests the movieTool captured at this
            // call together with IsMovieTool, so the panel hides itself when IsMovieTool turns
            // false, without this method running again.
            _movieToolPanel.VisibleFunc = () => movieTool != null && IsMovieTool();

            GuiVBoxLayout layout = new GuiVBoxLayout();
            _movieToolPanel.Layout = layout;
            layout.Spacing = 0.2f;

            // pathTool supplies the trail list, the active trail and point, the type for new
            // points, and AddPoint. In the file dropdown that follows, a null pick or the already
            // active file returns false and changes nothing. Any other file becomes ActiveData
            // before the rebuild. The extra lambda creates an empty MovieData, appends it to
            // DataList and returns it as the new entry.
            var pathTool = movieTool.TrailTool;

            //MovieTool
            layout.AddChild(DropdownList("Filename", movieTool.DataList, data => { if (data == null || data == movieTool.ActiveData) return false; movieTool.ActiveData = data; CreateRightMenu(); return true; }, null, () => { var data = new MovieTool.MovieData(); movieTool.DataList.Add(data); return data; }));
            layout.AddChild(Button("Save", () => movieTool.Save()));

            //MovieTrail
            layout.AddChild(DropdownList("Path", pathTool.Trails, trail => { if (trail == null || trail == pathTool.ActiveTrail) return false; pathTool.ActiveTrail = trail; pathTool.ActivePoint = null; CreateRightMenu(); return true; }));

            // The path dropdown above clears ActivePoint together with the path change, so no
            // point of the previously active path stays selected. With no active file the method
            // stops here, leaving only the file and path pickers and the Save button.
            if (movieTool.ActiveData == null)
            {
                return;
            }

            // The as cast gives null when no trail is active or when the active trail is another
            // trail type. In that case the tabs are still built, but every block guarded by actor
            // != null below is skipped, and the VisibleFunc of the cam and env boxes keeps them
            // hidden.
            var actor = pathTool.ActiveTrail as MovieTrail;
            layout.AddSeparator(0.5f);

            var hBox = new GuiHBoxLayout { Spacing = 0.3f };
            // ButtonList makes one button per name and calls the given action with that name on
            // click. These labels are therefore the command strings movieTool.Execute receives,
            // the same words the movie gamemode forwards from the console.
            foreach (var button in ButtonList(movieTool.Execute, 20, "ShowAll", "HideAll"))
            {
                hBox.AddChild(button.Value);
            }
            layout.AddChild(hBox);

            // movie buttons
            hBox = new GuiHBoxLayout { Spacing = 0.3f };
            // Play, Stop and Reset follow the same route, so renaming a button would send a
            // different command to Execute.
            foreach (var button in ButtonList(movieTool.Execute, 20, "Play", "Stop", "Reset"))
            {
                hBox.AddChild(button.Value);
            }
            layout.AddChild(hBox);

            //Progress Bar: created once, MovieTool sets its maximum and value while playing.
            layout.AddChild(TimeProgressBar = TimeProgressBar ?? new GuiProgressBar
            {
                Size = new GuiSize(20, 3),
                Minimum = 0,
                Maximum = 100,
                Value = movieTool.Time,
                BackColor = GuiColor.White,
                BarColor = GuiColor.OliveDrab,
                OnMouseDown = (val) => movieTool.Time = val
            });

            // Like the progress bar, the time label is made once and reused through
            // TimeProgressValue, so its initial Text is the time of the first build. Later
            // rebuilds add the same instance without setting Text again.
            layout.AddChild(TimeProgressValue = TimeProgressValue ?? new GuiLabel
            {
                Size = new GuiSize(20, 3),
                Text = movieTool.Time.ToString()
            });

            // Tabs
            hBox = new GuiHBoxLayout { Spacing = 0.2f };
            // MovieToolTabChanged receives the clicked tab. The label order Path, Actor, Point,
            // Cam, Env. gives the indices 0 to 4 that the VisibleFuncs below test.
            var tabs = ButtonList(MovieToolTabChanged, 20, "Path", "Actor", "Point", "Cam", "Env.");
            // The key is all labels joined, here "PathActorPointCamEnv.". Under this key
            // _selectedButton keeps the chosen index of this row, so changing any tab label
            // changes the key the lookups use.
            var tabKey = string.Concat(tabs.Keys);

            // The selected tab is read every frame: the tab button stores its index only after its
            // action has rebuilt the menu.
            var pathVBox = new GuiVBoxLayout() { VisibleFunc = () => _selectedButton[tabKey] == 0, Visible = _selectedButton[tabKey] == 0 };
            var actorVBox = new GuiVBoxLayout() { VisibleFunc = () => _selectedButton[tabKey] == 1, Visible = _selectedButton[tabKey] == 1 };
            // Besides its index, the point box needs an active point, and the cam and env boxes
            // need an actor. Visible is also set once from the stored index, so the right box
            // shows before VisibleFunc is first evaluated.
            var pointVBox = new GuiVBoxLayout() { VisibleFunc = () => pathTool.ActivePoint != null && _selectedButton[tabKey] == 2, Visible = _selectedButton[tabKey] == 2 };
            var camVBox = new GuiVBoxLayout() { VisibleFunc = () => actor != null && _selectedButton[tabKey] == 3, Visible = _selectedButton[tabKey] == 3 };
            var envVBox = new GuiVBoxLayout() { VisibleFunc = () => actor != null && _selectedButton[tabKey] == 4, Visible = _selectedButton[tabKey] == 4 };

            foreach (var button in tabs)
            {
                hBox.AddChild(button.Value);
            }
            layout.AddChild(hBox);
            layout.AddSeparator(0.5f);

            // The boxes go into the layout in the order actor, path, point, cam, env, which
            // differs from the tab order. Their indices exclude each other, so at most one is
            // visible and this order only decides where it sits.
            layout.AddChild(actorVBox);
            layout.AddChild(pathVBox);
            layout.AddChild(pointVBox);
            layout.AddChild(camVBox);
            layout.AddChild(envVBox);

            // Everything that fills the five boxes needs a MovieTrail; without one, the path and
            // actor tabs show empty boxes.
            if (actor != null)
            {
                // Each role flag toggles and then rebuilds, because the flags decide which
                // sections below exist. IsCameraPath hides the actor fields and adds camera
                // fields. IsEnvironmentSetting hides the actor, attachment and movie event fields
                // and adds environment fields. IsConstructionPath adds movement fields to the env
                // box.
                camVBox.AddChild(BoolField("Set this as Camera Path", () => { actor.IsCameraPath = !actor.IsCameraPath; CreateRightMenu(); }, () => actor.IsCameraPath));
                camVBox.AddChild(BoolField("Set this as Camera Target", () => { actor.IsCameraTarget = !actor.IsCameraTarget; CreateRightMenu(); }, () => actor.IsCameraTarget));
                envVBox.AddChild(BoolField("Set this as Environment Setting", () => { actor.IsEnvironmentSetting = !actor.IsEnvironmentSetting; CreateRightMenu(); }, () => actor.IsEnvironmentSetting));
                envVBox.AddChild(BoolField("Set this as Construction Path", () => { actor.IsConstructionPath = !actor.IsConstructionPath; CreateRightMenu(); }, () => actor.IsConstructionPath));

                //Path
                pathVBox.AddChild(Button("Dupl", null, null, null, () => movieTool.Duplicate(actor)));
                // Loop only flips its flag, and the menu is not rebuilt.
                pathVBox.AddChild(BoolField("Loop", () => actor.Loop = !actor.Loop, () => actor.Loop));
                // Picking a point makes it ActivePoint before the rebuild. A null pick or the
                // current point returns false. The point-dependent fields below read ActivePoint
                // only while they are built, so they refer to the point that was active at that
                // moment.
                pathVBox.AddChild(DropdownList("Points", actor.Points, point => { if (point == null || point == pathTool.ActivePoint) return false; pathTool.ActivePoint = point; CreateRightMenu(); return true; }));

                //Path Points: each ValidPoints key picks the type of the points added next.
                hBox = new GuiHBoxLayout();
                // The key names are taken once with ToArray and become the button labels. A click
                // looks the clicked key up in ValidPoints again and stores its value in AddType.
                foreach (var button in ButtonList(key => pathTool.AddType = actor.ValidPoints[key], 20, actor.ValidPoints.Select(v => v.Key).ToArray()))
                {
                    hBox.AddChild(button.Value);
                }
                pathVBox.AddChild(hBox);

                //Add Point
                hBox = new GuiHBoxLayout();
                hBox.AddChild(new GuiLabel("ADD:"));
                // The before, after and replace buttons react to a double click and pass their
                // word to pathTool.AddPoint.
                foreach (var button in ButtonListDoubleClick(pathTool.AddPoint, 16, "before", "after", "replace"))
                {
                    hBox.AddChild(button.Value);
                }
                pathVBox.AddChild(hBox);

                pathVBox.AddSeparator(0.5f);

                //Point
                pointVBox.AddSeparator(0.5f);
                pointVBox.AddChild(new GuiLabel("Point Settings"));
                // point is captured here and used by the point, movie event, camera, environment
                // and construction sections. It may be null, and each section tests for that,
                // directly or through PointData, before use.
                var point = pathTool.ActivePoint;
                if (point != null)
                {
                    pointVBox.AddChild(BoolField("Manual Height", () => point.HasHeight = !point.HasHeight, () => point.HasHeight));
                    pointVBox.AddChild(BoolField("Manual Height Sigmoid", () => point.HeightOverrideSigmoid = !point.HeightOverrideSigmoid, () => point.HeightOverrideSigmoid));
                    // Each FloatField gets the current value by ref for display and a lambda that
                    // writes edits back. The two numbers after the lambda are the limits, here
                    // -180 and 180.
                    pointVBox.AddChild(FloatField("Force Sideways Rotation", ref point.ForceRotation, v => point.ForceRotation = v, -180, 180, 1));
                }

                // The as cast gives null for other point types and for no point, so the control
                // point modes appear only for bi-arc points.
                var biArcPoint = point as TrailPointBiArc;
                if (biArcPoint != null)
                {
                    // The three modes behave as radio buttons over ManualControlPoint. Each one
                    // sets its number, 0, 1 or 2, and shows as checked only while the field holds
                    // that number.
                    pointVBox.AddChild(BoolField("ControlPoint: Auto", () => biArcPoint.ManualControlPoint = 0, () => biArcPoint.ManualControlPoint == 0));
                    pointVBox.AddChild(BoolField("ControlPoint: Limited", () => biArcPoint.ManualControlPoint = 1, () => biArcPoint.ManualControlPoint == 1));
                    pointVBox.AddChild(BoolField("ControlPoint: Free", () => biArcPoint.ManualControlPoint = 2, () => biArcPoint.ManualControlPoint == 2));
                    pointVBox.AddSeparator(0.5f);
                }

                // Segment distance, LeadingTransformRotate and RotateNormal also set NeedsUpdate
                // after a change; the other path fields only write their value. The distance stays
                // between 0.1 and 1000.
                pathVBox.AddChild(FloatField("Split into size (m)", ref actor.TrailSegmentDistance, v => { actor.TrailSegmentDistance = v; actor.NeedsUpdate = true; }, 0.1f, 1000, 1));
                pathVBox.AddChild(BoolField("Account for ZDistance", () => actor.TrailSegmentAccountForZDistance = !actor.TrailSegmentAccountForZDistance, () => actor.TrailSegmentAccountForZDistance));
                pathVBox.AddChild(FloatField("Vertical Offset", ref actor.VerticalOffset, v => actor.VerticalOffset = v, -100, 100, 0.1f));
                pathVBox.AddChild(BoolField("LeadingTransformRotate", () => { actor.LeadingTransformRotate = !actor.LeadingTransformRotate; actor.NeedsUpdate = true; }, () => actor.LeadingTransformRotate));
                pathVBox.AddChild(BoolField("RotateNormal", () => { actor.RotateNormal = !actor.RotateNormal; actor.NeedsUpdate = true; }, () => actor.RotateNormal));
                pathVBox.AddChild(FloatField("Max Sideways Rotation", ref actor.MaxSidewaysRotation, v => actor.MaxSidewaysRotation = v, -180, 180, 1));

                //Actor
                if (!actor.IsCameraPath && !actor.IsEnvironmentSetting)
                {
                    // This block is reached only when the trail is neither a camera path nor an
                    // environment setting; its first line shows the actor's ToString.
                    actorVBox.AddChild(new GuiLabel(actor.ToString()));
                    // Changing the skeleton or model selection calls CreateRightMenu, so the model
                    // fields further down are built for the newly selected entry.
                    actorVBox.AddChild(AssetPicker("Skeleton", actor.Creature, true, CreateRightMenu, 1, true));
                    actorVBox.AddChild(AssetPicker(nameof(actor.Models), actor.Models, true, CreateRightMenu, -1, false));
                    actorVBox.AddChild(BoolField("Align Actor Sideways", () => actor.AlignSideways = !actor.AlignSideways, () => actor.AlignSideways));
                    actorVBox.AddChild(IntField("Seed", ref actor.Seed, v => actor.Seed = v, 0, int.MaxValue, 1));
                    // Speed Multi edits TrailSpeedMulti, the same field that the cam and env boxes
                    // offer again.
                    actorVBox.AddChild(FloatField("Speed Multi", ref actor.TrailSpeedMulti, v => actor.TrailSpeedMulti = v, 0, float.MaxValue, 1));
                    actorVBox.AddSeparator(0.5f);

                    actorVBox.AddChild(new GuiLabel("Models"));
                    // AssetPickerActiveSelection gives the selected entry of Models or null; with
                    // null, MovieModelFields adds nothing.
                    MovieModelFields(actorVBox, AssetPickerActiveSelection(actor.Models, false));

                    // The blueprint list is built every time but starts hidden; the button flips
                    // its visibility without a rebuild.
                    var blueprintReplacer = new GuiVBoxLayout() { Visible = false };
                    actorVBox.AddChild(Button("Replace with Blueprint", () => blueprintReplacer.Visible = !blueprintReplacer.Visible));
                    actorVBox.AddChild(blueprintReplacer);
                    // Every blueprint found under the presets folder, with true passed as the
                    // second argument, gets a button labelled through Helper.CleanPath that hands
                    // it to actor.ReplaceModels.
                    foreach (var blueprint in Assets.GetMany<Blueprint>("/mod/x-devbuild/characters/warriors_presets", true))
                    {
                        blueprintReplacer.AddChild(Button(Helper.CleanPath(blueprint, false), null, null, null, () => actor.ReplaceModels(blueprint)));
                    }
                }

                // Attachment and movie event fields apply to every actor that is not an
                // environment setting, camera paths included.
                if (!actor.IsEnvironmentSetting)
                {
                    actorVBox.AddSeparator(0.5f);
                    // With no attachment, the null-conditional yields null and the label reads
                    // just "Attach to Actor: ".
                    actorVBox.AddChild(new GuiLabel("Attach to Actor: " + actor.AttachToMovieTrail?.Name));
                    if (actor.AttachToMovieTrail == null)
                    {
                        // Only a MovieTrail other than the actor itself can be chosen. The pattern
                        // match rejects other trail types, and the equality test blocks attaching
                        // a trail to itself.
                        actorVBox.AddChild(DropdownList("Attach to Actor", movieTool.ActiveData.Paths, trail => { if (!(trail is MovieTrail target) || target == actor) return false; actor.AttachToMovieTrail = target; CreateRightMenu(); return true; }));
                    }
                    else
                    {
                        actorVBox.AddChild(Button("Remove Attachment", () => { actor.AttachToMovieTrail = null; CreateRightMenu(); }));
                        // While attached, the bone index may range from -3 to 31, offsets stay
                        // within -10 to 10, and rotations stay within -360 to 360.
                        actorVBox.AddChild(IntField("Bone", ref actor.AttachmentBone, v => actor.AttachmentBone = v, -3, 31, 1));
                        actorVBox.AddChild(FloatField("X Offset", ref actor.AttachmentOrigin.X, v => actor.AttachmentOrigin.X = v, -10, 10, 0.1f));
                        actorVBox.AddChild(FloatField("Y Offset", ref actor.AttachmentOrigin.Y, v => actor.AttachmentOrigin.Y = v, -10, 10, 0.1f));
                        actorVBox.AddChild(FloatField("Z Offset", ref actor.AttachmentOrigin.Z, v => actor.AttachmentOrigin.Z = v, -10, 10, 0.1f));
                        actorVBox.AddChild(FloatField("X Rot", ref actor.AttachmentRotation.X, v => actor.AttachmentRotation.X = v, -360, 360, 1));
                        actorVBox.AddChild(FloatField("Y Rot", ref actor.AttachmentRotation.Y, v => actor.AttachmentRotation.Y = v, -360, 360, 1));
                        actorVBox.AddChild(FloatField("Z Rot", ref actor.AttachmentRotation.Z, v => actor.AttachmentRotation.Z = v, -360, 360, 1));
                    }
                    actorVBox.AddSeparator(0.5f);

                    // Movie event fields need movie data for the active point; when PointData
                    // returns null, the whole section is skipped.
                    var pointData = MoviePointData.PointData(point);
                    if (pointData != null)
                    {
                        pointVBox.AddSeparator(0.5f);
                        pointVBox.AddChild(new GuiLabel("Movie Event"));
                        pointVBox.AddChild(FloatField("Movement Speed", ref pointData.Speed, v => pointData.Speed = v, -100, 100, 0.1f));
                        pointVBox.AddChild(FloatField("Wait at Point", ref pointData.WaitAtPoint, v => pointData.WaitAtPoint = v, 0, 1000, 0.2f));
                        pointVBox.AddChild(BoolField("Move Sideways", () => pointData.MoveSideways = !pointData.MoveSideways, () => pointData.MoveSideways));
                        pointVBox.AddChild(FloatField("Acceleration (s)", ref pointData.AccelerationTimespanInSeconds, v => pointData.AccelerationTimespanInSeconds = v, 0, 1000, 0.2f));
                        // Each animation picker is followed by the fields of its selected entry,
                        // and Model Change reuses MovieModelFields for its selected model.
                        pointVBox.AddChild(AssetPicker("Stand Animation", pointData.StandAnimation, true, CreateRightMenu, 3, true));
                        MovieAnimationFields(pointVBox, AssetPickerActiveSelection(pointData.StandAnimation, false));
                        pointVBox.AddChild(AssetPicker("Walk Animation", pointData.WalkAnimation, true, CreateRightMenu, 3, true));
                        MovieAnimationFields(pointVBox, AssetPickerActiveSelection(pointData.WalkAnimation, false));
                        pointVBox.AddChild(AssetPicker("Model Change", pointData.ModelChange, true, CreateRightMenu, -1, true));
                        MovieModelFields(pointVBox, AssetPickerActiveSelection(pointData.ModelChange, false));
                        // Exec stores the typed text in CustomFunction as it is.
                        pointVBox.AddChild(StringField("Exec", ref pointData.CustomFunction, v => pointData.CustomFunction = v));
                    }
                }

                //Cam
                if (actor.IsCameraPath)
                {
                    // An actor that is a camera path also got the Movie Event fields above. Speed,
                    // Wait at Point, Move Sideways and Acceleration therefore appear in both boxes
                    // and edit the same pointData.
                    var pointData = MoviePointData.PointData(point);
                    if (pointData != null)
                    {
                        camVBox.AddChild(FloatField("Speed Multi", ref actor.TrailSpeedMulti, v => actor.TrailSpeedMulti = v, 0, float.MaxValue, 1));
                        // Speed allows up to 100000 here, against 100 in the Movie Event and
                        // environment sections.
                        camVBox.AddChild(FloatField("Speed", ref pointData.Speed, v => pointData.Speed = v, -100, 100000, 0.1f));
                        camVBox.AddChild(FloatField("Wait at Point", ref pointData.WaitAtPoint, v => pointData.WaitAtPoint = v, 0, 1000, 0.2f));
                        camVBox.AddChild(BoolField("Move Sideways", () => pointData.MoveSideways = !pointData.MoveSideways, () => pointData.MoveSideways));
                        camVBox.AddChild(FloatField("Acceleration (s)", ref pointData.AccelerationTimespanInSeconds, v => pointData.AccelerationTimespanInSeconds = v, 0, 1000, 0.2f));
                        camVBox.AddSeparator(0.5f);
                        camVBox.AddChild(new GuiLabel("hold LCtrl to test"));
                        // Each camera setting is a pair: X is edited here and Y in the fade block
                        // below, where all seven Y values are limited to 0 to 1.
                        camVBox.AddChild(FloatField("FOV ", ref pointData.FieldOfView.X, v => pointData.FieldOfView.X = v, 5, 180, 1));
                        camVBox.AddChild(FloatField("1= cam target, 0=frame", ref pointData.CamTargetStrength.X, v => pointData.CamTargetStrength.X = v, 0, 1, 0.01f));
                        camVBox.AddChild(FloatField("Near Distance", ref pointData.Near.X, v => pointData.Near.X = v, 0, 20000, 0.01f));
                        camVBox.AddChild(FloatField("Far Distance ", ref pointData.Far.X, v => pointData.Far.X = v, 100, 20000, 1, true));
                        camVBox.AddChild(FloatField("Focal Length ", ref pointData.FocusDistance.X, v => pointData.FocusDistance.X = v, 0, 10000, 1, true));
                        camVBox.AddChild(FloatField("Depth of Field ", ref pointData.DepthOfField.X, v => pointData.DepthOfField.X = v, 0, 10000, 1, true));
                        camVBox.AddChild(FloatField("Out of Focus Size", ref pointData.CocSize.X, v => pointData.CocSize.X = v, 0, 100, 1));
                        camVBox.AddSeparator(0.5f);
                        camVBox.AddChild(new GuiLabel("fade to next value in percent"));
                        camVBox.AddChild(FloatField("FOV fade", ref pointData.FieldOfView.Y, v => pointData.FieldOfView.Y = v, 0, 1, 0.01f));
                        camVBox.AddChild(FloatField("cam target fade", ref pointData.CamTargetStrength.Y, v => pointData.CamTargetStrength.Y = v, 0, 1, 0.01f));
                        camVBox.AddChild(FloatField("Near Distance fade", ref pointData.Near.Y, v => pointData.Near.Y = v, 0, 1, 0.01f));
                        camVBox.AddChild(FloatField("Far Distance fade", ref pointData.Far.Y, v => pointData.Far.Y = v, 0, 1, 0.01f));
                        camVBox.AddChild(FloatField("Focal Length fade", ref pointData.FocusDistance.Y, v => pointData.FocusDistance.Y = v, 0, 1, 0.01f));
                        camVBox.AddChild(FloatField("Depth of Field fade", ref pointData.DepthOfField.Y, v => pointData.DepthOfField.Y = v, 0, 1, 0.01f));
                        camVBox.AddChild(FloatField("Out of Focus Size fade", ref pointData.CocSize.Y, v => pointData.CocSize.Y = v, 0, 1, 0.01f));
                        camVBox.AddChild(IntField("Use Sigmoid", ref pointData.CameraSigmoid, v => pointData.CameraSigmoid = v, 0, 10, 1));
                        camVBox.AddChild(Button("Set all to First", () =>
                        {
                            // Every point but the first receives the camera values of the active point.
                            actor.Points.Skip(1).Select(v => MoviePointData.PointData(v)).Where(v => v != null).ToList().ForEach(p =>
                            {
                                // Skip(1) leaves the first point out even when it is not the
                                // active one, and the Where drops points without movie data. If
                                // the active point is not the first, it is assigned its own
                                // values.
                                p.Speed = pointData.Speed;
                                p.WaitAtPoint = pointData.WaitAtPoint;
                                p.MoveSideways = pointData.MoveSideways;
                                p.AccelerationTimespanInSeconds = pointData.AccelerationTimespanInSeconds;
                                p.FieldOfView = pointData.FieldOfView;
                                p.CamTargetStrength = pointData.CamTargetStrength;
                                p.Near = pointData.Near;
                                p.Far = pointData.Far;
                                p.FocusDistance = pointData.FocusDistance;
                                p.DepthOfField = pointData.DepthOfField;
                                p.CocSize = pointData.CocSize;
                                p.CameraSigmoid = pointData.CameraSigmoid;
                            });
                        }));
                    }
                }

                //Env.
                envVBox.AddChild(FloatField("Speed Multi", ref actor.TrailSpeedMulti, v => actor.TrailSpeedMulti = v, 0, float.MaxValue, 1));

                // Environment fields need the environment flag; the Speed Multi just above goes
                // into the env box for any actor.
                if (actor.IsEnvironmentSetting)
                {
                    var pointData = MoviePointData.PointData(point);
                    if (pointData != null)
                    {
                        envVBox.AddChild(FloatField("Speed", ref pointData.Speed, v => pointData.Speed = v, -100, 100, 0.1f));
                        envVBox.AddChild(FloatField("Wait at Point", ref pointData.WaitAtPoint, v => pointData.WaitAtPoint = v, 0, 1000, 0.2f));
                        envVBox.AddChild(FloatField("Acceleration (s)", ref pointData.AccelerationTimespanInSeconds, v => pointData.AccelerationTimespanInSeconds = v, 0, 1000, 0.2f));
                        envVBox.AddChild(StringField("Exec", ref pointData.CustomFunction, v => pointData.CustomFunction = v));
                        envVBox.AddSeparator(0.5f);
                        envVBox.AddChild(new GuiLabel("hold LCtrl to test"));
                        envVBox.AddSeparator(0.5f);
                        envVBox.AddChild(new GuiLabel("Wind"));
                        // Wind components have a lower limit of 0, so negative wind cannot be
                        // entered here.
                        envVBox.AddChild(FloatField("Wind Velocity X", ref pointData.WindVelocity.X, v => pointData.WindVelocity.X = v, 0, 1000, 1));
                        envVBox.AddChild(FloatField("Wind Velocity Y", ref pointData.WindVelocity.Y, v => pointData.WindVelocity.Y = v, 0, 1000, 1));
                        envVBox.AddSeparator(0.5f);

                        envVBox.AddChild(new GuiLabel("Sun Lighting"));
                        // Direction is taken from the camera's forward vector at the moment of clicking.
                        envVBox.AddChild(Button("Sun Direction", () => pointData.SunDirection.Direction = Camera.ViewerPosition.Forward));
                        // Sun and moon color channels allow up to 1000, whereas the ambient, fog,
                        // haze and grading tints stop at 255.
                        envVBox.AddChild(FloatField("Sun Color R", ref pointData.SunColor.ColorInt.X, v => pointData.SunColor.ColorInt.X = v, 0, 1000, 1));
                        envVBox.AddChild(FloatField("Sun Color G", ref pointData.SunColor.ColorInt.Y, v => pointData.SunColor.ColorInt.Y = v, 0, 1000, 1));
                        envVBox.AddChild(FloatField("Sun Color B", ref pointData.SunColor.ColorInt.Z, v => pointData.SunColor.ColorInt.Z = v, 0, 1000, 1));
                        envVBox.AddSeparator(0.5f);

                        envVBox.AddChild(new GuiLabel("Ambient Lighting"));
                        envVBox.AddChild(FloatField("Ambient Tint R", ref pointData.GroundAmbientColor.ColorInt.X, v => pointData.GroundAmbientColor.ColorInt.X = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Ambient Tint G", ref pointData.GroundAmbientColor.ColorInt.Y, v => pointData.GroundAmbientColor.ColorInt.Y = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Ambient Tint B", ref pointData.GroundAmbientColor.ColorInt.Z, v => pointData.GroundAmbientColor.ColorInt.Z = v, 0, 255, 1));
                        // Ambient Blend is the W component of the same ColorInt as the three
                        // tints.
                        envVBox.AddChild(FloatField("Ambient Blend", ref pointData.GroundAmbientColor.ColorInt.W, v => pointData.GroundAmbientColor.ColorInt.W = v, 0, 255, 1));
                        envVBox.AddChild(AssetPicker("Environment Texture", pointData.EnvironmentTexture, true, CreateRightMenu, 1, true));
                        envVBox.AddChild(AssetPicker("Environment Texture 2", pointData.EnvironmentTexture2, true, CreateRightMenu, 1, true));
                        envVBox.AddChild(AssetPicker("Irradiance Texture", pointData.IrradianceTexture, true, CreateRightMenu, 1, true));
                        envVBox.AddChild(AssetPicker("Irradiance Texture 2", pointData.IrradianceTexture2, true, CreateRightMenu, 1, true));
                        envVBox.AddSeparator(0.5f);

                        envVBox.AddChild(new GuiLabel("Moon Lighting"));
                        // Like the sun's, the moon direction is taken from the camera's forward
                        // vector when the button is clicked.
                        envVBox.AddChild(Button("Moon Direction", () => pointData.MoonDirection.Direction = Camera.ViewerPosition.Forward));
                        envVBox.AddChild(FloatField("Moon Color R", ref pointData.MoonColor.ColorInt.X, v => pointData.MoonColor.ColorInt.X = v, 0, 1000, 1));
                        envVBox.AddChild(FloatField("Moon Color G", ref pointData.MoonColor.ColorInt.Y, v => pointData.MoonColor.ColorInt.Y = v, 0, 1000, 1));
                        envVBox.AddChild(FloatField("Moon Color B", ref pointData.MoonColor.ColorInt.Z, v => pointData.MoonColor.ColorInt.Z = v, 0, 1000, 1));
                        envVBox.AddSeparator(0.5f);

                        envVBox.AddChild(new GuiLabel("Fog"));
                        // Fog density, height and height falloff keep their value in X; their Y is
                        // edited as a speed near the end of this section.
                        envVBox.AddChild(FloatField("Fog Density", ref pointData.FogDensity.X, v => pointData.FogDensity.X = v, 0, 1000, 0.01f));
                        envVBox.AddChild(FloatField("Fog Ground R", ref pointData.FogColor.ColorInt.X, v => pointData.FogColor.ColorInt.X = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Fog Ground G", ref pointData.FogColor.ColorInt.Y, v => pointData.FogColor.ColorInt.Y = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Fog Ground B", ref pointData.FogColor.ColorInt.Z, v => pointData.FogColor.ColorInt.Z = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Fog Height ", ref pointData.FogHeight.X, v => pointData.FogHeight.X = v, 0, 1000, 0.1f));
                        envVBox.AddChild(FloatField("Fog Height Falloff ", ref pointData.FogHeightFalloff.X, v => pointData.FogHeightFalloff.X = v, 0, 1000, 0.1f));
                        envVBox.AddSeparator(0.5f);

                        envVBox.AddChild(new GuiLabel("Haze"));
                        envVBox.AddChild(FloatField("Haze Density", ref pointData.HazeDensity.X, v => pointData.HazeDensity.X = v, 0, 1000, 0.01f));
                        envVBox.AddChild(FloatField("Haze Ground R", ref pointData.HazeGroundColor.ColorInt.X, v => pointData.HazeGroundColor.ColorInt.X = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Haze Ground G", ref pointData.HazeGroundColor.ColorInt.Y, v => pointData.HazeGroundColor.ColorInt.Y = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Haze Ground B", ref pointData.HazeGroundColor.ColorInt.Z, v => pointData.HazeGroundColor.ColorInt.Z = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Haze Sky R", ref pointData.HazeSkyColor.ColorInt.X, v => pointData.HazeSkyColor.ColorInt.X = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Haze Sky G", ref pointData.HazeSkyColor.ColorInt.Y, v => pointData.HazeSkyColor.ColorInt.Y = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Haze Sky B", ref pointData.HazeSkyColor.ColorInt.Z, v => pointData.HazeSkyColor.ColorInt.Z = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Haze Color Falloff ", ref pointData.HazeColorFalloff.X, v => pointData.HazeColorFalloff.X = v, 0, 1000, 0.1f));
                        envVBox.AddSeparator(0.5f);

                        envVBox.AddChild(new GuiLabel("Color Grading"));
                        // Hue, saturation, contrast and exposure are X to W of
                        // ColorGradingSettings. Only hue is kept non-negative; the others run from
                        // -1 to 1.
                        envVBox.AddChild(FloatField("Hue", ref pointData.ColorGradingSettings.X, v => pointData.ColorGradingSettings.X = v, 0, 1, 0.01f));
                        envVBox.AddChild(FloatField("Saturation", ref pointData.ColorGradingSettings.Y, v => pointData.ColorGradingSettings.Y = v, -1, 1, 0.01f));
                        envVBox.AddChild(FloatField("Contrast", ref pointData.ColorGradingSettings.Z, v => pointData.ColorGradingSettings.Z = v, -1, 1, 0.01f));
                        envVBox.AddChild(FloatField("Exposure", ref pointData.ColorGradingSettings.W, v => pointData.ColorGradingSettings.W = v, -1, 1, 0.01f));
                        // ColorGradingColor holds the soft light color in X to Z and brightness in
                        // W; the soft light strength lives in X of ColorGradingSettings2.
                        envVBox.AddChild(FloatField("Brightness", ref pointData.ColorGradingColor.ColorInt.W, v => pointData.ColorGradingColor.ColorInt.W = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Soft Light R", ref pointData.ColorGradingColor.ColorInt.X, v => pointData.ColorGradingColor.ColorInt.X = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Soft Light G", ref pointData.ColorGradingColor.ColorInt.Y, v => pointData.ColorGradingColor.ColorInt.Y = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Soft Light B", ref pointData.ColorGradingColor.ColorInt.Z, v => pointData.ColorGradingColor.ColorInt.Z = v, 0, 255, 1));
                        envVBox.AddChild(FloatField("Soft Light Strength", ref pointData.ColorGradingSettings2.X, v => pointData.ColorGradingSettings2.X = v, 0, 1, 0.01f));
                        envVBox.AddSeparator(0.5f);

                        envVBox.AddChild(new GuiLabel("Cloud Shadows"));
                        // All four cloud shadow values have a lower limit of 0.1, so none can be
                        // set to zero.
                        envVBox.AddChild(FloatField("Scale", ref pointData.CloudShadowsSettings.X, v => pointData.CloudShadowsSettings.X = v, 0.1f, 10, 0.1f));
                        envVBox.AddChild(FloatField("Sharpness", ref pointData.CloudShadowsSettings.Y, v => pointData.CloudShadowsSettings.Y = v, 0.1f, 10, 0.1f));
                        envVBox.AddChild(FloatField("Density", ref pointData.CloudShadowsSettings.Z, v => pointData.CloudShadowsSettings.Z = v, 0.1f, 5, 0.1f));
                        envVBox.AddChild(FloatField("Velocity", ref pointData.CloudShadowsSettings.W, v => pointData.CloudShadowsSettings.W = v, 0.1f, 40, 0.1f));
                        envVBox.AddChild(AssetPicker("Texture", pointData.CloudShadowsTexture, true, CreateRightMenu, 1, true));
                        envVBox.AddSeparator(0.5f);

                        // The speed block ends the section. Color values keep their speed in a
                        // Speed member and scalar pairs keep it in Y. All speeds run from 0 to 1
                        // except the two falloff speeds, which allow up to 1000.
                        envVBox.AddChild(FloatField("Ground Ambient Color speed", ref pointData.GroundAmbientColor.Speed, v => pointData.GroundAmbientColor.Speed = v, 0, 1, 0.01f));
                        envVBox.AddChild(FloatField("Fog Density speed", ref pointData.FogDensity.Y, v => pointData.FogDensity.Y = v, 0, 1, 0.01f));
                        envVBox.AddChild(FloatField("Fog Color speed", ref pointData.FogColor.Speed, v => pointData.FogColor.Speed = v, 0, 1, 0.01f));
                        envVBox.AddChild(FloatField("Fog Height speed", ref pointData.FogHeight.Y, v => pointData.FogHeight.Y = v, 0, 1, 0.01f));
                        envVBox.AddChild(FloatField("Fog Height falloff speed", ref pointData.FogHeightFalloff.Y, v => pointData.FogHeightFalloff.Y = v, 0, 1000, 0.1f));
                        envVBox.AddChild(FloatField("Haze Density speed", ref pointData.HazeDensity.Y, v => pointData.HazeDensity.Y = v, 0, 1, 0.01f));
                        envVBox.AddChild(FloatField("Haze GroundCol speed", ref pointData.HazeGroundColor.Speed, v => pointData.HazeGroundColor.Speed = v, 0, 1, 0.01f));
                        envVBox.AddChild(FloatField("Haze SkyCol speed", ref pointData.HazeSkyColor.Speed, v => pointData.HazeSkyColor.Speed = v, 0, 1, 0.01f));
                        envVBox.AddChild(FloatField("Haze Color Falloff speed", ref pointData.HazeColorFalloff.Y, v => pointData.HazeColorFalloff.Y = v, 0, 1000, 0.1f));
                        envVBox.AddChild(FloatField("Sun Color speed", ref pointData.SunColor.Speed, v => pointData.SunColor.Speed = v, 0, 1, 0.01f));
                        envVBox.AddChild(FloatField("Sun Direction speed", ref pointData.SunDirection.Speed, v => pointData.SunDirection.Speed = v, 0, 1, 0.01f));
                        envVBox.AddChild(FloatField("Moon Color speed", ref pointData.MoonColor.Speed, v => pointData.MoonColor.Speed = v, 0, 1, 0.01f));
                        envVBox.AddChild(FloatField("Moon Direction speed", ref pointData.MoonDirection.Speed, v => pointData.MoonDirection.Speed = v, 0, 1, 0.01f));
                    }

                    // The export button sits outside the pointData test, so it appears for every
                    // environment setting, even when the active point has no movie data.
                    GuiButton exportButton = Button("Export to files", () => movieTool.ExportEnvironmentSettings(actor));
                    exportButton.Size = new GuiSize(20, 2);
                    envVBox.AddChild(exportButton);
                }

                //ConstructionTrail Tools
                if (actor.IsConstructionPath)
                {
                    // Construction paths put their movement fields into envVBox as well. A trail
                    // that is both a construction path and an environment setting shows both sets
                    // in the Env. tab.
                    var pointData = MoviePointData.PointData(point);
                    if (pointData != null)
                    {
                        // Speed has 0 as its lower limit here, unlike the -100 of the other
                        // sections.
                        envVBox.AddChild(FloatField("Speed", ref pointData.Speed, v => pointData.Speed = v, 0, 100f, 0.1f));
                        envVBox.AddChild(FloatField("Wait at Point", ref pointData.WaitAtPoint, v => pointData.WaitAtPoint = v, 0, 1000, 0.2f));
                        envVBox.AddChild(FloatField("Acceleration (s)", ref pointData.AccelerationTimespanInSeconds, v => pointData.AccelerationTimespanInSeconds = v, 0, 1000, 0.2f));
                    }
                }
            }
        }

        /// <summary>
        /// Fields of the selected actor model or point model change. Bone uses sentinel values: -1
        /// means no bone, -3 the right prop and -2 the left prop.
        /// </summary>
        void MovieModelFields(GuiVBoxLayout box, MovieActorModel model)
        {
            // A null selection adds nothing, so callers can pass the result of
            // AssetPickerActiveSelection unchecked.
            if (model == null)
            {
                return;
            }
            // The three bone buttons set the sentinels directly. The number field below allows
            // only -1 to 23, so -2 and -3 can be reached only through the buttons, and a field
            // value of -1 also checks Bone: None.
            box.AddChild(BoolField("Bone: None", () => model.bone = -1, () => model.bone == -1));
            box.AddChild(BoolField("Bone: R Prop", () => model.bone = -3, () => model.bone == -3));
            box.AddChild(BoolField("Bone: L Prop", () => model.bone = -2, () => model.bone == -2));
            box.AddChild(IntField("Bone", ref model.bone, v => model.bone = v, -1, 23, 1));
            // Add and Remove are two views of one bool: each sets it and shows as checked for its
            // own state.
            box.AddChild(BoolField("Add Model", () => model.Add = true, () => model.Add));
            box.AddChild(BoolField("Remove Model", () => model.Add = false, () => !model.Add));
            box.AddChild(BoolField("Random Model in Folder", () => model.AnyInFolder = !model.AnyInFolder, () => model.AnyInFolder));
            box.AddChild(BoolField("Random No Model", () => model.CanBeNothing = !model.CanBeNothing, () => model.CanBeNothing));
            // Offsets are limited to -10 to 10 and rotations to -360 to 360, as in the attachment
            // fields.
            box.AddChild(FloatField("X Offset", ref model.Origin.X, v => model.Origin.X = v, -10, 10, 0.1f));
            box.AddChild(FloatField("Y Offset", ref model.Origin.Y, v => model.Origin.Y = v, -10, 10, 0.1f));
            box.AddChild(FloatField("Z Offset", ref model.Origin.Z, v => model.Origin.Z = v, -10, 10, 0.1f));
            box.AddChild(FloatField("X Rot", ref model.Rotation.X, v => model.Rotation.X = v, -360, 360, 1));
            box.AddChild(FloatField("Y Rot", ref model.Rotation.Y, v => model.Rotation.Y = v, -360, 360, 1));
            box.AddChild(FloatField("Z Rot", ref model.Rotation.Z, v => model.Rotation.Z = v, -360, 360, 1));
            box.AddChild(FloatField("Scale (perc)", ref model.Scale, v => model.Scale = v, 0.0f, 10f, 0.01f));
            box.AddSeparator(0.5f);
        }

        /// <summary>
        /// Fields of the selected stand or walk animation; body channel is limited to 0 to 3.
        /// </summary>
        void MovieAnimationFields(GuiVBoxLayout box, MovieActorAnimation animation)
        {
            // A null animation adds nothing.
            if (animation == null)
            {
                return;
            }
            box.AddChild(IntField("Body Channel", ref animation.Channel, v => animation.Channel = v, 0, 3, 1));
            // Speed may reach 3, while weight and start point stay between 0 and 1.
            box.AddChild(FloatField("Speed (perc)", ref animation.AnimationSpeed, v => animation.AnimationSpeed = v, 0, 3, 0.01f));
            box.AddChild(FloatField("Weight (perc)", ref animation.AnimationWeight, v => animation.AnimationWeight = v, 0, 1, 0.01f));
            box.AddChild(FloatField("Start Point (perc)", ref animation.AnimationStart, v => animation.AnimationStart = v, 0, 1, 0.01f));
            box.AddSeparator(0.5f);
        }
    }
}
