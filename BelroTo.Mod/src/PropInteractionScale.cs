/*
 * Drives a scale gizmo for the selected map props, made of four cursor entities: three axis arrows
 * and a centre cube. The entities are created once, and Update runs every battle frame. While
 * idle, Update places the gizmo at the first selected prop or at the average position, sizes it to
 * a constant on-screen size, and stores that pose in _startScale. GetInteractionObject returns a
 * handle index, which is the kind of index ScaleProps takes to start a drag and snapshot every
 * selected prop. CheckScalingInput then turns mouse movement into a scale factor each frame.
 * ScaleProps(-1) commits the result and ends the drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	public class PropInteractionScale
	{
		/// <summary>
		/// Gizmo pose with scaling cleared, captured only while idle. During a drag it stays fixed
		/// and serves as the local frame for all the drag math.
		/// </summary>
		private Transform _startScale;
		/// <summary>
		/// Per-axis factor for the current drag, where 1 means unchanged. It is multiplied into
		/// each prop's starting scaling.
		/// </summary>
		private Vector3 _newScale;
		/// <summary>
		/// Dragged handle: 0 to 2 are the X, Y and Z arrows, and 3 is the cube, which scales
		/// uniformly.
		/// </summary>
		private int _axis;
		private bool _scaling;
		/// <summary>
		/// Transforms captured at drag start. UpdateProps recomputes from these every frame, so the
		/// per-frame factors never compound.
		/// </summary>
		private Dictionary<Prop, Transform> _propStartPos;
		/// <summary>
		/// Grab point in gizmo-local space at drag start; later offsets are divided by it to form a
		/// ratio.
		/// </summary>
		private Vector3 _scaleOffset;
		/// <summary>
		/// Indices 0 to 2 are the arrows and 3 is the cube; the colors array follows the same
		/// indexing.
		/// </summary>
		private readonly Entity[] cursor = new Entity[4];
		private readonly uint[] colors = new uint[4];
		public static float Editor_Scale = 1;

		public PropInteractionScale()
		{
			cursor[0] = Assets.Get<Blueprint>("/mod/adjustment/Arrow_X/Arrow_X").CreateEntity();
			cursor[1] = Assets.Get<Blueprint>("/mod/adjustment/Arrow_Y/Arrow_Y").CreateEntity();
			cursor[2] = Assets.Get<Blueprint>("/mod/adjustment/Arrow_Z/Arrow_Z").CreateEntity();
			cursor[3] = Assets.Get<Blueprint>("/mod/adjustment/Cube/Cube").CreateEntity();
			colors[0] = 4294901760U;
			colors[1] = 4278255360U;
			colors[2] = 4278190335U;
			colors[3] = uint.MaxValue;
			for (int index = 0; index < cursor.Length; ++index)
			{
				cursor[index].Scene = World.Scene;
				Entity cur = cursor[index];
				int modelIndex = 0;
				Transform transform = Transform.Identity;
				// The cube starts at a fifth of arrow size, and ScaleArrows keeps that ratio.
				Vector3 scaling = new Vector3(index == 3 ? 0.2f : 1f);
				cur.SetModelInstanceTransform(modelIndex, transform.Scale(scaling));
				Helper.SetColor(cursor[index], colors[index]);
			}
			// Registers Update so the gizmo follows the selection every battle frame.
			BattleEvent.BattleFrameStarted(Update);
		}

		private void Update(float time)
		{
			// Hides everything first, so any early return leaves the gizmo hidden.
			foreach (Entity ent in cursor)
				Helper.SetVisible(ent, false);
			if (BelroTo.MapEditor.ActiveMapTool != MapEditor.MapEditingTools.Main)
				return;
			List<Prop> selected = BelroTo.MapEditor.Selected;
			if (!selected.Any())
			{
				foreach (Entity ent in cursor)
					Helper.SetVisible(ent, false);
			}
			else
			{
				for (int index = 0; index < cursor.Length; ++index)
				{
					Entity cur = cursor[index];
					// All four handles show for a single prop. With several props selected, only
					// index 2 and the cube show. In every case they show only in Scale mode.
					if (selected.Count <= 1 || index >= 2)
						Helper.SetVisible(cur, BelroTo.MapEditor.TransformMode == MapEditor.TransformModeEntry.Scale);
				}
				// The pose is rederived only while not dragging, which keeps _startScale fixed as
				// the reference frame during a drag.
				if (!_scaling)
				{
					Transform _newPos;
					if (selected.Count > 1 && BelroTo.MapEditor.GizmoPivotAverage)
					{
						IEnumerable<Vector3> source = selected.Select(x => x.Position.Translation);
						Vector3 averagePos = new Vector3();
						foreach (Vector3 position in source)
							averagePos += position;
						// Example: props at x=0 and x=4 put the pivot at x=2.
						averagePos /= selected.Count;
						_newPos = new Transform(averagePos).ClearScaling();
					}
					else
						_newPos = selected.First().Position.ClearScaling();
					// Global relation drops the rotation, so the gizmo aligns with world axes.
					if (BelroTo.MapEditor.GizmoRelationGlobal)
						_newPos = new Transform(_newPos.Translation);
					foreach (Entity ent in cursor)
						ent.Position = _newPos;
					ScaleArrows();
					_startScale = _newPos;
				}
				if (!_scaling)
					return;
				CheckScalingInput(time);
			}
		}

		private void ScaleArrows()
		{
			if (_scaling)
				return;
			// Projects the gizmo origin and a point one unit to the viewer's right. The screen
			// distance between them shows how large one world unit appears.
			Vector3 p1 = World.View.Project(cursor[0].Position.Translation);
			Vector3 p2 = World.View.Project(cursor[0].Position.Translation + Camera.ViewerPosition.Right);
			float screenLength = (p1 - p2).Length();
			// The clamp keeps the division below finite when the projection degenerates.
			if (screenLength < 0.01f || float.IsNaN(screenLength) || float.IsInfinity(screenLength))
				screenLength = 0.01f;
			// Example: if one world unit spans 0.1 on screen, arrowScale is 0.5, so the arrows
			// keep a constant apparent size.
			float arrowScale = 0.05f / screenLength;
			for (int index = 0; index < cursor.Length; ++index)
			{
				Entity cur = cursor[index];
				int modelIndex = 0;
				Transform transform = Transform.Identity;
				Vector3 scaling = new Vector3(index == 3 ? arrowScale * 0.2f : arrowScale);
				cur.SetModelInstanceTransform(modelIndex, transform.Scale(scaling));
				cursor[index].EndUpdate(EntityUpdateFlags.ModelInstanceTransform);
			}
		}

		/// <summary>
		/// Walks the cursor array from last to first and resets each entity to its base colour. It
		/// returns the first index hit, which is the highest index, or -1. The position comes from
		/// the last hit in the walk, which is the lowest hit index. With setColors, the returned
		/// handle is tinted dark orange.
		/// </summary>
		public int GetInteractionObject(out Vector3 position, bool setColors = false)
		{
			position = Vector3.Zero;
			int hitIndex = -1;
			int index = cursor.Length;
			while (index-- > 0)
			{
				Entity ent = cursor[index];
				Transform? propIntersection = PropsHelper.FindPropIntersection(Helper.GetMouseVector(), ent);
				Helper.SetColor(cursor[index], colors[index]);
				if (propIntersection.HasValue)
				{
					position = propIntersection.Value.Translation;
					if (setColors && hitIndex == -1)
						Helper.SetColor(cursor[index], GuiColor.DarkOrange.Value);
					if (hitIndex == -1)
						hitIndex = index;
				}
			}
			return hitIndex;
		}

		/// <summary>
		/// An axis of -1 commits the current scale and ends the drag; any other value starts a drag
		/// on that handle.
		/// </summary>
		public void ScaleProps(int axis = -1)
		{
			MapEditor.Log("moveprops axis " + axis);
			if (axis == -1)
			{
				UpdateProps(true);
				_scaling = false;
			}
			else
			{
				_scaling = true;
				_axis = axis;
				_newScale = new Vector3(0f, 0f, 0f);
				int perpendicularAxis;
				// The cube picks its plane through axis 0, the same choice CheckScalingInput
				// makes.
				if (axis == 3)
					perpendicularAxis = CalculatePerpendicularAxis(0, _startScale);
				else
					perpendicularAxis = CalculatePerpendicularAxis(_axis, _startScale);
				// Intersects the view ray with a plane built from the chosen axis vector and the
				// gizmo origin. The hit point is then stored relative to the gizmo.
				GeomHelper.LinePlaneIntersection(out _scaleOffset, Camera.ViewerPosition.Translation, Helper.GetMouseVector().Forward, TransformHelper.Vectors(_startScale, perpendicularAxis), _startScale.Translation);
				_scaleOffset = _startScale.LocalPos(_scaleOffset);
				List<Prop> selected = BelroTo.MapEditor.Selected;
				_propStartPos = new Dictionary<Prop, Transform>();
				foreach (Prop key in selected)
					_propStartPos[key] = key.Position;
			}
		}

		/// <summary>
		/// Among the axes other than _axis, picks the one whose angle to the view direction is
		/// nearest 90 or 270 degrees, then returns the remaining third axis. Example: with _axis 0
		/// and the camera looking along Z, Y is at 90 degrees, so the method returns 2.
		/// </summary>
		public static int CalculatePerpendicularAxis(int _axis, Transform _newPos)
		{
			int closestAxis = -1;
			int perpendicularAxis = -1;
			// Starts above any difference in degrees, so the first comparison wins.
			float smallestDifference = 361f;
			for (int vectorID = 0; vectorID < 3; ++vectorID)
			{
				float angleDifferenceInDegrees = GeomHelper.GetAngleDifferenceInDegrees(Camera.ViewerPosition.Forward, TransformHelper.Vectors(_newPos, vectorID));
				if (_axis != vectorID)
				{
					for (int index = 90; index <= 270; index += 180)
					{
						float difference = MathHelper.DifferenceBetweenDegrees(angleDifferenceInDegrees, index);
						if (difference < smallestDifference)
						{
							closestAxis = vectorID;
							smallestDifference = difference;
							List<int> list = new List<int>()
							{
								0,
								1,
								2
							};
							// Because closestAxis differs from _axis, removing both leaves exactly
							// one axis.
							list.Remove(_axis);
							list.Remove(closestAxis);
							perpendicularAxis = list.First();
						}
					}
				}
			}
			return perpendicularAxis;
		}

		private void CheckScalingInput(float time)
		{
			Transform mouseVector = Helper.GetMouseVector();
			// This local shadows the field: it holds the plane axis, while this._axis is still the
			// dragged handle.
			int _axis;
			if (this._axis == 3)
				_axis = CalculatePerpendicularAxis(0, _startScale);
			else
				_axis = CalculatePerpendicularAxis(this._axis, _startScale);
			Vector3 intersection;
			GeomHelper.LinePlaneIntersection(out intersection, mouseVector.Translation, mouseVector.Forward, TransformHelper.Vectors(_startScale, _axis), _startScale.Translation);
			// Drag offset in gizmo-local space, measured from the grab point.
			Vector3 _newPos = _startScale.LocalPos(intersection) - _scaleOffset;
			// Keeps only the component along the dragged axis.
			if (this._axis == 0)
			{
				_newPos.Y = 0f;
				_newPos.Z = 0f;
			}
			if (this._axis == 1)
			{
				_newPos.X = 0f;
				_newPos.Z = 0f;
			}
			if (this._axis == 2)
			{
				_newPos.X = 0f;
				_newPos.Y = 0f;
			}
			if (this._axis == 3)
			{
				// A cube drag reads the local X offset, damped by a factor of 100.
				_newPos.X /= 100f;
				_newPos.Y = 0f;
				_newPos.Z = 0f;
			}
			float inverseStep = 1f / BelroTo.MapEditor.MovementScaleValue;
			// Snapping happens only in local relation with a non-zero step. Example: a step of 0.5
			// turns 1.3 into 2.6, which rounds to 3 and halves to 1.5.
			if (!BelroTo.MapEditor.GizmoRelationGlobal && BelroTo.MapEditor.MovementScaleValue != 0f)
				_newPos = Mathv.Round(_newPos * inverseStep) / inverseStep;
			// Example: grabbing at local x=2 and dragging 2 further gives an X factor of 2. A
			// component that is zero in both values gives NaN, which is reset to 1 below.
			_newScale = _newPos / _scaleOffset + new Vector3(1f);
			if (float.IsNaN(_newScale.X))
				_newScale.X = 1f;
			if (float.IsNaN(_newScale.Y))
				_newScale.Y = 1f;
			if (float.IsNaN(_newScale.Z))
				_newScale.Z = 1f;
			// The cube applies the absolute X factor to all three axes.
			if (this._axis == 3)
			{
				float x = _newScale.X;
				if (x < 0)
					x = -x;
				_newScale.X = x;
				_newScale.Y = x;
				_newScale.Z = x;
			}
			UpdateProps(false);
		}

		/// <summary>
		/// Recomputes every selected prop from its snapshot. When finalise is true, it also pushes
		/// the scaling update to the entity.
		/// </summary>
		private void UpdateProps(bool finalise)
		{
			// Holds the gizmo at its start pose during the drag.
			foreach (Entity ent in cursor)
				ent.Position = _startScale;
			List<Prop> selected = BelroTo.MapEditor.Selected;
			// A single prop is rescaled in place, keeping its current translation and rotation.
			if (selected.Count == 1)
			{
				foreach (Prop propData in selected)
				{
					Transform transform = propData.Position;
					if (!_propStartPos.ContainsKey(propData))
						MapEditor.Log("ERRORERROR: propinteractionmovement not set");

					Vector3 newScaling = _propStartPos[propData].Scaling * _newScale;

					// Floors each component at 0.001, so a drag past the grab origin cannot
					// collapse or mirror the prop.
					if (newScaling.X <= 0)
						newScaling.X = 0.001f;
					if (newScaling.Y <= 0)
						newScaling.Y = 0.001f;
					if (newScaling.Z <= 0)
						newScaling.Z = 0.001f;

					propData.Position = transform.ReplaceScaling(newScaling);

					if (finalise)
						propData.Entity.EndUpdate(EntityUpdateFlags.Scaling);
					BelroTo.MapEditor.PropsFramer.UpdateProp(propData);
				}
			}
			else
			{
				// With several props, each offset from the pivot is scaled in gizmo space, so the
				// props spread out or gather while they resize.
				foreach (Prop propData in selected)
				{
					Transform transform = _propStartPos[propData];

					// Example: a prop 3 units along local X with an X factor of 2 moves to 6
					// units.
					Vector3 transformTranslation = _startScale.LocalPos(transform.Translation);
					transformTranslation = transformTranslation * _newScale;
					transform = transform.ReplaceTranslation(_startScale.ParentPos(transformTranslation));

					if(!_propStartPos.ContainsKey(propData))
						MapEditor.Log("ERRORERROR: propinteractionmovement not set");

					propData.Position = transform;
					Vector3 newScaling = _propStartPos[propData].Scaling * _newScale;

					if (newScaling.X <= 0)
						newScaling.X = 0.001f;
					if (newScaling.Y <= 0)
						newScaling.Y = 0.001f;
					if (newScaling.Z <= 0)
						newScaling.Z = 0.001f;

					propData.Position = transform.ReplaceScaling(newScaling);

					if (finalise)
						propData.Entity.EndUpdate(EntityUpdateFlags.Scaling);
					BelroTo.MapEditor.PropsFramer.UpdateProp(propData);
				}
			}
		}

		/// <summary>
		/// Shows or hides all four cursor entities together.
		/// </summary>
		public void Show(bool show)
		{
			foreach (Entity ent in cursor)
				Helper.SetVisible(ent, show);
		}
	}
}
