/*
 * Builds the editor's right-hand menus for trails and for the "movie" curve. The trail menu has a
 * Trail tab and a Mesh tab, both driven by the TrailTool stored under "path". Its controls read
 * and write that tool's ActiveTrail, ActivePoint and ActiveTrailMesh, and most of them call
 * FinalTrailUpdate after a change. The movie menus work on _mapEditor.Trails["movie"], which holds
 * four point lists chosen by MovieCurveType. PointSelector draws the type buttons and the point
 * carousel, and each Create*Menu then hands the point at SelectedPointIndex to the matching
 * Set*Data builder. The Create*Menu methods share _lastPointCount, _showPointEditorPanel and
 * _blueprintGroupPanel, so the order in which they run changes what they build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Mod.Logic.Trail.TrailMesh;
using BelroTo.Mod.Movie;
using BelroTo.Mod.Trail;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal partial class PropMenuMainPanel : GuiPanel
    {
        /// <summary>
        /// Builds both trail tabs and submits them. The lambdas below capture pathTool once, when
        /// the menu is built, so a rebuild is needed to pick up a different tool instance. They
        /// read ActiveTrail and ActiveTrailMesh when they run, not when they are created.
        /// </summary>
        public void CreateTrailMenu()
        {
            GuiVBoxLayout layout = new GuiVBoxLayout();
            
            // The editor tool under "path" must be a TrailTool. The `as` cast yields null for any
            // other type, and the lambdas below dereference pathTool without checking it.
            var pathTool = _mapEditor._editorTools["path"] as TrailTool;
            // The same dictionary is handed to both AddTab calls, so the Trail and Mesh tabs are
            // registered in one map.
            var tabs = new Dictionary<string, GuiButton>();

            // Only the "Mesh" name does anything here. The Mesh tab calls this before it reads
            // ActiveTrailMesh, so a mesh version of the active trail exists by the time the
            // options are drawn.
            Action<string> onTabClick = (string name) =>
            {
                if (name == "Mesh")
                {
                    //Convert to mesh version if it hasn't been created yet
                    pathTool.ConvertToMeshTrail(pathTool.ActiveTrail);
                }
            };
            
            // Renames by moving the value. The value is read under the old key before Remove,
            // because once the key is removed it can no longer be looked up. Refresh then rebuilds
            // the panel so the table shows the new key.
            Action<string, string> onMetadataRename = (key, newKey) =>
            {
                var value = pathTool.ActiveTrail.Metadata[key];
                var valueWithNewKey = newKey;
                pathTool.ActiveTrail.Metadata.Remove(key);
                pathTool.ActiveTrail.Metadata.Add(valueWithNewKey, value);
                this.Refresh();
            };
            
            // Works as an insert-or-overwrite. For example, with Metadata holding "speed" = "1",
            // adding ("speed", "2") takes the second branch and leaves "2". A missing key is added
            // through the first branch, which returns early.
            Action<string, string> onMetadataAdd = (key, val) =>
            {
                Game.Message("Adding " + key + " " + val);
                if (!pathTool.ActiveTrail.Metadata.ContainsKey(key))
                {
                    pathTool.ActiveTrail.Metadata.Add(key, val);
                    return;
                }
                pathTool.ActiveTrail.Metadata[key] = val;
            };
            
            // The removal sits inside a loop over the editor's current selection, so nothing is
            // removed when the selection is empty.
            Action<string> onMetadataChange = (key) =>
            {
                foreach (var targetProp in _mapEditor.Selected)
                {
                    Game.Message($"Removing {key}");
                    pathTool.ActiveTrail.Metadata.Remove(key);
                }
            };

            // The Trail tab always shows the trail selector. Point selection, metadata and trail
            // options need an active trail, and point options also need an active point. The null
            // checks are kept in this order because TrailPointSelector, KeyValueTable and
            // TrailOptions all dereference ActiveTrail.
            AddTab(layout, tabs, "Trail", ()=>
            {
                var tab = new GuiVBoxLayout();
                TrailSelector(tab, pathTool);
                
                if (pathTool.ActiveTrail != null)
                {
                    TrailPointSelector(tab, pathTool);
                    
                    if (pathTool.ActivePoint != null)
                    {
                        TrailPointOptions(tab, pathTool);
                    }

                    // The table gets the rename callback and the remove callback, so editing a key
                    // name moves its value and the remove action drops the key from the active
                    // trail's metadata.
                    KeyValueTable(tab, pathTool.ActiveTrail.Metadata, onMetadataRename, onMetadataChange);
                    // Each click creates a fresh pair of empty strings and passes them by ref to
                    // KeyValueFields2, together with the add and remove callbacks. The resulting
                    // fields are appended to the menu's outer layout.
                    Button(tab, "+", () =>
                    {
                        string newKey = "";
                        string newValue = "";
                        layout.AddChild(KeyValueFields2(ref newKey, ref newValue, onMetadataAdd, onMetadataChange));
                    });
                    TrailOptions(tab,pathTool);
                }

                return tab;
            });
            
            // The mesh tab converts the active trail first, when there is one, so that
            // ActiveTrailMesh is filled before it is read. A new TrailMesh only gives
            // TrailMeshOptions a non-null argument; that method returns at once when the tool has
            // no active mesh.
            AddTab(layout, tabs, "Mesh", ()=>
            {
                var tab = new GuiVBoxLayout();
                if (pathTool.ActiveTrail != null)
                {
                    onTabClick("Mesh");
                }
                var trailMesh = pathTool.ActiveTrailMesh;
                TrailMeshOptions(tab, pathTool, trailMesh ?? new TrailMesh());
                return tab;
            });

            // Submit receives the outer layout that holds both tabs, plus any key/value rows the
            // "+" button added.
            this.Submit(layout);
        }

        /// <summary>
        /// Builds the mesh controls. The guard checks the tool's ActiveTrailMesh rather than the
        /// trailMesh argument, so a placeholder mesh produces an empty tab. The top-level and
        /// distance/density controls write through SetValue and then call FinalTrailUpdate. The
        /// per-model offset, rotation and spacing fields inside the collapsing menus only call
        /// SetValue.
        /// </summary>
        public void TrailMeshOptions(GuiVBoxLayout layout, TrailTool pathTool, TrailMesh trailMesh)
        {
            //Disabled options if the trailmesh doesn't exist
            if (pathTool.ActiveTrailMesh == null)
            {
                return;
            }

            // The label names the action a click performs: an active mesh shows "Disable", and
            // clicking stores the negated flag.
            Button(layout, trailMesh.Active ? "Disable" : "Enable", () =>
            {
                SetValue(ref trailMesh.Active, !trailMesh.Active);
                pathTool.FinalTrailUpdate();
            });

            // The seed starts at the default -1 and cannot go below -1. The control's float is
            // cast to int before it is stored, which truncates it, so 3.7 is stored as 3.
            Numeric(layout, trailMesh.Seed, "Seed", (value) =>
            {
                SetValue(ref trailMesh.Seed, (int)value);
                pathTool.FinalTrailUpdate();
            }, def:-1, sensitivity:1f, steps: 1f, allowNegative: true, min: -1, max: float.MaxValue);
        
            Button(layout, trailMesh.IsTerraforming ? "Disable Terraforming" : "Enable Terraforming", () =>
            {
                SetValue(ref trailMesh.IsTerraforming);
                pathTool.FinalTrailUpdate();
            });
            
            // TerraformingDistance packs three separate settings into one vector: X is the blend
            // radius, Y the blend distance and Z the terraform distance. Each has its own control
            // and default.
            Numeric(layout, trailMesh.TerraformingDistance.X, "Blend Radius", (value) =>
            {
                SetValue(ref trailMesh.TerraformingDistance.X, value);
                pathTool.FinalTrailUpdate();
            }, def:1.72f, sensitivity:0.1f, steps: 0.1f);
            
            Numeric(layout, trailMesh.TerraformingDistance.Y, "Blend Distance", (value) =>
            {
                SetValue(ref trailMesh.TerraformingDistance.Y, value);
                pathTool.FinalTrailUpdate();
            }, def:10f, sensitivity:1f, steps: 1f);
            
            Numeric(layout, trailMesh.TerraformingDistance.Z, "Terraform Distance", (value) =>
            {
                SetValue(ref trailMesh.TerraformingDistance.Z, value);
                pathTool.FinalTrailUpdate();
            }, def:10f, sensitivity:1f, steps: 1f);
            
            Numeric(layout, trailMesh.TrailMeshSegmentDistance, "Min Point Distance", (value) =>
            {
                SetValue(ref trailMesh.TrailMeshSegmentDistance, value);
                pathTool.FinalTrailUpdate();
            }, def:6f, sensitivity:1f, steps: 0.1f);
            
            // VegetationDisplacement packs two settings the same way: X is the delete radius
            // (default 10) and Y is the delete height (default 100, step 10).
            Numeric(layout, trailMesh.VegetationDisplacement.X, "Delete Radius", (value) =>
            {
                SetValue(ref trailMesh.VegetationDisplacement.X, value);
                pathTool.FinalTrailUpdate();
            }, def:10f, sensitivity:10f, steps: 0.1f);
            
            Numeric(layout, trailMesh.VegetationDisplacement.Y, "Delete Height", (value) =>
            {
                SetValue(ref trailMesh.VegetationDisplacement.Y, value);
                pathTool.FinalTrailUpdate();
            }, def:100f, sensitivity:100f, steps: 10f);
            
            // The content producer adds its controls to the outer layout passed into
            // TrailMeshOptions and returns that same layout, not a new child layout.
            CollapsingMenu(layout, "Inner Mesh", () =>
            {
                // trailModel refers to trailMesh.InnerModels, and each model setting below is
                // written through it by ref.
                var trailModel = trailMesh.InnerModels;
                
                // Only the route distance and density controls in this section trigger
                // FinalTrailUpdate. The model fields that follow are stored without it.
                Numeric(layout, trailMesh.InnerModelsDistance, "Max Distance From Route", (value) =>
                {
                    SetValue(ref trailMesh.InnerModelsDistance, value);
                    pathTool.FinalTrailUpdate();
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailMesh.InnerModelsDensity, "Density", (value) =>
                {
                    SetValue(ref trailMesh.InnerModelsDensity, value);
                    pathTool.FinalTrailUpdate();
                }, def:1f, sensitivity:0.1f, steps: 0.1f);
                
                Numeric(layout, trailModel.StepMinOffset, "Step Min Offset", (value) =>
                {
                    SetValue(ref trailModel.StepMinOffset, value);
                }, def:0, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.DistanceBetweenModels, "Distance Between Models", (value) =>
                {
                    SetValue(ref trailModel.DistanceBetweenModels, value);
                }, def:5f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.Offset.X, "Offset X", (value) =>
                {
                    SetValue(ref trailModel.Offset.X, value);
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.Offset.Y, "Offset Y", (value) =>
                {
                    SetValue(ref trailModel.Offset.Y, value);
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.Offset.Z, "Offset Z", (value) =>
                {
                    SetValue(ref trailModel.Offset.Z, value);
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.Rotation.X, "Rotation X", (value) =>
                {
                    SetValue(ref trailModel.Rotation.X, value);
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.Rotation.Y, "Rotation Y", (value) =>
                {
                    SetValue(ref trailModel.Rotation.Y, value);
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.Rotation.Z, "Rotation Z", (value) =>
                {
                    SetValue(ref trailModel.Rotation.Z, value);
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                return layout;
            });
            
            // Mirrors the inner section for OuterModels. It has a minimum route distance in place
            // of the maximum and no density control.
            CollapsingMenu(layout, "Outer Mesh", () =>
            {
                var trailModel = trailMesh.OuterModels;
                
                Numeric(layout, trailMesh.OuterModelsDistance, "Min Distance From Route", (value) =>
                {
                    SetValue(ref trailMesh.OuterModelsDistance, value);
                    pathTool.FinalTrailUpdate();
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.StepMinOffset, "Step Min Offset", (value) =>
                {
                    SetValue(ref trailModel.StepMinOffset, value);
                }, def:0, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.DistanceBetweenModels, "Distance Between Models", (value) =>
                {
                    SetValue(ref trailModel.DistanceBetweenModels, value);
                }, def:5f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.Offset.X, "Offset X", (value) =>
                {
                    SetValue(ref trailModel.Offset.X, value);
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.Offset.Y, "Offset Y", (value) =>
                {
                    SetValue(ref trailModel.Offset.Y, value);
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.Offset.Z, "Offset Z", (value) =>
                {
                    SetValue(ref trailModel.Offset.Z, value);
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.Rotation.X, "Rotation X", (value) =>
                {
                    SetValue(ref trailModel.Rotation.X, value);
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.Rotation.Y, "Rotation Y", (value) =>
                {
                    SetValue(ref trailModel.Rotation.Y, value);
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                Numeric(layout, trailModel.Rotation.Z, "Rotation Z", (value) =>
                {
                    SetValue(ref trailModel.Rotation.Z, value);
                }, def:0f, sensitivity:1f, steps: 0.1f);
                
                return layout;
            });
        }

        /// <summary>
        /// The caller guarantees ActiveTrail is not null, because trail is dereferenced at once.
        /// trail is taken at build time, so its controls keep writing to that trail object until
        /// the menu is rebuilt.
        /// </summary>
        public void TrailOptions(GuiVBoxLayout layout, TrailTool pathTool)
        {
            var trail = pathTool.ActiveTrail;
            
            // The loop flag is flipped by direct assignment on pathTool.ActiveTrail instead of
            // through SetValue. The label shows the action, so a trail with Loop false reads
            // "Enable Loop".
            Button(layout, trail.Loop == false ? "Enable Loop" :  "Disable Loop", () =>
            {
                pathTool.ActiveTrail.Loop = !pathTool.ActiveTrail.Loop;
                pathTool.FinalTrailUpdate();
            });

            Numeric(layout, trail.TrailSegmentDistance, "Segment Distance", (value) =>
            {
                SetValue(ref trail.TrailSegmentDistance, value);
                pathTool.FinalTrailUpdate();
            }, def:1f, sensitivity:1f, steps: 0.1f);
            
            // This and the next two toggles pass the negated current value to SetValue and then
            // recompute the trail. Each label names what a click will do.
            Button(layout, trail.TrailSegmentAccountForZDistance == false ? "Enable Z Adapt" :  "Disable Z Adapt", () =>
            {
                SetValue(ref trail.TrailSegmentAccountForZDistance, !trail.TrailSegmentAccountForZDistance);
                pathTool.FinalTrailUpdate();
            });
            
            Numeric(layout, trail.VerticalOffset, "Vertical Offset", (value) =>
            {
                SetValue(ref trail.VerticalOffset, value);
                pathTool.FinalTrailUpdate();
            }, def:0f, sensitivity:0.1f, steps: 0.1f, allowNegative: true);
            
            Button(layout, trail.LeadingTransformRotate == false ? "Enable Leading Transform Rotate" :  "Disable Leading Transform Rotate", () =>
            {
                SetValue(ref trail.LeadingTransformRotate, !trail.LeadingTransformRotate);
                pathTool.FinalTrailUpdate();
            });
            
            Button(layout, trail.RotateNormal == false ? "Enable Normal Rotation" :  "Disable Normal Rotation ", () =>
            {
                SetValue(ref trail.RotateNormal, !trail.RotateNormal);
                pathTool.FinalTrailUpdate();
            });
            
            // The control starts from the rounded current value, so a stored 12.6 shows as 13,
            // while a change stores the control's value unrounded. The minimum of 0 applies even
            // though negatives are allowed.
            Numeric(layout, (float)Math.Round(trail.MaxSidewaysRotation), "Forced Side Rotation", (value) =>
            {
                SetValue(ref trail.MaxSidewaysRotation, value);
                pathTool.FinalTrailUpdate();
            }, def:0, sensitivity: 1f, steps: 1f, allowNegative: true, min:0);
        }

        /// <summary>
        /// The caller guarantees ActivePoint is not null. The inner braces only scope the controls
        /// that every point type gets.
        /// </summary>
        public void TrailPointOptions(GuiVBoxLayout layout, TrailTool pathTool)
        {
            var point = pathTool.ActivePoint;
            {
                Button(layout, point.HasHeight ? "Change to Relative height" : "Change to Absolute height", () =>
                {
                    // Sets HeightOverride to 0 when HasHeight is false and to float.MinValue when
                    // it is true, then calls FinalTrailUpdate with true, the only call in this
                    // file that passes an argument.
                    point.HeightOverride = !point.HasHeight ? 0f : float.MinValue;
                    pathTool.FinalTrailUpdate(true);
                });
                
                // The rotation override can go down to -1, and the control's default is 0.
                Numeric(layout, point.ForceRotation, "Force Trail Rotation", (value) =>
                {
                    SetValue(ref point.ForceRotation, value);
                    pathTool.FinalTrailUpdate();
                }, def:0, sensitivity: 1f, steps: 1f, allowNegative: true, min:-1);
            }

            // The extra buttons appear only for bi-arc points. Each button writes its own fixed
            // value (0, 1 or 2) to ManualControlPoint whatever its label says, and the label text
            // depends on the current value.
            if (point is TrailPointBiArc biArcPoint)
            {
                Button(layout, biArcPoint.ManualControlPoint == 0 ? "PAC 1" : "PAC 0", () =>
                {
                    biArcPoint.ManualControlPoint = 0;
                    pathTool.FinalTrailUpdate();
                });
                Button(layout, biArcPoint.ManualControlPoint == 1 ? "PAC 2" : "PAC 1", () =>
                {
                    biArcPoint.ManualControlPoint = 1;
                    pathTool.FinalTrailUpdate();
                });
                Button(layout, biArcPoint.ManualControlPoint == 2 ? "PAC -1" : "PAC 2", () =>
                {
                    biArcPoint.ManualControlPoint = 2;
                    pathTool.FinalTrailUpdate();
                });
            }
        }

        /// <summary>
        /// Builds one row: a fixed-size "Trail" label, a carousel over the trails in the loaded
        /// level, and a Clone button.
        /// </summary>
        private void TrailSelector(GuiVBoxLayout parent, TrailTool pathTool)
        {
            GuiHBoxLayout layout = new GuiHBoxLayout();
            // The list is a snapshot. Trails added later reach the carousel only when
            // CreateRightMenu rebuilds this row.
            List<Trail3D> trailList = pathTool.TrailsInLoadedLevel.ToList();

            var label = new GuiLabel();
            label.Text = "Trail";
            label.Resize(100, 25);
            layout.AddChild(label);

            var dropdown = new GuiCarouselPlus();
            // Starts at index 0 with a 200x25 carousel. The first callback treats picking the
            // already active trail as a deselect: it sets the argument to null, so ActiveTrail
            // becomes null. Both branches then recompute, rebuild the menu and return whether
            // ActiveTrail now equals the argument.
            dropdown.InitializeWithList(Handle, trailList, 0, 200, 25,
                (trail) =>
                {
                    if (trail == pathTool.ActiveTrail)
                    {
                        trail = null;
                    }
                    pathTool.ActiveTrail = trail;
                    pathTool.FinalTrailUpdate();
                    CreateRightMenu();
                    return pathTool.ActiveTrail == trail;
                },
                (trail) =>
                {
                    pathTool.ActiveTrail = trail;
                    pathTool.FinalTrailUpdate();
                    CreateRightMenu();
                    return true;
                },
                () =>
                {
                    // The new Trail3D is only handed back to the carousel. The tool's active trail
                    // is cleared, and the menu is rebuilt before the return.
                    var trail = new Trail3D();
                    pathTool.ActiveTrail = null;

                    pathTool.FinalTrailUpdate();
                    CreateRightMenu();
                    
                    return trail;
                },
                ((results)=>
                {
                    // Each item is labelled by its blueprint ID, for example "Trail #12". The `as`
                    // cast assumes every item in the list is a Trail3D.
                    var trail = results as Trail3D;
                    return $"Trail #{trail.Blueprint.BlueprintID}";
                }));
            layout.AddChild(dropdown);

            Button(layout, "Clone", ()=>
            {
                pathTool.CloneActiveTrail();
            });

            parent.AddChild(layout);
        }

        /// <summary>
        /// Needs an active trail, because ValidPoints is read below. Builds a row with a "Point"
        /// label, a carousel over ActivePoints, and a type dropdown with an add button.
        /// </summary>
        private void TrailPointSelector(GuiVBoxLayout parent, TrailTool pathTool)
        {
            GuiHBoxLayout layout = new GuiHBoxLayout();
            List<TrailPoint> pointList = pathTool.ActivePoints.ToList();

            var label = new GuiLabel();
            label.Text = "Point";
            label.Resize(100, 25);
            layout.AddChild(label);

            var dropdown = new GuiCarouselPlus();
            // The first callback sets ActivePoint without rebuilding the menu. The second clears
            // ActivePoint and rebuilds. The add callback is null, so points are added only through
            // the dropdown below.
            dropdown.InitializeWithList(Handle, pointList, 0, 200, 25,
                (point) =>
                {
                    pathTool.ActivePoint = point;
                    return pathTool.ActivePoint == point;
                },
                (point) =>
                {
                    pathTool.ActivePoint = null;
                    CreateRightMenu();
                    return true;
                },
                null,
                ((results)=>
                {
                    // A null item, or one that is not a TrailPoint, is shown as "null". Any other
                    // item is labelled by its "Type" metadata entry.
                    var trailPoint = results as TrailPoint;

                    if (trailPoint == null)
                    {
                        return "null";
                    }
                    return $"{trailPoint.Metadata["Type"]}";
                }));
            layout.AddChild(dropdown);
            
            // The dropdown lists the ValidPoints names. Choosing a name stores the mapped value in
            // AddType. The add action passes the name to AddPoint and then recomputes the trail.
            layout.AddChild(this.DropdownWithAdd(pathTool.ActiveTrail.ValidPoints.Keys.ToList(), (s)=>
            {
                pathTool.AddType = pathTool.ActiveTrail.ValidPoints[s];
            }, (s)=>
            {
                pathTool.AddPoint(s);
                pathTool.FinalTrailUpdate();
            }));

            parent.AddChild(layout);
        }
        
        /// <summary>
        /// A value type that pairs a name with a parameterless callback.
        /// </summary>
        public struct TrailPointType
        {
            public string Name;
            public Action OnAddClick;
        }

        #region Movie

        /// <summary>
        /// Creates and attaches a new BlueprintGroupPanel on every call, passing true, and then
        /// hides it. It also sets _showPointEditorPanel, which tells the Actor, Environment and
        /// Camera menus to create their own panel next time.
        /// </summary>
        public void CreatePointMenu()
        {
            _blueprintGroupPanel = new BlueprintGroupPanel(_mapEditor.Level, true);
            AddChild(_blueprintGroupPanel);
            
            PointSelector(MovieCurveType.Point);
            _showPointEditorPanel = true;
            _blueprintGroupPanel.Hide();

            // If the point count is the same as when this menu was last built and SelectedPointIndex
            // is above 0, the panel shows the point one before it. Otherwise it shows the point at
            // SelectedPointIndex and records the new count.
            if (_lastPointCount == _mapEditor.Trails["movie"].Points.Count && _mapEditor.Trails["movie"].SelectedPointIndex > 0)
            {
                // For example, with four points, an unchanged count and SelectedPointIndex 3, the
                // menu shows Points[2].
                var lastPoint = _mapEditor.Trails["movie"].Points[_mapEditor.Trails["movie"].SelectedPointIndex - 1];
                SetPointData(lastPoint);
                return;
            }
            
            // SelectedPointIndex has to be a valid index into Points at this point, and an empty
            // list has no valid index.
            MoviePointData point = _mapEditor.Trails["movie"].Points[_mapEditor.Trails["movie"].SelectedPointIndex];
            SetPointData(point);

            // The count is recorded only on this path. The early return above leaves
            // _lastPointCount as it was.
            _lastPointCount = _mapEditor.Trails["movie"].Points.Count;
        }

        /// <summary>
        /// A new group panel, built with false, is created only when the previous menu was the
        /// Point menu. Otherwise the panel created earlier is reused, so _blueprintGroupPanel has
        /// to be non-null by the time Hide is called.
        /// </summary>
        public void CreateActorMenu()
        {
            if (_showPointEditorPanel == true)
            {
                _blueprintGroupPanel = new BlueprintGroupPanel(_mapEditor.Level, false);
                AddChild(_blueprintGroupPanel);
            }
            
            PointSelector(MovieCurveType.Actor);

            _showPointEditorPanel = false;
            _blueprintGroupPanel.Hide();
            
            // The comparison uses ActorPoints.Count, the same count recorded below.
            if (_lastPointCount == _mapEditor.Trails["movie"].ActorPoints.Count && _mapEditor.Trails["movie"].SelectedPointIndex > 0)
            {
                // For example, with three actor points, an unchanged count and SelectedPointIndex
                // 2, the menu shows ActorPoints[1].
                var lastPoint = _mapEditor.Trails["movie"].ActorPoints[_mapEditor.Trails["movie"].SelectedPointIndex - 1];
                SetActorData(lastPoint);
                return;
            }
            
            MoviePointData point = _mapEditor.Trails["movie"].ActorPoints[_mapEditor.Trails["movie"].SelectedPointIndex];
            SetActorData(point);

            _lastPointCount = _mapEditor.Trails["movie"].ActorPoints.Count;
        }

        /// <summary>
        /// Follows the same panel rule as the actor menu, but does not hide the group panel
        /// afterwards.
        /// </summary>
        public void CreateEnvironmentMenu()
        {
            if (_showPointEditorPanel == true)
            {
                _blueprintGroupPanel = new BlueprintGroupPanel(_mapEditor.Level, false);
                AddChild(_blueprintGroupPanel);
            }
            
            PointSelector(MovieCurveType.Environment);

            _showPointEditorPanel = false;
            
            if (_lastPointCount == _mapEditor.Trails["movie"].Points.Count && _mapEditor.Trails["movie"].SelectedPointIndex > 0)
            {
                // For example, with SelectedPointIndex 2 this shows EnvironmentPoints[1].
                var lastPoint = _mapEditor.Trails["movie"].EnvironmentPoints[_mapEditor.Trails["movie"].SelectedPointIndex - 1];
                SetEnvironmentData(lastPoint);
                return;
            }
            
            MoviePointData point = _mapEditor.Trails["movie"].EnvironmentPoints[_mapEditor.Trails["movie"].SelectedPointIndex];
            SetEnvironmentData(point);

            _lastPointCount = _mapEditor.Trails["movie"].EnvironmentPoints.Count;
        }
        
        /// <summary>
        /// Has no earlier-point branch: it always shows the point at SelectedPointIndex. It leaves
        /// _showPointEditorPanel unchanged, so after coming from the Point menu the flag stays true
        /// and the next Actor or Environment menu creates another group panel.
        /// </summary>
        public void CreateCameraMenu()
        {
            if (_showPointEditorPanel == true)
            {
                _blueprintGroupPanel = new BlueprintGroupPanel(_mapEditor.Level, false);
                AddChild(_blueprintGroupPanel);
            }

            PointSelector(MovieCurveType.Camera);
            _blueprintGroupPanel.Hide();
            
            MoviePointData point = _mapEditor.Trails["movie"].CameraPoints[_mapEditor.Trails["movie"].SelectedPointIndex];
            SetCameraData(point);

            _lastPointCount = _mapEditor.Trails["movie"].CameraPoints.Count;
        }

        /// <summary>
        /// Builds a vertical block with two rows and adds it to this panel. The first row has the
        /// four curve-type buttons. The second has a "Point" label, a point carousel and a remove
        /// button. Each type button sets TrailType before it rebuilds the matching menu.
        /// </summary>
        private void PointSelector(MovieCurveType type)
        {
            GuiVBoxLayout layout = new GuiVBoxLayout();

            GuiHBoxLayout curveButtonLayout = new GuiHBoxLayout();
            var curvePointButton = new GuiButton();
            curvePointButton.Text = "Point";
            curvePointButton.Clicked += delegate(Spark.Widget sender, float x, float y)
            { 
                _mapEditor.Trails["movie"].TrailType = MovieCurveType.Point;
                CreatePointMenu();
            };
            curveButtonLayout.AddChild(curvePointButton);
            
            var curveActorButton = new GuiButton();
            curveActorButton.Text = "Actor";
            curveActorButton.Clicked += delegate(Spark.Widget sender, float x, float y)
            { 
                _mapEditor.Trails["movie"].TrailType = MovieCurveType.Actor;
                CreateActorMenu();
            };
            curveButtonLayout.AddChild(curveActorButton);
            
            var curveEnvironmentButton = new GuiButton();
            curveEnvironmentButton.Text = "Environment";
            curveEnvironmentButton.Clicked += delegate(Spark.Widget sender, float x, float y)
            { 
                _mapEditor.Trails["movie"].TrailType = MovieCurveType.Environment;
                CreateEnvironmentMenu();
            };
            curveButtonLayout.AddChild(curveEnvironmentButton);
            
            var curveCameraButton = new GuiButton();
            curveCameraButton.Text = "Camera";
            curveCameraButton.Clicked += delegate(Spark.Widget sender, float x, float y)
            { 
                _mapEditor.Trails["movie"].TrailType = MovieCurveType.Camera;
                CreateCameraMenu();
            };
            curveButtonLayout.AddChild(curveCameraButton);
            
            layout.AddChild(curveButtonLayout);
            
            GuiHBoxLayout layout2 = new GuiHBoxLayout();
            var label = new GuiLabel();
            label.Text = "Point";
            layout2.AddChild(label);
            // Refresh is called on the second row before the carousel and the remove button are
            // added to it.
            Refresh(layout2);

            // Starts as an empty list, so a type not matched by the switch gives an empty
            // carousel.
            List<MoviePointData> pointList = new List<MoviePointData>();
            switch (type)
            {
                case MovieCurveType.Point:
                    pointList = _mapEditor.Trails["movie"].Points.ToList();
                    break;
                case MovieCurveType.Actor:
                    pointList = _mapEditor.Trails["movie"].ActorPoints.ToList();
                    break;
                case MovieCurveType.Environment:
                    pointList = _mapEditor.Trails["movie"].EnvironmentPoints.ToList();
                    break;
                case MovieCurveType.Camera:
                    pointList = _mapEditor.Trails["movie"].CameraPoints.ToList();
                    break;
            }
            
            var dropdown = new GuiCarouselPlus();
            // The carousel opens at SelectedPointIndex, which is why the Create*Menu methods index
            // their lists with that same value.
            dropdown.InitializeWithList(Handle, pointList, _mapEditor.Trails["movie"].SelectedPointIndex, 200, 25,
                (point) => 
                {
                    // The index is found by reference equality and is -1 when the point is not in
                    // the snapshot. The return repeats the same lookup, so it is true unless the
                    // setter changes the stored value. The menu is not rebuilt here.
                    _mapEditor.Trails["movie"].SelectedPointIndex = pointList.FindIndex(p => p == point);
                    return _mapEditor.Trails["movie"].SelectedPointIndex == pointList.FindIndex(p => p == point);
                },
                (point) => 
                {
                    // Resets the selection to the first point and rebuilds the menu for the
                    // current type.
                    _mapEditor.Trails["movie"].SelectedPointIndex = 0;
                    switch (type)
                    {
                        case MovieCurveType.Point:
                            CreatePointMenu();
                            break;
                        case MovieCurveType.Actor:
                            CreateActorMenu();
                            break;
                        case MovieCurveType.Environment:
                            CreateEnvironmentMenu();
                            break;
                        case MovieCurveType.Camera:
                            CreateCameraMenu();
                            break;
                    }
                    return true;
                },
                () =>
                {
                    // The menu is rebuilt after AddPoint. pointList is the snapshot taken before
                    // the add, so the value returned to the carousel is read from the current
                    // list at the new index.
                    _mapEditor.Trails["movie"].AddPoint();
                    var currentPoints = type == MovieCurveType.Actor ? _mapEditor.Trails["movie"].ActorPoints.ToList()
                        : type == MovieCurveType.Environment ? _mapEditor.Trails["movie"].EnvironmentPoints.ToList()
                        : type == MovieCurveType.Camera ? _mapEditor.Trails["movie"].CameraPoints.ToList()
                        : _mapEditor.Trails["movie"].Points.ToList();
                    switch (type)
                    {
                        case MovieCurveType.Point:
                            CreatePointMenu();
                            break;
                        case MovieCurveType.Actor:
                            CreateActorMenu();
                            break;
                        case MovieCurveType.Environment:
                            CreateEnvironmentMenu();
                            break;
                        case MovieCurveType.Camera:
                            CreateCameraMenu();
                            break;
                    }
                    // For the Point type, the point data menu is built once more from the fresh
                    // list at SelectedPointIndex, after CreatePointMenu has already built it once.
                    if (type == MovieCurveType.Point)
                    {
                        SetPointData(currentPoints[_mapEditor.Trails["movie"].SelectedPointIndex]);
                    }
                    return currentPoints[_mapEditor.Trails["movie"].SelectedPointIndex];
                },
                ((results)=>
                {
                    // Items are labelled one-based, so a point whose _pointIndex is 0 shows as
                    // "1".
                    return $"{results._pointIndex + 1}";
                }));
            layout2.AddChild(dropdown);
            
            // RemovePoint takes no argument. The menu for the current type is rebuilt right after
            // it, so the carousel and the data panel show the list after the removal.
            Button(layout2, "-", ()=>
            {
                _mapEditor.Trails["movie"].RemovePoint();
                switch (type)
                {
                    case MovieCurveType.Point:
                        CreatePointMenu();
                        break;
                    case MovieCurveType.Actor:
                        CreateActorMenu();
                        break;
                    case MovieCurveType.Environment:
                        CreateEnvironmentMenu();
                        break;
                    case MovieCurveType.Camera:
                        CreateCameraMenu();
                        break;
                }
            });
            
            layout.AddChild(layout2);
            
            this.AddChild(layout);
        }

        /// <summary>
        /// The title is one-based, and _showPointDataPanel is passed by ref to hold the menu's
        /// expanded state. Every slider writes through the movie trail's SetValue, by ref into the
        /// point's field. Speed and acceleration range 0–10 and wait ranges 0–20.
        /// </summary>
        public void SetPointData(MoviePointData point)
        {
            var movieCurvePanel = new GuiVBoxLayout();
            AddMenu(movieCurvePanel, "Point #" + (point._pointIndex+1), ref _showPointDataPanel, () =>
            {
                AddSlider(movieCurvePanel, 0, 10, point.Speed, "Speed:", (float value) =>  _mapEditor.Trails["movie"].SetValue(ref point.Speed, value));
                AddSlider(movieCurvePanel, 0, 20, point.WaitAtPoint, "Wait:", (float value) => _mapEditor.Trails["movie"].SetValue(ref point.WaitAtPoint, value));
                AddSlider(movieCurvePanel, 0, 10, point.AccelerationTimespanInSeconds, "Acceleration:", (float value) => _mapEditor.Trails["movie"].SetValue(ref point.AccelerationTimespanInSeconds, value));
                KeyValueTable2(movieCurvePanel, point.Variables);
                return movieCurvePanel;
            });
        }
        
        public void SetActorData(MoviePointData actorPoint)
        {
            // The content producer builds and returns its own actorPanel. The empty layout passed
            // first only serves as AddMenu's first argument.
            AddMenu(new GuiVBoxLayout(), "Actor Point #" + (actorPoint._pointIndex + 1), ref _showActorDataPanel, () =>
            {
                var actorPanel = new GuiVBoxLayout();

                AddSlider(actorPanel, 0, 10, actorPoint.Speed, "Speed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref actorPoint.Speed, value));
                AddSlider(actorPanel, 0, 20, actorPoint.WaitAtPoint, "Wait:", (float value) => _mapEditor.Trails["movie"].SetValue(ref actorPoint.WaitAtPoint, value));
                Button(actorPanel, actorPoint.MoveSideways ? "Move Sideways" : "Move Forward", () => _mapEditor.Trails["movie"].SetValue(ref actorPoint.MoveSideways));
                AddSlider(actorPanel, 0, 10, actorPoint.AccelerationTimespanInSeconds, "Acceleration:", (float value) => _mapEditor.Trails["movie"].SetValue(ref actorPoint.AccelerationTimespanInSeconds, value));
                AddTextField(actorPanel, "Function:", actorPoint.CustomFunction, (string value) => _mapEditor.Trails["movie"].SetValue(ref actorPoint.CustomFunction, value));

                // Uses the point's channel 0 animation when there is one. Otherwise the sliders
                // edit a new MovieActorAnimation that this code does not add to _actorAnimations.
                var standAnimation = new MovieActorAnimation();
                if (actorPoint._actorAnimations != null && actorPoint._actorAnimations.FirstOrDefault(m => m._channel == 0) != null)
                {
                    standAnimation = actorPoint._actorAnimations.FirstOrDefault(m => m._channel == 0);
                }
                // The value passes through Clamp with bounds 0 and 7, and the int cast then
                // truncates it, so 3.6 is stored as 3.
                AddSlider(actorPanel, 0, 7, standAnimation.Channel, "Stand:", (float value) => _mapEditor.Trails["movie"].SetValue(ref standAnimation.Channel, (int)value.Clamp(value,0,7)));
                // Speed is clamped with bounds -10 and 10 and rounded to two decimals, so 1.236 is
                // stored as 1.24. The slider itself only spans 0–10.
                AddSlider(actorPanel, 0, 10, standAnimation.AnimationSpeed, "Speed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref standAnimation.AnimationSpeed, (float)Math.Round((float)value.Clamp(value,-10,10),2)));
                AddSlider(actorPanel, 0, 10, standAnimation.AnimationWeight, "Weight:", (float value) => _mapEditor.Trails["movie"].SetValue(ref standAnimation.AnimationWeight, (float)Math.Round((float)value.Clamp(value,0,10),2)));
                AddSlider(actorPanel, 0, 300, standAnimation.AnimationStart, "Start:", (float value) => _mapEditor.Trails["movie"].SetValue(ref standAnimation.AnimationStart, (float)Math.Round((float)value.Clamp(value,0,300),2)));

                // Uses the same lookup as the stand animation, but for channel 1. The same
                // fallback applies when no channel 1 entry exists.
                var walkAnimation = new MovieActorAnimation();
                if (actorPoint._actorAnimations != null && actorPoint._actorAnimations.FirstOrDefault(m => m._channel == 1) != null)
                {
                    walkAnimation = actorPoint._actorAnimations.FirstOrDefault(m => m._channel == 1);
                }
                AddSlider(actorPanel, 0, 7, walkAnimation.Channel, "Walk:", (float value) => _mapEditor.Trails["movie"].SetValue(ref walkAnimation.Channel, (int)value.Clamp(value,0,7)));
                AddSlider(actorPanel, 0, 10, walkAnimation.AnimationSpeed, "Speed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref walkAnimation.AnimationSpeed, (float)Math.Round((float)value.Clamp(value,-10,10),2)));
                AddSlider(actorPanel, 0, 10, walkAnimation.AnimationWeight, "Weight:", (float value) => _mapEditor.Trails["movie"].SetValue(ref walkAnimation.AnimationWeight, (float)Math.Round((float)value.Clamp(value,0,10),2)));
                AddSlider(actorPanel, 0, 300, walkAnimation.AnimationStart, "Start:", (float value) => _mapEditor.Trails["movie"].SetValue(ref walkAnimation.AnimationStart, (float)Math.Round((float)value.Clamp(value,0,300),2)));

                // Takes the first variable keyed "AddModel" when it is a MovieActorModel.
                // Otherwise it falls back to a new instance that is not added to the point's
                // variables here.
                var modelChange = (actorPoint._variables.FirstOrDefault(v => v._key == "AddModel") as MovieActorModel) ?? new MovieActorModel();
                // Declared before the EQUIP button so that button's lambda can capture it. The
                // layout is assigned further down, before the menu is returned, so the variable is
                // filled by the time the button can be clicked.
                GuiVBoxLayout blueprintReplacer = null;
                // Each button stores a fixed bone number in the model change, without a SetValue
                // call or a refresh.
                Button(actorPanel, "head", () => modelChange.bone = -1);
                Button(actorPanel, "body", () => modelChange.bone = 8);
                Button(actorPanel, "limbs", () => modelChange.bone = 13);
                this.ButtonWithDescription(actorPanel, "Add:", modelChange.Add ? "Add" : "Replace", ()=>
                {
                    _mapEditor.Trails["movie"].SetValue(ref modelChange.Add);
                });
                // This toggle and the next one call Refresh after SetValue so that their labels
                // update. The Add/Replace button above does not.
                Button(actorPanel, modelChange.AnyInFolder ? "In Folder" : "One Model", () =>
                {
                    _mapEditor.Trails["movie"].SetValue(ref modelChange.AnyInFolder);
                    Refresh();
                });
                Button(actorPanel, modelChange.CanBeNothing ? "Can Be Nothing" : "Must Have Model", () =>
                {
                    _mapEditor.Trails["movie"].SetValue(ref modelChange.CanBeNothing);
                    Refresh();
                });
                // The collapsing menu keeps its open state in _showModelFilter through the ref.
                var collapsingModelFilter = new CollapsingMenu(ref _showModelFilter);

                collapsingModelFilter.AddCollapsingMenu("OFFSET:", false, actorPanel, (panel) =>
                {
                    // Offsets use a 1–100 slider, but the stored value is clamped with bounds -10
                    // and 10 and rounded to two decimals. The rotation sliders below span -180–180
                    // and are clamped with bounds -360 and 360. Scale spans 0–100 on the slider
                    // and is clamped with bounds 0 and 10.
                    AddSlider(panel, 1, 100, modelChange.Origin.X, "X:", (float value) =>
                        _mapEditor.Trails["movie"].SetValue(ref modelChange.Origin.X, (float)Math.Round((float)value.Clamp(value,-10,10),2)));
                    AddSlider(panel, 1, 100, modelChange.Origin.Y, "Y:", (float value) =>
                        _mapEditor.Trails["movie"].SetValue(ref modelChange.Origin.Y, (float)Math.Round((float)value.Clamp(value,-10,10),2)));
                    AddSlider(panel, 1, 100, modelChange.Origin.Z, "Z:", (float value) =>
                        _mapEditor.Trails["movie"].SetValue(ref modelChange.Origin.Z, (float)Math.Round((float)value.Clamp(value,-10,10),2)));
                    
                    AddSlider(panel, -180, 180, modelChange.Rotation.X, "RX:", (float value) =>
                        _mapEditor.Trails["movie"].SetValue(ref modelChange.Rotation.X, (float)Math.Round((float)value.Clamp(value,-360,360),2)));
                    AddSlider(panel, -180, 180, modelChange.Rotation.Y, "RY:", (float value) =>
                        _mapEditor.Trails["movie"].SetValue(ref modelChange.Rotation.Y, (float)Math.Round((float)value.Clamp(value,-360,360),2)));
                    AddSlider(panel, -180, 180, modelChange.Rotation.Z, "RZ:", (float value) =>
                        _mapEditor.Trails["movie"].SetValue(ref modelChange.Rotation.Z, (float)Math.Round((float)value.Clamp(value,-360,360),2)));
                                
                    AddSlider(panel, 0, 100, modelChange.Scale, "S:", (float value) =>
                        _mapEditor.Trails["movie"].SetValue(ref modelChange.Scale, (float)Math.Round((float)value.Clamp(value,0,10),2)));
                });
                
                // Toggles whether the blueprint picker below is visible.
                Button(actorPanel, "EQUIP BLUEPRINT", () => blueprintReplacer.Visible = !blueprintReplacer.Visible);
                blueprintReplacer = new GuiVBoxLayout();
                blueprintReplacer.Visible = false;
                AddChild(actorPanel);
                
                // The BlueprintPanel instance is not kept; what remains is what its constructor
                // puts into blueprintReplacer. Picking a blueprint replaces the movie actor's
                // models, passing true, and hides the picker again.
                new BlueprintPanel(_mapEditor.Level, (blueprint) =>
                {
                    _mapEditor.Trails["movie"].Actor.ReplaceModels(blueprint, true);
                    blueprintReplacer.Visible = false;
                }, blueprintReplacer, false);
                actorPanel.AddChild(blueprintReplacer);
                
                // The open state of this list is stored in _showActorVoices.
                var collapsingVoices = new CollapsingMenu(ref _showActorVoices);
                collapsingVoices.AddCollapsingMenu("ANIMATION LIST:", false, actorPanel, (panel) =>
                {
                    // Projects each entry of the actor's animation name list into a row whose Name
                    // and Value both hold the entry's Value, and whose TargetProp is the movie
                    // actor.
                    var animationList = _mapEditor.Trails["movie"].Actor._animationNameList.Select(action => new
                        { Name = action.Value, Value = action.Value, TargetProp = _mapEditor.Trails["movie"].Actor});

                    foreach (var actorAnimation in animationList)
                    {
                        // Every row's button sets the actor's Animation to the same fixed string,
                        // whichever row it sits on.
                        Button(panel, "-", () =>
                        {
                            actorAnimation.TargetProp.Animation = "sphere.smsh";
                        });
                    
                        var label = new GuiLabel
                        {
                            Text = actorAnimation.Value
                        };
                        // The label is sized 20x25 and right-aligned next to its button.
                        label.Resize(20, 25);
                        panel.AddChild(label, GuiHorzAlignment.Right);
                    }
                });
                
                return actorPanel;
            });
        }

        /// <summary>
        /// All controls are placed inside a "Geoscene" collapsing section of environmentPanel, and
        /// that section's producer returns the same panel as the outer producer. Colours use 0–1
        /// sliders per channel. Several fields are vector pairs: X is edited under the value label
        /// and Y under the matching Speed label further down.
        /// </summary>
        public void SetEnvironmentData(MoviePointData environmentPoint)
        {
            AddMenu(new GuiVBoxLayout(), "Environment Point #" + (environmentPoint._pointIndex+1), ref _showEnvironmentData, () =>
            {
                var environmentPanel = new GuiVBoxLayout();
                CollapsingMenu(environmentPanel, "Geoscene", false, () =>
                {
                    AddSlider(environmentPanel, 0, 10, environmentPoint.Speed, "Speed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.Speed, value));
                    AddSlider(environmentPanel, 0, 20, environmentPoint.WaitAtPoint, "Wait:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.WaitAtPoint, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.AccelerationTimespanInSeconds, "Acceleration:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.AccelerationTimespanInSeconds, value));
                    AddTextField(environmentPanel, "Function:", environmentPoint.CustomFunction, (string value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.CustomFunction, value));

                    AddSlider(environmentPanel, 0, 10, environmentPoint.WindVelocity.X, "Windx:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.WindVelocity.X, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.WindVelocity.Y, "Windy:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.WindVelocity.Y, value));

                    Button(environmentPanel, "SUN FROM CAMERA", () =>
                    {
                        // The sun direction is set to the camera's forward vector negated, so a
                        // forward of (0,0,1) becomes (0,0,-1). It is assigned directly rather than
                        // through SetValue.
                        environmentPoint.SunDirection.Direction = Camera.ViewerPosition.Forward * -1f;
                    });
                    AddSlider(environmentPanel, 0, 1, environmentPoint.SunColor.ColorInt.X, "SunR:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.SunColor.ColorInt.X, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.SunColor.ColorInt.Y, "SunG:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.SunColor.ColorInt.Y, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.SunColor.ColorInt.Z, "SunB:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.SunColor.ColorInt.Z, value));

                    AddSlider(environmentPanel, 0, 1, environmentPoint.GroundAmbientColor.ColorInt.X, "AmbR:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.GroundAmbientColor.ColorInt.X, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.GroundAmbientColor.ColorInt.Y, "AmbG:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.GroundAmbientColor.ColorInt.Y, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.GroundAmbientColor.ColorInt.Z, "AmbB:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.GroundAmbientColor.ColorInt.Z, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.GroundAmbientColor.ColorInt.W, "AmbI:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.GroundAmbientColor.ColorInt.W, value));

                    Button(environmentPanel, "MOON FROM CAMERA", () =>
                    {
                        // Works the same way as the sun button, but writes the moon direction.
                        environmentPoint.MoonDirection.Direction = Camera.ViewerPosition.Forward * -1f;
                    });
                    AddSlider(environmentPanel, 0, 1, environmentPoint.MoonColor.ColorInt.X, "MoonR:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.MoonColor.ColorInt.X, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.MoonColor.ColorInt.Y, "MoonG:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.MoonColor.ColorInt.Y, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.MoonColor.ColorInt.Z, "MoonB:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.MoonColor.ColorInt.Z, value));

                    AddSlider(environmentPanel, 0, 1, environmentPoint.FogDensity.X, "FogDens:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogDensity.X, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.FogColor.ColorInt.X, "FogR:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogColor.ColorInt.X, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.FogColor.ColorInt.Y, "FogG:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogColor.ColorInt.Y, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.FogColor.ColorInt.Z, "FogB:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogColor.ColorInt.Z, value));
                    AddSlider(environmentPanel, 0, 1000, environmentPoint.FogHeight.X, "FogHeight:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogHeight.X, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.FogHeightFalloff.X, "FogFalloff:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogHeightFalloff.X, value));

                    AddSlider(environmentPanel, 0, 1, environmentPoint.HazeDensity.X, "HazeDens:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeDensity.X, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.HazeGroundColor.ColorInt.X, "HazeGrR:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeGroundColor.ColorInt.X, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.HazeGroundColor.ColorInt.Y, "HazeGrG:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeGroundColor.ColorInt.Y, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.HazeGroundColor.ColorInt.Z, "HazeGrB:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeGroundColor.ColorInt.Z, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.HazeSkyColor.ColorInt.X, "HazeSkyR:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeSkyColor.ColorInt.X, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.HazeSkyColor.ColorInt.Y, "HazeSkyG:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeSkyColor.ColorInt.Y, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.HazeSkyColor.ColorInt.Z, "HazeSkyB:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeSkyColor.ColorInt.Z, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.HazeColorFalloff.X, "HazeFalloff:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeColorFalloff.X, value));

                    AddSlider(environmentPanel, 0, 1, environmentPoint.ColorGradingSettings.X, "Gradex:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.ColorGradingSettings.X, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.ColorGradingSettings.Y, "Gradey:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.ColorGradingSettings.Y, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.ColorGradingSettings.Z, "Gradez:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.ColorGradingSettings.Z, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.ColorGradingSettings.W, "Gradew:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.ColorGradingSettings.W, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.ColorGradingColor.ColorInt.W, "GradeI:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.ColorGradingColor.ColorInt.W, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.ColorGradingColor.ColorInt.X, "GradeR:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.ColorGradingColor.ColorInt.X, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.ColorGradingColor.ColorInt.Y, "GradeG:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.ColorGradingColor.ColorInt.Y, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.ColorGradingColor.ColorInt.Z, "GradeB:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.ColorGradingColor.ColorInt.Z, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.ColorGradingSettings2.X, "Grade2x:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.ColorGradingSettings2.X, value));

                    AddSlider(environmentPanel, 0, 1, environmentPoint.CloudShadowsSettings.X, "Cloudx:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.CloudShadowsSettings.X, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.CloudShadowsSettings.Y, "Cloudy:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.CloudShadowsSettings.Y, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.CloudShadowsSettings.Z, "Cloudz:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.CloudShadowsSettings.Z, value));
                    AddSlider(environmentPanel, 0, 1, environmentPoint.CloudShadowsSettings.W, "Cloudw:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.CloudShadowsSettings.W, value));

                    // These sliders set how fast each setting changes. Each has a 0–10 range and
                    // writes either a colour's Speed or a vector pair's Y.
                    AddSlider(environmentPanel, 0, 10, environmentPoint.GroundAmbientColor.Speed, "AmbSpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.GroundAmbientColor.Speed, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.FogDensity.Y, "FogDensSpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogDensity.Y, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.FogColor.Speed, "FogColSpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogColor.Speed, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.FogHeight.Y, "FogHeightSpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogHeight.Y, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.FogHeightFalloff.Y, "FogFalloffSpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogHeightFalloff.Y, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.HazeDensity.Y, "HazeDensSpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeDensity.Y, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.HazeGroundColor.Speed, "HazeGrSpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeGroundColor.Speed, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.HazeSkyColor.Speed, "HazeSkySpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeSkyColor.Speed, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.HazeColorFalloff.Y, "HazeFalloffSpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeColorFalloff.Y, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.SunColor.Speed, "SunColSpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.SunColor.Speed, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.SunDirection.Speed, "SunDirSpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.SunDirection.Speed, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.MoonColor.Speed, "MoonColSpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.MoonColor.Speed, value));
                    AddSlider(environmentPanel, 0, 10, environmentPoint.MoonDirection.Speed, "MoonDirSpeed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref environmentPoint.MoonDirection.Speed, value));

                    // Copies the ground ambient speed into all thirteen speed fields, its own
                    // included. For example, an ambient speed of 2.5 sets fog, haze, sun and moon
                    // speeds to 2.5 as well. There is no Refresh afterwards, so the sliders keep
                    // showing their old values until the menu is rebuilt.
                    Button(environmentPanel, "COMBINE SPEED", () =>
                    {
                        var speed = environmentPoint.GroundAmbientColor.Speed;
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.GroundAmbientColor.Speed, speed);
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogDensity.Y, speed);
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogColor.Speed, speed);
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogHeight.Y, speed);
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.FogHeightFalloff.Y, speed);
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeDensity.Y, speed);
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeGroundColor.Speed, speed);
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeSkyColor.Speed, speed);
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.HazeColorFalloff.Y, speed);
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.SunColor.Speed, speed);
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.SunDirection.Speed, speed);
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.MoonColor.Speed, speed);
                        _mapEditor.Trails["movie"].SetValue(ref environmentPoint.MoonDirection.Speed, speed);
                    });
                    
                    return environmentPanel;
                });
                
                return environmentPanel;
            });
        }

        /// <summary>
        /// The camera point shares the speed, wait, sideways and acceleration controls with the
        /// actor point. It adds projection, focus and depth-of-field settings stored as X/Y pairs.
        /// </summary>
        public void SetCameraData(MoviePointData point)
        {
            AddMenu(new GuiVBoxLayout(), "Camera Point #" + (point._pointIndex+1), ref _showCameraData, () =>
            {
                var camPanel = new GuiVBoxLayout();
                
                AddSlider(camPanel, 0, 10, point.Speed, "Speed:", (float value) => _mapEditor.Trails["movie"].SetValue(ref point.Speed, value));
                AddSlider(camPanel, 0, 20, point.WaitAtPoint, "Wait:", (float value) => _mapEditor.Trails["movie"].SetValue(ref point.WaitAtPoint, value));
                Button(camPanel, point.MoveSideways ? "Move Sideways" : "Move Forward", () => _mapEditor.Trails["movie"].SetValue(ref point.MoveSideways));
                AddSlider(camPanel, 0, 10, point.AccelerationTimespanInSeconds, "Acceleration:", (float value) => _mapEditor.Trails["movie"].SetValue(ref point.AccelerationTimespanInSeconds, value));
                
                // The int cast truncates, so on the 0–2 slider only the far end stores 2: 1.7 is
                // stored as 1.
                AddSlider(camPanel, 0, 2, point.CameraSigmoid, "Sigmoid:", (float value) => _mapEditor.Trails["movie"].SetValue(ref point.CameraSigmoid, (int)value));
                
                // FOVx has a minimum of 0.01, unlike the other camera sliders, which start at 0 or
                // 2.
                AddSlider(camPanel, 0.01f, 1, point.FieldOfView.X, "FOVx:", (float value) => _mapEditor.Trails["movie"].SetValue(ref point.FieldOfView.X, value));
                AddSlider(camPanel, 0, 1, point.FieldOfView.Y, "FOVy:", (float value) =>        _mapEditor.Trails["movie"].SetValue(ref point.FieldOfView.Y, value));

                AddSlider(camPanel, 0, 1, point.CamTargetStrength.X, "Targx:", (float value) => _mapEditor.Trails["movie"].SetValue(ref point.CamTargetStrength.X, value)); 
                AddSlider(camPanel, 0, 1, point.CamTargetStrength.Y, "Targy:", (float value) => _mapEditor.Trails["movie"].SetValue(ref point.CamTargetStrength.Y, value)); 

                AddSlider(camPanel, 0, 10, point.Near.X, "Nearx:", (float value) =>        _mapEditor.Trails["movie"].SetValue(ref point.Near.X, value));
                AddSlider(camPanel, 0, 10, point.Near.Y, "Neary:", (float value) =>        _mapEditor.Trails["movie"].SetValue(ref point.Near.Y, value));

                AddSlider(camPanel, 0, 1000, point.Far.X, "Farx:", (float value) =>        _mapEditor.Trails["movie"].SetValue(ref point.Far.X, value));
                AddSlider(camPanel, 0, 1000, point.Far.Y, "Fary:", (float value) =>        _mapEditor.Trails["movie"].SetValue(ref point.Far.Y, value));

                AddSlider(camPanel, 2, 10, point.FocusDistance.X, "FocDistx:", (float value) =>
                    _mapEditor.Trails["movie"].SetValue(ref point.FocusDistance.X, value)); 
                AddSlider(camPanel, 2, 100, point.FocusDistance.Y, "FocDisty:", (float value) =>
                    _mapEditor.Trails["movie"].SetValue(ref point.FocusDistance.Y, value) );

                AddSlider(camPanel, 0, 1, point.DepthOfField.X, "DOFx:", (float value) =>
                    _mapEditor.Trails["movie"].SetValue(ref point.DepthOfField.X, value));
                AddSlider(camPanel, 0, 1, point.DepthOfField.Y, "DOFy:", (float value) =>
                    _mapEditor.Trails["movie"].SetValue(ref point.DepthOfField.Y, value));

                AddSlider(camPanel, 0, 100, point.CocSize.X, "CoCx:", (float value) =>
                    _mapEditor.Trails["movie"].SetValue(ref point.CocSize.X, value));
                AddSlider(camPanel, 0, 10, point.CocSize.Y, "CoCy:", (float value) =>
                    _mapEditor.Trails["movie"].SetValue(ref point.CocSize.Y, value));
                // Copies FieldOfView.Y into the Y component of six other settings. For example, a
                // FOVy of 0.4 sets Near, target strength, Far, focus distance, depth of field and
                // CoC Y all to 0.4. Refresh redraws the sliders with the new values.
                Button(camPanel, "COMBINE Y AXIS", () =>
                {
                    var fovY = point.FieldOfView.Y;
                    _mapEditor.Trails["movie"].SetValue(ref point.Near.Y, fovY);
                    _mapEditor.Trails["movie"].SetValue(ref point.CamTargetStrength.Y, fovY);
                    _mapEditor.Trails["movie"].SetValue(ref point.Far.Y, fovY);
                    _mapEditor.Trails["movie"].SetValue(ref point.FocusDistance.Y, fovY);
                    _mapEditor.Trails["movie"].SetValue(ref point.DepthOfField.Y, fovY);
                    _mapEditor.Trails["movie"].SetValue(ref point.CocSize.Y, fovY);
                    Refresh();
                });
                return camPanel;
            });
        }

        /// <summary>
        /// C# evaluates arguments from left to right, so WithStyledWrapper receives the value of
        /// extended from before CollapsingMenu runs. Any change CollapsingMenu makes through the
        /// ref reaches the caller's variable, but not this wrapper call.
        /// </summary>
        public GuiVBoxLayout Menu(ref bool extended, string title, Func<GuiVBoxLayout> contentProducer)
        {
            return WithStyledWrapper(extended, CollapsingMenu(title, ref extended, contentProducer), 0);
        }

        #endregion
    }
}
