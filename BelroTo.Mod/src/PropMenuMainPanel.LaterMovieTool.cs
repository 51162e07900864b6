/*
 * Builds the movie-editing panel of the map editor: a scrollable vertical layout with a data-file
 * dropdown and save button, trail visibility and selection controls, playback buttons and a time
 * bar, then five tab boxes for path, actor, point, camera and environment settings. Each call
 * builds a fresh layout, and many controls call CreateRightMenu after a change so the panel can be
 * built again against the new state. Construction stops early at each missing level: no movie
 * tool, no trail tool, or no active data. Fields read and write the live MovieTrail and
 * MoviePointData objects of the active trail and point, so edits take effect directly with no
 * separate commit step.
 */
using BelroTo.Mod.Trail;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace BelroTo.Mod
{
  internal partial class PropMenuMainPanel : GuiPanel
  {
    /// <summary>
    /// Builds the layout from scratch on each call. Only the scroll panel, the progress bar and its
    /// label are kept in members between calls, so every other control, and every local its lambdas
    /// capture, reflects the state at the time of this call.
    /// </summary>
    void CreateMovieToolUi()
    {
      // The scroll panel is created once and then reused, so the container keeps its identity
      // across rebuilds and only its layout is replaced below.
      if (_movieToolPanel == null)
      {
        _movieToolPanel = new GuiScrollablePanel();
      }

      var movieTool = _mapEditor.MovieTool;

      // The reused panel is invalidated before the new layout is assigned. Its size limits,
      // default size and colour are set again on every call, so changes to these values take
      // effect on the next rebuild.
      _movieToolPanel.Invalidate(true, true);
      _movieToolPanel.MinSize = new GuiSize(24, 20);
      _movieToolPanel.MaxSize = new GuiSize(24, 90);
      _movieToolPanel.Size = new GuiSize(24, 60);
      _movieToolPanel.BackColor = GuiColor.Gray;
      // The lambda captures the movieTool read at build time, so a tool assigned later stays
      // hidden until this method runs again. The panel also hides whenever a map-editor tab other
      // than Movie is selected.
      _movieToolPanel.VisibleFunc = () => movieTool != null && MapEditor.SelectedMenuTab == MapEditor.ManageMenuTabs.Movie;

      GuiVBoxLayout layout = new GuiVBoxLayout();
      _movieToolPanel.Layout = layout;
      layout.Spacing = 0.2f;

      // Returning here still leaves the panel with an empty vertical layout, so a missing movie
      // tool gives a blank panel rather than no panel at all.
      if (movieTool == null)
      {
        return;
      }

      // The trail tool supplies the trails, the active trail and the active point that every tab
      // below edits.
      var pathTool = movieTool.TrailTool;

      //MovieTool
      layout.AddChild(DropdownList("Filename", movieTool.DataList, data => movieTool.ActiveData == data, () => movieTool.ActiveData == null, () => movieTool.CreateData(), (data, name) => data.Name == name));
      // The dropdown above marks the active data with its equality predicate, shows the empty
      // state while ActiveData is null, creates new entries through CreateData and matches entries
      // by Name. Save hands the active data to SaveData on the movie tool.
      layout.AddChild(Button("Save", () => movieTool.SaveData()));

      //MovieTrail
      if (pathTool == null)
      {
        // Without a trail tool only the file dropdown and Save button are shown.
        return;
      }

      var hBox = new GuiHBoxLayout { Spacing = 0.3f };
      // ButtonList yields pairs whose Value is the button. Both labels route to
      // ToggleActiveTrailVisibility, which receives a string identifying the pressed button.
      foreach (var button in ButtonList(pathTool.ToggleActiveTrailVisibility, 20, "ShowAll", "HideAll"))
      {
        hBox.AddChild(button.Value);
      }
      layout.AddChild(hBox);

      // The trail dropdown follows the same pattern as the file dropdown: active-trail predicate,
      // empty state when no trail is active, CreateTrail for new entries, and matching by Name.
      layout.AddChild(DropdownList("Path", pathTool.Trails, trail => pathTool.ActiveTrail == trail, () => pathTool.ActiveTrail == null, () => pathTool.CreateTrail(), (trail, name) => trail.Name == name));

      // Playback, time and tab controls need active data; without it the panel ends after the
      // trail dropdown.
      if (movieTool.ActiveData == null)
      {
        return;
      }

      // The active trail is held as an object and re-cast wherever it is used. It is null when no
      // trail is active or when the active trail is not a MovieTrail, and each section below that
      // needs it tests the cast first. Because it is captured here, handlers keep editing this
      // trail until the next rebuild.
      object actor = pathTool.ActiveTrail as MovieTrail;
      layout.AddSeparator(0.5f);

      // movie buttons
      hBox = new GuiHBoxLayout { Spacing = 0.3f };
      // Play, Stop and Reset all go to ToggleActiveData, which receives a string for the pressed
      // button.
      foreach (var button in ButtonList(movieTool.ToggleActiveData, 20, "Play", "Stop", "Reset"))
      {
        hBox.AddChild(button.Value);
      }
      layout.AddChild(hBox);

      //Progress Bar
      layout.AddChild(TimeProgressBar = TimeProgressBar ?? new GuiProgressBar
      {
        Size = new GuiSize(20, 3),
        Minimum = 0,
        Maximum = 100,
        Value = movieTool.Time,
        BackColor = GuiColor.White,
        BarColor = GuiColor.OliveDrab,
        OnMouseDown = (val) => movieTool.SetTime(val)
      });

      // The progress bar above and this label are stored in members and reused via ??, so their
      // initializers run only on the first build. That includes Value and Text taken from
      // movieTool.Time, and the OnMouseDown handler bound to that first movieTool. Later rebuilds
      // do not refresh them here. The bar spans 0 to 100, and a mouse press passes the bar's value
      // to SetTime.
      layout.AddChild(TimeProgressValue = TimeProgressValue ?? new GuiLabel
      {
        Size = new GuiSize(20, 3),
        Text = movieTool.Time.ToString()
      });

      // Tabs
      hBox = new GuiHBoxLayout { Spacing = 0.2f };
      // Every tab button calls CreateRightMenu. The selected tab index is read from
      // _selectedButton under the key made by concatenating the tab list's keys. Each box below
      // compares that index with its position in the label order: Path 0, Actor 1, Point 2, Cam 3,
      // Env. 4.
      var tabs = ButtonList(text => CreateRightMenu(), 20, "Path", "Actor", "Point", "Cam", "Env.");

      // Each box sets Visible from the index now and VisibleFunc for later frames. Since the index
      // can equal only one value, at most one box shows at a time. The extra null checks in
      // VisibleFunc hide the matching box while its data is missing.
      var pathVBox = new GuiVBoxLayout()
      {
        VisibleFunc = () => pathTool != null && _selectedButton[string.Concat(tabs.Keys)] == 0,
        Visible = _selectedButton[string.Concat(tabs.Keys)] == 0
      };

      var actorVBox = new GuiVBoxLayout()
      {
        VisibleFunc = () => pathTool != null && movieTool != null && movieTool.ActiveData != null && _selectedButton[string.Concat(tabs.Keys)] == 1,
        Visible = _selectedButton[string.Concat(tabs.Keys)] == 1
      };

      // The Point box shows only while a point is active. This check reads pathTool.ActivePoint
      // each time it is evaluated, not just at build time.
      var pointVBox = new GuiVBoxLayout()
      {
        VisibleFunc = () => pathTool.ActivePoint != null && _selectedButton[string.Concat(tabs.Keys)] == 2,
        Visible = _selectedButton[string.Concat(tabs.Keys)] == 2
      };

      // The Cam box tests the actor captured at build time, so its visibility follows that trail
      // until a rebuild.
      var camVBox = new GuiVBoxLayout()
      {
        VisibleFunc = () => actor as MovieTrail != null && _selectedButton[string.Concat(tabs.Keys)] == 3,
        Visible = _selectedButton[string.Concat(tabs.Keys)] == 3
      };

      // The Env. box needs active data and a MovieTrail actor. It is the target for environment,
      // construction and speed controls further down.
      var envVBox = new GuiVBoxLayout()
      {
        VisibleFunc = () => movieTool != null && movieTool.ActiveData != null && actor as MovieTrail != null && _selectedButton[string.Concat(tabs.Keys)] == 4,
        Visible = _selectedButton[string.Concat(tabs.Keys)] == 4
      };

      foreach (var button in tabs)
      {
        hBox.AddChild(button.Value);
      }
      layout.AddChild(hBox);
      layout.AddSeparator(0.5f);

      // Boxes are added in the order Actor, Path, Point, Cam, Env., which differs from the tab
      // order. Since at most one is visible, this stacking order has no visible effect.
      layout.AddChild(actorVBox);
      layout.AddChild(pathVBox);
      layout.AddChild(pointVBox);
      layout.AddChild(camVBox);
      layout.AddChild(envVBox);

      // Role toggles, path settings and point settings need both active data and a MovieTrail.
      // Without them the Path and Point tabs stay empty, and the Cam and Env. tabs get only their
      // later controls.
      if (movieTool.ActiveData != null && actor as MovieTrail != null)
      {
        // Each role toggle passes the trail to the active data and then calls CreateRightMenu so
        // the panel is rebuilt after the change. The checked state compares names, so any active
        // trail whose name matches the selected camera-path trail reads as checked.
        camVBox.AddChild(BoolField("Set this as Camera Path", () =>
        {
          movieTool.ActiveData.ToggleCameraPath(actor as MovieTrail);
          CreateRightMenu();
        }, () => movieTool.ActiveData.SelectedCameraPath?.Name == pathTool.ActiveTrail.Name));

        // Same pattern as the camera-path toggle, comparing the active trail's name with the
        // selected camera target.
        camVBox.AddChild(BoolField("Set this as Camera Target", () =>
        {
          movieTool.ActiveData.ToggleCameraTarget(actor as MovieTrail);
          CreateRightMenu();
        }, () => movieTool.ActiveData.SelectedCameraTarget?.Name == pathTool.ActiveTrail.Name));

        // The environment-setting and construction-path toggles live in the Env. box and follow
        // the same toggle-then-rebuild pattern.
        envVBox.AddChild(BoolField("Set this as Environment Setting", () =>
        {
          movieTool.ActiveData.ToggleEnvironmentSetting(actor as MovieTrail);
          CreateRightMenu();
        }, () => { return movieTool.ActiveData.SelectedEnvironmentSetting?.Name == pathTool.ActiveTrail.Name; }));

        envVBox.AddChild(BoolField("Set this as Construction Path", () =>
        {
          movieTool.ActiveData.ToggleConstructionPath(actor as MovieTrail);
          CreateRightMenu();
        }, () => { return movieTool.ActiveData.SelectedConstructionPath?.Name == pathTool.ActiveTrail.Name; }));

        //Path

        pathVBox.AddChild(Button("Dupl", null, null, null, () => movieTool.ActiveData.DuplicatePath(actor as MovieTrail)));

        // Dupl, above, hands the trail to DuplicatePath through Button's fifth argument. Loop
        // flips the flag directly on the trail without a rebuild, and the checkbox reads it back
        // through its getter.
        pathVBox.AddChild(BoolField("Loop", () =>
        {
          ((MovieTrail)actor).Loop = !((MovieTrail)actor).Loop;
        }, () => ((MovieTrail)actor).Loop));

        // The points dropdown passes null for both its create and name-match callbacks, so it only
        // lists and selects existing points.
        pathVBox.AddChild(DropdownList("Points", ((MovieTrail)actor).Points, point => pathTool.ActivePoint == point, () => pathTool.ActivePoint == null, null, null));

        //Path Points
        hBox = new GuiHBoxLayout();
        // One button is made per ValidPoints key. A click finds the first entry with the clicked
        // key and selects its value on the active trail. The key array is taken at build time, so
        // new keys appear only after a rebuild.
        foreach (var button in ButtonList(toggle => pathTool.ActiveTrail.SelectPoint(pathTool.ActiveTrail.ValidPoints.First(v => v.Key == toggle).Value), 20, pathTool.ActiveTrail.ValidPoints.Select(v => v.Key).ToArray()))
        {
          hBox.AddChild(button.Value);
        }
        pathVBox.AddChild(hBox);

        //Add Point
        hBox = new GuiHBoxLayout();
        hBox.AddChild(new GuiLabel("ADD:"));
        // The callback splits its argument on spaces. The first word picks the insertion offset
        // and the second is looked up as a ValidPoints key. A first word of before gives -1, after
        // gives 1, and any other word, such as replace, gives 0.
        Action<string> onDblClickAdd = (toggle) => pathTool.ActiveTrail.AddPoint(pathTool.ActiveTrail.ValidPoints.First(v => v.Key == toggle.Split(' ')[1]).Value, toggle.Split(' ')[0] == "before" ? -1 : toggle.Split(' ')[0] == "after" ? 1 : 0);
        foreach (var button in ButtonListDoubleClick(onDblClickAdd, 16, "before", "after", "replace"))
        {
          hBox.AddChild(button.Value);
        }
        pathVBox.AddChild(hBox);

        pathVBox.AddSeparator(0.5f);

        //Point
        pointVBox.AddSeparator(0.5f);
        pointVBox.AddChild(new GuiLabel("Point Settings"));
        // Manual height and forced rotation apply to any point kind. They need an active point
        // because their ref arguments read its fields directly.
        if (pathTool.ActivePoint != null)
        {
          pointVBox.AddChild(BoolField("Manual Height", () => pathTool.ActivePoint.ManualHeight = !pathTool.ActivePoint.ManualHeight, () => pathTool.ActivePoint.ManualHeight));
          pointVBox.AddChild(BoolField("Manual Height Sigmoid", () => pathTool.ActivePoint.ManualHeightSigmoid = !pathTool.ActivePoint.ManualHeightSigmoid, () => pathTool.ActivePoint.ManualHeightSigmoid));
          // The ref argument supplies the current value, and the setter writes through
          // pathTool.ActivePoint. The setter therefore edits whichever point is active when it
          // fires. The limits passed are -180 and 180.
          pointVBox.AddChild(FloatField("Force Sideways Rotation", ref pathTool.ActivePoint.ForceRotation, v => pathTool.ActivePoint.ForceRotation = v, -180, 180, 1));
        }

        // Control-point modes exist only on bi-arc points. The cast gives null for other point
        // kinds or no point, and the section is then skipped.
        var biArcPoint = pathTool.ActivePoint as TrailPointBiArc;
        if (biArcPoint != null)
        {
          // These three fields act as radio buttons: each setter assigns one mode and each getter
          // tests for it, so clicking a checked one leaves it checked. Only the start pivot's mode
          // is edited here.
          pointVBox.AddChild(BoolField("ControlPoint: Auto", () => biArcPoint.StartControlPointPivot.Mode = Mode.Auto, () => biArcPoint.StartControlPointPivot.Mode == Mode.Auto));
          pointVBox.AddChild(BoolField("ControlPoint: Limited", () => biArcPoint.StartControlPointPivot.Mode = Mode.Limited, () => biArcPoint.StartControlPointPivot.Mode == Mode.Limited));
          pointVBox.AddChild(BoolField("ControlPoint: Free", () => biArcPoint.StartControlPointPivot.Mode = Mode.Free, () => biArcPoint.StartControlPointPivot.Mode == Mode.Free));
          pointVBox.AddSeparator(0.5f);
        }

        // Changing the segment size, LeadingTransformRotate or RotateSegments calls FullInvalidate
        // on the trail. Vertical offset and max sideways rotation only set their field.
        pathVBox.AddChild(FloatField("Split into size (m)", ref pathTool.ActiveTrail.TrailSegmentDistance, v => { pathTool.ActiveTrail.TrailSegmentDistance = v; pathTool.ActiveTrail.FullInvalidate(); }, 0.1f, 1000, 1));
        pathVBox.AddChild(BoolField("Account for ZDistance", () => pathTool.ActiveTrail.SplitByZAxis = !pathTool.ActiveTrail.SplitByZAxis, () => pathTool.ActiveTrail.SplitByZAxis));
        pathVBox.AddChild(FloatField("Vertical Offset", ref pathTool.ActiveTrail.VerticalOffset, v => pathTool.ActiveTrail.VerticalOffset = v, -100, 100, 0.1f));
        pathVBox.AddChild(BoolField("LeadingTransformRotate", () => { pathTool.ActiveTrail.LeadingTransformRotate = !pathTool.ActiveTrail.LeadingTransformRotate; pathTool.ActiveTrail.FullInvalidate(); }, () => pathTool.ActiveTrail.LeadingTransformRotate));
        // The label reads RotateNormal, but the field toggled is RotateSegments.
        pathVBox.AddChild(BoolField("RotateNormal", () => { pathTool.ActiveTrail.RotateSegments = !pathTool.ActiveTrail.RotateSegments; pathTool.ActiveTrail.FullInvalidate(); }, () => pathTool.ActiveTrail.RotateSegments));
        pathVBox.AddChild(FloatField("Max Sideways Rotation", ref pathTool.ActiveTrail.MaxSidewaysRotation, v => pathTool.ActiveTrail.MaxSidewaysRotation = v, -180, 180, 1));
      }

      //Actor
      if (actor as MovieTrail != null && !((MovieTrail)actor).IsCameraPath && !((MovieTrail)actor).IsEnvironmentSetting)
      {
        var ac = actor as MovieTrail;
        actorVBox.AddChild(new GuiLabel(ac.ToString()));
        actorVBox.AddChild(AssetPicker<MovieActorCreature>("Skeleton", ac.Creature, true, CreateRightMenu, 1, true));
        actorVBox.AddChild(AssetPicker<MovieActorModel>(nameof(ac.Models), ac.Models, true, CreateRightMenu, -1, false));
        actorVBox.AddChild(BoolField("Align Actor Sideways", () => ((MovieTrail)actor).AlignActorToTrailRotation = !((MovieTrail)actor).AlignActorToTrailRotation, () => ((MovieTrail)actor).AlignActorToTrailRotation));
        // Seed gets limits from 0 to int.MaxValue, and Speed Multi gets limits from 0 to
        // float.MaxValue.
        actorVBox.AddChild(IntField("Seed", ref ac.Seed, v => ac.Seed = v, 0, int.MaxValue, 1));
        actorVBox.AddChild(FloatField("Speed Multi", ref ac.TrailSpeedMulti, v => ac.TrailSpeedMulti = v, 0, float.MaxValue, 1));
        actorVBox.AddSeparator(0.5f);

        actorVBox.AddChild(new GuiLabel("Models"));
        // Returns the picked entry of the models list, or null when none is picked; null skips the
        // per-model settings.
        var modelChange = AssetPickerActiveSelection(ac.Models, false);
        if (modelChange != null)
        {
          // Bone values -1, -2 and -3 are the special choices None, L Prop and R Prop, set by
          // these radio-style fields. The integer field after them is given -1 to 23.
          actorVBox.AddChild(BoolField("Bone: None", () => modelChange.bone = -1, () => modelChange.bone == -1));
          actorVBox.AddChild(BoolField("Bone: R Prop", () => modelChange.bone = -3, () => modelChange.bone == -3));
          actorVBox.AddChild(BoolField("Bone: L Prop", () => modelChange.bone = -2, () => modelChange.bone == -2));
          actorVBox.AddChild(IntField("Bone", ref modelChange.bone, v => modelChange.bone = v, -1, 23, 1));
          actorVBox.AddChild(BoolField("Add Model", () => modelChange.Operation = MovieActorModel.ModelOperation.Add, () => modelChange.Operation == MovieActorModel.ModelOperation.Add));
          actorVBox.AddChild(BoolField("Remove Model", () => modelChange.Operation = MovieActorModel.ModelOperation.Remove, () => modelChange.Operation == MovieActorModel.ModelOperation.Remove));
          actorVBox.AddChild(BoolField("Random Model in Folder", () => modelChange.Operation = MovieActorModel.ModelOperation.RandomFolder, () => modelChange.Operation == MovieActorModel.ModelOperation.RandomFolder));
          actorVBox.AddChild(BoolField("Random No Model", () => modelChange.Operation = MovieActorModel.ModelOperation.RandomNothing, () => modelChange.Operation == MovieActorModel.ModelOperation.RandomNothing));
          // Offsets are given -10 to 10 with 0.1, rotations -360 to 360 with 1, and scale 0 to 10
          // with 0.01.
          actorVBox.AddChild(FloatField("X Offset", ref modelChange.Origin.X, v => modelChange.Origin.X = v, -10, 10, 0.1f));
          actorVBox.AddChild(FloatField("Y Offset", ref modelChange.Origin.Y, v => modelChange.Origin.Y = v, -10, 10, 0.1f));
          actorVBox.AddChild(FloatField("Z Offset", ref modelChange.Origin.Z, v => modelChange.Origin.Z = v, -10, 10, 0.1f));
          actorVBox.AddChild(FloatField("X Rot", ref modelChange.Rotation.X, v => modelChange.Rotation.X = v, -360, 360, 1));
          actorVBox.AddChild(FloatField("Y Rot", ref modelChange.Rotation.Y, v => modelChange.Rotation.Y = v, -360, 360, 1));
          actorVBox.AddChild(FloatField("Z Rot", ref modelChange.Rotation.Z, v => modelChange.Rotation.Z = v, -360, 360, 1));
          actorVBox.AddChild(FloatField("Scale (perc)", ref modelChange.Scale, v => modelChange.Scale = v, 0.0f, 10f, 0.01f));
          actorVBox.AddSeparator(0.5f);
        }

        // A new, hidden box is made on each rebuild, so the blueprint list collapses whenever the
        // menu is rebuilt. The button only flips its Visible flag.
        var blueprintReplacer = new GuiVBoxLayout() { Visible = false };
        actorVBox.AddChild(Button("Replace with Blueprint", () => blueprintReplacer.Visible = !blueprintReplacer.Visible));
        // Preset blueprints under this folder are looked up on every rebuild, and one button is
        // made per result.
        var blueprints = Assets.GetMany<Blueprint>("/mod/x-devbuild/characters/warriors_presets", true);
        actorVBox.AddChild(blueprintReplacer);
        foreach (var blueprint in blueprints)
        {
          blueprintReplacer.AddChild(Button(Helper.CleanPath(blueprint, false), null, null, null, () =>
          {
            try
            {
              // The replacement is built as a new editor unit. A Civilian component reads the
              // blueprint's design and becomes the unit, then DummyCreate is called with the
              // editor before the unit's WorldObject is stored on the trail.
              var dummy = _mapEditor.AddUnit();
              var civ = dummy.GetComponentOrAdd<Civilian>();
              civ.ReadDesign(blueprint, -1);
              dummy.Unit = civ;
              dummy.DummyCreate(_mapEditor);
              // When the trail's skeleton is the humanoid dummy scene and the movie tool holds a
              // visual model, that model is destroyed at once and cleared. IgnoreLateUpdate is set
              // on it first, through a WSModel cast.
              if (ac.Creature.Item?.Path == "/ws/scenes/dummy_humanoid_01" && MovieTool.Instance.visual_model != null)
              {
                ((Models.WSModel)MovieTool.Instance.visual_model).IgnoreLateUpdate = true;
                UnityEngine.Object.DestroyImmediate(MovieTool.Instance.visual_model.gameObject);
                MovieTool.Instance.visual_model = null;
              }

              // The new unit's WorldObject becomes the trail's replacement model, and
              // IsReplacement marks the trail as using it.
              ac.ReplacementModels = dummy.GetComponent<WorldObject>();
              ac.ReplacementModels.Unit = civ;
              ac.IsReplacement = true;
            }
            catch (Exception e)
            {
              // A failure anywhere above is logged to the console and skips the remaining steps. A
              // unit may already have been added by that point.
              OaM_Console.Exception(e);
            }

            // UpdateForced is set outside the try, so it is set after both success and failure.
            MovieTool.Instance.UpdateForced = true;
          }));
        }
      }
      // Attachment settings also appear for camera paths; only environment-setting trails skip
      // them.
      if (actor as MovieTrail != null && !((MovieTrail)actor).IsEnvironmentSetting)
      {
        var ac = actor as MovieTrail;

        actorVBox.AddSeparator(0.5f);
        actorVBox.AddChild(new GuiLabel("Attach to Actor: " + ac.AttachToMovieTrail?.Name));
        // Either the dropdown of the active data's paths or the removal button is shown, never
        // both. Removing clears the link without a rebuild, so the attachment fields stay until
        // the panel is built again.
        if (ac.AttachToMovieTrail == null)
        {
          actorVBox.AddChild(DropdownList("Attach to Actor", movieTool.ActiveData.Paths, trail => ac == trail, null, null, null));
        }
        else
        {
          actorVBox.AddChild(Button("Remove Attachment", () => ac.AttachToMovieTrail = null));
        }

        if (ac.AttachToMovieTrail != null)
        {
          actorVBox.AddChild(new GuiLabel("Attached to " + ac.AttachToMovieTrail.Name));
          // The attachment bone is given -3 to 31, which includes -2 and -3, the prop values named
          // in the model section.
          actorVBox.AddChild(IntField("Bone", ref ac.AttachmentBone, v => ac.AttachmentBone = v, -3, 31, 1));
          actorVBox.AddChild(FloatField("X Offset", ref ac.AttachmentOrigin.X, v => ac.AttachmentOrigin.X = v, -10, 10, 0.1f));
          actorVBox.AddChild(FloatField("Y Offset", ref ac.AttachmentOrigin.Y, v => ac.AttachmentOrigin.Y = v, -10, 10, 0.1f));
          actorVBox.AddChild(FloatField("Z Offset", ref ac.AttachmentOrigin.Z, v => ac.AttachmentOrigin.Z = v, -10, 10, 0.1f));
          actorVBox.AddChild(FloatField("X Rot", ref ac.AttachmentRotation.X, v => ac.AttachmentRotation.X = v, -360, 360, 1));
          actorVBox.AddChild(FloatField("Y Rot", ref ac.AttachmentRotation.Y, v => ac.AttachmentRotation.Y = v, -360, 360, 1));
          actorVBox.AddChild(FloatField("Z Rot", ref ac.AttachmentRotation.Z, v => ac.AttachmentRotation.Z = v, -360, 360, 1));
        }

        actorVBox.AddSeparator(0.5f);

        // Movie event fields appear only when PointData returns data for the active point. The
        // camera and environment sections repeat this same lookup.
        var pointData = MoviePointData.PointData(pathTool.ActivePoint);
        if (pointData != null)
        {
          pointVBox.AddSeparator(0.5f);
          pointVBox.AddChild(new GuiLabel("Movie Event"));
          pointVBox.AddChild(FloatField("Movement Speed", ref pointData.Speed, v => pointData.Speed = v, -100, 100, 0.1f));
          pointVBox.AddChild(FloatField("Wait at Point", ref pointData.WaitAtPoint, v => pointData.WaitAtPoint = v, 0, 1000, 0.2f));
          pointVBox.AddChild(BoolField("Move Sideways", () => pointData.MoveSideways = !pointData.MoveSideways, () => pointData.MoveSideways));
          pointVBox.AddChild(FloatField("Acceleration (s)", ref pointData.AccelerationTimespanInSeconds, v => pointData.AccelerationTimespanInSeconds = v, 0, 1000, 0.2f));
          // Stand and walk animations each get a picker. When an entry is picked, channel 0 to 3,
          // speed 0 to 3, and weight and start point as fractions from 0 to 1 are shown.
          pointVBox.AddChild(AssetPicker<MovieActorAnimation>("Stand Animation", pointData.StandAnimation, true, CreateRightMenu, 3, true));
          var standAnimation = AssetPickerActiveSelection(pointData.StandAnimation, false);
          if (standAnimation != null)
          {
            pointVBox.AddChild(IntField("Body Channel", ref standAnimation.Channel, v => standAnimation.Channel = v, 0, 3, 1));
            pointVBox.AddChild(FloatField("Speed (perc)", ref standAnimation.AnimationSpeed, v => standAnimation.AnimationSpeed = v, 0, 3, 0.01f));
            pointVBox.AddChild(FloatField("Weight (perc)", ref standAnimation.AnimationWeight, v => standAnimation.AnimationWeight = v, 0, 1, 0.01f));
            pointVBox.AddChild(FloatField("Start Point (perc)", ref standAnimation.AnimationStart, v => standAnimation.AnimationStart = v, 0, 1, 0.01f));
            pointVBox.AddSeparator(0.5f);
          }

          pointVBox.AddChild(AssetPicker<MovieActorAnimation>("Walk Animation", pointData.WalkAnimation, true, CreateRightMenu, 3, true));
          var walkAnimation = AssetPickerActiveSelection(pointData.WalkAnimation, false);
          if (walkAnimation != null)
          {
            pointVBox.AddChild(IntField("Body Channel", ref walkAnimation.Channel, v => walkAnimation.Channel = v, 0, 3, 1));
            pointVBox.AddChild(FloatField("Speed (perc)", ref walkAnimation.AnimationSpeed, v => walkAnimation.AnimationSpeed = v, 0, 3, 0.01f));
            pointVBox.AddChild(FloatField("Weight (perc)", ref walkAnimation.AnimationWeight, v => walkAnimation.AnimationWeight = v, 0, 1, 0.01f));
            pointVBox.AddChild(FloatField("Start Point (perc)", ref walkAnimation.AnimationStart, v => walkAnimation.AnimationStart = v, 0, 1, 0.01f));
            pointVBox.AddSeparator(0.5f);
          }

          // Model Change repeats the actor model settings for a change at this point, with the
          // same bone values and operations.
          pointVBox.AddChild(AssetPicker<MovieActorModel>("Model Change", pointData.ModelChange, true, CreateRightMenu, -1, true));
          var modelChange2 = AssetPickerActiveSelection(pointData.ModelChange, false);
          if (modelChange2 != null)
          {
            pointVBox.AddChild(BoolField("Bone: None", () => modelChange2.bone = -1, () => modelChange2.bone == -1));
            pointVBox.AddChild(BoolField("Bone: R Prop", () => modelChange2.bone = -3, () => modelChange2.bone == -3));
            pointVBox.AddChild(BoolField("Bone: L Prop", () => modelChange2.bone = -2, () => modelChange2.bone == -2));
            pointVBox.AddChild(IntField("Bone", ref modelChange2.bone, v => modelChange2.bone = v, -1, 23, 1));
            pointVBox.AddChild(BoolField("Add Model", () => modelChange2.Operation = MovieActorModel.ModelOperation.Add, () => modelChange2.Operation == MovieActorModel.ModelOperation.Add));
            pointVBox.AddChild(BoolField("Remove Model", () => modelChange2.Operation = MovieActorModel.ModelOperation.Remove, () => modelChange2.Operation == MovieActorModel.ModelOperation.Remove));
            pointVBox.AddChild(BoolField("Random Model in Folder", () => modelChange2.Operation = MovieActorModel.ModelOperation.RandomFolder, () => modelChange2.Operation == MovieActorModel.ModelOperation.RandomFolder));
            pointVBox.AddChild(BoolField("Random No Model", () => modelChange2.Operation = MovieActorModel.ModelOperation.RandomNothing, () => modelChange2.Operation == MovieActorModel.ModelOperation.RandomNothing));
            pointVBox.AddChild(FloatField("X Offset", ref modelChange2.Origin.X, v => modelChange2.Origin.X = v, -10, 10, 0.1f));
            pointVBox.AddChild(FloatField("Y Offset", ref modelChange2.Origin.Y, v => modelChange2.Origin.Y = v, -10, 10, 0.1f));
            pointVBox.AddChild(FloatField("Z Offset", ref modelChange2.Origin.Z, v => modelChange2.Origin.Z = v, -10, 10, 0.1f));
            pointVBox.AddChild(FloatField("X Rot", ref modelChange2.Rotation.X, v => modelChange2.Rotation.X = v, -360, 360, 1));
            pointVBox.AddChild(FloatField("Y Rot", ref modelChange2.Rotation.Y, v => modelChange2.Rotation.Y = v, -360, 360, 1));
            pointVBox.AddChild(FloatField("Z Rot", ref modelChange2.Rotation.Z, v => modelChange2.Rotation.Z = v, -360, 360, 1));
            pointVBox.AddChild(FloatField("Scale (perc)", ref modelChange2.Scale, v => modelChange2.Scale = v, 0.0f, 10f, 0.01f));
            pointVBox.AddSeparator(0.5f);
          }

          // Exec stores free text in the point's CustomFunction.
          pointVBox.AddChild(StringField("Exec", ref pointData.CustomFunction, v => pointData.CustomFunction = v));
        }
      }
      //Cam
      camVBox.AddChild(Button("CamFrame", () => pathTool.ActiveTrail.SelectPoint(MovieTool.Instance.CameraTrail.CurrentPointInTrail), null, () => pathTool.ActiveTrail.SelectPoint(MovieTool.Instance.CameraTrail.CurrentPointInTrail - 1), null));

      // Camera timing and lens fields apply only to trails flagged as camera paths.
      if (actor as MovieTrail != null && ((MovieTrail)actor).IsCameraPath)
      {
        var pointData = MoviePointData.PointData(pathTool.ActivePoint);
        if (pointData != null)
        {
          camVBox.AddChild(FloatField("Speed Multi", ref ((MovieTrail)actor).TrailSpeedMulti, v => ((MovieTrail)actor).TrailSpeedMulti = v, 0, float.MaxValue, 1));
          camVBox.AddChild(FloatField("Speed", ref pointData.Speed, v => pointData.Speed = v, -100, 100000, 0.1f));
          camVBox.AddChild(FloatField("Wait at Point", ref pointData.WaitAtPoint, v => pointData.WaitAtPoint = v, 0, 1000, 0.2f));
          camVBox.AddChild(BoolField("Move Sideways", () => pointData.MoveSideways = !pointData.MoveSideways, () => pointData.MoveSideways));
          camVBox.AddChild(FloatField("Acceleration (s)", ref pointData.AccelerationTimespanInSeconds, v => pointData.AccelerationTimespanInSeconds = v, 0, 1000, 0.2f));
          camVBox.AddSeparator(0.5f);
          camVBox.AddChild(new GuiLabel("hold LCtrl to test"));
          // Each lens setting pairs X, the value at this point, with Y, the fade fraction set in
          // the second group below. For example, FieldOfView X 60 with Y 0.5 gives a value of 60
          // and a fade of 0.5 toward the next point.
          camVBox.AddChild(FloatField("FOV ", ref pointData.FieldOfView.X, v => pointData.FieldOfView.X = v, 5, 180, 1));
          camVBox.AddChild(FloatField("1= cam target, 0=frame", ref pointData.CamTargetStrength.X, v => pointData.CamTargetStrength.X = v, 0, 1, 0.01f));
          camVBox.AddChild(FloatField("Near Distance", ref pointData.Near.X, v => pointData.Near.X = v, 0, 20000, 0.01f));
          camVBox.AddChild(FloatField("Far Distance ", ref pointData.Far.X, v => pointData.Far.X = v, 100, 20000, 1, true));
          camVBox.AddChild(FloatField("Focal Length ", ref pointData.FocusDistance.X, v => pointData.FocusDistance.X = v, 0, 10000, 1, true));
          camVBox.AddChild(FloatField("Depth of Field ", ref pointData.DepthOfField.X, v => pointData.DepthOfField.X = v, 0, 10000, 1, true));
          camVBox.AddChild(FloatField("Out of Focus Size", ref pointData.CocSize.X, v => pointData.CocSize.X = v, 0, 100, 1));
          camVBox.AddSeparator(0.5f);
          // These fields edit the Y halves of the same pairs, each from 0 to 1.
          camVBox.AddChild(new GuiLabel("fade to next value in percent"));
          camVBox.AddChild(FloatField("FOV fade", ref pointData.FieldOfView.Y, v => pointData.FieldOfView.Y = v, 0, 1, 0.01f));
          camVBox.AddChild(FloatField("cam target fade", ref pointData.CamTargetStrength.Y, v => pointData.CamTargetStrength.Y = v, 0, 1, 0.01f));
          camVBox.AddChild(FloatField("Near Distance fade", ref pointData.Near.Y, v => pointData.Near.Y = v, 0, 1, 0.01f));
          camVBox.AddChild(FloatField("Far Distance fade", ref pointData.Far.Y, v => pointData.Far.Y = v, 0, 1, 0.01f));
          camVBox.AddChild(FloatField("Focal Length fade", ref pointData.FocusDistance.Y, v => pointData.FocusDistance.Y = v, 0, 1, 0.01f));
          camVBox.AddChild(FloatField("Depth of Field fade", ref pointData.DepthOfField.Y, v => pointData.DepthOfField.Y = v, 0, 1, 0.01f));
          camVBox.AddChild(FloatField("Out of Focus Size fade", ref pointData.CocSize.Y, v => pointData.CocSize.Y = v, 0, 1, 0.01f));
          // CameraSigmoid takes integers from 0 to 10.
          camVBox.AddChild(IntField("Use Sigmoid", ref pointData.CameraSigmoid, v => pointData.CameraSigmoid = v, 0, 10, 1));
          // The source values are read when the button fires, from the pointData captured at build
          // time for the active point.
          camVBox.AddChild(Button("Set all to First", () =>
          {
            // Copies from the active point's data into every point except the first in the trail's
            // list. With four points and the third active, points two to four receive the values,
            // including the active one, and point one is unchanged.
            pathTool.ActiveTrail.Points.Skip(1).Select(v => MoviePointData.PointData(v)).ToList().ForEach(point =>
            {
              point.Speed = pointData.Speed;
              point.WaitAtPoint = pointData.WaitAtPoint;
              point.MoveSideways = pointData.MoveSideways;
              point.AccelerationTimespanInSeconds = pointData.AccelerationTimespanInSeconds;
              point.FieldOfView.X = pointData.FieldOfView.X;
              point.FieldOfView.Y = pointData.FieldOfView.Y;
              point.CamTargetStrength.X = pointData.CamTargetStrength.X;
              point.CamTargetStrength.Y = pointData.CamTargetStrength.Y;
              point.Near.X = pointData.Near.X;
              point.Near.Y = pointData.Near.Y;
              point.Far.X = pointData.Far.X;
              point.Far.Y = pointData.Far.Y;
              point.FocusDistance.X = pointData.FocusDistance.X;
              point.FocusDistance.Y = pointData.FocusDistance.Y;
              point.DepthOfField.X = pointData.DepthOfField.X;
              point.DepthOfField.Y = pointData.DepthOfField.Y;
              point.CocSize.X = pointData.CocSize.X;
              point.CocSize.Y = pointData.CocSize.Y;
              point.CameraSigmoid = pointData.CameraSigmoid;
            });
          }));

        }
      }


      //Env.
      if (actor as MovieTrail != null)
      {
        // Every MovieTrail gets a speed multiplier in the Env. box, whatever its role.
        envVBox.AddChild(FloatField("Speed Multi", ref ((MovieTrail)actor).TrailSpeedMulti, v => ((MovieTrail)actor).TrailSpeedMulti = v, 0, float.MaxValue, 1));
      }

      // The full environment editor appears only for environment-setting trails with data on the
      // active point.
      if (actor as MovieTrail != null && ((MovieTrail)actor).IsEnvironmentSetting)
      {
        var pointData = MoviePointData.PointData(pathTool.ActivePoint);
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
          envVBox.AddChild(FloatField("Wind Velocity X", ref pointData.WindVelocity.X, v => pointData.WindVelocity.X = v, 0, 1000, 1));
          envVBox.AddChild(FloatField("Wind Velocity Y", ref pointData.WindVelocity.Y, v => pointData.WindVelocity.Y = v, 0, 1000, 1));
          envVBox.AddSeparator(0.5f);

          envVBox.AddChild(new GuiLabel("Sun Lighting"));
          // Sun and moon directions are not typed in. They copy the world camera's forward vector
          // at the moment of the click.
          envVBox.AddChild(Button("Sun Direction", () => pointData.SunDirection.Direction = new Vector3(MapEditor.ActiveMapEditor.WorldCamera.transform.forward)));
          envVBox.AddChild(FloatField("Sun Color R", ref pointData.SunColor.ColorInt.X, v => pointData.SunColor.ColorInt.X = v, 0, 1000, 1));
          envVBox.AddChild(FloatField("Sun Color G", ref pointData.SunColor.ColorInt.Y, v => pointData.SunColor.ColorInt.Y = v, 0, 1000, 1));
          envVBox.AddChild(FloatField("Sun Color B", ref pointData.SunColor.ColorInt.Z, v => pointData.SunColor.ColorInt.Z = v, 0, 1000, 1));
          envVBox.AddSeparator(0.5f);

          envVBox.AddChild(new GuiLabel("Ambient Lighting"));
          // Ambient, fog and haze colour setters also call the world scene's update methods, so
          // those changes show at once. Other environment fields here set the value only.
          envVBox.AddChild(FloatField("Ambient Tint R", ref pointData.GroundAmbientColor.ColorInt.X, v => { pointData.GroundAmbientColor.ColorInt.X = v; MapEditor.ActiveMapEditor.WorldScene.UpdateGroundAmbientColor(); }, 0, 255, 1));
          envVBox.AddChild(FloatField("Ambient Tint G", ref pointData.GroundAmbientColor.ColorInt.Y, v => { pointData.GroundAmbientColor.ColorInt.Y = v; MapEditor.ActiveMapEditor.WorldScene.UpdateGroundAmbientColor(); }, 0, 255, 1));
          envVBox.AddChild(FloatField("Ambient Tint B", ref pointData.GroundAmbientColor.ColorInt.Z, v => { pointData.GroundAmbientColor.ColorInt.Z = v; MapEditor.ActiveMapEditor.WorldScene.UpdateGroundAmbientColor(); }, 0, 255, 1));
          envVBox.AddChild(FloatField("Ambient Blend", ref pointData.GroundAmbientColor.ColorInt.W, v => { pointData.GroundAmbientColor.ColorInt.W = v; MapEditor.ActiveMapEditor.WorldScene.UpdateGroundAmbientColor(); }, 0, 255, 1));
          envVBox.AddChild(AssetPicker<MovieTexture>("Environment Texture", pointData.EnvironmentTexture, true, CreateRightMenu, 1, true));
          envVBox.AddChild(AssetPicker<MovieTexture>("Environment Texture 2", pointData.EnvironmentTexture2, true, CreateRightMenu, 1, true));
          envVBox.AddChild(AssetPicker<MovieTexture>("Irradiance Texture", pointData.IrradianceTexture, true, CreateRightMenu, 1, true));
          envVBox.AddChild(AssetPicker<MovieTexture>("Irradiance Texture 2", pointData.IrradianceTexture2, true, CreateRightMenu, 1, true));
          envVBox.AddSeparator(0.5f);

          envVBox.AddChild(new GuiLabel("Moon Lighting"));
          envVBox.AddChild(Button("Moon Direction", () => pointData.MoonDirection.Direction = new Vector3(MapEditor.ActiveMapEditor.WorldCamera.transform.forward)));
          envVBox.AddChild(FloatField("Moon Color R", ref pointData.MoonColor.ColorInt.X, v => pointData.MoonColor.ColorInt.X = v, 0, 1000, 1));
          envVBox.AddChild(FloatField("Moon Color G", ref pointData.MoonColor.ColorInt.Y, v => pointData.MoonColor.ColorInt.Y = v, 0, 1000, 1));
          envVBox.AddChild(FloatField("Moon Color B", ref pointData.MoonColor.ColorInt.Z, v => pointData.MoonColor.ColorInt.Z = v, 0, 1000, 1));
          envVBox.AddSeparator(0.5f);

          envVBox.AddChild(new GuiLabel("Fog"));
          envVBox.AddChild(FloatField("Fog Density", ref pointData.FogDensity.X, v => pointData.FogDensity.X = v, 0, 1000, 0.01f));
          envVBox.AddChild(FloatField("Fog Ground R", ref pointData.FogColor.ColorInt.X, v => { pointData.FogColor.ColorInt.X = v; MapEditor.ActiveMapEditor.WorldScene.UpdateFogSettings(); }, 0, 255, 1));
          envVBox.AddChild(FloatField("Fog Ground G", ref pointData.FogColor.ColorInt.Y, v => { pointData.FogColor.ColorInt.Y = v; MapEditor.ActiveMapEditor.WorldScene.UpdateFogSettings(); }, 0, 255, 1));
          envVBox.AddChild(FloatField("Fog Ground B", ref pointData.FogColor.ColorInt.Z, v => { pointData.FogColor.ColorInt.Z = v; MapEditor.ActiveMapEditor.WorldScene.UpdateFogSettings(); }, 0, 255, 1));
          envVBox.AddChild(FloatField("Fog Height ", ref pointData.FogHeight.X, v => pointData.FogHeight.X = v, 0, 1000, 0.1f));
          envVBox.AddChild(FloatField("Fog Height Falloff ", ref pointData.FogHeightFalloff.X, v => pointData.FogHeightFalloff.X = v, 0, 1000, 0.1f));
          envVBox.AddSeparator(0.5f);

          envVBox.AddChild(new GuiLabel("Haze"));
          envVBox.AddChild(FloatField("Haze Density", ref pointData.HazeDensity.X, v => pointData.HazeDensity.X = v, 0, 1000, 0.01f));
          envVBox.AddChild(FloatField("Haze Ground R", ref pointData.HazeGroundColor.ColorInt.X, v => { pointData.HazeGroundColor.ColorInt.X = v; MapEditor.ActiveMapEditor.WorldScene.UpdateFogSettings(); }, 0, 255, 1));
          envVBox.AddChild(FloatField("Haze Ground G", ref pointData.HazeGroundColor.ColorInt.Y, v => { pointData.HazeGroundColor.ColorInt.Y = v; MapEditor.ActiveMapEditor.WorldScene.UpdateFogSettings(); }, 0, 255, 1));
          envVBox.AddChild(FloatField("Haze Ground B", ref pointData.HazeGroundColor.ColorInt.Z, v => { pointData.HazeGroundColor.ColorInt.Z = v; MapEditor.ActiveMapEditor.WorldScene.UpdateFogSettings(); }, 0, 255, 1));
          envVBox.AddChild(FloatField("Haze Sky R", ref pointData.HazeSkyColor.ColorInt.X, v => { pointData.HazeSkyColor.ColorInt.X = v; MapEditor.ActiveMapEditor.WorldScene.UpdateFogSettings(); }, 0, 255, 1));
          envVBox.AddChild(FloatField("Haze Sky G", ref pointData.HazeSkyColor.ColorInt.Y, v => { pointData.HazeSkyColor.ColorInt.Y = v; MapEditor.ActiveMapEditor.WorldScene.UpdateFogSettings(); }, 0, 255, 1));
          envVBox.AddChild(FloatField("Haze Sky B", ref pointData.HazeSkyColor.ColorInt.Z, v => { pointData.HazeSkyColor.ColorInt.Z = v; MapEditor.ActiveMapEditor.WorldScene.UpdateFogSettings(); }, 0, 255, 1));
          envVBox.AddChild(FloatField("Haze Color Falloff ", ref pointData.HazeColorFalloff.X, v => pointData.HazeColorFalloff.X = v, 0, 1000, 0.1f));
          envVBox.AddSeparator(0.5f);

          envVBox.AddChild(new GuiLabel("Color Grading"));
          envVBox.AddChild(FloatField("Hue", ref pointData.ColorGradingSettings.X, v => pointData.ColorGradingSettings.X = v, 0, 1, 0.01f));
          envVBox.AddChild(FloatField("Saturation", ref pointData.ColorGradingSettings.Y, v => pointData.ColorGradingSettings.Y = v, -1, 1, 0.01f));
          envVBox.AddChild(FloatField("Contrast", ref pointData.ColorGradingSettings.Z, v => pointData.ColorGradingSettings.Z = v, -1, 1, 0.01f));
          envVBox.AddChild(FloatField("Exposure", ref pointData.ColorGradingSettings.W, v => pointData.ColorGradingSettings.W = v, -1, 1, 0.01f));
          // Brightness is stored in the W channel of ColorGradingColor, next to the soft-light RGB
          // values in X, Y and Z.
          envVBox.AddChild(FloatField("Brightness", ref pointData.ColorGradingColor.ColorInt.W, v => pointData.ColorGradingColor.ColorInt.W = v, 0, 255, 1));
          envVBox.AddChild(FloatField("Soft Light R", ref pointData.ColorGradingColor.ColorInt.X, v => pointData.ColorGradingColor.ColorInt.X = v, 0, 255, 1));
          envVBox.AddChild(FloatField("Soft Light G", ref pointData.ColorGradingColor.ColorInt.Y, v => pointData.ColorGradingColor.ColorInt.Y = v, 0, 255, 1));
          envVBox.AddChild(FloatField("Soft Light B", ref pointData.ColorGradingColor.ColorInt.Z, v => pointData.ColorGradingColor.ColorInt.Z = v, 0, 255, 1));
          envVBox.AddChild(FloatField("Soft Light Strength", ref pointData.ColorGradingSettings2.X, v => pointData.ColorGradingSettings2.X = v, 0, 1, 0.01f));
          envVBox.AddSeparator(0.5f);

          envVBox.AddChild(new GuiLabel("Cloud Shadows"));
          envVBox.AddChild(FloatField("Scale", ref pointData.CloudShadowsSettings.X, v => pointData.CloudShadowsSettings.X = v, 0.1f, 10, 0.1f));
          envVBox.AddChild(FloatField("Sharpness", ref pointData.CloudShadowsSettings.Y, v => pointData.CloudShadowsSettings.Y = v, 0.1f, 10, 0.1f));
          envVBox.AddChild(FloatField("Density", ref pointData.CloudShadowsSettings.Z, v => pointData.CloudShadowsSettings.Z = v, 0.1f, 5, 0.1f));
          envVBox.AddChild(FloatField("Velocity", ref pointData.CloudShadowsSettings.W, v => pointData.CloudShadowsSettings.W = v, 0.1f, 40, 0.1f));
          envVBox.AddChild(AssetPicker<MovieTexture>("Texture", pointData.CloudShadowsTexture, true, CreateRightMenu, 1, true));
          envVBox.AddSeparator(0.5f);

          // Transition speeds are kept in Speed on colour and direction settings, and in Y on
          // vector settings whose X holds the value.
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

          envVBox.AddChild(Button("Set all to First", () =>
          {
            // Copies speed, wait, acceleration, Exec and the environment fields from the active
            // point to every point after the first. Vectors and colours go through Copy, while the
            // five textures are assigned as shared references. FogSkyColor and FogBlendDistance
            // are also copied, though no field above edits them.
            pathTool.ActiveTrail.Points.Skip(1).Select(v => MoviePointData.PointData(v)).ToList().ForEach(point =>
            {
              point.Speed = pointData.Speed;
              point.WaitAtPoint = pointData.WaitAtPoint;
              point.AccelerationTimespanInSeconds = pointData.AccelerationTimespanInSeconds;

              point.WindVelocity.Copy(pointData.WindVelocity);

              point.GroundAmbientColor.ColorInt.Copy(pointData.GroundAmbientColor.ColorInt);
              point.SunColor.ColorInt.Copy(pointData.SunColor.ColorInt);
              point.MoonColor.ColorInt.Copy(pointData.MoonColor.ColorInt);
              point.SunDirection.Direction.Copy(pointData.SunDirection.Direction);
              point.MoonDirection.Direction.Copy(pointData.MoonDirection.Direction);
              point.FogDensity.X = pointData.FogDensity.X;
              point.FogColor.ColorInt.Copy(pointData.FogColor.ColorInt);
              point.FogSkyColor.ColorInt.Copy(pointData.FogSkyColor.ColorInt);
              point.FogBlendDistance.X = pointData.FogBlendDistance.X;
              point.FogHeight.X = pointData.FogHeight.X;
              point.FogHeightFalloff.X = pointData.FogHeightFalloff.X;
              point.HazeDensity.X = pointData.HazeDensity.X;
              point.HazeGroundColor.ColorInt.Copy(pointData.HazeGroundColor.ColorInt);
              point.HazeSkyColor.ColorInt.Copy(pointData.HazeSkyColor.ColorInt);
              point.HazeColorFalloff.X = pointData.HazeColorFalloff.X;
              point.CustomFunction = pointData.CustomFunction;

              point.ColorGradingSettings.X = pointData.ColorGradingSettings.X;
              point.ColorGradingSettings.Y = pointData.ColorGradingSettings.Y;
              point.ColorGradingSettings.Z = pointData.ColorGradingSettings.Z;
              point.ColorGradingSettings.W = pointData.ColorGradingSettings.W;
              point.ColorGradingColor.ColorInt.Copy(pointData.ColorGradingColor.ColorInt);
              point.ColorGradingSettings2.X = pointData.ColorGradingSettings2.X;

              point.CloudShadowsSettings.Copy(pointData.CloudShadowsSettings);
              point.EnvironmentTexture = pointData.EnvironmentTexture;
              point.EnvironmentTexture2 = pointData.EnvironmentTexture2;
              point.IrradianceTexture = pointData.IrradianceTexture;
              point.IrradianceTexture2 = pointData.IrradianceTexture2;
              point.CloudShadowsTexture = pointData.CloudShadowsTexture;
            });
          }));
        }

        // Export writes the trail's EnvironmentTrailPoints as JSON to a relative path under
        // presets/environment_presets named after the trail, then calls SaveFiles on the trail.
        GuiButton exportButton = Button("Export to files", () =>
        {
          Json.WriteFile(((MovieTrail)actor).EnvironmentTrailPoints, "presets/environment_presets/" + ((MovieTrail)actor).Name + ".json");
          ((MovieTrail)actor).SaveFiles();
        });
        exportButton.Size = new GuiSize(20, 2);
        envVBox.AddChild(exportButton);
      }

      //ConstructionTrail Tools
      if (actor as MovieTrail != null && ((MovieTrail)actor).IsConstructionPath)
      {
        var pointData = MoviePointData.PointData(pathTool.ActivePoint);
        if (pointData != null)
        {
          envVBox.AddChild(FloatField("Speed Multi", ref ((MovieTrail)actor).TrailSpeedMulti, v => ((MovieTrail)actor).TrailSpeedMulti = v, 0, float.MaxValue, 1));
          // Speed here is given 0 to 100, unlike the -100 to 100 used for actor and environment
          // points.
          envVBox.AddChild(FloatField("Speed", ref pointData.Speed, v => pointData.Speed = v, 0, 100f, 0.1f));
          envVBox.AddChild(FloatField("Wait at Point", ref pointData.WaitAtPoint, v => pointData.WaitAtPoint = v, 0, 1000, 0.2f));
          envVBox.AddChild(FloatField("Acceleration (s)", ref pointData.AccelerationTimespanInSeconds, v => pointData.AccelerationTimespanInSeconds = v, 0, 1000, 0.2f));
        }
      }
    }
  }
}
