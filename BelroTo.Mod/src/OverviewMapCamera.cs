/*
 * Runs a top-down map camera whose state is all static, with position and rotation held only in
 * Camera.CameraOverride. TurnOn stores the bounds, pan directions, tilt angle and flags, hooks
 * Update to the end of each battle frame and places the camera; TurnOff unhooks it and clears the
 * override. Each frame, Update pans from screen-edge cursor or WASD/arrow keys, zooms from the
 * mouse wheel, then calls Clamp to keep the camera inside the X/Y box and the height band. Every
 * new position passes through RotateCamera, so orientation is rebuilt from the current settings on
 * each change.
 */
using BelroTo.Sdk.Internals;
using System;

namespace BelroTo.Mod
{
    class OverviewMapCamera
    {
        /// <summary>
        /// Default pan directions; TurnOn replaces both. They are normalized at each use, so their
        /// length only matters in RotateCamera's near-zero check.
        /// </summary>
        static Vector3 _upDirection = new Vector3(0, 1, 0);
        static Vector3 _rightDirection = new Vector3(1, 0, 0);
        /// <summary>
        /// Tilt in degrees; converted with Mathf.Radians wherever it is used.
        /// </summary>
        static float _cameraAngle = 45;
        /// <summary>
        /// Only the X and Y parts of the corners are read by Clamp; their Z values play no part.
        /// </summary>
        static Vector3 _minCorner, _maxCorner;
        /// <summary>
        /// Allowed height above the ground height, or above Z = 0 when ground tracking is off.
        /// </summary>
        static float _minDistance, _maxDistance;
        static bool _allowMovement;
        static bool _allowZRotation;
        static bool _trackGround;

        public static void TurnOn(Vector3 position, Vector3 minCorner, Vector3 maxCorner, Vector3 up_direction, Vector3 right_direction, float minDistance, float maxDistance, float angle = 45, bool allow_movement = true, bool allow_zrotation = false, bool track_ground = true, float fov = 90)
        {
            // Registers Update for frame-end callbacks; TurnOff makes the matching call with
            // false.
            BattleEvent.BattleFrameEnded(Update, true);
            Camera.MapFOV = fov;
            Camera.LockCamera = true;
            _cameraAngle = angle;
            World.Window.MouseEnabled = true;
            _minCorner = minCorner;
            _maxCorner = maxCorner;
            _minDistance = minDistance;
            _maxDistance = maxDistance;
            _allowMovement = allow_movement;
            _allowZRotation = allow_zrotation;
            _upDirection = up_direction;
            _rightDirection = right_direction;
            _trackGround = track_ground;
            Camera.MapCamera = true;
            // The start position is not clamped here; the first Update call clamps it.
            Camera.CameraOverride = RotateCamera(new Transform(position));
        }
        /// <summary>
        /// Edge panning stays disabled until the cursor has been inside the inner 98% of the
        /// screen. Resetting it in SetAllowMovement stops a cursor already resting on an edge from
        /// panning at once when movement is re-enabled.
        /// </summary>
        static bool mouseMoveAllowed = false;
        public static void SetAllowMovement(bool allowed)
        {
            _allowMovement = allowed;
            mouseMoveAllowed = false;
        }

        public static bool GetAllowMovement()
        {
            return _allowMovement;
        }

        public static void TurnOff()
        {
            Camera.LockCamera = false;
            World.Window.MouseEnabled = false;
            BattleEvent.BattleFrameEnded(Update, false);
            Camera.CameraOverride = null;
            Camera.MapCamera = false;
        }

        public static void Update(float time)
        {
            // TurnOff nulls the override, so this stops a late callback. It also guards the
            // unchecked .Value reads in the move and zoom methods, which are called only from
            // here.
            if (!Camera.CameraOverride.HasValue)
                return;
            // While chat is active or movement is off, input is ignored, but Clamp still runs so a
            // position set by TargetAt is pulled back into bounds.
            if ((BelroTo.Game.IngameChatModular?.Activated ?? false) || !_allowMovement)
            {
                Clamp();
                return;
            }
            var cursorPos = UI.MousePosition;
            // Edges are measured as fractions of UI size. On a 1920-wide screen, X = 10 gives
            // about 0.005, which is below 0.01 and counts as the left edge.
            if (cursorPos.X / UI.Size.X >= 0.01f && cursorPos.X / UI.Size.X <= 0.99f && cursorPos.Y / UI.Size.Y >= 0.01f && cursorPos.Y / UI.Size.Y <= 0.99f)
            {
                mouseMoveAllowed = true;
            }
            // Base pan step is 25 units per second before MoveLeft scales it by height.
            if ((cursorPos.X / UI.Size.X < 0.01f && mouseMoveAllowed) || InputHandler.AnyKeyDown(true, global::BelroTo.Sdk.Internals.KeyCode.A, global::BelroTo.Sdk.Internals.KeyCode.LeftArrow))
                MoveLeft(time * 25);
            if ((cursorPos.X / UI.Size.X > 0.99f && mouseMoveAllowed) || InputHandler.AnyKeyDown(true, global::BelroTo.Sdk.Internals.KeyCode.D, global::BelroTo.Sdk.Internals.KeyCode.RightArrow))
                MoveRight(time * 25);
            if ((cursorPos.Y / UI.Size.Y < 0.01f && mouseMoveAllowed) || InputHandler.AnyKeyDown(true, global::BelroTo.Sdk.Internals.KeyCode.S , global::BelroTo.Sdk.Internals.KeyCode.DownArrow))
                MoveDown(time * 25);
            if ((cursorPos.Y / UI.Size.Y > 0.99f && mouseMoveAllowed) || InputHandler.AnyKeyDown(true, global::BelroTo.Sdk.Internals.KeyCode.W, global::BelroTo.Sdk.Internals.KeyCode.UpArrow))
                MoveUp(time * 25);
            // Zoom amount is wheel delta × 100 × frame time. For example, a delta of 1 at 0.016 s
            // changes Z by 1.6 units.
            if (Input.MouseDelta.Z > 0)
                ZoomIn(InputHandler.MouseDelta.Z * 100 * time);
            if (Input.MouseDelta.Z < 0)
                ZoomOut(Math.Abs(InputHandler.MouseDelta.Z * 100 * time));
            Clamp();
        }

        static void MoveLeft(float diff)
        {
            Vector3 pos = Camera.CameraOverride.Value.Translation;
            // Pan speed grows with height so the view moves at a similar on-screen rate. At 40
            // units above ground the step is doubled (40/20); at 10 units it is halved. Without
            // ground tracking the raw Z is used.
            float groundheight = pos.Z - (_trackGround ? TerrainHelper.GetGroundHeight(World.Scene, pos, true) : 0);
            diff *= groundheight / 20;
            // The direction is normalized so that only diff sets the distance moved.
            Vector3 dir = (-diff) * _rightDirection.Normalize();
            Transform t = new Transform(new Vector3(pos.X, pos.Y, pos.Z) + dir);
            Camera.CameraOverride = RotateCamera(t);
        }

        static void MoveRight(float diff)
        {
            Vector3 pos = Camera.CameraOverride.Value.Translation;
            float groundheight = pos.Z - (_trackGround ? TerrainHelper.GetGroundHeight(World.Scene, pos, true) : 0);
            diff *= groundheight / 20;
            Vector3 dir = (diff) * _rightDirection.Normalize();
            Transform t = new Transform(new Vector3(pos.X, pos.Y, pos.Z) + dir);
            Camera.CameraOverride = RotateCamera(t);
        }

        static void MoveUp(float diff)
        {
            Vector3 pos = Camera.CameraOverride.Value.Translation;
            float groundheight = pos.Z - (_trackGround ? TerrainHelper.GetGroundHeight(World.Scene, pos, true) : 0);
            diff *= groundheight / 20;
            Vector3 dir = diff * _upDirection.Normalize();
            Transform t = new Transform(new Vector3(pos.X, pos.Y, pos.Z) + dir);
            Camera.CameraOverride = RotateCamera(t);
        }

        static void MoveDown(float diff)
        {
            Vector3 pos = Camera.CameraOverride.Value.Translation;
            float groundheight = pos.Z - (_trackGround ? TerrainHelper.GetGroundHeight(World.Scene, pos, true) : 0);
            diff *= groundheight / 20;
            Vector3 dir = (-diff) * _upDirection.Normalize();
            Transform t = new Transform(new Vector3(pos.X, pos.Y, pos.Z) + dir);
            Camera.CameraOverride = RotateCamera(t);
        }

        static void ZoomIn(float diff)
        {
            Vector3 pos = Camera.CameraOverride.Value.Translation;
            // Zooming moves straight down in world Z. Clamp later enforces the minimum and maximum
            // heights.
            Transform t = new Transform(new Vector3(pos.X, pos.Y, pos.Z - diff));
            Camera.CameraOverride = RotateCamera(t);
        }
        static void ZoomOut(float diff)
        {
            Vector3 pos = Camera.CameraOverride.Value.Translation;
            Transform t = new Transform(new Vector3(pos.X, pos.Y, pos.Z + diff));
            Camera.CameraOverride = RotateCamera(t);
        }
        static void Clamp()
        {
            // Clamp can be reached from Update after the override was cleared, so it checks again.
            if (!Camera.CameraOverride.HasValue)
                return;
            Vector3 pos = Camera.CameraOverride.Value.Translation;

            if (pos.X < _minCorner.X)
            {
                var t = new Transform(new Vector3(_minCorner.X, pos.Y, pos.Z));
                Camera.CameraOverride = RotateCamera(t);
            }
            else if (pos.X > _maxCorner.X)
            {
                // The override is re-read so that each later correction builds on the ones already
                // applied.
                pos = Camera.CameraOverride.Value.Translation;
                var t = new Transform(new Vector3(_maxCorner.X, pos.Y, pos.Z));
                Camera.CameraOverride = RotateCamera(t);
            }

            if (pos.Y < _minCorner.Y)
            {
                pos = Camera.CameraOverride.Value.Translation;
                var t = new Transform(new Vector3(pos.X, _minCorner.Y, pos.Z));
                Camera.CameraOverride = RotateCamera(t);
            }
            else if (pos.Y > _maxCorner.Y)
            {
                pos = Camera.CameraOverride.Value.Translation;
                var t = new Transform(new Vector3(pos.X, _maxCorner.Y, pos.Z));
                Camera.CameraOverride = RotateCamera(t);
            }

            // Ground height is sampled at pos. Example: ground 5, _minDistance 10, Z 12 gives
            // height 7, which is below 10, so Z becomes 15.
            float groundheight = _trackGround ? TerrainHelper.GetGroundHeight(World.Scene, pos, true) : 0;
            float currentHeight = pos.Z - groundheight;
            if (currentHeight < _minDistance)
            {
                pos = Camera.CameraOverride.Value.Translation;
                var t = new Transform(new Vector3(pos.X, pos.Y, groundheight + _minDistance));
                Camera.CameraOverride = RotateCamera(t);
            }
            else if (currentHeight > _maxDistance)
            {
                pos = Camera.CameraOverride.Value.Translation;
                var t = new Transform(new Vector3(pos.X, pos.Y, groundheight + _maxDistance));
                Camera.CameraOverride = RotateCamera(t);
            }
        }
        /// <summary>
        /// Rebuilds orientation from a position-only transform by tilting it _cameraAngle degrees
        /// about the world right axis.
        /// </summary>
        static Transform RotateCamera(Transform t)
        {
            Transform rotated = TransformHelper.RotateAroundVector(t, Vector3.Right, Mathf.Radians(_cameraAngle), false);

            // With Z rotation allowed and a non-degenerate up direction, the tilted rotation is
            // replaced by one built from the configured right and up axes and the tilted forward
            // vector.
            if (_upDirection.LengthSqr() > 0.1f && _allowZRotation)
                rotated = rotated.ReplaceRotation(Quaternion.FromVectors(_rightDirection.Normalize(), rotated.Forward, _upDirection.Normalize()));

            return rotated;
        }

        public static void TargetAt(Vector3 target)
        {
            // Unit vector pointing back along the view ray. At 45° it is (0, -0.707, 0.707).
            Vector3 up_dir = new Vector3(0, -Mathf.Cos(Mathf.Radians(_cameraAngle)), Mathf.Sin(Mathf.Radians(_cameraAngle)));
            // Steps along that ray until Z equals _minDistance as an absolute height. For target Z
            // 0 and _minDistance 10, t ≈ 14.14, which puts the camera at target + (0, -10, 10).
            // Clamp then corrects the height against the ground on the next Update.
            float t = (_minDistance - target.Z) / up_dir.Z;

            Vector3 new_pos = target + up_dir * t;

            Transform transform = new Transform(new Vector3(new_pos.X, new_pos.Y, new_pos.Z));
            Camera.CameraOverride = RotateCamera(transform);
        }
    }
}
