/*
 * Lets the map editor select one trail from a list, place transform gizmos on its points and
 * control points, and edit the trail by dragging them. While a gizmo is dragged, the point is
 * written back, the trail is recalculated and marker dots along the trail are moved. When the drag
 * ends, the trail is finalised. `_tools` holds one gizmo per point of the active trail, in the
 * same order, and `controlPoints` holds the extra gizmos for each point. `_activeTrail` and
 * `_activePoint` are indexes into these lists. Whenever the point count and `_tools` count differ,
 * `UpdateActiveTrail` removes every gizmo and builds them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Logic.Trail.TrailMesh;
using BelroTo.Mod.Trail;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using Transform = BelroTo.Sdk.Internals.Transform;
using static BelroTo.Mod.TransformHelper;
namespace BelroTo.Mod
{
	public class TrailTool
	{
		/// <summary>
		/// The cast runs on every access and throws InvalidCastException if the current game is not
		/// a MapEditor.
		/// </summary>
		private static MapEditor _mapEditor => (MapEditor)BelroTo.Game;
		private List<Trail.Trail3D> _trails = new List<Trail.Trail3D>();
		public List<Trail.Trail3D> Trails => _trails;
		private Model _dotModel;
		public Action<List<TransformTool>> OnToolsCreated;
		private List<TransformTool> _tools = new List<TransformTool>();
		/// <summary>
		/// Only points that report at least one control point get an entry. The key is that point's
		/// gizmo, and the list keeps the control points in the order `GetControlPoints` returned
		/// them.
		/// </summary>
		private Dictionary<TransformTool, List<TransformTool>> controlPoints = new Dictionary<TransformTool, List<TransformTool>>();
		/// <summary>
		/// Pooled marker entities. `UpdateActiveTrail` reuses them and hides any surplus, and only
		/// `Deactivate` disposes them.
		/// </summary>
		private List<Entity> _trailDots = new List<Entity>();
		/// <summary>
		/// Index into `_trails`, where -1 means no selection. The getter maps any out-of-range
		/// value to null.
		/// </summary>
		private int _activeTrail = -1;
		public Trail.Trail3D ActiveTrail
		{
			get
			{
				if (_activeTrail < 0 || _activeTrail >= _trails.Count)
				{
					return null;
				}
				return _trails[_activeTrail];
			}
			set
			{
				// The old trail's gizmos are torn down before the index changes, because
				// `DeactivateTrail` disables whatever `ActiveTrail` returns at that moment.
				DeactivateTrail();
				TrailManager.CreateMeshTrails(false);
				if (_trails.Contains(value))
				{
					_activeTrail = _trails.IndexOf(value);
					// Picks the first valid point type of the newly selected trail as the default
					// for new points.
					_addType = value.ValidPoints.First().Value;
					ActivateTrail(value);
				}
				else
				{
					// Assigning null, or a trail not in `_trails`, clears the selection after
					// tearing down the old one.
					_activeTrail = -1;
				}
			}
		}
		private int _activePoint = -1;
		public TrailPoint ActivePoint
		{
			get
			{
				if (_activePoint < 0 || _activePoint >= ActiveTrail.Points.Count)
				{
					return null;
				}
				return ActiveTrail.Points[_activePoint];
			}
			set
			{
				// Every gizmo is reset to its default colour first, so at most one point and its
				// control gizmos end up highlighted purple.
				_tools.ForEach(x => x.SetColors(-1));
				controlPoints.SelectMany(x => x.Value)
					.ToList()
					.ForEach(x => x.SetColors(-1));
				if (ActiveTrail != null && ActiveTrail.Points.Contains(value))
				{
					_activePoint = ActiveTrail.Points.IndexOf(value);
					// A point that was just added has no gizmo yet, because the tools are rebuilt
					// afterwards. Its index is kept, but the highlight is skipped.
					if (_activePoint < 0 || _activePoint >= _tools.Count)
					{
						return;
					}
					_tools[_activePoint].SetColors(3, GuiColor.Purple.Value);
					if (controlPoints.TryGetValue(_tools[_activePoint], out var point) && point != null)
					{
						point.ForEach(x => x.SetColors(3, GuiColor.Purple.Value));
					}
				}
				else
				{
					_activePoint = -1;
				}
			}
		}
		private Type _addType;
		public Type AddType
		{
			get => _addType;
			set => _addType = value;
		}
		public bool Terraforming = true;

		/// <summary>
		/// Builds the red dot model from two arrow meshes. It then takes either the given list or a
		/// copy of the manager's trails, and hooks `Update` to run at the start of each battle
		/// frame.
		/// </summary>
		public TrailTool(List<Trail.Trail3D> _loadTrails = null)
		{
			_dotModel = Assets.GetCopy(Assets.Get<Model>("/mod/adjustment/Arrow_Z/Arrow_Z"));
			_dotModel.AddPart(0, Assets.GetCopy(Assets.Get<Mesh>("/mod/adjustment/Arrow_Y/Arrow_Y")), Assets.Get<Material>("/core/default"));
			_dotModel.SetMaterial(0, 0, Assets.Get<Material>("/core/default"));
			_dotModel.SetTint(0, 0, 0xFF0000FF);
			if (_loadTrails != null)
			{
				// The caller's list is stored by reference, so `CreateNewTrail` and
				// `ConvertToMeshTrail` change that same list.
				_trails = _loadTrails;
			}
			else
			{
				_trails = new List<Trail.Trail3D>(TrailManager.Trails.Cast<Trail.Trail3D>());
			}
			Reload(_trails);
			BattleEvent.BattleFrameStarted(Update);
		}

		/// <summary>
		/// Runs every frame; rebuilds the active trail once after its settings marked it with NeedsUpdate.
		/// </summary>
		public void Update(float time)
		{
			if (ActiveTrail != null && ActiveTrail.NeedsUpdate)
			{
				ActiveTrail.NeedsUpdate = false;
				FinalTrailUpdate();
			}
		}

		private Transform startPos;
		private void ActivateTrail(Trail.Trail3D trail)
		{
			foreach (TrailPoint item in trail.Points)
			{
				TransformTool tool;
				// The 2D point becomes a ground-aligned transform, turned by the point's angle
				// minus 90 degrees.
				Transform trailPointTransform = new Transform(item.p.XYY).GetAlignedToGround().RotateUp(item.a + Mathf.Radians(-90f));
				if (!item.HasHeight)
				{
					tool = new TransformTool(trailPointTransform);
				}
				else
				{
					Vector3 Translation = trailPointTransform.Translation;
					tool = new TransformTool(trailPointTransform.ReplaceTranslation(new Vector3(Translation.XY, item.HeightOverride)), disableRotating: true);
				}
				// `startPos` records where the drag began, so the Space group move in
				// `OnTransformFinished` can compute the offset.
				tool.OnTransformActivate = delegate (Transform transform)
				{
					if (Terraforming)
					{
						TrailManager.ResetTerrain();
					}
					ActivePoint = item;
					startPos = transform;
					_mapEditor.MainPanel.CreateRightMenu();
					_mapEditor.MainPanel.Refresh();
                    return default(bool?);
                };
				// During a drag, only this point is recalculated. The full recalculation waits for
				// the finish handler.
				tool.OnTransformActive = (transform) =>
				{
					item.p = transform.Translation.XY;
					if (item.HasHeight)
					{
						item.HeightOverride = transform.Translation.Z;
					}
					item.a = transform.Forward.XY.Get2DAngleFromX();
					trail.Recalculate(item);
					UpdateActiveTrail();
                    return default(Transform?);
                };
				tool.OnTransformFinished = (transform) =>
				{
					// With Space held, every other point is moved rigidly with this one. Each
					// point is expressed relative to `startPos`, then re-parented onto the final
					// transform. The result is that the whole trail gets the same translation and
					// rotation.
					if(Input.KeyDown(KeyCode.Space))
                    {
						foreach (var point in ActiveTrail.Points)
						{ 
                            if(point != item)
                            {
								Transform pointTransform1 = new Transform(point.p.XYY).GetAlignedToGround().RotateUp(point.a + Mathf.Radians(-90f));
								pointTransform1 = startPos.Local(pointTransform1);
								pointTransform1 = transform.Parent(pointTransform1);
								point.p = pointTransform1.Translation.XY;
								if (point.HasHeight)
								{
									point.HeightOverride = pointTransform1.Translation.Z;
								}
								point.a = pointTransform1.Forward.XY.Get2DAngleFromX();
							}
						}
						trail.Recalculate();
						UpdateActiveTrail();
						// `FinalTrailUpdate(true)` calls `Deactivate`, which empties `_tools`. The
						// next `UpdateActiveTrail` therefore sees a count mismatch and rebuilds
						// the gizmos at the moved positions.
						FinalTrailUpdate(true);
					}
					FinalTrailUpdate();
					return transform;
				};
				_tools.Add(tool);
                // Control point gizmos are half-size. Dragging any one of them writes back all
                // sibling positions of that point in order.
                var controls = item.GetControlPoints().ToList();
                if(controls.Count > 0)
                {
                    controlPoints[tool] = new List<TransformTool>();
                    foreach(var control in controls)
                    {
                        controlPoints[tool].Add(new TransformTool(new Transform(control.XYY).GetAlignedToGround(), true, true)
						{
							Scale = 0.5f,
                            OnTransformActivate = (transform) =>
                            {
                                TrailManager.ResetTerrain();
                                ActivePoint = item;
                                _mapEditor.MainPanel.CreateRightMenu();
                                _mapEditor.MainPanel.Refresh();
                                return default(bool?);
                            },
                            OnTransformFinished = (transform) =>
                            {
                               FinalTrailUpdate();
                               return default(Transform?);
                            },
                            OnTransformActive = (transform) =>
                            {
                                item.SetControlPoints(controlPoints[tool].Select(x => x.Position.Translation.XY));
                                trail.Recalculate(item);
                                UpdateActiveTrail();
                                return default(Transform?);
                            },
                        });
                    }
                }
			}
			// The handler receives the live `_tools` list, not a snapshot.
			OnToolsCreated?.Invoke(_tools);
			UpdateActiveTrail();
		}

		/// <summary>
		/// `forceReload` first disposes the dots and gizmos through `Deactivate`, so they are
		/// rebuilt from scratch.
		/// </summary>
		public void FinalTrailUpdate(bool forceReload = false)
        {
			if(Terraforming)
            {
				TrailManager.ResetTerrain();
            }
			if (forceReload)
			{
				Deactivate();
			}
			if (ActiveTrail != null)
            {
				ActiveTrail.Recalculate();
				UpdateActiveTrail();
				ActiveTrail.Finalise();
            }
        }

		/// <summary>
		/// Moves the dots and control gizmos in place when possible, and rebuilds all gizmos when
		/// the counts no longer match.
		/// </summary>
		public void UpdateActiveTrail()
		{
			bool needsRebuild = false;
			var trail = ActiveTrail;
			if (trail == null)
			{
				return;
			}
			if(trail.Points.Count != _tools.Count)
			{
				DeactivateTrail();
				ActivateTrail(ActiveTrail);
				_mapEditor.MainPanel.Refresh();
				return;
			}
			else
            {
				int segmentIndex = 0;
				List<KeyValuePair<TrailSegment, int>> segments;
				// Each entry in `segments` pairs a segment with the last dot index belonging to
				// it. With values [3, 7], dots 0–3 fall in segment 0 and dots 4–7 in segment 1.
				List<Transform> dotTransforms = trail.SplitIntoTransforms(out segments);
				for (int i = 0; i < dotTransforms.Count; i++)
				{
					if (i > segments[segmentIndex].Value)
					{
						segmentIndex++;
					}
					if (i < _trailDots.Count)
					{
						_trailDots[i].Position = dotTransforms[i];
						Helper.SetVisible(_trailDots[i], true);
					}
					else
					{
						Entity entity = new Entity();
						entity.AddModelInstance(Assets.GetCopy(_dotModel), Transform.Identity);
						entity.Scene = World.Scene;
						entity.Position = dotTransforms[i];
						_trailDots.Add(entity);
					}
					// Biarc segments alternate blue and purple by segment index, and every other
					// segment kind is yellow.
					if (segments[segmentIndex].Key is TrailSegmentBiArc)
					{
						_trailDots[i].GetModelInstanceModel(0).SetTint(0, 0, ((segmentIndex % 2 == 0) ? GuiColor.Blue : GuiColor.Purple).Value);
					}
					else
					{
						_trailDots[i].GetModelInstanceModel(0).SetTint(0, 0, GuiColor.Yellow.Value);
					}
				}
				foreach (var item in _trailDots.Skip(dotTransforms.Count))
				{
					Helper.SetVisible(item, false);
				}
				// The Z of a control gizmo is averaged with the next point's gizmo only while j +
				// 2 < `_tools.Count`. With 4 tools, j = 0 and 1 are averaged, while j = 2 and 3
				// use their own Z.
				for(int j = 0; j < trail.Points.Count; j++)
                {
					var controls = trail.Points[j].GetControlPoints().ToList();
					if (controlPoints.ContainsKey(_tools[j]))
                    {
						if(controls.Count == controlPoints[_tools[j]].Count)
                        {
							for (int i = 0; i < controls.Count; i++)
							{
								var control = controls[i];
								var position = control.XYY;
								if (_tools.Count - 1 > j + 1)
								{
									position.Z = (_tools[j].Position.Translation.Z + _tools[j + 1].Position.Translation.Z) / 2;
                                }
								else
                                {
									position.Z = _tools[j].Position.Translation.Z;
								}
									
								controlPoints[_tools[j]][i].Position = new Transform(position);
								// Control gizmos are shown only for the selected point.
								controlPoints[_tools[j]][i].Visible = _activePoint == j;
                            }
						}
						else
                        {
							// A change in the number of control points cannot be patched in place,
							// so all gizmos are rebuilt.
							needsRebuild = true;
						}  

					}
					else if(controls.Count != 0)
                    {
						needsRebuild = true;
					}
                }
				if (!needsRebuild)
				{
					return;
				}
			}
			DeactivateTrail();
			ActivateTrail(ActiveTrail);
		}

		/// <summary>
		/// Removes every point and control gizmo from the scene and disables the current trail. It
		/// does not change `_activeTrail`.
		/// </summary>
		private void DeactivateTrail()
		{
			foreach (TransformTool item in _tools)
			{
				item.Remove();
			}
			foreach (var item in controlPoints.SelectMany(x => x.Value)){
				item.Remove();
			}
			_tools.Clear();
			controlPoints.Clear();
			if (ActiveTrail != null)
			{
				ActiveTrail.Disable();
			}
		}

		/// <summary>
		/// Builds a sample mesh trail. Six biarc points are spread over 3.7699115 radians on a
		/// circle of radius 150 around (225, 225), and a plain point is then inserted at index 1.
		/// </summary>
		private Trail3D Example()
		{
			TrailMesh trailMesh = new TrailMesh("testtrail", 1);
			trailMesh.MaxSidewaysRotation = 0f;
			trailMesh.LeadingTransformRotate = false;
			trailMesh.TrailSegmentAccountForZDistance = true;
			for (int i = 0; i <= 5; i++)
			{
				trailMesh.Add(new TrailPointBiArc(new Vector2(225f, 225f) + Vector2.FromPolar(3.7699115f * i / 5f, 150f), (float)((0.25 + 1.2 * i) * Math.PI), new Vector2(0f, 0f)));
			}
			trailMesh.Add(new TrailPoint(new Vector2(350f, 250f)), 1);
			trailMesh.Loop = false;
			trailMesh.Recalculate();
			trailMesh.Recalculate();
			TrailEntityExample(trailMesh);
			return trailMesh;
		}

		/// <summary>
		/// Fills a mesh trail with one road decal, one material, terraforming distances, two
		/// blueprints and a vegetation displacement.
		/// </summary>
		private void TrailEntityExample(TrailMesh trail)
		{
			trail.Decals = new List<TrailDecal>{
				new TrailDecal(
					Assets.Get<Decal>("/mod/roads/dec_road")
				) {
					IsPathEnd = false,
					IsPathStart = false,
					IsSegmentEnd = false,
					IsSegmentStart = false,
					Segment = 0,
					Weight = 1
				}
			};
			trail.Materials = new List<TrailMaterial>{
				new TrailMaterial(
					Assets.Get<Material>("/mod/roads/testroad/road01")
				)
			};
			trail.IsTerraforming = true;
			trail.TerraformingDistance = new Vector3(2f, 3f, 0f);
			trail.Blueprints = new List<TrailBlueprint>{
				new TrailBlueprint(
					Assets.Get<Blueprint>("/mod/roads/testroad/road_01")
				),
				new TrailBlueprint(
					Assets.Get<Blueprint>("/mod/roads/testroad/road_02")
				)
			};
			trail.VegetationDisplacement = new Vector2(2f, 2.5f);
			trail.TrailMeshSegmentDistance = 1f;
		}

		public void LeftButtonClick()
		{
			// Shift-click casts a ray from the mouse to the terrain and appends a point of
			// `AddType` at the hit.
			if (Input.KeyDown(KeyCode.ShiftLeft))
			{
				var mouse = Helper.GetMouseVector();
				RaycastHit hit = default(RaycastHit);
				if (World.Scene.Raycast(mouse.Translation, mouse.Forward * 9999f, RaycastFlags.AllHits, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain), ref hit))
				{
					AddPoint(hit.Position.XY);
				}
			}
			// A click that lands on neither a gizmo nor the UI clears the point selection.
			if (!TransformTool.IsHovered && !_mapEditor.MainPanel.MouseOnUi())
			{
				ActivePoint = null;
				_mapEditor.MainPanel.CreateRightMenu();
			}
		}

		public void LeftButtonDown()
		{
		}

		public void RightButtonClick()
		{
		}

		public void RightButtonDown()
		{
		}

		/// <summary>
		/// Appends a trail named UNNAMED at the end of the list.
		/// </summary>
		public void CreateNewTrail(bool activate)
		{
			_trails.Add(new Trail.Trail3D("UNNAMED"));
		}

		public void AddPoint(Vector2 position, int index = -1)
		{
			if (AddType == null)
			{
				return;
			}
			// `AddType` must be a `TrailPoint` subtype with a parameterless constructor, or the
			// cast fails. The new point starts with angle 0.
			TrailPoint trailPoint = (TrailPoint)Activator.CreateInstance(AddType);
			trailPoint.p = position;
			trailPoint.a = 0f;
			AddPoint(trailPoint, index);
		}

		private void AddPoint(TrailPoint point, int index)
		{
			if (point == null || ActiveTrail == null)
			{
				return;
			}
			ActiveTrail.Add(point, index);
			ActiveTrail.Recalculate();
			ActiveTrail.Recalculate();
			// The point is selected before its gizmo exists. `UpdateActiveTrail` then sees one
			// more point than tools and rebuilds them.
			ActivePoint = point;
			UpdateActiveTrail();
			_mapEditor.MainPanel.CreateRightMenu();
			_mapEditor.MainPanel.Refresh();
		}

		public void AddPoint(string where)
		{
			if (ActiveTrail == null)
			{
				return;
			}
			TrailPoint previousPoint = null;
			TrailPoint nextPoint = null;
			// "replace" inserts a clone at the selected index, which pushes the original one place
			// later. It then deletes the original and selects the clone.
			if (where == "replace")
            {
				int index = _activePoint;
				if(index < 0)
                {
					return;
                }
				if(index >= ActiveTrail.Points.Count)
                {
					return;
                }
				var point = ActiveTrail.Points[index];
				TrailPoint clone = point.Clone();
				AddPoint(clone, index);
				DeletePoint(point);
				ActivePoint = clone;
			}
			else
			{
				// Any value other than "before" or "after" leaves the index at -1, so both
				// neighbours stay null and the point falls back to the camera raycast.
				int insertIndex = -1;
				if (where == "before")
				{
					insertIndex = _activePoint;
					if (insertIndex < 0)
					{
						insertIndex = 0;
					}
				}
				if (where == "after")
				{
					insertIndex = _activePoint + 1;
					if (insertIndex >= ActiveTrail.Points.Count)
					{
						insertIndex = ActiveTrail.Points.Count;
					}
				}
				if (insertIndex - 1 >= 0 && insertIndex - 1 < ActiveTrail.Points.Count)
				{
					previousPoint = ActiveTrail.Points[insertIndex - 1];
				}
				if (insertIndex >= 0 && insertIndex < ActiveTrail.Points.Count)
				{
					nextPoint = ActiveTrail.Points[insertIndex];
				}
				Vector2 position = new Vector2(0f, 0f);
				RaycastHit hit = default(RaycastHit);
				if (where == "before" && insertIndex == 0 && previousPoint != null)
				{
					position = previousPoint.p - Vector2.FromPolar(previousPoint.a, 30f);
				}
				else if (previousPoint != null && nextPoint != null)
				{
					position = previousPoint.p + (nextPoint.p - previousPoint.p) * 0.5f;
				}
				else if (previousPoint == null && nextPoint != null)
				{
					position = nextPoint.p - Vector2.FromPolar(nextPoint.a, 30f);
				}
				else if (previousPoint != null && nextPoint == null)
				{
					position = previousPoint.p + Vector2.FromPolar(previousPoint.a, 30f);
				}
				else if (World.Scene.Raycast(Camera.ViewerPosition.Translation, Camera.ViewerPosition.Forward * 9999f, RaycastFlags.AllHits, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain), ref hit))
				{
					position = hit.Position.XY;
				}
				AddPoint(position, insertIndex);
			}

		}

		/// <summary>
		/// After removal, the selection is cleared and the gizmos are rebuilt because the counts
		/// differ.
		/// </summary>
		public void DeletePoint(TrailPoint point)
		{
			ActiveTrail.Remove(point);
			ActiveTrail.Recalculate();
			ActiveTrail.Recalculate();
            ActivePoint = null;
            UpdateActiveTrail();
			_mapEditor.MainPanel.CreateRightMenu();
			_mapEditor.MainPanel.Refresh();
		}

		/// <summary>
		/// Disposes all dots and gizmos, then asks the manager to build the mesh trails again.
		/// </summary>
		public void Deactivate()
		{
			foreach (Entity trailDot in _trailDots)
			{
				trailDot.Scene = null;
				trailDot.Dispose();
			}
			_trailDots.Clear();
            DeactivateTrail();
			if (Terraforming)
            {
				TrailManager.ResetTerrain();
            }
			TrailManager.CreateMeshTrails(true);
		}

		public void Activate()
		{
			if (Terraforming)
            {
				TrailManager.ResetTerrain();
            }
			UpdateActiveTrail();
		}

		/// <summary>
		/// Clearing the selection through the setters disables the old trail before the list is
		/// swapped.
		/// </summary>
		public void Reload(List<Trail.Trail3D> paths)
		{
			ActivePoint = null;
			ActiveTrail = null;
			DeactivateTrail();
			_trails = paths;
		}

		/// <summary>
		/// The copied point is stored by reference and cloned only when pasted, so edits made after
		/// copying show up in the paste.
		/// </summary>
		private TrailPoint _copyPoint;
		public void KeyPressCheck()
		{
			if (ActivePoint != null)
			{
				if (Input.KeyDown(KeyCode.ControlLeft) && Input.KeyClicked(KeyCode.C))
				{
					_copyPoint = ActivePoint;
				}
				if (Input.KeyDown(KeyCode.ControlLeft) && Input.KeyClicked(KeyCode.V) && _copyPoint != null)
				{
					TrailPoint trailPoint = _copyPoint.Clone();
					var mouse = Helper.GetMouseVector();
					RaycastHit hit = default(RaycastHit);
					// On a hit, the paste goes at the mouse position on objects or terrain within
					// 1000 units. On a miss, the clone is shifted by 10 and keeps the source
					// height. Either way it is inserted after the selected point.
					if (World.Scene.Raycast(mouse.Translation, mouse.Forward * 1000f, RaycastFlags.AllHits, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain), ref hit))
					{
						trailPoint.p = hit.Position.XY;
						AddPoint(trailPoint, _activePoint + 1);
					}
					else
					{
						trailPoint.p += 10;
						trailPoint.HeightOverride = _copyPoint.HeightOverride;
						AddPoint(trailPoint, _activePoint + 1);
					}
				}
				if (Input.KeyClicked(KeyCode.Delete))
				{
					DeletePoint(ActivePoint);
				}
			}
		}

		/// <summary>
		/// Returns a mesh trail as is. Any other trail is wrapped in a new `TrailMesh`, which
		/// replaces it at the same index if the trail is in `_trails`.
		/// </summary>
		public TrailMesh ConvertToMeshTrail(Trail.Trail3D trail3D)
		{
			if (trail3D == null)
			{
				return null;
			}
			if (trail3D is TrailMesh)
			{
				return trail3D as TrailMesh;
			}
			TrailMesh trailMesh = new TrailMesh(trail3D);
			if (_trails.Contains(trail3D))
			{
				_trails.Insert(_trails.IndexOf(trail3D), trailMesh);
				_trails.Remove(trail3D);
				_mapEditor.MainPanel.CreateRightMenu();
			}
			return trailMesh;
		}

		public void CloneActiveTrail()
		{
			if (ActiveTrail != null)
			{
				// The clone gets a name from `GetCloneName`, given every existing trail name. It
				// is appended but not selected.
				Trail3D item = ActiveTrail.Clone(Helper.GetCloneName(ActiveTrail.Name, _trails.Select(x => x.Name).ToList())) as Trail3D;
				_trails.Add(item);
				DebugMessage.Add("cloned " + item.Name);
				_mapEditor.MainPanel.CreateRightMenu();
			}
		}
	}
}
