/*
 * Shows a three-ring rotation gizmo in the map editor and rotates the selected props when a ring
 * is dragged. The constructor builds one ring entity per axis and hooks Update into every battle
 * frame. While no drag is active, Update moves the rings onto the selection and stores that pivot
 * in _startPos. A caller picks a ring with GetInteractionObject and starts a drag with
 * RotateProps(axis), which snapshots the mouse point and the prop transforms. Later frames rotate
 * the props from that snapshot, and RotateProps(-1) ends the drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class PropInteractionRotation
    {
        public static float Editor_Scale = 1;
        /// <summary>
        /// Pivot and axis basis for a drag; it is refreshed every frame while _rotating is false.
        /// </summary>
        private Transform _startPos;
        /// <summary>
        /// _startPos rotated by the current drag angle.
        /// </summary>
        private Transform _newPos;
        /// <summary>
        /// Ring index 0, 1 or 2; it selects both the basis vector and the plane coordinates used
        /// for the angle.
        /// </summary>
        private int _axis;
        private bool _rotating;
        /// <summary>
        /// Prop transforms taken when the drag starts, so each frame rotates from these originals
        /// instead of adding up rotations.
        /// </summary>
        private Dictionary<Prop, Transform> _propStartPos;
        /// <summary>
        /// Mouse hit point at drag start, in pivot-local space, used as the zero angle.
        /// </summary>
        private Vector3 _interactionOffset;

        /// <summary>
        /// Index i holds the ring for axis i, and colors[i] is the base color that
        /// GetInteractionObject restores.
        /// </summary>
        private Entity[] cursor = new Entity[3];
        private uint[] colors = new uint[4];

        public PropInteractionRotation()
        {
            Material mat = Assets.Get<Material>("/mod/adjustment/adjustment_arrow");

            Entity CursorRing = new Entity();
            // Each ring's arc spans the two axis indices other than its own.
            CursorRing.AddModelInstance(SuperKludge.CreateModel(CreateRotationInterface(2, 1), mat, 0xFFFF0000u), Transform.Identity);
            cursor[0] = CursorRing;
            colors[0] = 0xCCFF0000u;

            CursorRing = new Entity();
            CursorRing.AddModelInstance(SuperKludge.CreateModel(CreateRotationInterface(0, 2), mat, 0xFF00FF00u), Transform.Identity);
            cursor[1] = CursorRing;
            colors[1] = 0xFF00FF00u;

            CursorRing = new Entity();
            CursorRing.AddModelInstance(SuperKludge.CreateModel(CreateRotationInterface(0, 1), mat, 0xFF0000FFu), Transform.Identity);
            cursor[2] = CursorRing;
            colors[2] = 0xFF0000FFu;

            foreach (Entity i in cursor)
            {
                // Each entity is finalized before it is attached to the world scene.
                i.EndUpdate();
                i.Scene = World.Scene;
            }

            BattleEvent.BattleFrameStarted(Update);
        }

        /// <summary>
        /// Builds an arc band between the directions of axis1 and axis2 in MAX = 10 segments. Each
        /// segment adds 4 vertices at radius 1 and 0.7 and two triangles, giving 40 vertices and 60
        /// indices.
        /// </summary>
        public static Mesh CreateRotationInterface(int axis1, int axis2)
        {
            Mesh mesh = new Mesh();
            Transform tr = new Transform(new Vector3());
            int MAX = 10;

            uint color = 0xFFFFFFFFu;

            for (int i = 0; i < MAX; i++)
            {
                tr = Transform.Identity;
                // The direction is a linear blend of the two axes. For example, at i = 3 the
                // weights are 0.7 for axis1 and 0.3 for axis2, and LookAt turns that blend into a
                // forward direction.
                tr = tr.LookAt(TransformHelper.Vectors(tr, axis1) * (1 - i / (float) MAX) + TransformHelper.Vectors(tr, axis2) * (i / (float) MAX));
                mesh.Vertices.Add(new MeshVertex {Position = tr.Forward * 1, Color = color});
                mesh.Vertices.Add(new MeshVertex {Position = tr.Forward * .7f, Color = color});

                tr = Transform.Identity;
                tr = tr.LookAt(TransformHelper.Vectors(tr, axis1) * (1 - (i + 1) / (float) MAX) + TransformHelper.Vectors
                                   (tr, axis2) * ((i + 1) / (float) MAX));

                mesh.Vertices.Add(new MeshVertex {Position = tr.Forward * 1, Color = color});
                mesh.Vertices.Add(new MeshVertex {Position = tr.Forward * .7f, Color = color});

                // Quad i uses vertices 4i to 4i+3, split into triangles (0,1,2) and (3,2,1).
                mesh.Indices.Add((uint) (i * 4));
                mesh.Indices.Add((uint) (i * 4 + 1));
                mesh.Indices.Add((uint) (i * 4 + 2));

                mesh.Indices.Add((uint) (i * 4 + 3));
                mesh.Indices.Add((uint) (i * 4 + 2));
                mesh.Indices.Add((uint) (i * 4 + 1));
            }

            mesh.EndUpdate(MeshUpdateFlags.UpdateVertices | MeshUpdateFlags.UpdateIndices
                | MeshUpdateFlags.UpdateStreams);

            return mesh;
        }

        /// <summary>
        /// Every ring is hidden first, so the rings show only when the main tool is active,
        /// rotation mode is on and something is selected.
        /// </summary>
        private void Update(float time)
        {
            foreach (Entity i in cursor)
                Helper.SetVisible(i, false);
            if (BelroTo.MapEditor.ActiveMapTool != MapEditor.MapEditingTools.Main)
                return;
            foreach (Entity c in cursor)
            {
                Helper.SetVisible(c, BelroTo.MapEditor.TransformMode == MapEditor.TransformModeEntry.Rotation);
            }

            List<Prop> selected = BelroTo.MapEditor.Selected;
            if (!selected.Any())
            {
                foreach (Entity c in cursor)
                {
                    Helper.SetVisible(c, false);
                }

                return;
            }

            if (!_rotating)
            {
                Transform t;
                // With several props and an averaged pivot, the pivot is the mean of their
                // translations with no rotation. Otherwise it is the last selected prop's
                // transform with scaling removed.
                if (selected.Count > 1 && BelroTo.MapEditor.GizmoPivotAverage)
                {
                    IEnumerable<Vector3> translations = selected.Select(x => x.Position.Translation);
                    Vector3 center = new Vector3();
                    foreach (Vector3 v in translations)
                    {
                        center += v;
                    }

                    // For example, props at (0,0,0), (2,0,0) and (4,3,0) give a center of (2,1,0).
                    center /= selected.Count;
                    t = new Transform(center);
                }
                else
                    t = selected.Last().Position.ClearScaling();

                // Global mode keeps only the translation, so the rings align with world axes.
                if (BelroTo.MapEditor.GizmoRelationGlobal)
                    t = new Transform(t.Translation);

                foreach (Entity c in cursor)
                {
                    c.Position = t;
                }

                ScaleArrows();

                _startPos = t;
            }

            if (_rotating)
            {
                CheckMovingInput(time);
            }
        }

        /// <summary>
        /// Keeps the rings at a constant on-screen size. It projects the pivot and a point one
        /// camera-right unit away, then divides 0.05 by that screen length. The length is clamped
        /// to at least 0.01, so the size is at most 5; a length of 0.1 gives a size of 0.5.
        /// </summary>
        private void ScaleArrows()
        {
            if (_rotating)
                return;

            Vector3 pos1 = World.View.Project(cursor[0].Position.Translation);
            Vector3 pos2 = World.View.Project(cursor[0].Position.Translation + Camera.ViewerPosition.Right);
            float length = (pos1 - pos2).Length();
            if (length < 0.01f || float.IsNaN(length) || float.IsInfinity(length))
                length = 0.01f;
            float size = 0.05f / length;
            // For each ring, four quarter turns are tried, and the one whose forward is closest to
            // 180° from the camera-to-pivot direction is kept. That turns the arc toward the
            // viewer.
            for (int i = 0; i < 3; i++)
            {
                Transform buf = Camera.ViewerPosition.LookAt(cursor[0].Position.Translation);
                List<int> temp = new List<int> {0, 1, 2};
                temp.Remove(i);
                Transform rotateTo = Transform.CreateLookTo(cursor[0].Position.Translation,
                    TransformHelper.Vectors(cursor[0].Position, temp[0]) + TransformHelper.Vectors(cursor[0].Position, temp[1]),
                    TransformHelper.Vectors(cursor[0].Position, i));
                int resultDeg = -1;
                double deviation = 999;

                for (int q = 0; q < 4; q++)
                {
                    float dev = Math.Abs(GeomHelper.GetAngleDifferenceInDegrees(buf.Forward, rotateTo.Forward) - 180);
                    if (dev < deviation)
                    {
                        resultDeg = q;
                        deviation = dev;
                    }

                    rotateTo = TransformHelper.RotateAxis(rotateTo, 2, Mathf.Radians(90));
                }

                rotateTo = new Transform(new Vector3());
                // The chosen quarter turn is rebuilt about axis i from identity and becomes the
                // ring model's local transform.
                rotateTo = TransformHelper.RotateAxis(rotateTo, i, Mathf.Radians(90 * resultDeg));
                cursor[i].SetModelInstanceTransform(0, rotateTo.Scale(size));

                cursor[i].EndUpdate();
            }

            for (int i = 3; i < cursor.Length; i++)
            {
                cursor[i].SetModelInstanceTransform(0, Transform.Identity.Scale(size * Editor_Scale));
                cursor[i].EndUpdate();
            }
        }

        /// <summary>
        /// Checks the rings from the highest index down and resets each to its base color. The
        /// first ring hit in that order is returned, and only that ring is painted orange when
        /// setColors is true. Returns -1 if the mouse ray hits nothing.
        /// </summary>
        public int GetInteractionObject(out Vector3 position, bool setColors = false)
        {
            position = Vector3.Zero;
            int result = -1;

            int i = cursor.Length;
            while (i-- > 0)
            {
                Entity e = cursor[i];

                Transform? tr = PropsHelper.FindPropIntersection(Helper.GetMouseVector(), e);
                Helper.SetColor(cursor[i], colors[i]);

                if (tr != null)
                {
                    position = tr.Value.Translation;
                    if (setColors)
                    {
                        if (result == -1)
                            Helper.SetColor(cursor[i], GuiColor.DarkOrange.Value);
                    }

                    if (result == -1)
                        result = i;
                }
            }

            return result;
        }

        /// <summary>
        /// An axis of -1 ends the drag. Any other value intersects the mouse ray with the plane
        /// through the pivot whose normal is that axis vector. It stores the hit point locally and
        /// records every selected prop's transform.
        /// </summary>
        public void RotateProps(int axis = -1)
        {
            MapEditor.Log("rotateprops axis " + axis);
            if (axis == -1)
            {
                _rotating = false;
                return;
            }

            _rotating = true;
            _axis = axis;

            _newPos = _startPos;
            Vector3 interactionPoint;
            GeomHelper.LinePlaneIntersection(out interactionPoint, Camera.ViewerPosition.Translation,
                Helper.GetMouseVector().Forward, TransformHelper.Vectors(_startPos, axis), _startPos.Translation);
            _interactionOffset = _startPos.LocalPos(interactionPoint);

            List<Prop> selected = BelroTo.MapEditor.Selected;

            _propStartPos = new Dictionary<Prop, Transform>();
            foreach (Prop p in selected)
            {
                _propStartPos[p] = p.Position;
            }
        }

        /// <summary>
        /// The drag angle is the change in the polar angle of the mouse hit in the plane
        /// perpendicular to _axis, measured from _interactionOffset. For axis 1 the subtraction is
        /// reversed.
        /// </summary>
        private void CheckMovingInput(float time)
        {
            Vector3 to;
            GeomHelper.LinePlaneIntersection(out to, Camera.ViewerPosition.Translation,
                Helper.GetMouseVector().Forward, TransformHelper.Vectors(_startPos, _axis), _startPos.Translation);
            to = _startPos.LocalPos(to);

            float rotateVal = 0;

            if (_axis == 0)
            {
                rotateVal = MathHelper.GetAngle(new Vector2(to.Y, to.Z)) - MathHelper.GetAngle(new Vector2(_interactionOffset.Y, _interactionOffset.Z));
            }
            if (_axis == 1)
            {
                rotateVal = MathHelper.GetAngle(new Vector2(_interactionOffset.X, _interactionOffset.Z))- MathHelper.GetAngle(new Vector2(to.X, to.Z));
            }
            if (_axis == 2)
            {
                rotateVal = MathHelper.GetAngle(new Vector2(to.X, to.Y)) - MathHelper.GetAngle(new Vector2(_interactionOffset.X, _interactionOffset.Y));
            }

            // Snaps the angle to multiples of RotationScaleValue degrees. With a step of 15, 37°
            // gives round(37/15) = 2, which snaps to 30°.
            if (BelroTo.MapEditor.RotationScaleValue != 0)
            {
                float translateValue = 1f / BelroTo.MapEditor.RotationScaleValue;
                rotateVal = Mathf.Radians(Mathf.Round(Mathf.Degrees(rotateVal) * translateValue) / translateValue);
            }

            // The rotation always starts from _startPos, so the angle is absolute for the whole
            // drag.
            _newPos = TransformHelper.RotateAxis(_startPos, _axis, rotateVal);
            SetCursorPos(true);   
        }

        /// <summary>
        /// Each prop's start transform is expressed relative to _startPos and then re-parented to
        /// _newPos, so props orbit the pivot and turn with it. Every selected prop must have been
        /// recorded by RotateProps, or the dictionary indexer throws.
        /// </summary>
        private void SetCursorPos(bool moveSelected)
        {
            foreach (Entity i in cursor)
            {
                i.Position = _newPos;
            }

            if (moveSelected)
            {
                foreach (Prop p in BelroTo.MapEditor.Selected)
                {
                    Transform tr = p.Position;
                    tr = _startPos.Local(_propStartPos[p]);
                    tr = _newPos.Parent(tr);

                    tr = TransformHelper.CleanPosition(tr);
                    p.Position = tr;

                    // The props framer is told about each moved prop.
                    BelroTo.MapEditor.PropsFramer.UpdateProp(p);
                }
            }
        }

        /// <summary>
        /// Visibility set here lasts only until the next Update, which recomputes it.
        /// </summary>
        public void Show(bool show)
        {
            foreach (Entity entity in cursor)
            {
                Helper.SetVisible(entity, show);
            }
        }
    }
}
