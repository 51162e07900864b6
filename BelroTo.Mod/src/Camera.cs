/*
 * Drives the game camera on non-dedicated instances through two per-frame engine callbacks that
 * the constructor registers. BasicCameraUpdateFrameStart turns mouse input into yaw and pitch
 * angles, picks the focused agent and rebuilds the camera rotation from those angles.
 * UpdateFrameEnd then places the camera around that agent and hands the result to SetCamera, which
 * feeds the renderer view, the sound listener and the network player. _mCameraTransform is reset
 * to identity at each frame start, so between the two passes it carries only rotation or a
 * free-camera position taken from _mPrevCameraTransform, which holds the last usable position.
 * With no valid agent, frame start instead flies a keyboard observer camera or follows
 * FreeCamOverride, while static fields such as CameraOverride, CustomCamera, CameraTransformFunc
 * and the lock flags let other code replace or constrain the camera.
 */
using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using System.Linq;
using Network = BelroTo.Sdk.Internals.Network.Network;

namespace BelroTo.Mod
{
    internal class Camera
    {      
        /// <summary>
        /// Static flag read in UpdateAgentCamera: while true the camera behaves as if the free
        /// camera key were held, so it enters vanity mode and stops steering the player's control
        /// direction and look direction.
        /// </summary>
        public static bool LookDirectionLocked=false;

        // Panning control
        private bool _panningCameraControl;

        /// <summary>
        /// Agent the camera follows instead of PlayerControl.MyAgent when set;
        /// BasicCameraUpdateFrameStart clears it once the agent is no longer valid or is dead,
        /// which falls back to the player's own agent.
        /// </summary>
        public Agent ObserveredAgent { get; set; }

        /// <summary>
        /// Agent focused in the current frame, chosen at frame start and read by UpdateFrameEnd,
        /// SetCamera and UpdateCameraOnViewer; null when neither an observed agent nor an own agent
        /// exists.
        /// </summary>
        private Agent _agent;

        // Movie view
        public static bool MapCamera = false;
        /// <summary>
        /// Toggled by the First_Person key in UpdateFrameEnd; it takes effect only while the
        /// focused agent is the player's own, where it selects the first-person offset, field of
        /// view and head despawning.
        /// </summary>
        public static bool FirstPerson = false;
        /// <summary>
        /// Keeps the head body part and head armour spawned in first person, where they are
        /// otherwise despawned.
        /// </summary>
        public static bool ShowHeadOverride = false;

        /// <summary>
        /// Last transform passed to SetCamera, with its translation swapped for the previous
        /// position when the new one lies near the world origin; UpdateCustomCamera and
        /// LockedTargetCameraTransformUpdate read it.
        /// </summary>
        public static Transform ViewerPosition;

        // Normal camera
        private float _mCameraHorizontalRotation;
        /// <summary>
        /// Pitch in radians, with yaw in the field above; these two angles, not _mCameraTransform,
        /// are the lasting orientation, clamped to ±89 degrees at each frame start and held within
        /// ±0.525 while aiming.
        /// </summary>
        private float _mCameraVerticalRotation;
        /// <summary>
        /// Per-frame rotation deltas built from mouse movement in FrameStartPrepareCommon; they
        /// decay by a damping factor each frame, so the camera glides briefly after the mouse
        /// stops, and they are subtracted from the angles.
        /// </summary>
        private float _mCameraHorizontalRotationChange;
        private float _mCameraVerticalRotationChange;
        /// <summary>
        /// Rotations saved on entering vanity or panning observer mode and restored on exit;
        /// panning control also uses them as the target that the live rotation is blended toward.
        /// </summary>
        private float _mCameraStoredHorizontalRotation;
        private float _mCameraStoredVerticalRotation;

        // Panning camera
        private float _mPanningCameraHorizontalRotation;
        /// <summary>
        /// Separate panning pitch and yaw driven by the same mouse deltas;
        /// SomeWeirdAdvancedCameraStuff and UpdatePanningObserver turn them into a look direction
        /// or a view rotation.
        /// </summary>
        private float _mPanningCameraVerticalRotation;
        private float _mPanningCameraHorizontalRotationChange;
        private float _mPanningCameraVerticalRotationChange;
        /// <summary>
        /// Smoothed panning angles: UpdatePanningObserver eases them toward the live panning angles
        /// and builds the observer view from them, and ExitVanityMode copies them back.
        /// </summary>
        private float _mPanningCameraStoredHorizontalRotation;
        private float _mPanningCameraStoredVerticalRotation;

        /// <summary>
        /// Set only while the free camera key is held in observer mode and reset at each frame
        /// start; it makes SetCamera take field of view, clip distances and depth of field from
        /// debug values.
        /// </summary>
        private bool _mMovieView;
        /// <summary>
        /// True while free look around the agent is active; the camera then leaves the player's
        /// control direction and the agent's look direction unchanged.
        /// </summary>
        private bool _mVanityCamera;
        /// <summary>
        /// When set, UpdateFrameEnd jumps the offset and distance straight to their targets instead
        /// of easing, then clears the flag.
        /// </summary>
        private bool _mUpdateCameraInstantly;
        /// <summary>
        /// Raised by FrameLogger with the average render performance of each batch of samples.
        /// </summary>
        public event EventHandler<double> RenderPerformance;


        /// <summary>
        /// Field of view used instead of the configured one while MapCamera is set.
        /// </summary>
        public static float MapFOV = 90.0f;
        /// <summary>
        /// Observer free-camera defaults: acceleration and speed limit in world units per second,
        /// and a damping rate per second; the held-free-camera path divides acceleration and
        /// damping by 30.
        /// </summary>
        public static float CameraAcceleration = 20.0f;
        public static float CameraSpeedLimit = 15.0f;
        public static float CameraDamping = 5.0f / 2f;

        /// <summary>
        /// Copied from ToggleAdvancedCameraControls by each frame start that gets past the override
        /// and lock checks, so a value written only here is replaced on the next such frame.
        /// </summary>
        public static bool AdvancedCameraControls = false;
        public static bool ToggleAdvancedCameraControls = false;
        public static float AdvancedCameraSpeed = 50f;

        /// <summary>
        /// Target offset around the agent: X shifts right, Y is scaled by the distance capped at
        /// 1.5 and shifts up, and Z raises the pivot; _mCameraOffset eases toward it.
        /// </summary>
        public static Vector3 PositionOffset = ManualConfig.MyConfig.CameraOffset;
        /// <summary>
        /// Added to yaw (X) and pitch (Y) in radians when the agent camera rotation is built.
        /// </summary>
        public static Vector2 RotationOffset = new Vector2(0f, 0f);
        /// <summary>
        /// Only Y is used, in degrees, as a final pitch applied after positioning; it is read from
        /// config when the type is initialised.
        /// </summary>
        public static Vector2 Tilt = new Vector2(0f, ManualConfig.MyConfig.CameraTilt);

        /// <summary>
        /// While set, FrameStartPrepareCommon returns before reading the mouse, so the rotations
        /// stop changing from input.
        /// </summary>
        public static bool LockCamera = false;
        /// <summary>
        /// Zeroes horizontal mouse movement so that only pitch follows the mouse.
        /// </summary>
        public static bool LockCameraX = false;
        /// <summary>
        /// Position the camera follows when no valid agent is focused and free camera is
        /// unavailable; frame start snaps fully to it only after a jump of more than 2 units.
        /// </summary>
        public Transform? FreeCamOverride;
        /// <summary>
        /// Scales sensitivity by 0.25 plus the aiming config value and bounds pitch to ±0.525
        /// radians.
        /// </summary>
        public static bool AimingCamera = false;
        /// <summary>
        /// Lets the keyboard observer camera run when no agent is focused and the game mode is not
        /// part of the lobby.
        /// </summary>
        public bool FreeCamEnabled = true;

        /// <summary>
        /// Smoothed distance from the pivot; it eases toward the configured distance and becomes
        /// -0.2 in first person, which moves the camera 0.2 ahead of the pivot.
        /// </summary>
        public static float MCameraDistance = ManualConfig.MyConfig.CameraDistance;

        /// <summary>
        /// Guards SpawnHeadAttachments and DespawnHeadAttachments so each runs only when the head's
        /// spawned state actually has to change.
        /// </summary>
        private bool _headAttachmentsSpawned = true;


        /// <summary>
        /// Transform of the last frame with a usable position; it is the source of listener
        /// velocity and the start position for observer movement and for the no-agent fallback.
        /// </summary>
        private Transform _mPrevCameraTransform;

        /// <summary>
        /// Returns the working transform, whose content depends on when in the frame it is read:
        /// rotation only after frame start, full placement after frame end.
        /// </summary>
        public Transform Position ()
        {
            return _mCameraTransform;
        }
        /// <summary>
        /// Logs a warning for each angle, offset or forward vector that is NaN or infinite, plus
        /// one stack trace if any was found. It only reports and leaves the values unchanged, so
        /// calls placed after each write show where a bad value first appeared.
        /// </summary>
        void TempCameraCheck ()
	    {
            bool anyInvalid = false;

            if (float.IsNaN(_mCameraVerticalRotation) || float.IsInfinity(_mCameraVerticalRotation))
            {
                Engine.Log(LogType.Warning, String.Format("Invalid camera vertical rotation {0}", _mCameraVerticalRotation));
                anyInvalid = true;
            }
            if (float.IsNaN(_mCameraHorizontalRotation) || float.IsInfinity(_mCameraHorizontalRotation))
            {
                Engine.Log(LogType.Warning, String.Format("Invalid camera horizontal rotation {0}", _mCameraHorizontalRotation));
                anyInvalid = true;
            }
            if (!_mCameraOffset.IsFinite)
            {
                Engine.Log(LogType.Warning, String.Format("Invalid camera offset {0}", _mCameraOffset));
                anyInvalid = true;
            }
            if (!_mCameraTransform.Forward.IsFinite)
            {
                Engine.Log(LogType.Warning, String.Format("Invalid camera forward {0}", _mCameraTransform.Forward));
                anyInvalid = true;
            }
            if (anyInvalid)
            {
                Engine.Log(LogType.Warning, Environment.StackTrace);
            }
	}

        // Camera smoothing
        private Vector3 _mCameraSmoothPosition = Vector3.Zero;
        /// <summary>
        /// Observer velocity in camera space: X right, Y forward, Z up, applied as local
        /// translations in UpdateDefaultObserverCamera.
        /// </summary>
        private Vector3 _mCameraVelocity = Vector3.Zero;
        /// <summary>
        /// Working transform shared by the frame-start and frame-end passes: reset to identity at
        /// each frame start, then given a rotation and later a translation.
        /// </summary>
        Transform _mCameraTransform = Transform.Identity;
        // AdvancedCamera
        Transform _mCameraAdvancedTransform = Transform.Identity;
        Transform _mCameraAdvancedDirection = Transform.Identity;


        /// <summary>
        /// Smoothed copy of PositionOffset or of the first-person and vanity targets, used to place
        /// the camera around the agent.
        /// </summary>
        Vector3 _mCameraOffset = Vector3.Zero;

        /// <summary>
        /// Seeds the camera from a prop named "CameraPosition" or from a fixed default, keeps it
        /// above the ground and registers the per-frame callbacks. Both angles are read back from
        /// the seed transform, so the next frame rebuilds the same orientation.
        /// </summary>
        public Camera(bool startCamera = false)
        {
            AimingCamera = false;
            // Render performance averages are forwarded to client statistics only when that object
            // already exists at construction.
            if (BelroTo.ClientStatistics != null)
            {
                RenderPerformance += BelroTo.ClientStatistics.UpdateFPSAndPing;
            }

            Prop prop = World.Props.FirstOrDefault(x => Helper.Name(x) == "CameraPosition");

            if (prop != null)
            {
                _mCameraTransform = prop.Position;
                TempCameraCheck();
                // Previous and current are set equal, so the first listener velocity and the first
                // observer step start from rest.
                _mPrevCameraTransform = prop.Position;
                _mCameraHorizontalRotation = TransformHelper.GetUpRotation(_mCameraTransform);
                _mCameraVerticalRotation = -TransformHelper.GetRightRotation(_mCameraTransform);
                TempCameraCheck();
            }
            else
            {
                // Fixed fallback orientation and position, identical to the one SetCameraToOrigin
                // uses.
                Transform trans = new Transform(Quaternion.FromVectors(
                    new Vector3(-0.4012289f, 0.9159778f, 0f),
                    new Vector3(-0.9012767f, -0.3947893f, -0.1784426f),
                    new Vector3(-0.1634495f, -0.07159633f, 0.9839503f)),
                    new Vector3(1821.047f, 2247.206f, 393.2819f));
                _mCameraTransform = trans;
                TempCameraCheck();

                _mPrevCameraTransform = trans;
                _mCameraHorizontalRotation = TransformHelper.GetUpRotation(_mCameraTransform);
                _mCameraVerticalRotation = -TransformHelper.GetRightRotation(_mCameraTransform);
                TempCameraCheck();
            }

            // If the camera is less than 2 units above the terrain at its position, it is aligned
            // to the ground and raised 2 units; e.g. Z 390 over ground 389 gives 388 < 389 and
            // triggers the lift.
            if (_mCameraTransform.Translation.Z - 2 < TerrainHelper.GetGroundHeight(World.Scene, _mCameraTransform.Translation))
            {
                _mCameraTransform = TransformHelper.GetAlignedToGround(_mCameraTransform).TranslateZ(2);
            }

            // The frame-start callback is registered only on request; without it, that pass runs
            // only when called directly, as SetAdvancedCameraMode does. Dedicated servers register
            // neither callback.
            if (startCamera && ! Game.IsDedicatedServer)
            {
                BattleEvent.GameFrameStarted(BasicCameraUpdateFrameStart, true);
            }

            if (!Game.IsDedicatedServer)
            {
                BattleEvent.BattleFrameEnded(UpdateFrameEnd, true);
            }
        }

        /// <summary>
        /// Resets to the fixed default and pushes it straight to sound and view without waiting for
        /// frame end; prev is set to the same transform first, so the listener velocity is zero for
        /// any nonzero time.
        /// </summary>
        public Transform SetCameraToOrigin (float time)
        {
            Transform trans = new Transform(Quaternion.FromVectors(
                new Vector3(-0.4012289f, 0.9159778f, 0f),
                new Vector3(-0.9012767f, -0.3947893f, -0.1784426f),
                new Vector3(-0.1634495f, -0.07159633f, 0.9839503f)),
                new Vector3(1821.047f, 2247.206f, 393.2819f));
            _mCameraTransform = trans;
            TempCameraCheck();

            _mPrevCameraTransform = trans;
            _mCameraHorizontalRotation = TransformHelper.GetUpRotation(_mCameraTransform);
            _mCameraVerticalRotation = -TransformHelper.GetRightRotation(_mCameraTransform);
            TempCameraCheck();
            SoundSystem.SetListenerTransformVelocity(_mCameraTransform,
                (_mCameraTransform.Translation - _mPrevCameraTransform.Translation) / time);
            SoundSystem.SetReverb(_mCameraTransform);
            World.View.SetCamera(_mCameraTransform, ManualConfig.MyConfig.CameraFieldOfView,
                ManualConfig.MyConfig.CameraViewDistanceNear, ManualConfig.MyConfig.CameraViewDistanceFar);
            return _mCameraTransform;
        }

        public void Restart()
        {
        }

        /// <summary>
        /// Final output of each frame: updates the network player's position and the sound listener
        /// from _mCameraTransform, lets a CustomCamera handler replace the view transform, sets the
        /// view with a field of view chosen by mode, and records ViewerPosition.
        /// </summary>
        private void SetCamera (Transform transform, float frameTime)
        {
            if (Network.MyPlayer != null)
            {
                // Uses _mCameraTransform, not the argument, so under CameraOverride the control
                // position stays at the normal camera.
                Network.MyPlayer.ControlPosition = _mCameraTransform.Translation;
            }
            // Velocity is the displacement since the last usable position divided by frame time;
            // e.g. a 0.5 unit move at 1/60 s gives 30 units per second.
            SoundSystem.SetListenerTransformVelocity(_mCameraTransform,
                (_mCameraTransform.Translation - _mPrevCameraTransform.Translation) / frameTime);
            SoundSystem.SetReverb(_mCameraTransform);

            // With several handlers subscribed, the delegate call returns the last handler's
            // result; a null result leaves the normal path in charge.
            Transform? customCameraTransform = CustomCamera?.Invoke(transform, frameTime);
            if (customCameraTransform != null)
            {
                transform = customCameraTransform.Value;
                _mCameraTransform = transform;
                TempCameraCheck();
            } else if (!_mMovieView)
            {
                // The first-person field of view applies only when the focused agent is the
                // player's own; an observed agent keeps the normal one.
                var cameraFOV = FirstPerson && _agent == PlayerControl.MyAgent
                ? ManualConfig.MyConfig.FirstPersonFieldOfView
                : ManualConfig.MyConfig.CameraFieldOfView;

                if(MapCamera)
                {
                    cameraFOV = MapFOV;
                }

                World.View.SetCamera(transform, cameraFOV,
                    ManualConfig.MyConfig.CameraViewDistanceNear, ManualConfig.MyConfig.CameraViewDistanceFar);

                Helper.SetDepthOfField(World.View, ManualConfig.MyConfig.FocalLense,     ManualConfig.MyConfig.DepthOfField,     ManualConfig.MyConfig.DepthOfFieldCoC);
            } else
            {
                // Movie view reads its lens settings from debug values on every call, defaulting
                // to FOV 60, clip distances 1 and 5000 and zero depth of field, and overwrites the
                // field initialisers.
                _mMovieFov = Helper.DebugValue<int>("_mMovieFov", 60);
                _mMovieCamDistanceNear = Helper.DebugValue<int>("_mMovieCamDistanceNear", 1);
                _mMovieCamDistanceFar = Helper.DebugValue<int>("_mMovieCamDistanceFar", 5000);
                _mMovieFocalLense = Helper.DebugValue<int>("_mMovieFocalLense", 0);
                _mMovieDepthOfField = Helper.DebugValue<int>("_mMovieDepthOfField", 0);
                _mMovieDepthOfFieldCoC = Helper.DebugValue<int>("_mMovieDepthOfFieldCoC", 0);
                World.View.SetCamera(transform, _mMovieFov,
                    _mMovieCamDistanceNear, _mMovieCamDistanceFar);

                Helper.SetDepthOfField(World.View, _mMovieFocalLense, _mMovieDepthOfField, _mMovieDepthOfFieldCoC);
            }

            ViewerPosition = transform;

            ViewerPosition = transform;

            // A translation within about 0.316 units of the world origin (squared length 0.1)
            // counts as unset: the previous position is restored on the working transform and on
            // ViewerPosition, and prev is kept. E.g. (0.2, 0.2, 0) has squared length 0.08.
            if (transform.Translation.LengthSqr() > 0.1)
            {
                _mPrevCameraTransform = transform;
            }
            else
            {
                _mCameraTransform = _mCameraTransform.ReplaceTranslation(_mPrevCameraTransform.Translation);
                ViewerPosition = ViewerPosition.ReplaceTranslation(_mCameraTransform.Translation);
            }
        }


        /// <summary>
        /// Places the camera behind the focused agent facing its look direction, derives and stores
        /// yaw and pitch from that placement, then rebuilds it with the rotation offsets and pushes
        /// it to sound, view and network. Requires _agent and Network.MyPlayer to be non-null, as
        /// both are dereferenced.
        /// </summary>
        public Transform UpdateCameraOnViewer (float time)
        {
            Vector3 posOffset = PositionOffset;
            float cameraDistance = ManualConfig.MyConfig.CameraDistance;

            // Eases offset and distance by time × 2 of the remaining gap; at time 1/60 that is
            // 1/30 of the gap per call.
            _mCameraOffset += (posOffset - _mCameraOffset) * time * 2;
            TempCameraCheck();
            MCameraDistance += (cameraDistance - MCameraDistance) * time * 2;

            // Only the Z part of the offset raises the pivot; X and Y are applied as local
            // translations below.
            Vector3 camPos = _agent.Position.Translation;
            camPos.Z += _mCameraOffset.Z;

            Transform startTransform = Transform.Identity
                    .ReplaceTranslation(camPos)
                    .FaceForward(_agent.LookDir);

			_mCameraTransform = startTransform
					.TranslateForward(-MCameraDistance)
					.TranslateUp(_mCameraOffset.Y * System.Math.Min(MCameraDistance, 1.5f))
					.TranslateRight(_mCameraOffset.X)
                    .RotateRight(Mathf.Radians(Tilt.Y));

            // Stored and live angles are set equal, so later panning blends and vanity restores
            // start from this view.
            _mCameraVerticalRotation = -TransformHelper.GetRightRotation(_mCameraTransform);
            _mCameraStoredVerticalRotation = _mCameraVerticalRotation;
            _mCameraHorizontalRotation = TransformHelper.GetUpRotation(_mCameraTransform);
            _mCameraStoredHorizontalRotation = _mCameraHorizontalRotation;
            // Rebuilt from the angles on top of identity, so RotationOffset is included and the
            // result matches what frame start would build.
            _mCameraTransform = Transform.Identity
                    .RotateUp(_mCameraHorizontalRotation + RotationOffset.X)
                    .RotateRight(_mCameraVerticalRotation + RotationOffset.Y);

            _mCameraTransform = _mCameraTransform
                    .ReplaceTranslation(camPos)
                    .TranslateForward(-MCameraDistance)
                    .TranslateUp(_mCameraOffset.Y * System.Math.Min(MCameraDistance, 1.5f))
                    .TranslateRight(_mCameraOffset.X)
                    .RotateRight(Mathf.Radians(Tilt.Y));

            SoundSystem.SetListenerTransformVelocity(_mCameraTransform,
                (_mCameraTransform.Translation - _mPrevCameraTransform.Translation) / time);
            SoundSystem.SetReverb(_mCameraTransform);
            World.View.SetCamera(_mCameraTransform, ManualConfig.MyConfig.CameraFieldOfView,
                ManualConfig.MyConfig.CameraViewDistanceNear, ManualConfig.MyConfig.CameraViewDistanceFar);

            // Kept as the previous transform so the next listener velocity is measured from here.
            _mPrevCameraTransform = _mCameraTransform;

            Network.MyPlayer.ControlDirection = _mCameraTransform.Forward;
            
            return _mCameraTransform;
        }


        /// <summary>
        /// The keyboard free camera is offered only when the game mode is not part of the lobby.
        /// </summary>
        bool ModeHasFreeCam ()
        {
            return !Gamemode.ModeIsPartOfLobby();
        }

        public Agent GetFocussedAgent()
        {
            return _agent;
        }

        /// <summary>
        /// Frame-start pass: reads input into rotations, picks the focused agent and builds the
        /// camera rotation, or the full free-camera transform, which UpdateFrameEnd later
        /// positions.
        /// </summary>
        public void BasicCameraUpdateFrameStart(float frameTime)
        {
            // Cleared each frame; only the held-free-camera branch below sets it again.
            _mMovieView = false;

            if (Input.KeyClicked(KeyCode.F8))
            {
                Helper.Toggle(World.Window);
            }

            // Fire frame logger
            FrameStartPrepareCommon(frameTime);

            // Panning control follows the config on every frame, so changing the option takes
            // effect on the next frame.
            _panningCameraControl = ManualConfig.MyConfig.CameraPanning;

            // Magic!
            if (PlayerControl.MyAgent != null)
            {
                if (AdvancedCameraControls || _panningCameraControl)
                {
                    // The blend toward the stored rotations runs only while a player agent is
                    // present.
                    FrameStartPreparePanning(frameTime);
                }
            }

            // Clamp the camera within our bounds.
            _mCameraVerticalRotation = Mathf.Clamp(_mCameraVerticalRotation, Mathf.Radians(-89), Mathf.Radians(89));
            // Both cameras' pitch is clamped to ±89 degrees after all input and blending are
            // applied.
            _mPanningCameraVerticalRotation = Mathf.Clamp(_mPanningCameraVerticalRotation,
                Mathf.Radians(-89), Mathf.Radians(89));

            // The rotation is rebuilt from the angles rather than accumulated, so this reset drops
            // last frame's rotation and position; positions come back from _mPrevCameraTransform
            // or UpdateFrameEnd.
            _mCameraTransform = Transform.Identity;

            if (ObserveredAgent != null)
            {
                if (!ObserveredAgent.Valid || ObserveredAgent.IsDead)
                {
                    ObserveredAgent = null;
                }
            }

            Agent agent = ObserveredAgent ?? PlayerControl.MyAgent;
            // When focus moves to a different valid agent, the camera takes that agent's facing
            // instead of keeping the old angles.
            if (_agent != agent && agent != null && agent.Valid)
            {
                _mCameraHorizontalRotation = TransformHelper.GetUpRotation(agent.Position);
                _mCameraVerticalRotation = -TransformHelper.GetRightRotation(agent.Position);
                TempCameraCheck();
            }
            _agent = agent;

            // Set true each frame, which lets the first-person despawn below pass its guard again;
            // UpdateFrameEnd decides afterwards whether the head stays visible.
            _headAttachmentsSpawned = true;

            if (FirstPerson && _agent == PlayerControl.MyAgent && PlayerControl.MyAgent != null)
            {
                DespawnHeadAttachments(agent);
            }

            if (_agent != null && _agent.Valid)
            {
                UpdateAgentCamera(frameTime);
            }
            else
            {
                if (ModeHasFreeCam() && FreeCamEnabled)
                {
                    // With the free camera key held or just released, the observer moves slowly
                    // and takes its rotation from the panning observer; otherwise it flies with
                    // the normal keyboard settings.
                    if (MappedInputHandler.KeyDown(MappedInputKey.Free_Camera) ||
                        MappedInputHandler.KeyRaised(MappedInputKey.Free_Camera))
                    {
                        // Acceleration and damping are divided by 30 while the speed limit stays,
                        // so motion builds and decays much more slowly; e.g. acceleration 20
                        // becomes about 0.67 units per second squared.
                        float cameraAcceleration = CameraAcceleration / 30;
                        float cameraSpeedLimit = CameraSpeedLimit;
                        float cameraDamping = CameraDamping / 30;

                        if (MappedInputHandler.KeyClicked(MappedInputKey.Free_Camera))
                        {
                            EnterPanningObserver();
                        }
                        else if (MappedInputHandler.KeyRaised(MappedInputKey.Free_Camera))
                        {
                            ExitPanningObserver();
                        }

                        // CsRestoreStoredCameraRotation
                        _mCameraHorizontalRotation = _mCameraStoredHorizontalRotation;
                        // Rotations go back to the values stored when the key was first pressed,
                        // so during this mode the mouse drives only the panning angles.
                        _mCameraVerticalRotation = _mCameraStoredVerticalRotation;
                        TempCameraCheck();

                        UpdateDefaultObserverCamera(frameTime, cameraAcceleration, cameraSpeedLimit, cameraDamping);
                        // Runs after the default observer, so its rotation, built from the
                        // smoothed panning angles, replaces the one set there while keeping the
                        // moved position.
                        UpdatePanningObserver(frameTime, 0.8f);
                        _mMovieView = true;
                    }
                    else
                    {
                        UpdateDefaultObserverCamera(frameTime, CameraAcceleration, CameraSpeedLimit, CameraDamping);
                    }
                }
                else
                {
                    if (FreeCamOverride != null)
                    {
                        // A jump of more than 2 units from the last position snaps the whole
                        // transform to the override and takes its angles; smaller moves only
                        // follow its position and keep the mouse-driven angles.
                        if (_mPrevCameraTransform.Translation.GetDistance(FreeCamOverride.Value.Translation) > 2.0f)
                        {
                            _mCameraTransform = FreeCamOverride.Value;
                            _mCameraHorizontalRotation = TransformHelper.GetUpRotation(_mCameraTransform);
                            _mCameraVerticalRotation = -TransformHelper.GetRightRotation(_mCameraTransform);
                        }
                        else {
                            _mCameraTransform = _mCameraTransform
                                .ReplaceTranslation(FreeCamOverride.Value.Translation)
                                .RotateUp(_mCameraHorizontalRotation)
                                .RotateRight(_mCameraVerticalRotation);
                        }
                    }
                    else
                    {
                        // No agent and no free camera: stay at the last position and only rotate.
                        _mCameraTransform = _mCameraTransform
                        .ReplaceTranslation(_mPrevCameraTransform.Translation)
                        .RotateUp(_mCameraHorizontalRotation)
                        .RotateRight(_mCameraVerticalRotation);
                    }
                }
            }

            // Vanity camera leaves the player's control direction and look direction alone, so
            // looking around does not turn the agent.
            if (Network.MyPlayer != null && !_mVanityCamera)
            {
                Network.MyPlayer.ControlDirection = _mCameraTransform.Forward;
            }

            if (PlayerControl.MyAgent != null && PlayerControl.MyAgent.Valid && !_mVanityCamera)
            {
                PlayerControl.MyAgent.LookDir = _mCameraTransform.Forward;
            }

        }

        /// <summary>
        /// Hides the agent's head body part and any head armour. Does nothing on a dedicated
        /// server, when the head is already marked despawned, or when the agent has no human data.
        /// </summary>
        private void DespawnHeadAttachments (Agent agent)
        {
            if (Game.IsDedicatedServer || !_headAttachmentsSpawned || agent.Get<HumanAgentData>() == null)
            {
                return;
            }
            agent.Get<HumanAgentData>().AgentBodyParts[BodyParts.Head].Despawn(agent);
            
            if (agent.Get<HumanAgentData>().Inventory.Armor.ContainsKey(ArmorSlot.Head))
            {
                agent.Get<HumanAgentData>().Inventory.Armor[ArmorSlot.Head].Despawn();
            }

            _headAttachmentsSpawned = false;
        }
        /// <summary>
        /// Reverse of DespawnHeadAttachments with the same guards, plus a check for a null agent.
        /// </summary>
        private void SpawnHeadAttachments (Agent agent)
        {
            if (Game.IsDedicatedServer || _headAttachmentsSpawned || agent == null || agent.Get<HumanAgentData>() == null)
            {
                return;
            }
            agent.Get<HumanAgentData>().AgentBodyParts[BodyParts.Head].Spawn(agent);

            if (agent.Get<HumanAgentData>().Inventory.Armor.ContainsKey(ArmorSlot.Head))
            {
                agent.Get<HumanAgentData>().Inventory.Armor[ArmorSlot.Head].Spawn();
            }

            _headAttachmentsSpawned = true;
        }

        /// <summary>
        /// This is for any gameplay purpose in which the game wants to target something the camera looks at.
        /// Returns this position relative to where the camera is as a transform.
        /// </summary>
        public Transform GetCameraCenteredTransform (Transform transform)
        {
            // The first-person values match those in UpdateFrameEnd; here the offset and distance
            // are used at their targets without smoothing, and the Z offset is not added.
            Vector3 posOffset = Vector3.Zero;
            float cameraDistance = 0f;
            if (FirstPerson)
            {
                posOffset = new Vector3(0, -1.75f, 1.35f);
                cameraDistance = -0.2f;
            }
            else
            {
                posOffset = PositionOffset;
                cameraDistance = ManualConfig.MyConfig.CameraDistance;
            }
            
            // Starts from the camera transform but takes rotation and translation from the given
            // transform, so only the offsets below and Tilt shape the result.
            Transform newTransform = _mCameraTransform
                        .ReplaceRotation(transform.Rotation)
                        .ReplaceTranslation(transform.Translation)
                        .FaceForward(transform.Forward)
                        .TranslateForward(-cameraDistance)
                        .TranslateUp(posOffset.Y * System.Math.Min(cameraDistance, 1.5f))
                        .TranslateRight(posOffset.X).RotateRight(Mathf.Radians(Tilt.Y));

            return newTransform;
        }

        /// <summary>
        /// Frame-end pass: resolves first-person and vanity offsets, eases offset and distance,
        /// positions the camera around the focused agent, pulls it in front of terrain or props,
        /// and calls SetCamera unless CameraOverride is set.
        /// </summary>
        public void UpdateFrameEnd(float frameTime)
        {

            // A camera transform function supplies the full transform in UpdateAgentCamera, so
            // this pass and its SetCamera call are skipped.
            if (CameraTransformFunc != null)
            {
                return;
            }
            if (_agent != null && _agent.Valid)
            {
                if (MappedInputHandler.KeyClicked(MappedInputKey.First_Person))
                {
                    FirstPerson = !FirstPerson;
                    // In first person the sound listener follows the agent's head, and the switch
                    // jumps the offsets instantly instead of easing them.
                    SoundSystem.UseAgentHeadAsListenePosition = FirstPerson;
                    _mUpdateCameraInstantly = true;
                }
                bool fP = FirstPerson && _agent == PlayerControl.MyAgent;
                Vector3 posOffset = Vector3.Zero;
                float cameraDistance = 0f;
                // Vanity third person uses a fixed distance of 2.5 with a height of 1.35 and no
                // side offset, ignoring PositionOffset.
                if (_mVanityCamera)
                {
                    if (fP)
                    {
                        posOffset = new Vector3(0, -1.75f, 1.35f);
                        cameraDistance = -0.2f;
                    }
                    else
                    {
                        posOffset = new Vector3(0, 0f, 1.35f);
                        cameraDistance = 2.5f;
                        if (!_headAttachmentsSpawned)
                        {
                            SpawnHeadAttachments(_agent);
                        }
                    }
                }
                else
                {
                    // Normal first person hides the head unless ShowHeadOverride asks for it;
                    // third person respawns it.
                    if (fP)
                    {
                        if (ShowHeadOverride && !_headAttachmentsSpawned)
                        {
                            SpawnHeadAttachments(_agent);
                        }
                        else if(_headAttachmentsSpawned)
                        { 
                            DespawnHeadAttachments(_agent);
                        }
                        posOffset = new Vector3(0, -1.75f, 1.35f);
                        cameraDistance = -0.2f;
                    }
                    else
                    {
                        if (!_headAttachmentsSpawned)
                        {
                            SpawnHeadAttachments(_agent);
                        }

                        posOffset = PositionOffset;
                        cameraDistance = ManualConfig.MyConfig.CameraDistance;
                    }
                }
                if (_mUpdateCameraInstantly)
                {
                    _mCameraOffset = posOffset;
                    TempCameraCheck();
                    MCameraDistance = cameraDistance;
                    _mUpdateCameraInstantly = false;
                }
                else
                {
                    // Eased approach; e.g. a distance of 2 moving toward 4 at frameTime 1/60
                    // changes by (4 - 2) × 2/60 ≈ 0.067.
                    _mCameraOffset += (posOffset - _mCameraOffset) * frameTime * 2;
                    TempCameraCheck();
                    MCameraDistance += (cameraDistance - MCameraDistance) * frameTime * 2;
                }

                Vector3 camPos = _agent.Position.Translation;
                camPos.Z += _mCameraOffset.Z;

                // Keeps the rotation from frame start. The pivot is the agent plus the Z offset,
                // then the camera moves back by the distance, up by Y × min(distance, 1.5) and
                // right by X, then is pitched by Tilt. In first person that gives -(-0.2) = 0.2
                // forward and -1.75 × -0.2 = 0.35 up.
                _mCameraTransform = _mCameraTransform
                    .ReplaceTranslation(camPos)
                    .TranslateForward(-MCameraDistance)
                    .TranslateUp(_mCameraOffset.Y * System.Math.Min(MCameraDistance, 1.5f))
                    .TranslateRight(_mCameraOffset.X)
                    .RotateRight(Mathf.Radians(Tilt.Y));

                if (!fP)
                {
                    RaycastHit hit = new RaycastHit();

                    // Ray from the pivot backward along the camera for the current distance,
                    // tested against terrain and props only.
                    bool hasHit = World.Scene.Raycast(camPos, -_mCameraTransform.Forward * MCameraDistance, RaycastFlags.Position, PhysicsHelper.GetQueryFilter(PhysicsObjectFlags.Terrain | PhysicsObjectFlags.Prop, PhysicsQueryFlags.None, 0u, PhysicsFilterType.None), ref hit);

                    if(hasHit)
                    {
                        // On a hit the camera is placed 0.2 units in front of the hit point along
                        // its forward axis, so the surface stays behind it.
                        _mCameraTransform = _mCameraTransform.ReplaceTranslation(hit.Position + _mCameraTransform.Forward * 0.2f);
                    }
                }
            }

            // CameraOverride was already applied in FrameStartPrepareCommon, so the normal result
            // is not pushed.
            if (!CameraOverride.HasValue)
            {
                SetCamera(_mCameraTransform, frameTime);
            }
        }

        // Logic that runs every frame
        private void FrameStartPrepareCommon(float frameTime)
        {
            // Also logs performance, applies CameraOverride and converts frame time; under an
            // override with no player agent it returns before reading input.
            if (Network.MyPlayer != null)
            {
                FrameLogger();
            }

            if (CameraOverride.HasValue)
            {
                SetCamera(CameraOverride.Value, frameTime);
                if (!_headAttachmentsSpawned)
                {
                    SpawnHeadAttachments(_agent);
                }
                if (PlayerControl.MyAgent == null)
                {
                    return;
                }
            }

            // Frame time is converted to real time: a zero time scale uses a fixed 1/30, otherwise
            // it is divided by the scale, e.g. 1/60 at scale 0.5 becomes 1/30. Only the local copy
            // changes.
            if (World.TimeScale == 0.0f)
            {
                frameTime = 1.0f / 30.0f;
            }
            else
            {
                frameTime /= World.TimeScale;
            }

            if (LockCamera)
            {
                return;
            }

            const float frameInterpolationTime = 0.3f;
            // Cap on the per-frame rotation change; e.g. 1/60 s gives 1/6 + 0.3 ≈ 0.467 radians.
            float maxRotationPerFrame = frameTime * 10f + frameInterpolationTime;

            float sliderSensitivity = ManualConfig.MyConfig.CameraSensitivity;

            // Some magic
            float aimingSensitivity = AimingCamera ? 0.25f + ManualConfig.MyConfig.AimingCameraSensitivity : 1.0f;
            // Sensitivity is exponential: a slider value of 0.5 gives exp(2) × 0.04 ≈ 0.296
            // horizontally and exp(1.25) × 0.04 ≈ 0.140 vertically, before the aiming factor.
            float rotationSpeed = (float)Math.Exp(sliderSensitivity * 4) * 0.04f * aimingSensitivity;
            float rotationSpeedY = (float)Math.Exp(sliderSensitivity * 2.5) * 0.04f * aimingSensitivity;

            // Calculate camera direction
            float xMouseDelta = InputHandler.MouseDelta.X * (ManualConfig.MyConfig.InvertCameraDirectionX ? -1.0f : 1.0f);

            if (LockCameraX)
            {
                xMouseDelta = 0;
            }

            float yMouseDelta = InputHandler.MouseDelta.Y * (ManualConfig.MyConfig.InvertCameraDirectionY ? -1.0f : 1.0f);
            float rotationConstant = 0.055f / 1000f;
            // Per-frame decay factor for the rotation deltas; e.g. 1/60 s gives about 0.31 and
            // 1/30 s about 0.11.
            float rotationDamping = System.Math.Max(1f - (frameTime + 0.02f - frameTime*frameTime*8f) * 20f, 0f);

            _mCameraHorizontalRotationChange *= rotationDamping;
            _mCameraVerticalRotationChange *= rotationDamping;
            _mPanningCameraHorizontalRotationChange *= rotationDamping;
            _mPanningCameraVerticalRotationChange *= rotationDamping;

            // Adds the clamped mouse contribution to the decayed delta and clamps the sum again;
            // it is scaled by the configured FOV, so a wider view turns further per mouse unit.
            _mCameraHorizontalRotationChange += Mathf.Clamp(xMouseDelta * rotationConstant * rotationSpeed * ManualConfig.MyConfig.CameraFieldOfView, -maxRotationPerFrame, maxRotationPerFrame);
            _mCameraVerticalRotationChange += Mathf.Clamp(yMouseDelta * rotationConstant * rotationSpeedY * ManualConfig.MyConfig.CameraFieldOfView, -maxRotationPerFrame, maxRotationPerFrame);

            _mCameraHorizontalRotationChange = Mathf.Clamp(_mCameraHorizontalRotationChange, -maxRotationPerFrame, maxRotationPerFrame);
            _mCameraVerticalRotationChange = Mathf.Clamp(_mCameraVerticalRotationChange, -maxRotationPerFrame, maxRotationPerFrame);

            // The panning deltas receive the same input, so both cameras stay in step.
            _mPanningCameraHorizontalRotationChange += Mathf.Clamp(xMouseDelta * rotationConstant * rotationSpeed * ManualConfig.MyConfig.CameraFieldOfView, -maxRotationPerFrame, maxRotationPerFrame);
            _mPanningCameraVerticalRotationChange += Mathf.Clamp(yMouseDelta * rotationConstant * rotationSpeedY * ManualConfig.MyConfig.CameraFieldOfView, -maxRotationPerFrame, maxRotationPerFrame);

            _mPanningCameraHorizontalRotationChange = Mathf.Clamp(_mPanningCameraHorizontalRotationChange, -maxRotationPerFrame, maxRotationPerFrame);
            _mPanningCameraVerticalRotationChange = Mathf.Clamp(_mPanningCameraVerticalRotationChange, -maxRotationPerFrame, maxRotationPerFrame);

            AdvancedCameraControls = ToggleAdvancedCameraControls;
            if (AimingCamera)
            {
                // While aiming, pitch may not move further past ±0.525, but a value already
                // outside that range can still move back inward. E.g. at 0.5 with a change of
                // -0.05 the result 0.55 is held at 0.525; at 0.6 with a change of 0.02 the result
                // 0.58 is kept.
                float tempVertical = _mCameraVerticalRotation - _mCameraVerticalRotationChange;

                if (tempVertical > 0.525f)
                {
                    if (_mCameraVerticalRotationChange < 0)
                    {
                        tempVertical = 0.525f;
                    }
                }
                if (tempVertical < -0.525f)
                {
                    if (_mCameraVerticalRotationChange > 0)
                    {
                        tempVertical = -0.525f;
                    }
                }

                _mCameraVerticalRotation = tempVertical;
            }
            else
            {
                _mCameraVerticalRotation -= _mCameraVerticalRotationChange;
            }
            _mCameraHorizontalRotation -= _mCameraHorizontalRotationChange;

            TempCameraCheck();
        }

        /// <summary>
        /// Pulls live yaw and pitch toward the stored rotations by a weight that grows with the
        /// drift. E.g. yaw drift 0.1 and pitch drift 0.02 give max(0.1, 0.038) = 0.1; with max
        /// movement at least 0.1 and multiplier 1, the weight stays 0.1 after the 0.01–0.25 clamp,
        /// so yaw becomes 0.1 × stored + 0.9 × live.
        /// </summary>
        private void FrameStartPreparePanning(float frameTime)
        {
            float rotationSpeedBoost = Mathf.Clamp(
                Math.Max(
                    Math.Abs(_mCameraStoredHorizontalRotation - _mCameraHorizontalRotation),
                    Math.Abs(_mCameraStoredVerticalRotation - _mCameraVerticalRotation) * 1.9f
                    ),
                0.0f, ManualConfig.MyConfig.CameraPanningMaxMovement) * ManualConfig.MyConfig.CameraPanningMultiplier;

            float cameraWeight = 0.05f;
            cameraWeight = rotationSpeedBoost;
            
            cameraWeight = Mathf.Clamp(cameraWeight, 0.01f, 0.25f);

            _mCameraHorizontalRotation = _mCameraStoredHorizontalRotation * cameraWeight + _mCameraHorizontalRotation * (1 - cameraWeight);
            _mCameraVerticalRotation = _mCameraStoredVerticalRotation * cameraWeight + _mCameraVerticalRotation * (1 - cameraWeight);

            _mPanningCameraHorizontalRotation -= _mPanningCameraHorizontalRotationChange;
            _mPanningCameraVerticalRotation -= _mPanningCameraVerticalRotationChange;

            // The panning angles end each call equal to the stored camera rotations.
            _mPanningCameraHorizontalRotation = _mCameraStoredHorizontalRotation;
            _mPanningCameraVerticalRotation = _mCameraStoredVerticalRotation;
        }

        /// <summary>
        /// Stores the rotations only on the first frame of vanity mode, so holding the key across
        /// frames keeps the original view to return to.
        /// </summary>
        void EnterVanityMode()
        {
            if (!_mVanityCamera)
            {
                _mCameraStoredHorizontalRotation = _mCameraHorizontalRotation;
                _mCameraStoredVerticalRotation = _mCameraVerticalRotation;
            }
            _mVanityCamera = true;
            _mUpdateCameraInstantly = false;
        }

        public void Refresh()
        {
            // Makes the next frame end jump offset and distance to their targets.
            _mUpdateCameraInstantly = true;
        }

        /// <summary>
        /// Restores the rotations saved by EnterVanityMode and the smoothed panning angles, and
        /// jumps the offset back without easing.
        /// </summary>
        void ExitVanityMode()
        {
            _mVanityCamera = false;
            _mUpdateCameraInstantly = true;
            _mCameraHorizontalRotation = _mCameraStoredHorizontalRotation;
            _mCameraVerticalRotation = _mCameraStoredVerticalRotation;
            TempCameraCheck();
            _mPanningCameraHorizontalRotation = _mPanningCameraStoredHorizontalRotation;
            _mPanningCameraVerticalRotation = _mPanningCameraStoredVerticalRotation;
        }

        /// <summary>
        /// Builds a look direction from yaw and from pitch raised by 15 degrees and clamped to ±85,
        /// and sends it as the network control direction and as PlayerControl.LookAt; with panning
        /// control the panning angles replace it. Requires Network.MyPlayer to be non-null.
        /// </summary>
        void SomeWeirdAdvancedCameraStuff ()
        {
            Transform newTransform;

            Transform baseTransform = Transform.Identity;
            baseTransform = baseTransform
                .RotateUp(_mCameraHorizontalRotation);
            newTransform = baseTransform
                .RotateRight(Mathf.Clamp(_mCameraVerticalRotation + Mathf.Radians(15),
                Mathf.Radians(-85), Mathf.Radians(85)));
            Network.MyPlayer.ControlDirection = newTransform.Forward;
            PlayerControl.LookAt = newTransform.Forward;

            // panning camera
            if (_panningCameraControl)
            {
                baseTransform = Transform.Identity;
                baseTransform = baseTransform
                    .RotateUp(_mPanningCameraHorizontalRotation);
                newTransform = baseTransform.RotateRight(
                    Mathf.Clamp(_mPanningCameraVerticalRotation + Mathf.Radians(15),
                        Mathf.Radians(-85), Mathf.Radians(85)));
                PlayerControl.LookAt = newTransform.Forward;
                Network.MyPlayer.ControlDirection = newTransform.Forward;
            }

            // Stored rotations follow the live ones when there is no player agent or neither
            // advanced nor panning control applies, so later blends start from the current view.
            if (PlayerControl.MyAgent == null || (!AdvancedCameraControls && !_panningCameraControl))
            {
                _mCameraStoredHorizontalRotation = _mCameraHorizontalRotation;
                _mCameraStoredVerticalRotation = _mCameraVerticalRotation;
            }
        }

        /// <summary>
        /// Chooses vanity, advanced or plain control and builds the agent camera rotation; the
        /// position is added later in UpdateFrameEnd.
        /// </summary>
        public void UpdateAgentCamera(float frameTime)
        {
            // Update the "free look" hardware control to match the current value.
            bool freeCamControl = MappedInputHandler.KeyDown(MappedInputKey.Free_Camera) || LookDirectionLocked;

            // Exit is checked before entry, so releasing the key restores the stored view before
            // the rotation is built this frame.
            if (_mVanityCamera && !MappedInputHandler.KeyDown(MappedInputKey.Free_Camera) && !LookDirectionLocked)
                ExitVanityMode();

            if (freeCamControl)
            {
                EnterVanityMode();
            }
            else if (AdvancedCameraControls || _panningCameraControl)
            {
                SomeWeirdAdvancedCameraStuff();
            }

            // Rotation built on the identity set at frame start, with RotationOffset applied; a
            // CameraTransformFunc replaces the whole transform instead.
            if (CameraTransformFunc == null)
            {
                _mCameraTransform = _mCameraTransform
                .RotateUp(_mCameraHorizontalRotation + RotationOffset.X)
                .RotateRight(_mCameraVerticalRotation + RotationOffset.Y);
            }
            else
            {
                _mCameraTransform = CameraTransformFunc.Invoke();
            }
            TempCameraCheck();
        }

        /// <summary>
        /// Handlers receive the transform and frame time from SetCamera and may return a
        /// replacement; UpdateCustomCamera also raises it with zero time and ignores the result.
        /// </summary>
        public static event Func<Transform, float, Transform?> CustomCamera;
        /// <summary>
        /// When set, supplies the camera transform on each frame and makes UpdateFrameEnd return
        /// early.
        /// </summary>
        public static Func<Transform> CameraTransformFunc;

        // No agent. Used by observers and battles.
        private void UpdateDefaultObserverCamera (float frameTime, float acceleration, float maxSpeed, float damping)
        {
            // Applies the rotation from the angles, then moves from last frame's position by
            // keyboard velocity, because frame start cleared the translation.
            _mCameraTransform = _mCameraTransform
                .RotateUp(_mCameraHorizontalRotation)
                .RotateRight(_mCameraVerticalRotation);
            TempCameraCheck();

            // Modifier keys scale the limits: LeftAlt+LeftShift multiplies speed and acceleration
            // by 100 and divides damping by 20, LeftShift doubles them and halves damping, LeftAlt
            // multiplies by 10 and halves damping, and LeftControl halves speed and acceleration.
            // Only the first matching case applies.
            if (InputHandler.KeyDown(KeyCode.LeftAlt) && InputHandler.KeyDown(KeyCode.LeftShift))
            {
                maxSpeed *= 100;
                acceleration *= 100;
                damping /= 20;
            }
            else if (InputHandler.KeyDown(KeyCode.LeftShift))
            {
                maxSpeed *= 2;
                acceleration *= 2;
                damping /= 2;
            }
            else if (InputHandler.KeyDown(KeyCode.LeftAlt))
            {
                maxSpeed *= 10;
                acceleration *= 10;
                damping /= 2;
            }
            else if (InputHandler.KeyDown(KeyCode.LeftControl))
            {
                maxSpeed /= 2;
                acceleration /= 2;
            }

            // Damping rate times frame time, capped at 0.9999 so velocity shrinks but never flips
            // sign; e.g. 2.5 at 1/60 s keeps about 95.8%. Forward speed (Y) may reach twice the
            // limit, while backward and sideways speeds reach only the limit.
            _mCameraVelocity = _mCameraVelocity * (1 - Math.Min(damping * frameTime, 0.9999f));
            _mCameraVelocity = Mathv.Clamp(_mCameraVelocity, new Vector3(-maxSpeed), new Vector3(maxSpeed, maxSpeed * 2, maxSpeed));

            if (InputHandler.KeyDown(KeyCode.W))
            {
                _mCameraVelocity.Y += acceleration * frameTime;
            }
            if (InputHandler.KeyDown(KeyCode.S))
            {
                _mCameraVelocity.Y -= acceleration * frameTime;
            }
            if (InputHandler.KeyDown(KeyCode.A))
            {
                _mCameraVelocity.X -= acceleration * frameTime * 0.7f;
            }
            if (InputHandler.KeyDown(KeyCode.D))
            {
                _mCameraVelocity.X += acceleration * frameTime * 0.7f;
            }

            // With no movement key held, velocity is dropped at once, so the camera stops instead
            // of gliding.
            if (!InputHandler.KeyDown(KeyCode.W) && !InputHandler.KeyDown(KeyCode.S) && !InputHandler.KeyDown(KeyCode.A) && !InputHandler.KeyDown(KeyCode.D))
            {
                _mCameraVelocity = Vector3.Zero;
            }

            // We are relative to the world and the agent can move around, but we set the position to the last frame so we can control movement at a higher speed.
            _mCameraTransform = _mCameraTransform
                .ReplaceTranslation(_mPrevCameraTransform.Translation)
                .TranslateRight(_mCameraVelocity.X * frameTime)
                .TranslateForward(_mCameraVelocity.Y * frameTime)
                .TranslateUp(_mCameraVelocity.Z * frameTime);
        }

        // DO NOT TOUCH
	    private List<double> _renderPerformance = new List<double>(1010);
	    /// <summary>
	    /// Per-frame samples of engine render and logic performance, emptied after each report.
	    /// </summary>
	    private List<double> _logicPerformance = new List<double>(1010);

        /// <summary>
        /// Adds one sample per call. Once more than 1000 have gathered, it raises RenderPerformance
        /// with the render average, sends through Game.Message a "TRACK"-prefixed,
        /// semicolon-separated list of averages, ping, player count, map name, camera transform and
        /// option values, then clears both lists. Requires Network.MyPlayer, which the caller
        /// checks.
        /// </summary>
        void FrameLogger()
        {
            _renderPerformance.Add(Engine.RenderPerformance);
            _logicPerformance.Add(Engine.LogicPerformance);

    	    string message = "";

		    if(_renderPerformance.Count > 1000)
		    {
                RenderPerformance?.Invoke(null, _renderPerformance.Average());

                message = message + ";renderPerformance;" + _renderPerformance.Average();
                message = message + ";logicPerformance;" + _logicPerformance.Average();
                message = message + ";ping;" + Network.MyPlayer.Ping;
                message = message + ";players;" + Network.Players.Count();
                message = message + ";map;" + SuperKludge.MapName;
                message = message + ";camPosition;" + this._mCameraTransform;
			    message += ";options";
			    for(int i = 0; i < Options.Count; i++)
			    {
                    // Options of types other than the four listed add no value to the list.
                    switch(Options.GetDesc(i).Type)
			        {
                        case OptionType.Bool:
                            message = message + ";" + Options.GetBoolValue(i).ToString();
                            break;
                            case OptionType.Float:
                            message = message + ";" + Options.GetFloatValue(i).ToString();
                            break;
                            case OptionType.Integer:
                        message = message + ";" + Options.GetIntValue(i).ToString();
                        break;
                        case OptionType.List:
                        message = message + ";" + Options.GetListValue(i).ToString();
                        break;
                    }
			
			}
                Game.Message("TRACK" + message, uint.MaxValue);
                _renderPerformance.Clear();
                _logicPerformance.Clear();
		    }
	    }



        /// <summary>
        /// Movie view settings; SetCamera overwrites them from debug values whenever it takes the
        /// movie branch.
        /// </summary>
        float _mMovieFov = 60;
        float _mMovieCamDistanceNear = 1.0F;
        float _mMovieCamDistanceFar = 5000;

        float _mMovieFocalLense = 0;
        float _mMovieDepthOfField = 0.0F;
        float _mMovieDepthOfFieldCoC = 0.0F;

        /// <summary>
        /// Saves the current angles as both stored and panning values, so the panning observer
        /// starts where the camera was pointing.
        /// </summary>
        void EnterPanningObserver ()
        {
            _mCameraStoredHorizontalRotation = _mCameraHorizontalRotation;
            _mCameraStoredVerticalRotation = _mCameraVerticalRotation;

            _mPanningCameraHorizontalRotation = _mCameraHorizontalRotation;
            _mPanningCameraVerticalRotation = _mCameraVerticalRotation;
            _mPanningCameraStoredHorizontalRotation = _mCameraHorizontalRotation;
            _mPanningCameraStoredVerticalRotation = _mCameraVerticalRotation;
        }

        void ExitPanningObserver ()
        {
        }

        /// <summary>
        /// Moves the panning angles by the mouse deltas, lets R and F raise or lower the camera by
        /// 1.5 units per second while the free camera key is held, eases the smoothed angles toward
        /// the panning angles at 0.8 × frame time, and rebuilds the rotation from the smoothed
        /// angles at the current position.
        /// </summary>
        void UpdatePanningObserver(float frameTime, float panningSpeed)
        {
            panningSpeed *= frameTime;
            _mPanningCameraHorizontalRotation -= _mCameraHorizontalRotationChange;
            _mPanningCameraVerticalRotation -= _mCameraVerticalRotationChange;

            if (InputHandler.KeyDown(KeyCode.R) && MappedInputHandler.KeyDown(MappedInputKey.Free_Camera))
            {
                _mCameraTransform = _mCameraTransform.TranslateZ(frameTime * 1.5f);
            }
            if (InputHandler.KeyDown(KeyCode.F) && MappedInputHandler.KeyDown(MappedInputKey.Free_Camera))
            {
                _mCameraTransform = _mCameraTransform.TranslateZ(-frameTime * 1.5f);
            }

            // Smooth camera movements with a bit of smoothing - update the stored rotations with the applied rotations.
            _mPanningCameraStoredHorizontalRotation = _mPanningCameraStoredHorizontalRotation * (1 - panningSpeed) + _mPanningCameraHorizontalRotation * panningSpeed;
            // E.g. at 1/60 s the weight is about 0.013, so each frame covers about 1.3% of the
            // gap.
            _mPanningCameraStoredVerticalRotation = _mPanningCameraStoredVerticalRotation * (1 - panningSpeed) + _mPanningCameraVerticalRotation * panningSpeed;

            Transform newTransform;
            newTransform = new Transform(_mCameraTransform.Translation)
                .RotateUp(_mPanningCameraStoredHorizontalRotation)
                .RotateRight(_mPanningCameraStoredVerticalRotation);
            _mCameraTransform = newTransform;

            TempCameraCheck();
        }

        /// <summary>
        /// Returns yaw (true) or pitch (false) in thousandths of a radian, truncated toward zero:
        /// 1.2345 gives 1234 and -0.0009 gives 0.
        /// </summary>
        public int GetCameraHack (bool type)
        {
            if (type)
            {
                return (int)(_mCameraHorizontalRotation * 1000);
            }
            else
            {
                return (int)(_mCameraVerticalRotation * 1000);
            }
        }

        /// <summary>
        /// Takes both rotations from the transform itself, as the constructor does for a
        /// "CameraPosition" prop.
        /// </summary>
        internal void SetCameraPos(Transform tPos)
        {
            SetCameraPos(tPos, TransformHelper.GetUpRotation(tPos), -TransformHelper.GetRightRotation(tPos));
        }

        /// <summary>
        /// Setting prev to the new transform as well makes observer movement and the no-agent
        /// fallback continue from tPos, since both read the previous position.
        /// </summary>
        internal void SetCameraPos(Transform tPos, float h, float v)
        {
            _mPrevCameraTransform = tPos;
            _mCameraTransform = tPos;
            TempCameraCheck();
            _mCameraHorizontalRotation = h;
            _mCameraVerticalRotation = v;
            TempCameraCheck();
        }

        /// <summary>
        /// Shows a message, sets both advanced flags so the per-frame copy keeps the choice, and
        /// runs one frame-start pass with zero frame time; with a non-zero time scale that gives a
        /// damping factor of 0.6 and a rotation cap of 0.3.
        /// </summary>
        public void SetAdvancedCameraMode(bool advanced = true)
        {
            Gui.Message("Advanced Camera set: " + advanced, 0xffff0000);
            AdvancedCameraControls = advanced;
            SetAdvancedCameraModeActive(advanced);
            BasicCameraUpdateFrameStart(0f);
        }


        internal void ToggleAdvancedCameraModeActive()
        {
            ToggleAdvancedCameraControls = !ToggleAdvancedCameraControls;
        }

        internal void SetAdvancedCameraModeActive(bool active)
        {
            ToggleAdvancedCameraControls = active;
        }

        public static Transform? CameraOverride = null;

        /// <summary>
        /// Gives CustomCamera handlers the last viewer transform with zero frame time; the returned
        /// transform is discarded.
        /// </summary>
        public static void UpdateCustomCamera()
        {
            CustomCamera?.Invoke(ViewerPosition, 0f);
        }

        /// <summary>
        /// Aims from ViewerPosition at a point 1 unit above the target's position and stores the
        /// resulting yaw and pitch, so the next frame-start pass rotates the camera the same way.
        /// </summary>
        public Transform LockedTargetCameraTransformUpdate(Agent target)
        {
            Transform viewerTransform = ViewerPosition.LookAt(target.Position.Translation + Vector3.Up);
            _mCameraHorizontalRotation = TransformHelper.GetUpRotation(viewerTransform);
            _mCameraVerticalRotation = -TransformHelper.GetRightRotation(viewerTransform);

            return viewerTransform;
        }
    }
}
