/*
 * Shows a move gizmo of three axis arrows and a centre cube at the selected props and drags the
 * selection with the mouse. Each battle frame Update hides or places the gizmo; while no drag is
 * active it follows the selection and is rescaled to a constant screen size. GetInteractionObject
 * reports the part under the mouse, and MoveProps with that index starts a drag, while -1 ends it.
 * During a drag CheckMovingInput projects the mouse onto a plane and snaps the result, and
 * SetCursorPos moves the gizmo and every selected prop by the same offset from the positions
 * recorded at drag start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class PropInteractionMovement
    {
        /// <summary>
        /// Indices 0 to 2 are the X, Y and Z arrows and 3 is the free-move cube; the same index is
        /// the axis number used by MoveProps, _axis and colors.
        /// </summary>
        private Entity[] cursor = new Entity[4];
        private Transform _startPos;
        private Transform _newPos;
        private uint[] colors = new uint[4];
        private int _axis;
        private bool _moving = false;
        private Dictionary<Prop, Transform> _propStartPos;
        private Vector3 _interactionOffset;
        public static float Editor_Scale = 1;

        public PropInteractionMovement()
        {
            cursor[0] = Assets.Get<Blueprint>("/mod/adjustment/Arrow_X/Arrow_X").CreateEntity();
            cursor[1] = Assets.Get<Blueprint>("/mod/adjustment/Arrow_Y/Arrow_Y").CreateEntity();
            cursor[2] = Assets.Get<Blueprint>("/mod/adjustment/Arrow_Z/Arrow_Z").CreateEntity();
            cursor[3] = Assets.Get<Blueprint>("/mod/adjustment/Cube/Cube").CreateEntity();

            colors[0] = 0xffff0000; //r1g0b0
            colors[1] = 0xff00ff00; //r0g1b0
            colors[2] = 0xff0000ff; //r0g0b1
            colors[3] = 0xffffffff; //r1g1b1

            for (int i=0; i < cursor.Length; i++) {
                cursor[i].Scene = World.Scene;
                cursor[i].SetModelInstanceTransform(0, Transform.Identity.Scale(((i == 3 ? 0.2f : 1) * Editor_Scale)));
                Helper.SetColor(cursor[i], colors[i]);
            }

            BattleEvent.BattleFrameStarted(Update);
        }

        private void Update(float time)
        {
            // Everything is hidden first, so any early return below leaves the gizmo invisible.
            foreach (var c in cursor) Helper.SetVisible(c, false);

            if (MapEditor.This.ActiveMapTool != MapEditor.MapEditingTools.Main) return;
            foreach (var c in cursor) Helper.SetVisible(c, MapEditor.This.TransformMode == MapEditor.TransformModeEntry.Movement);

            var selected = MapEditor.This.Selected;
            if (!selected.Any())
            {
                foreach (var c in cursor) Helper.SetVisible(c, false);
                return;
            }

            if (!_moving) {
                Transform g;
                //cursor position to either global pivot, local pivot or lowest prop's position
                if (selected.Count() > 1 && MapEditor.This.GizmoPivotAverage) {
                    var poss = selected.Select(x => x.Position.Translation);
                    var avgpos = new Vector3();
                    foreach (var pos in poss) avgpos += pos;
                    avgpos /= selected.Count;
                    g = new Transform(avgpos);
                } else g = selected.First().Position.ClearScaling();

                if (MapEditor.This.GizmoRelationGlobal) g = new Transform(g.Translation); //if global, center to capital

                foreach (var c in cursor) c.Position = g;
                ScaleArrows();

                _startPos = g;
            }

            if (_moving) CheckMovingInput(time);
        }

        /// <summary>
        /// Projects the gizmo centre and a point one unit to the camera's right onto the screen;
        /// their distance is how large one world unit appears, so 0.05 / distance keeps the arrows
        /// a constant screen size. A distance of 0.5 gives 0.1 (cube 0.02); tiny, NaN or infinite
        /// distances are clamped to 0.01, capping the scale at 5.
        /// </summary>
        private void ScaleArrows()
        {
            if (_moving) return;
            var zeroPixel = World.View.Project(cursor[0].Position.Translation);
            var onePixel = World.View.Project(cursor[0].Position.Translation + Camera.ViewerPosition.Right);
            var distance = (zeroPixel- onePixel).Length();
            if (distance < 0.01f || float.IsNaN(distance) || float.IsInfinity(distance)) distance = 0.01f;
            var scale = 0.05f/distance;
            for (int i = 0; i < cursor.Length; i++) {
                cursor[i].SetModelInstanceTransform(0, Transform.Identity.Scale((i == 3 ? scale*0.2f : scale) * Editor_Scale));
                cursor[i].EndUpdate(EntityUpdateFlags.Transform);
            }
        }

        /// <summary>
        /// Tests the mouse ray against the parts from the cube (3) down to the X arrow (0), and the
        /// first hit in that order is returned, so the cube wins over the arrows; -1 means none.
        /// Each part gets its own colour back and only the returned one turns orange when setColors
        /// is set. position is overwritten by each hit, so it ends as the hit point of the
        /// lowest-index part hit.
        /// </summary>
        public int GetInteractionObject(out Vector3 position, bool setColors = false)
        {
            position = Vector3.Zero;

            var objectIntersected = -1;
            var i = cursor.Length;

            while (i-- > 0)
            {
                var arrow = cursor[i];
                var t = PropsHelper.FindPropIntersection(Helper.GetMouseVector(), arrow, -1);
                Helper.SetColor(cursor[i], colors[i]); //resetting color

                if (t.HasValue)
                {
                    position = t.Value.Translation;
                    if (setColors && objectIntersected == -1) Helper.SetColor(cursor[i], GuiColor.DarkOrange.Value);
                    if (objectIntersected == -1) objectIntersected = i;
                }
            }

            return objectIntersected;
        }

        /// <summary>
        /// Axis -1 ends the drag and pushes a physics update for each selected prop; any other
        /// value starts a drag along that axis.
        /// </summary>
        public void MoveProps(int axis = -1)
        {
            MapEditor.Log("moveprops axis "+axis);
            var props = MapEditor.This.Selected;
            if (axis == -1)
            {
                _moving = false;
                foreach (var prop in props) {
                    prop.Entity.EndUpdate(EntityUpdateFlags.Physics);
                }
            } else {
                _moving = true;
                _axis = axis;
                _newPos = _startPos;

                // The offset is where the mouse ray meets the drag plane, in gizmo-local
                // coordinates, and CheckMovingInput subtracts it so the selection moves by the
                // mouse's change instead of jumping to the grabbed point. The cube uses a plane
                // facing the camera, and an arrow uses a plane that contains the arrow.
                if(axis == 3) {
                    GeomHelper.LinePlaneIntersection(out _interactionOffset, Camera.ViewerPosition.Translation, Helper.GetMouseVector().Forward, Camera.ViewerPosition.Forward, _startPos.Translation);
                    _interactionOffset = _startPos.LocalPos(_interactionOffset);
                } else {
                    var other = CalculatePerpendicularAxis(_axis, _newPos);
                    GeomHelper.LinePlaneIntersection(out _interactionOffset, Camera.ViewerPosition.Translation, Helper.GetMouseVector().Forward, TransformHelper.Vectors(_startPos, other), _startPos.Translation);
                    _interactionOffset = _startPos.LocalPos(_interactionOffset);
                }

                //fill prop start position data
                _propStartPos = new Dictionary<Prop, Transform>();
                foreach (var prop in props) {
                    _propStartPos[prop] = prop.Position;
                }
            }
        }

        /// <summary>
        /// Of the two axes other than _axis, picks the one closest to 90 or 270 degrees from the
        /// camera's forward, which is the one lying most across the view, and returns the remaining
        /// axis as the drag plane's normal. When dragging X (0) while looking straight down, Y is
        /// about 90 and Z about 180, so Y is picked and Z is returned, giving a horizontal plane.
        /// </summary>
        public static int CalculatePerpendicularAxis(int _axis, Transform _newPos)
        {
            var parallelAxis = -1;
            int perpendicularAxis = -1;
            var currentAngle = 361f;

            //finding perpendicular axis to arrow direction
            for (int axis = 0; axis < 3; axis++)
            {
                //too straight angle
                var diff = GeomHelper.GetAngleDifferenceInDegrees(Camera.ViewerPosition.Forward, TransformHelper.Vectors(_newPos, axis));
                if (_axis != axis)
                {
                    for (int i = 90; i <= 270; i += 180)
                    {
                        var xdiff = MathHelper.DifferenceBetweenDegrees(diff, i);
                        if (xdiff < currentAngle)
                        {
                            parallelAxis = axis;
                            currentAngle = xdiff;
                            var remaining = new List<int>() { 0, 1, 2 };
                            remaining.Remove(_axis);
                            remaining.Remove(parallelAxis);
                            perpendicularAxis = remaining.First();
                        }
                    }
                }
            }

            return perpendicularAxis;
        }

        private void CheckMovingInput(float time)
        {
            var mouseVec = Helper.GetMouseVector();
            Vector3 newPosLocalf;

            RaycastHit hit = default(RaycastHit);

            // With either Alt key the cube follows the static geometry under the mouse, falling
            // back to the camera-facing plane when the ray hits nothing.
            if (_axis == 3) {
                //cube moving - use camera forward as plane vector
                if (!Input.KeyDown(KeyCode.LeftAlt) && !Input.KeyDown(KeyCode.RightAlt)) GeomHelper.LinePlaneIntersection(out newPosLocalf, Camera.ViewerPosition.Translation, Helper.GetMouseVector().Forward, Camera.ViewerPosition.Forward, _startPos.Translation);
                else if (World.Scene.Raycast(Camera.ViewerPosition.Translation, Helper.GetMouseVector().Forward * 99999f, RaycastFlags.StaticGeometry, MapEditor.PropsQueryFilter, ref hit))
                    newPosLocalf = hit.Position;
                else GeomHelper.LinePlaneIntersection(out newPosLocalf, Camera.ViewerPosition.Translation, Helper.GetMouseVector().Forward, Camera.ViewerPosition.Forward, _startPos.Translation);
            } else {
                var other = CalculatePerpendicularAxis(_axis, _newPos);
                GeomHelper.LinePlaneIntersection(out newPosLocalf, mouseVec.Translation, mouseVec.Forward, TransformHelper.Vectors(_startPos, other), _startPos.Translation);
            }

            // Below, the other axes are zeroed so an arrow drag stays on its own axis; the cube
            // (3) keeps all three.
            newPosLocalf = _startPos.LocalPos(newPosLocalf) - _interactionOffset;

            if (_axis == 0) {
                newPosLocalf.Y = 0;
                newPosLocalf.Z = 0;
            }
            if (_axis == 1) {
                newPosLocalf.X = 0;
                newPosLocalf.Z = 0;
            }
            if (_axis == 2) {
                newPosLocalf.X = 0;
                newPosLocalf.Y = 0;
            }

            //scaling and rounding newplocalf
            var magn = 1f / MapEditor.This.MovementScaleValue;
            if (!MapEditor.This.GizmoRelationGlobal && MapEditor.This.MovementScaleValue != 0)
                newPosLocalf = Mathv.Round(newPosLocalf * magn) / magn;
            
            var rot = _startPos.Rotation;
            newPosLocalf = rot.Parent(newPosLocalf);
            _newPos = _startPos.Translate(newPosLocalf);
            if (MapEditor.This.GizmoRelationGlobal && MapEditor.This.MovementScaleValue != 0) {
                var pos = _newPos.Translation;
                if (newPosLocalf.X != 0) pos.X = Mathf.Round(pos.X * magn) / magn;
                if (newPosLocalf.Y != 0) pos.Y = Mathf.Round(pos.Y * magn) / magn;
                if (newPosLocalf.Z != 0) pos.Z = Mathf.Round(pos.Z * magn) / magn;
                _newPos = _newPos.ReplaceTranslation(pos);
            }

            // Left Alt keeps the start position's height above the ground at the new spot, while
            // Right Alt places it on the ground.
            if (Input.KeyDown(KeyCode.LeftAlt))
            {
                //on ground above or under now
                var h = _startPos.Translation.Z - TerrainHelper.GetGroundHeight(World.Scene, _startPos.Translation);
                _newPos = TransformHelper.GetAlignedToGround(_newPos).TranslateZ(h);
            }
            else if(Input.KeyDown(KeyCode.RightAlt))
            {
                //only align to ground
                _newPos = TransformHelper.GetAlignedToGround(_newPos);
            }

            SetCursorPos(true);
        }

        private void SetCursorPos(bool moveSelected)
        {
            foreach (var arrow in cursor) arrow.Position = _newPos;
            if(moveSelected)
            {
                var props = MapEditor.This.Selected;
                // Each prop gets its start translation minus delta, so it moves as far as the
                // gizmo while keeping its current rotation and scale. A prop missing from
                // _propStartPos is logged, and then the dictionary indexer throws.
                var delta = _startPos.Translation - _newPos.Translation;
                foreach(var p in props)
                {
                    var oldT = p.Position;
                    if (!_propStartPos.ContainsKey(p)) MapEditor.Log("ERRORERROR: propinteractionmovement not set");
                    p.Position = oldT.ReplaceTranslation(_propStartPos[p].Translation - delta);

                    MapEditor.This.PropsFramer.UpdateProp(p);
                }
            }
        }

        public void Show(bool show)
        {
            foreach (var c in cursor) Helper.SetVisible(c, show);
        }
    }
}
