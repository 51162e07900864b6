/*
 * Builds the side panel for the trail tool: a selector for the trail being edited, two tab
 * buttons, and a Trail tab and a Mesh tab that are both built up front and shown or hidden by the
 * current tab name. Every field is bound to the live trail, point or TrailMesh objects through
 * getter and setter lambdas, so an edit changes the object directly and then sets the trail's
 * NeedsUpdate flag. The Mesh tab also runs the tool's Update once with a zero time step after each
 * change. Which widgets exist depends on the active trail and point at build time, so selecting
 * another trail or point calls CreateRightMenu instead of editing the panel in place.
 */
using BelroTo.Mod.Logic.Trail.TrailMesh;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Gui;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    partial class PropMenuMainPanel : GuiPanel
    {
        /// <summary>
        /// Name of the tab shown in the trail panel, matched against the labels "Trail" and "Mesh".
        /// It is a field rather than a local, so the chosen tab is kept when this method runs again
        /// after a selection change.
        /// </summary>
        private string _currentTrailTab = "Trail";

        /// <summary>
        /// Fills the panel from the trail tool's current state. Most blocks need an active trail,
        /// and the point fields also need an active point, so the panel can hold little more than
        /// the selector and the tab buttons.
        /// </summary>
        private void CreatePathToolUi()
        {
            // The scroll panel is created once and reused, and later calls only reset and refill
            // it.
            if (_pathToolPanel == null)
            {
                _pathToolPanel = new GuiScrollablePanel();
            }

            var pathTool = _mapEditor.TrailTool;
            _pathToolPanel.Invalidate(true, true);
            // Width stays at 24 in every size, while the height may range from 20 to 90 and starts
            // at 60.
            _pathToolPanel.MinSize = new GuiSize(24, 20);
            _pathToolPanel.MaxSize = new GuiSize(24, 90);
            _pathToolPanel.Size = new GuiSize(24, 60);
            _pathToolPanel.BackColor = GuiColor.Gray;
            _pathToolPanel.VisibleFunc = IsPathTool;

            var layout = new GuiVBoxLayout();
            _pathToolPanel.Layout = layout;

            // The callback only stores the clicked label, and the tab lambdas below read it each
            // time they are evaluated, so switching tabs needs no rebuild.
            var tabs = ButtonList(tab => { _currentTrailTab = tab; }, 20, "Trail", "Mesh");
            // The cast is null when the active trail is missing or not a TrailMesh, and then the
            // Mesh tab is left empty while its tab button still shows.
            var trailMesh = pathTool.ActiveTrail as TrailMesh;

            GuiHBoxLayout hbox;
            var trailTab = new GuiVBoxLayout() { VisibleFunc = () => _currentTrailTab == "Trail" };
            var meshTab = new GuiVBoxLayout() { VisibleFunc = () => _currentTrailTab == "Mesh" };

            //show current markers again
            if (_mapEditor.ActiveMapTool == MapEditor.MapEditingTools.PathTool)
            {
                pathTool.FinalTrailUpdate(false);
            }


            
            // The select callback returns false for null or for the trail already active, so
            // nothing is rebuilt. Otherwise it clears ActivePoint, because that point belongs to
            // the previous trail, and then rebuilds the menu. The create callback makes a trail
            // and hands back the last entry of Trails as the new one.
            layout.AddChild(DropdownList("Trails", pathTool.Trails, t => { if (t == null || t == pathTool.ActiveTrail) return false; pathTool.ActiveTrail = t; pathTool.ActivePoint = null; CreateRightMenu(); return true; }, null, () => { pathTool.CreateNewTrail(true); return pathTool.Trails.Last(); }));

            hbox = new GuiHBoxLayout();

            foreach (var t in tabs)
            {
                hbox.AddChild(t.Value);
            }

            layout.AddChild(hbox);

            // Both tab containers are always added, and their VisibleFunc decides which one is
            // drawn.
            layout.AddChild(trailTab);
            layout.AddChild(meshTab);

            /////////// TRAIL TAB CONTENT

            if (pathTool.ActiveTrail != null)
            {

                // Clone works on whichever trail is active when the button is pressed, not on the
                // trail that was active at build time.
                trailTab.AddChild(Button("Clone", null, null, null, () => { pathTool.CloneActiveTrail(); }));

                // Same pattern as the trail selector: reselecting the active point or choosing
                // null returns false and skips the rebuild. A new point only gets its own fields
                // through CreateRightMenu.
                trailTab.AddChild(DropdownList("Points", pathTool.ActiveTrail.Points, p => { if (p == null || p == pathTool.ActivePoint) return false; pathTool.ActivePoint = p; CreateRightMenu(); return true; }));

                hbox = new GuiHBoxLayout();

                // One button per ValidPoints key, in the dictionary's order. Each entry ButtonList
                // returns carries the widget in Value.
                foreach (var button in ButtonList(t =>
                {
                    // Each button label is a ValidPoints key; it picks the type of the points added next.
                    pathTool.AddType = pathTool.ActiveTrail.ValidPoints[t];
                }, 20, pathTool.ActiveTrail.ValidPoints.Select(v => v.Key).ToArray()))
                {
                    hbox.AddChild(button.Value);
                }
                trailTab.AddChild(hbox);


                hbox = new GuiHBoxLayout();
                hbox.AddChild(new GuiLabel("ADD:"));



                // The clicked label ("before", "after" or "replace") is passed as it stands to
                // AddPoint. These buttons react to a double click, so a single stray click does
                // not add a point.
                foreach (var button in ButtonListDoubleClick(i =>
                {
                    var pos = 0;
                    if (i.Contains("after")) pos = 1;
                    if (i.Contains("replace")) pos = 2;
                    pathTool.AddPoint(i);
                }, 16, "before", "after", "replace"))
                {
                    hbox.AddChild(button.Value);
                }
                trailTab.AddChild(hbox);



                // Each BoolField takes a toggle action and a getter, so the checkbox always shows
                // the trail's current value rather than a copy made at build time.
                trailTab.AddChild(BoolField("Loop", () => { pathTool.ActiveTrail.Loop = !pathTool.ActiveTrail.Loop; }, () => pathTool.ActiveTrail.Loop));

                trailTab.AddSeparator(0.5f);



                // ActivePoint is cleared whenever another trail is chosen, so these fields vanish
                // after a trail change until a point is picked again.
                if (pathTool.ActivePoint != null)
                {

                    trailTab.AddChild(BoolField("Manual Height", () => { pathTool.ActivePoint.HasHeight = !pathTool.ActivePoint.HasHeight; }, () => { return pathTool.ActivePoint.HasHeight; }));
                    // The typed value is stored in the active point, and the change marks the
                    // trail for update, which is how a new rotation takes effect.
                    trailTab.AddChild(FloatField("Force Sideways Rotation", ref pathTool.ActivePoint.ForceRotation, (v) => { pathTool.ActivePoint.ForceRotation = v; pathTool.ActiveTrail.NeedsUpdate = true; }, -180.0f, 180.0f, 1.0f));
                }


                // The as cast gives null both when no point is selected and when the point is
                // another type, so this block needs no separate null check.
                var biArcPoint = pathTool.ActivePoint as Trail.TrailPointBiArc;
                if (biArcPoint != null)
                {
                    // The three fields act as radio buttons over ManualControlPoint. Each setter
                    // assigns its own value 0, 1 or 2 and each getter tests for that value, so
                    // exactly one shows as checked. For example, clicking "Limited" stores 1, and
                    // then only its getter returns true.
                    trailTab.AddChild(BoolField("ControlPoint: Auto", () => { biArcPoint.ManualControlPoint = 0; }, () => { return biArcPoint.ManualControlPoint == 0; }));
                    trailTab.AddChild(BoolField("ControlPoint: Limited", () => { biArcPoint.ManualControlPoint = 1; }, () => { return biArcPoint.ManualControlPoint == 1; }));
                    trailTab.AddChild(BoolField("ControlPoint: Free", () => { biArcPoint.ManualControlPoint = 2; }, () => { return biArcPoint.ManualControlPoint == 2; }));
                    trailTab.AddSeparator(0.5f);
                }


                // Segment size is kept between 0.1 and 1000 m, so the lower bound stays above
                // zero.
                trailTab.AddChild(FloatField("Split into size (m)", ref pathTool.ActiveTrail.TrailSegmentDistance, (v) => { pathTool.ActiveTrail.TrailSegmentDistance = v; pathTool.ActiveTrail.NeedsUpdate = true; }, 0.1f, 1000.0f, 1.0f));
                trailTab.AddChild(BoolField("Account for ZDistance", () => { pathTool.ActiveTrail.TrailSegmentAccountForZDistance = !pathTool.ActiveTrail.TrailSegmentAccountForZDistance; }, () => { return pathTool.ActiveTrail.TrailSegmentAccountForZDistance; }));
                trailTab.AddChild(FloatField("Vertical Offset", ref pathTool.ActiveTrail.VerticalOffset, (v) => { pathTool.ActiveTrail.VerticalOffset = v; pathTool.ActiveTrail.NeedsUpdate = true; }, -100.0f, 100.0f, 0.1f));
                trailTab.AddChild(BoolField("LeadingTransformRotate", () => { pathTool.ActiveTrail.LeadingTransformRotate = !pathTool.ActiveTrail.LeadingTransformRotate; }, () => { return pathTool.ActiveTrail.LeadingTransformRotate; }));
                trailTab.AddChild(BoolField("RotateNormal", () => { pathTool.ActiveTrail.RotateNormal = !pathTool.ActiveTrail.RotateNormal; }, () => { return pathTool.ActiveTrail.RotateNormal; }));
                trailTab.AddChild(FloatField("Max Sideways Rotation", ref pathTool.ActiveTrail.MaxSidewaysRotation, (v) => { pathTool.ActiveTrail.MaxSidewaysRotation = v; pathTool.ActiveTrail.NeedsUpdate = true; }, -180.0f, 180.0f, 1.0f));


                // Two separators in a row give a wider gap before the metadata section.
                trailTab.AddSeparator(0.5f);

                trailTab.AddSeparator(0.5f);

                // The new key is built from the current count. After a removal, that count can
                // equal an existing key, such as metadata_1, so the number is raised until the
                // key is free.
                trailTab.AddChild(Button("Add metadata", null, null, null, () => { var n = pathTool.ActiveTrail.Metadata.Count; while (pathTool.ActiveTrail.Metadata.ContainsKey($"metadata_{n}")) n++; pathTool.ActiveTrail.Metadata.Add($"metadata_{n}", ""); }));

                // The loop only builds widgets. The remove and add callbacks run later on user
                // input, not while Keys is being enumerated.
                if (pathTool.ActiveTrail.Metadata.Count > 0)
                {
                    foreach (var key in pathTool.ActiveTrail.Metadata.Keys)
                    {
                        var value = pathTool.ActiveTrail.Metadata[key];
                        // A foreach variable cannot be passed by ref, so the key is copied into a
                        // local for KeyValueFields. The lambdas still capture the loop's key.
                        var keyClosure = key;
                        // The last argument is true only for the two reserved keys,
                        // "__MESH_TRAIL__" and "__CATCH_BLINDLY__". The Mesh tab's Activate field
                        // adds and removes the first of these.
                        trailTab.AddChild(KeyValueFields(ref keyClosure, ref value, t => { pathTool.ActiveTrail.Metadata.Remove(key); }, t =>
                        {
                            // When the typed key already exists, nothing is added, so an existing
                            // entry is never overwritten.
                            if (!pathTool.ActiveTrail.Metadata.ContainsKey(t))
                            {
                                pathTool.ActiveTrail.Metadata.Add(t, pathTool.ActiveTrail.Metadata[key]);
                            }
                        }, () => key == "__MESH_TRAIL__" || key == "__CATCH_BLINDLY__"));

                    }
                }

            }


            /////////// TRAILMESH TAB CONTENT

            if (pathTool.ActiveTrail != null && trailMesh != null)
            {
                // Mesh mode depends only on whether the "__MESH_TRAIL__" key is present, and the
                // stored "true" is never read. When the key is absent, FirstOrDefault on the pairs
                // returns a default pair whose Key is null, and that takes the add branch.
                meshTab.AddChild(BoolField("Activate", () => { var item = pathTool.ActiveTrail.Metadata.FirstOrDefault(i => i.Key == "__MESH_TRAIL__"); if (item.Key != null) { pathTool.ActiveTrail.Metadata.Remove(item.Key); } else { pathTool.ActiveTrail.Metadata.Add("__MESH_TRAIL__", "true"); } pathTool.ActiveTrail.NeedsUpdate = true; }, () => { return pathTool.ActiveTrail.Metadata.Any(i => i.Key == "__MESH_TRAIL__"); }));
                // Each change in a picker marks the trail and then runs Update(0.0f) at once, so
                // the Mesh tab changes are processed without waiting for the next regular update.
                meshTab.AddChild(AssetPicker("Blueprints", trailMesh.Blueprints, true, () => { _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }));
                meshTab.AddChild(AssetPicker("Decals", trailMesh.Decals, true, () => { _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }));
                meshTab.AddChild(AssetPicker("Material", trailMesh.Materials, false, () => { _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, 1));
                // Seed accepts 0 up to int.MaxValue, so negative seeds cannot be entered.
                meshTab.AddChild(IntField("Seed", ref trailMesh.Seed, (v) => { trailMesh.Seed = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, 0, int.MaxValue, 1));
                meshTab.AddChild(BoolField("Terraforming", () => { trailMesh.IsTerraforming = !trailMesh.IsTerraforming; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, () => { return trailMesh.IsTerraforming; }));
                // Hard distance is X and falloff is Y, and the code keeps Y no smaller than X. For
                // example, with X = 2 and Y = 1, setting X to 3 also raises Y to 3.
                meshTab.AddChild(FloatField("Terraforming Hard (m)", ref trailMesh.TerraformingDistance.X, (v) =>
                {
                    trailMesh.TerraformingDistance.X = v;
                    trailMesh.TerraformingDistance.Y = Math.Max(trailMesh.TerraformingDistance.X, trailMesh.TerraformingDistance.Y);
                    _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true;
                    _mapEditor.TrailTool.Update(0.0f);
                }, -10.0f, 10.0f, 0.1f));
                // The falloff cannot drop below the hard distance. For example, with X = 1, typing
                // 0.5 first stores 0.5 and then lifts Y back to 1.
                meshTab.AddChild(FloatField("Terraforming Falloff (m)", ref trailMesh.TerraformingDistance.Y, (v) =>
                {
                    trailMesh.TerraformingDistance.Y = v;
                    trailMesh.TerraformingDistance.Y = Math.Max(trailMesh.TerraformingDistance.X, trailMesh.TerraformingDistance.Y);
                    _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true;
                    _mapEditor.TrailTool.Update(0.0f);
                }, 0.0f, 10.0f, 0.1f));
                meshTab.AddChild(FloatField("Terraforming Vertical (m)", ref trailMesh.TerraformingDistance.Z, (v) => { trailMesh.TerraformingDistance.Z = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -10.0f, 10.0f, 0.1f));
                meshTab.AddChild(FloatField("Common Minimum Meshsize", ref trailMesh.TrailMeshSegmentDistance, (v) => { trailMesh.TrailMeshSegmentDistance = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, 0.1f, 100.0f, 0.5f));
                // The same rule holds here: max (Y) never falls below min (X). For example, with
                // min 0.5 and max 0.2, the max becomes 0.5.
                meshTab.AddChild(FloatField("Vegetation Displ. min", ref trailMesh.VegetationDisplacement.X, (v) =>
                {
                    trailMesh.VegetationDisplacement.X = v;
                    trailMesh.VegetationDisplacement.Y = Math.Max(trailMesh.VegetationDisplacement.X, trailMesh.VegetationDisplacement.Y);
                    _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true;
                    _mapEditor.TrailTool.Update(0.0f);
                }, 0.0f, 10.0f, 0.1f));
                // For example, typing a max of 0.1 while min is 0.3 leaves the max at 0.3.
                meshTab.AddChild(FloatField("Vegetation Displ. max", ref trailMesh.VegetationDisplacement.Y, (v) =>
                {
                    trailMesh.VegetationDisplacement.Y = v;
                    trailMesh.VegetationDisplacement.Y = Math.Max(trailMesh.VegetationDisplacement.X, trailMesh.VegetationDisplacement.Y);
                    _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true;
                    _mapEditor.TrailTool.Update(0.0f);
                }, 0.0f, 10.0f, 0.1f));
                meshTab.AddChild(AssetPicker("Inner Models", trailMesh.InnerModels, true, () => { _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, 128));

                // The detail fields edit whichever inner model is currently selected in
                // the picker. Choosing another entry only shows up after the panel is rebuilt.
                var inner = AssetPickerActiveSelection(trailMesh.InnerModels, true);
                if (inner != null)
                {

                    meshTab.AddSeparator(0.5f);
                    // These lambdas capture the inner model found at build time, so edits go to
                    // that model even if the picker's selection changes before the rebuild.
                    meshTab.AddChild(FloatField("Steptype at min Z", ref inner.StepMinOffset, (v) => { inner.StepMinOffset = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -10.0f, 10.0f, 0.1f));
                    meshTab.AddChild(FloatField("Distance between", ref inner.DistanceBetweenModels, (v) => { inner.DistanceBetweenModels = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -10.0f, 10.0f, 0.1f));
                    meshTab.AddChild(FloatField("X Offset", ref inner.Offset.X, (v) => { inner.Offset.X = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -10.0f, 10.0f, 0.1f));
                    meshTab.AddChild(FloatField("Y Offset", ref inner.Offset.Y, (v) => { inner.Offset.Y = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -10.0f, 10.0f, 0.1f));
                    meshTab.AddChild(FloatField("Z Offset", ref inner.Offset.Z, (v) => { inner.Offset.Z = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -10.0f, 10.0f, 0.1f));
                    // Rotation values may range from -360 to 360 degrees in steps of 1.
                    meshTab.AddChild(FloatField("X Rot", ref inner.Rotation.X, (v) => { inner.Rotation.X = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -360.0f, 360.0f, 1.0f));
                    meshTab.AddChild(FloatField("Y Rot", ref inner.Rotation.Y, (v) => { inner.Rotation.Y = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -360.0f, 360.0f, 1.0f));
                    meshTab.AddChild(FloatField("Z Rot", ref inner.Rotation.Z, (v) => { inner.Rotation.Z = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -360.0f, 360.0f, 1.0f));
                }

                meshTab.AddChild(AssetPicker("Outer Models", trailMesh.OuterModels, true, () => { _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, 128, false));

                // Works like the inner model block: the selection is read once at build time, and
                // the fields below edit that model until the panel is rebuilt.
                var outer = AssetPickerActiveSelection(trailMesh.OuterModels, true);
                if (outer != null)
                {

                    meshTab.AddSeparator(0.5f);
                    // Offsets and step values here share the -10 to 10 range with a 0.1 step used
                    // for the inner models.
                    meshTab.AddChild(FloatField("Steptype at min Z", ref outer.StepMinOffset, (v) => { outer.StepMinOffset = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -10.0f, 10.0f, 0.1f));
                    meshTab.AddChild(FloatField("Distance between", ref outer.DistanceBetweenModels, (v) => { outer.DistanceBetweenModels = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -10.0f, 10.0f, 0.1f));
                    meshTab.AddChild(FloatField("X Offset", ref outer.Offset.X, (v) => { outer.Offset.X = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -10.0f, 10.0f, 0.1f));
                    meshTab.AddChild(FloatField("Y Offset", ref outer.Offset.Y, (v) => { outer.Offset.Y = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -10.0f, 10.0f, 0.1f));
                    meshTab.AddChild(FloatField("Z Offset", ref outer.Offset.Z, (v) => { outer.Offset.Z = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -10.0f, 10.0f, 0.1f));
                    meshTab.AddChild(FloatField("X Rot", ref outer.Rotation.X, (v) => { outer.Rotation.X = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -360.0f, 360.0f, 1.0f));
                    meshTab.AddChild(FloatField("Y Rot", ref outer.Rotation.Y, (v) => { outer.Rotation.Y = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -360.0f, 360.0f, 1.0f));
                    meshTab.AddChild(FloatField("Z Rot", ref outer.Rotation.Z, (v) => { outer.Rotation.Z = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, -360.0f, 360.0f, 1.0f));
                }

                meshTab.AddChild(FloatField("Inner Models Distance", ref trailMesh.InnerModelsDistance, (v) => { trailMesh.InnerModelsDistance = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, 0.0f, 10.0f, 0.1f));
                // Density is limited to 0 to 1 with a step of 0.01, unlike the distance fields
                // next to it, which allow 0 to 10.
                meshTab.AddChild(FloatField("Inner Models Density", ref trailMesh.InnerModelsDensity, (v) => { trailMesh.InnerModelsDensity = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, 0.0f, 1.0f, 0.01f));
                meshTab.AddChild(FloatField("Outer Models Distance", ref trailMesh.OuterModelsDistance, (v) => { trailMesh.OuterModelsDistance = v; _mapEditor.TrailTool.ActiveTrail.NeedsUpdate = true; _mapEditor.TrailTool.Update(0.0f); }, 0.0f, 10.0f, 0.1f));
            }


        }
    }
}
