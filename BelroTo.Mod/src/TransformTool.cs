/*
 * Runs an on-screen gizmo that drags a Transform in the map editor, moving it along an axis or
 * freely, or turning it around an axis. The constructor builds two entities, one with three arrows
 * and a cube and one with three rings, and hooks Update onto World.FrameStarted until Remove
 * unhooks it. Each frame, Update resizes the handles, hit-tests the mouse and then applies the
 * active drag. The fields _axis and _active carry a drag from the click to the release of the left
 * button. The OnTransformActivate, OnTransformActive and OnTransformFinished callbacks let the
 * owner veto a drag, replace each intermediate result and receive the final transform.
 */
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public class TransformTool
    {
        public TransformTool(Transform position, bool disableVertical = false, bool disableRotating = false)
        {
            // The placeholder model is static and built only once, by the first instance, and
            // every later instance shares it. It fills handle slots that are switched off, so that
            // the model instance indices stay fixed: 0 to 2 for the axes and 3 for the cube.
            if (_emptyModel == null)
            {
                _emptyModel = new Model();
                _emptyModel.AddLod(new Vector2(0, 0));
                _emptyModel.AddPart(0, new Mesh(), Assets.Get<Material>("/core/default"), uint.MaxValue);
            }

            _disableVertical        = disableVertical;
            // Ground alignment starts on only for tools that cannot move vertically, and callers
            // may change it afterwards.
            AlignToGround           = _disableVertical;
            // This assignment must come before CreateRotationEntity, which reads _disableRotating
            // to decide whether the third ring is real or a placeholder.
            _disableRotating        = disableRotating;
            _movementEntity         = CreateMovementEntity(disableVertical);
            _rotationEntity         = CreateRotationEntity(disableVertical);
            // The entities are created first, so this setter can place them as well as store the
            // transform.
            Position                = position;
            
            World.FrameStarted += Update;
        }

        private Transform _realPosition         = Transform.Identity;
        private bool _visible                   = true;
        public bool AlignToGround               = true;
        private readonly bool _disableVertical  = true;
        private readonly bool _disableRotating  = true;

        /// <summary>
        /// Outside a MapEditor, the editor-backed properties fall back to neutral values: local
        /// relation, no movement snapping, no rotation snapping and Movement mode.
        /// </summary>
        private bool _gizmoRelationGlobal =>
            BelroTo.Game is MapEditor mapEditor && mapEditor.GizmoRelationGlobal;

        private float _movementScaleValue =>
            !(BelroTo.Game is MapEditor mapEditor) ? 0f : mapEditor.MovementScaleValue;

        private float _rotationScaleValue =>
            !(BelroTo.Game is MapEditor mapEditor) ? 0f : mapEditor.RotationScaleValue;

        private MapEditor.TransformModeEntry TransformMode =>
            !(BelroTo.Game is MapEditor mapEditor) ? MapEditor.TransformModeEntry.Movement : mapEditor.TransformMode;

        private Transform _position
        {
            set
            {
                // While _realPosition is still Identity (its initial value), the first assignment
                // is taken whole, rotation included. Later assignments in global relation mode
                // replace only the translation.
                if (_realPosition.Equals(Transform.Identity)) _realPosition = value;
                if (_gizmoRelationGlobal)
                {
                    _realPosition = _realPosition.ReplaceTranslation(value.Translation);
                    return;
                }
                _realPosition = value;
            }
            get
            {
                // In global relation mode, the getter drops the rotation, so axis handles and drag
                // planes line up with the world axes and not with the object's own axes.
                if (_gizmoRelationGlobal)
                    return new Transform(_realPosition.Translation);
                return _realPosition;
            }
        }

        public float    Scale            = 1f;
        /// <summary>
        /// One tint per handle index: 0 to 2 for the axis arrows and rings, and 3 for the cube.
        /// </summary>
        private uint[]  _colors          = {0xFFFF0000, 0xFF00FF00, 0xFF0000FF, 0xFFFFFFFF};
        /// <summary>
        /// The timestamp is static, so IsHovered reports a hover by any instance within the last
        /// half second of World.Time.
        /// </summary>
        private static float _isHovered  = 0f;
        public static bool IsHovered     => _isHovered > World.Time - 0.5;
        /// <summary>
        /// If this callback returns false, the click is not handled. Null, or no callback at all,
        /// allows it.
        /// </summary>
        public Func<bool?> OnHover;

        public bool Visible
        {
            set
            {
                _visible = value;
                // When vertical movement is disabled, both entities show together: the X and Y
                // arrows, the cube and the single ring for index 2.
                Helper.SetVisible(_movementEntity, value && (_movement || _disableVertical));
                Helper.SetVisible(_rotationEntity, value && (!_movement || _disableVertical));
            }
            get
            {
                return _visible;
            }
        }

        private bool _movement;
        public bool Movement
        {
            set
            {
                // A tool with vertical movement disabled stays in movement mode for good and keeps
                // both entities visible, because its only ring (index 2) sits beside the arrows.
                if (_disableVertical)
                {
                    _movement = true;
                    Helper.SetVisible(_movementEntity, true);
                    Helper.SetVisible(_rotationEntity, true);
                    return;
                }
                _movement = value;
                Helper.SetVisible(_movementEntity, _movement);
                Helper.SetVisible(_rotationEntity, !_movement);
            }
            get
            {
                return _movement;
            }
        }

        public Transform Position
        {
            get { return _position; }
            set 
            { 
                _position = value;
                // The null check covers the state after Remove. The entities receive the full
                // value, even when the global relation getter reports only its translation.
                if (_movementEntity == null || _rotationEntity == null) return;

                _movementEntity.Position = value;
                _rotationEntity.Position = value;
            }
        }

        protected static Model _emptyModel;

        private Entity CreateRotationEntity(bool disableVertical)
        {
            var entity = new Entity();

            var material =  Assets.Get<Material>(
                "/mod/adjustment/adjustment_arrow");
            
            // The first two rings are real only when vertical movement is allowed. Each ring's
            // tint is reapplied by the loop below, using the same index order.
            if (!disableVertical)
            {
                entity.AddModelInstance(SuperKludge.CreateModel(PropInteractionRotation.CreateRotationInterface(2, 1), material, _colors[0]),
                    Transform.Identity);
                entity.AddModelInstance(SuperKludge.CreateModel(PropInteractionRotation.CreateRotationInterface(0, 2), material, _colors[1]),
                    Transform.Identity);
            }
            else
            {
                entity.AddModelInstance(_emptyModel, Transform.Identity);
                entity.AddModelInstance(_emptyModel, Transform.Identity);
            }

            if (!_disableRotating)
            {
                entity.AddModelInstance(SuperKludge.CreateModel(PropInteractionRotation.CreateRotationInterface(0, 1), material, _colors[2]),
                    Transform.Identity);
            }
            else
            {
                entity.AddModelInstance(_emptyModel, Transform.Identity);
            }
            
            for(int i = 0; i < 3; i++)
                entity.GetModelInstanceModel(i).SetTint(0, 0, _colors[i]);
            
            entity.Scene = World.Scene;
            entity.EndUpdate(EntityUpdateFlags.Transform);
            return entity;
        }

        /// <summary>
        /// The order of the instances matters: index 3 must be the cube, because MoveTool treats
        /// axis 3 as a free drag, and ResetScale gives index 3 a smaller scale.
        /// </summary>
        protected virtual Entity CreateMovementEntity(bool disableVertical)
        {
            var entity = new Entity();
            entity.AddModelInstance(Assets.GetCopy<Model>(Assets.Get<Model>(
                "/mod/adjustment/Arrow_X/Arrow_X")),                               Transform.Identity);
            entity.AddModelInstance(Assets.GetCopy<Model>(Assets.Get<Model>(
                "/mod/adjustment/Arrow_Y/Arrow_Y")),                               Transform.Identity);
            if (!disableVertical)
            {
                entity.AddModelInstance(Assets.GetCopy<Model>(Assets.Get<Model>(
                        "/mod/adjustment/Arrow_Z/Arrow_Z")),                       Transform.Identity);
            }
            else
            {
                entity.AddModelInstance(_emptyModel,                              Transform.Identity);
            }
            entity.AddModelInstance(Assets.GetCopy<Model>(Assets.Get<Model>(
                "/mod/adjustment/Cube/Cube")),                                     Transform.Identity);
            
            for(int i = 0; i < 4; i++)
                entity.GetModelInstanceModel(i).SetTint(0, 0, _colors[i]);
            
            entity.Scene = World.Scene;
            entity.EndUpdate(EntityUpdateFlags.Transform);
            return entity;
        }

        public void Remove()
        {
            // Setting _axis to 10 makes CheckInteraction return early, so it never touches the
            // entities that are now null.
            World.FrameStarted -= Update;
            _movementEntity.Scene = null;
            _movementEntity = null;
            _rotationEntity.Scene = null;
            _rotationEntity = null;
            _active = false;
            _axis = 10;
        }

        private void Update(float time)
        {
            if(!_visible)
                return;
            // The handles are resized before the hit test, so the test runs against this frame's
            // screen-space size. CheckInteraction may start or end a drag, and the two input
            // checks then apply it.
            ResetScale();
            CheckInteraction();
            CheckRotatingInput(time);
            CheckMovingInput(time);
        }

        protected virtual bool ResetScale()
        {
            // While a handle is being dragged (_axis not -1), the size and ring orientation stay
            // frozen, and the method returns false.
            if(_axis != -1)
                return false;
            if(TransformMode == MapEditor.TransformModeEntry.Movement && !_movement)
            {
                Movement = true;
            }
            if(TransformMode == MapEditor.TransformModeEntry.Rotation && _movement)
            {
                Movement = false;
            }
            var p1 = World.View.Project(_movementEntity.Position.Translation).XY;
            var p2 = World.View.Project(_movementEntity.Position.Translation + new Vector3(1f, 1f, 1f)).XY;
            var dist = (p1 - p2).Length();
            // The distance is used only to catch NaN, which arises when the position cannot be
            // projected. In that case nothing is updated.
            if(dist.Equals(Single.NaN))
                return false;
            var rightPoint = World.View.Project(_movementEntity.Position.Translation + Camera.ViewerPosition.Right);
            // The scale is inversely proportional to how far one world unit along the camera's
            // right vector projects on screen, so the handles keep a constant apparent size. For
            // example, a projected length of 0.1 gives 0.02 / 0.1 = 0.2, which is then multiplied
            // by Scale.
            var handleScale = 0.02f / (World.View.Project(_movementEntity.Position.Translation) - rightPoint).Length();
            handleScale *= Scale;
            for (int i = 0; i < 4; i++)
            {
                _movementEntity.SetModelInstanceTransform(i,
                    Transform.Identity.Scale((Vector3)(i != 3 ? handleScale : handleScale * (_disableVertical ? 0.3f : 0.2f))));
            }

            if (!_movement || _disableVertical)
            {
                for (int i = 0; i < 3; i++)
                {
                    // With vertical movement disabled, only ring 2 exists, and rings 0 and 1 are
                    // placeholder models that are left alone.
                    if(i != 2 && _disableVertical)
                        continue;
                    var cameraPositionLoc = Camera.ViewerPosition.LookAt(_position.Translation);
                    var arrPosLoc = new List<int>() {0,1,2};
                    arrPosLoc.Remove(i);
                    // The candidate frame looks along the sum of the other two axes, with axis i
                    // as up. It is turned four times by 90 degrees around its local axis 2.
                    var axisRotation = Transform.CreateLookTo(_position.Translation,
                        TransformHelper.Vectors(_position, arrPosLoc[0]) + TransformHelper.Vectors(_position, arrPosLoc[1]),
                        TransformHelper.Vectors(_position, i));
                    int bestIndex = -1;
                    // Starting at 999 ensures that the first candidate with a finite angle wins.
                    // The winner is the candidate whose forward is closest to 180 degrees from the
                    // camera's forward, that is, the one pointing most toward the viewer.
                    double bestValue = 999;
                    for (int j = 0; j < 4; j++)
                    {
                        var angle = Math.Abs(GeomHelper.GetAngleDifferenceInDegrees(cameraPositionLoc.Forward, axisRotation.Forward) - 180f);
                        if (angle < bestValue)
                        {
                            bestIndex = j;
                            bestValue = angle;
                        }
                        axisRotation = TransformHelper.RotateAxis(axisRotation, 2, Mathf.Radians(90));
                    }

                    // The ring is then turned by bestIndex quarter turns around its own axis i.
                    // For example, bestIndex 2 gives 180 degrees.
                    axisRotation = TransformHelper.RotateAxis(new Transform(default(Vector3)), i, Mathf.Radians(90 * bestIndex));

                    _rotationEntity.SetModelInstanceTransform(i, axisRotation.Scale((Vector3)handleScale));
                }
                
            }
            _movementEntity.EndUpdate(EntityUpdateFlags.Transform);
            _rotationEntity.EndUpdate(EntityUpdateFlags.Transform);
            return true;
        }

        private void CheckInteraction()
        {
            if (_active)
            {
                // A drag lasts until the left button is released. On release the tool returns to
                // idle, and the finished transform is reported. The callback's return value is
                // ignored.
                if (!Input.KeyDown(KeyCode.MouseLeft))
                {
                    _axis = -1;
                    _active = false;
                    OnTransformFinished?.Invoke(_realPosition);
                }                
                return;
            }

            if (_axis == 10)
                return;

            Entity entity;
            if (_movement)
                entity = _movementEntity;
            else
                entity = _rotationEntity;

            var hit = PropsHelper.FindPropIntersection(Helper.GetMouseVector(), entity, out int id);
            // All tints are restored before the current hit is highlighted, so only one handle
            // shows the hover colour at a time.
            ResetColors();
            if (hit != null)
            {
                var model = entity.GetModelInstanceModel(id);
                model.SetTint(0, 0, GuiColor.DarkOrange.Value);
                var hoverAllowed = OnHover?.Invoke();
                if (hoverAllowed != null && hoverAllowed == false)
                    return;
            }
            else if(_disableVertical)
            {
                // When the pointer misses the arrows of a tool with vertical movement disabled,
                // the rotation entity is also tested. Only instance 2 counts there, because the
                // others are placeholders.
                var zRingHit = PropsHelper.FindPropIntersection(Helper.GetMouseVector(), _rotationEntity, out id);
                if (zRingHit != null)
                {
                    if (id == 2)
                    {
                        var hoverAllowed = OnHover?.Invoke();
                        if (hoverAllowed != null && hoverAllowed == false)
                            return;
                        var model = _rotationEntity.GetModelInstanceModel(id);
                        model.SetTint(0, 0, GuiColor.DarkOrange.Value);
                    }
                    else 
                        id = -1;
                }
                else
                    id = -1;
            }
            if(id != -1)
                _isHovered = (float)World.Time;
            if(id != -1 && Input.KeyClicked(KeyCode.MouseLeft) && !MouseOnUi())
            {
                // Ring 2 of a tool with vertical movement disabled is turned even though the tool
                // is in movement mode.
                if (!_movement || (id == 2 && _disableVertical)) RotateTool(id);
                else MoveTool(id);
            }
        }

        private bool MouseOnUi()
        {
            return MapEditor.ActiveMapEditor != null && MapEditor.ActiveMapEditor.MainPanel.MouseOnUi();
        }

        private void RotateTool(int axis)
        {
            // A value of -1 means no handle was hit, and it only clears the active flag.
            if (axis == -1)
            {
                _active = false;
                return;
            }
            var res = OnTransformActivate?.Invoke(_realPosition);
            if(res != null && res == false)
                return;
            _active = true;
            _axis = axis;
            _startPos = _position;
            // The reference point is where the mouse ray meets the plane through the position
            // whose normal is the chosen axis. It is stored in local coordinates so that
            // CheckRotatingInput can measure angles against it.
            GeomHelper.LinePlaneIntersection(out var loc, Camera.ViewerPosition.Translation,
                Helper.GetMouseVector().Forward, TransformHelper.Vectors(_position, axis), _position.Translation);
            _interactionOffset = _position.LocalPos(loc);
        }

        private Transform _startPos;
        private Vector3 _interactionOffset;

        private void CheckRotatingInput(float time)
        {
            // The method runs during a rotation drag, or during a drag of ring 2 on a tool with
            // vertical movement disabled, which stays in movement mode.
            if((!_active || _movement) && !(_disableVertical && _axis == 2))
                return;
            if(_rotationEntity == null)
                return;
            
            var cameraPositionLoc = Camera.ViewerPosition.Translation;
            GeomHelper.LinePlaneIntersection(out var interactionOffset,
                cameraPositionLoc, Helper.GetMouseVector().Forward, TransformHelper.Vectors(_startPos, _axis), _startPos.Translation);
            // The plane and the frame are those of _startPos and not the live position, so the
            // angle is always measured from the state at the moment of the click.
            interactionOffset = _startPos.LocalPos(interactionOffset);
            
            float value = 0f;
            if(_axis == 0) value = MathHelper.GetAngle(new Vector2(interactionOffset.Y, interactionOffset.Z)) - MathHelper.GetAngle(new Vector2(_interactionOffset.Y, _interactionOffset.Z));
            // For axis 1 the operands are in the opposite order from axes 0 and 2, so the sign of
            // the angle is reversed for that axis.
            if(_axis == 1) value = MathHelper.GetAngle(new Vector2(_interactionOffset.X, _interactionOffset.Z)) - MathHelper.GetAngle(new Vector2(interactionOffset.X, interactionOffset.Z));
            if(_axis == 2) value = MathHelper.GetAngle(new Vector2(interactionOffset.X, interactionOffset.Y)) - MathHelper.GetAngle(new Vector2(_interactionOffset.X, _interactionOffset.Y));

            if (_rotationScaleValue != 0)
            {
                // The snap step is in degrees. With a step of 15, an angle of 0.3 rad (17.19
                // degrees) becomes round(17.19 / 15) * 15 = 15 degrees, which is 0.2618 rad.
                var x = 1f / _rotationScaleValue;
                value = Mathf.Radians(Mathf.Round(Mathf.Degrees(value) * x) / x);
            }
            var rotated = TransformHelper.RotateAxis(_startPos, _axis, value);
            // A non-null result from OnTransformActive replaces the computed transform.
            var result = OnTransformActive?.Invoke(rotated);
            if(result != null)
                Position = result.Value;
            else
                Position = rotated;
        }

        private void MoveTool(int axis)
        {
            if (axis == -1)
            {
                _active = false;
                return;
            }
            var res = OnTransformActivate?.Invoke(_realPosition);
            if(res != null && res == false)
                return;
            _active = true;
            _axis = axis;
            _startPos = _position;
            // Dragging the cube with ground alignment on takes its reference point from a terrain
            // raycast along the mouse ray.
            if (_axis == 3 && AlignToGround)
            {
                var mouseVector = Helper.GetMouseVector();
                var hit = default(RaycastHit);
                World.Scene.Raycast(mouseVector.Translation, mouseVector.Forward * 999999f, RaycastFlags.Closest,
                    PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain, PhysicsQueryFlags.None, 0u, default(PhysicsFilterType)), ref hit);
                _interactionOffset = _startPos.LocalPos(hit.Position);
                return;
            }
            if (axis == 3)
            {
                // Dragging the cube freely uses a plane through the start position that faces the
                // camera.
                GeomHelper.LinePlaneIntersection(out _interactionOffset, Camera.ViewerPosition.Translation,
                    Helper.GetMouseVector().Forward, Camera.ViewerPosition.Forward, _startPos.Translation);
                _interactionOffset = _startPos.LocalPos(_interactionOffset);
                return;
            }
            // Dragging one axis uses a plane that contains that axis. The hit point, in local
            // coordinates, is the reference that later deltas are measured from.
            var perpendicularAxis = PropInteractionMovement.CalculatePerpendicularAxis(_axis, _startPos);
            GeomHelper.LinePlaneIntersection(out _interactionOffset, Camera.ViewerPosition.Translation,
                Helper.GetMouseVector().Forward, TransformHelper.Vectors(_startPos, perpendicularAxis), _startPos.Translation);
            _interactionOffset = _startPos.LocalPos(_interactionOffset);
        }

        public Func<Transform, bool?> OnTransformActivate;
        public Func<Transform, Transform?> OnTransformActive;
        public Func<Transform, Transform?> OnTransformFinished;

        private void CheckMovingInput(float time)
        {
            if(!_active || !_movement || _axis == -10)
                return;
            if(_disableVertical && _axis == 2)
                return;
            if(_movementEntity == null)
                return;
            
            var mouseVector = Helper.GetMouseVector();
            Vector3 interactionOffset;
            if (_axis == 3)
            {
                GeomHelper.LinePlaneIntersection(out interactionOffset, Camera.ViewerPosition.Translation,
                    Helper.GetMouseVector().Forward, Camera.ViewerPosition.Forward, _startPos.Translation);
            }
            else
            {
                var perpendicularAxis = PropInteractionMovement.CalculatePerpendicularAxis(_axis, _position);
                GeomHelper.LinePlaneIntersection(out interactionOffset, mouseVector.Translation,
                    mouseVector.Forward, TransformHelper.Vectors(_startPos, perpendicularAxis), _startPos.Translation);
            }
            // The offset is the mouse travel in the start frame's local coordinates since the
            // click.
            interactionOffset = _startPos.LocalPos(interactionOffset);
            interactionOffset = interactionOffset - _interactionOffset;

            // Only the component along the dragged axis survives. Axis 3 keeps all three
            // components.
            if(_axis == 0)
            {
                interactionOffset.Y = 0f;
                interactionOffset.Z = 0f;
            }
            if(_axis == 1)
            {
                interactionOffset.X = 0f;
                interactionOffset.Z = 0f;
            }
            if(_axis == 2)
            {
                interactionOffset.X = 0f;
                interactionOffset.Y = 0f;
            }

            // When the step is 0, x is infinite, so both snapping branches check the step before
            // using it.
            var x = 1f / _movementScaleValue;
            if (!_gizmoRelationGlobal && _movementScaleValue != 0)
                interactionOffset = Mathv.Round(interactionOffset * x) / x;
            // The delta is turned back into world orientation before it moves the start transform.
            interactionOffset = _startPos.Rotation.Parent(interactionOffset);
            var trans = _startPos.Translate(interactionOffset);
            // In global mode, the resulting world coordinates are snapped instead, on the
            // components that moved, so the object lands on world grid values.
            if(_gizmoRelationGlobal && _movementScaleValue != 0)
            {
                var pos = trans.Translation;
                if (interactionOffset.X != 0f)
                    pos.X = Mathf.Round(pos.X * x) / x;
                if (interactionOffset.Y != 0f)
                    pos.Y = Mathf.Round(pos.Y * x) / x;
                if (interactionOffset.Z != 0f)
                    pos.Z = Mathf.Round(pos.Z * x) / x;
                trans = trans.ReplaceTranslation(pos);
            }
            if (AlignToGround)
                trans = TransformHelper.GetAlignedToGround(trans, true);

            var result = OnTransformActive?.Invoke(trans);
            if(result != null)
                Position = result.Value;
            else
                Position = trans;
        }

        private void ResetColors()
        {
            // Both entities must still exist. Indices follow _colors: four movement instances and
            // three rings.
            for (int i = 0; i < 4; i++)
            {
                var model = _movementEntity.GetModelInstanceModel(i);
                model.SetTint(0, 0, _colors[i]);
            }
            for (int i = 0; i < 3; i++)
            {
                var model = _rotationEntity.GetModelInstanceModel(i);
                model.SetTint(0, 0, _colors[i]);
            }
        }

        private static uint[] _defaultColors = {0xFFFF0000, 0xFF00FF00, 0xFF0000FF, 0xFFFFFFFF};

        public void SetColors(int index = -1, uint color = 0)
        {
            if (index == -1)
            {
                // A clone is used so that later single-index edits do not change the shared static
                // defaults.
                _colors = (uint[])_defaultColors.Clone();
                return;
            }
            // The index must lie between 0 and 3. The new colour reaches the models only the next
            // time ResetColors runs from CheckInteraction.
            _colors[index] = color;
        }

        /// <summary>
        /// The value is -1 when idle, 0 to 2 for an axis arrow or ring, 3 for the cube and 10 after
        /// Remove.
        /// </summary>
        private int _axis = -1;
        protected Entity _movementEntity;
        private Entity _rotationEntity;
        /// <summary>
        /// It is true from an accepted click until the left button is released.
        /// </summary>
        private bool _active;
    }
}
