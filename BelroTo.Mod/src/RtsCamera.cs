/*
 * Orbit, pan and zoom camera built on CustomCamera: each camera callback reads mouse input, then
 * applies zoom, Y-orbit and pan to CameraPosition before the base class pushes it to the view.
 * Setup goes through SetBuildingCamera, which stores the base transform, fixes clip distances and
 * field of view, places the camera and activates it. The position and orbit settings hold the
 * shared state: current and target height above ground and the rotation angles. Each move ends
 * with SetCamGroundOffset, which re-seats the camera at the current height above the ground
 * beneath it.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    internal class RtsCamera : CustomCamera
    {
        protected class PositionSettings
        {
            /// <summary>
            /// Setting the distance also sets the target, so a direct assignment jumps there
            /// instead of easing in through Zoom.
            /// </summary>
            public float DistanceFromGround
            {
                get => _distanceFromGround;
                set
                {
                    _distanceFromGround = value;
                    newDistance = value;
                }
            }
            /// <summary>
            /// At its default of 0 the zoom exponent in Zoom is 1, so each wheel notch steps
            /// exactly zoomStep.
            /// </summary>
            public float zoomExponential;
            public bool invertPan = true;
            public float panSmooth = 7;
            public float _distanceFromGround = 40;
            public bool allowZoom = true;
            public float zoomSmooth = 5;
            public float zoomStep = 5;
            public float minZoom = 5f;
            public float maxZoom = 8000;
            /// <summary>
            /// Target height; _distanceFromGround eases toward it each frame in Zoom.
            /// </summary>
            public float newDistance = 40;
        }

        protected class OrbitSettings
        {
            public float yRotation;
            public float xRotation = 0.9f;
            public bool allowYOrbit = true;
            public float yOrbitSmooth = 0.5f;
        }

        protected PositionSettings position = new PositionSettings();
        protected OrbitSettings orbit = new OrbitSettings();

        private Vector2 previousMousePos = Vector2.Zero;
        private Vector2 currentMousePos = Vector2.Zero;

        private Vector3 _panOffset = Vector3.Zero;

        protected Transform Base;
        protected float Radius;

        public float Altitude => position._distanceFromGround;

        /// <summary>
        /// Absolute height used by SetCamGroundOffset when the ground lookup gives a negative Z.
        /// </summary>
        protected float OobMinHeight;

        private int panInput;
        private int orbitInput;
        private int zoomInput;
        /// <summary>
        /// Camera transform captured on the click that starts a pan; later pan frames measure
        /// against it.
        /// </summary>
        Transform _panStartPos;

        public void SetBuildingCamera(Transform transform, float radius)
        {
            Base = transform;
            Radius = radius;

            Near = 0.1f;
            Far = 1000f;
            Fov = 65;

            // The camera is placed before Activate so the first active callback already has a
            // valid transform.
            CalculateCamera(transform);

            Activate();
        }

        protected override Transform? CustomCameraUpdate(Transform camPosition, float time)
        {
            // Input and movement run before the base call so the transform pushed to the view
            // reflects this frame.
            Update(time);

            return base.CustomCameraUpdate(camPosition, time);
        }

        protected virtual void CalculateCamera(Transform t)
        {
            Vector3 groundPoint;

            var b = t.Translation;
            // The ground point sits at the base's XY moved by the current distance along the yaw
            // direction turned 90 degrees, and the camera starts that distance above it.
            groundPoint = GeomHelper.ToGround(
                b.XY - Vector2.FromPolar(orbit.yRotation, position._distanceFromGround).Rotated90CCW(), true);

            var groundRay = groundPoint + new Vector3(0, 0, position._distanceFromGround);

            CameraPosition = new Transform(groundRay);
            CameraPosition = new Transform(CameraPosition.Translation);
            SetCamGroundOffset();


            // When the ground lookup reports a height of float.MinValue, the given transform is
            // used as the camera position; the rotations below still apply.
            if (groundPoint.Z <= float.MinValue)
            {
                CameraPosition = t;
            }

            // Yaw is applied first, then the camera pitches down by xRotation.
            CameraPosition = CameraPosition.RotateUp(orbit.yRotation);
            CameraPosition = CameraPosition.RotateRight(-orbit.xRotation);
        }

        public override void Activate()
        {
            base.Activate();
        }

        private void GetInput()
        {
            if (Input.KeyDown(KeyCode.A) ||
                Input.KeyDown(KeyCode.Left) ||
                Input.KeyDown(KeyCode.D) ||
                Input.KeyDown(KeyCode.Right))
            {
            }

            if (Input.KeyDown(KeyCode.S) ||
                Input.KeyDown(KeyCode.Down) ||
                Input.KeyDown(KeyCode.W) ||
                Input.KeyDown(KeyCode.Up))
            {
            }

            int zoomDelta = Input.MouseDelta.Z;
            // KeyClicked is tested first, so the press frame yields -1 (start pan) even though the
            // button is also down; held frames yield 1, otherwise 0.
            panInput = Input.KeyClicked(KeyCode.Rmb) ? -1 : Input.KeyDown(KeyCode.Rmb) ? 1 : 0;
            orbitInput = Input.KeyDown(KeyCode.Mmb) ? 1 : 0;
            zoomInput = zoomDelta;

            // Keeping the previous and current cursor positions lets Rotate use the horizontal
            // mouse delta.
            previousMousePos = currentMousePos;
            currentMousePos = UI.MousePosition;
        }

        private void Update(float time)
        {
            // Order matters: input is read first, then zoom, orbit and pan each change
            // CameraPosition in turn.
            GetInput();
            if (position.allowZoom)
                Zoom(time);
            if (orbit.allowYOrbit)
                Rotate(time);
            PanWorld(time);

            if (Near > 0.2f) Near = position._distanceFromGround * 0.1f;
        }

        private void Rotate(float time)
        {
            RaycastHit hit = default;

            if (orbitInput > 0)
            {
                // Yaw grows by mouse X delta times yOrbitSmooth times frame time; a 20 pixel move
                // at 0.5 and 0.016 s adds 0.16.
                orbit.yRotation += (currentMousePos.X - previousMousePos.X) * orbit.yOrbitSmooth * time;
                // The orbit pivot is the terrain point along the view; with no hit, the view ray's
                // crossing of the Z=0 plane is used.
                if (!World.Scene.Raycast(CameraPosition.Translation,
                        CameraPosition.Forward * 10000f, RaycastFlags.StaticGeometry,
                        PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain, PhysicsQueryFlags.None,
                            0), ref hit))
                {
                    GeomHelper.LinePlaneIntersection(out hit.Position, CameraPosition.Translation,
                        CameraPosition.Forward,
                        Vector3.Up, Vector3.Zero);
                }

                // The camera is rebuilt at the pivot with the new angles and pushed back along its
                // forward axis by the old distance, so it circles the pivot.
                float dist = (CameraPosition.Translation - hit.Position).Length();
                Transform transform = new Transform(hit.Position);
                transform = transform.RotateUp(orbit.yRotation);
                transform = transform.RotateRight(-orbit.xRotation);
                transform = transform.Translate(-transform.Forward * dist);
                CameraPosition = transform;
                SetCamGroundOffset();
            }
        }

        private void PanWorld(float time)
        {
            if (panInput == 0) return;
            RaycastHit hit = default;
            // On the press frame the cursor ray is cast against objects and terrain; a miss
            // anchors at the origin.
            if (panInput == -1)
            {
                if (!World.Scene.Raycast(CameraPosition.Translation,
                        Helper.GetMouseVector().Forward * 10000f,
                        RaycastFlags.StaticGeometry, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain,
                            PhysicsQueryFlags.None,
                            0), ref hit))
                {
                    hit.Position = Vector3.Zero;
                }
            }

            if (panInput == -1)
            {
                // The anchor is where the cursor ray meets a horizontal plane through the hit,
                // stored with the camera transform at that moment.
                _panStartPos = CameraPosition;
                Vector3 offset;
                GeomHelper.LinePlaneIntersection(out offset, _panStartPos.Translation,
                    Helper.GetMouseVector().Forward,
                    Vector3.Up, hit.Position);
                _panOffset = offset;
            }
            else if (panInput == 1)
            {
                // While held, the cursor's current point on the same plane is compared with the
                // anchor in the start transform's local space, and the camera moves by the
                // opposite offset so the grabbed point stays under the cursor; height is kept.
                var initialPos = _panStartPos.LocalPos(_panOffset);
                
                Vector3 offset;
                GeomHelper.LinePlaneIntersection(out offset, _panStartPos.Translation,
                    Helper.GetMouseVector().Forward,
                    Vector3.Up, _panOffset);

                offset = _panStartPos.LocalPos(offset) - initialPos;
                Transform tempPosition = CameraPosition.ReplaceTranslation(new Vector3(_panStartPos.ParentPos(offset * -1).XY, CameraPosition.Translation.Z));
                // If the moved camera's view still hits anything, the move is accepted as is.
                if (World.Scene.Raycast(tempPosition.Translation,
                        tempPosition.Forward * 10000f,
                        RaycastFlags.None, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.ObjectsAndTerrain,
                            PhysicsQueryFlags.None,
                            0), ref hit))
                {
                    CameraPosition = tempPosition;
                    SetCamGroundOffset();
                    return;
                }

                // Otherwise the view ray meets the Z=0 plane, and each of X and Y reverts to the
                // previous camera value when that point lies beyond the terrain offset on that
                // axis.
                GeomHelper.LinePlaneIntersection(out offset, tempPosition.Translation,
                    tempPosition.Forward,
                    Vector3.Up, Vector3.Zero);
                
                var pos = tempPosition.Translation;
                if (Math.Abs(offset.X) > Math.Abs(World.Scene.Terrain.Offset.X)) pos.X = CameraPosition.Translation.X;
                if (Math.Abs(offset.Y) > Math.Abs(World.Scene.Terrain.Offset.Y)) pos.Y = CameraPosition.Translation.Y;
                
                CameraPosition = tempPosition.ReplaceTranslation(pos);
                SetCamGroundOffset();
            }
        }

        private void Zoom(float time)
        {
            var step = position.zoomStep;

            // With zoomExponential 1, zoomStep 5, target 40, wheel 1 and limits 5 and 8000: (40 -
            // 5 - 30) / (8000 - 30) is about 0.0006, so the step is about 5.005; larger targets
            // give larger steps.
            step = Mathf.Pow(position.zoomStep,
                1 + (Math.Max(position.newDistance, 30) +
                     position.zoomStep * -zoomInput -
                     Math.Max(position.minZoom, 30)) /
                (position.maxZoom - Math.Max(position.minZoom, 30)) * position.zoomExponential);

            // Near or crossing a target of 40 the step drops to a tenth for finer control close to
            // the ground.
            if (position.newDistance < 40 || position.newDistance + step * -zoomInput < 40)
            {
                step *= 0.1f;
            }

            // A positive wheel delta lowers the target distance, that is zooms in.
            position.newDistance += step * -zoomInput;

            // Speed is the share zoomSmooth times frame time of the gap to the target: from 40
            // toward 50 at 5 and 0.02 s it is 1.
            var speed = MathHelper.Lerp(position._distanceFromGround,
                    position.newDistance, position.zoomSmooth * time) -
                position._distanceFromGround;
            position._distanceFromGround += speed;
            // Hitting either limit pins both current and target distance and skips moving the
            // camera this frame.
            if (position._distanceFromGround < position.minZoom)
            {
                position._distanceFromGround = position.minZoom;
                position.newDistance = position.minZoom;
                return;
            }

            if (position._distanceFromGround > position.maxZoom)
            {
                position._distanceFromGround = position.maxZoom;
                position.newDistance = position.maxZoom;
                return;
            }

            // The camera slides back along its view by the distance change, then
            // SetCamGroundOffset resets its height from the ground.
            CameraPosition = CameraPosition.TranslateForward(-speed);
            SetCamGroundOffset();
        }

        private void SetCamGroundOffset()
        {
            var newPos = GeomHelper.ToGround(CameraPosition.Translation);

            // A negative ground height places the camera at the larger of the distance and
            // OobMinHeight as an absolute Z.
            if (newPos.Z < 0)
            {
                CameraPosition = CameraPosition.ReplaceTranslation(new Vector3(newPos.X, newPos.Y,
                    Math.Max(position._distanceFromGround, OobMinHeight)));
                return;
            }


            // Otherwise the camera sits the current distance above the ground point under it.
            CameraPosition = CameraPosition.ReplaceTranslation(new Vector3(newPos.X, newPos.Y,
                newPos.Z + position._distanceFromGround));
        }
    }
}
