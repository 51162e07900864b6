/*
 * Draws a top-down map of the raid's capture points and moves the camera between the player's view
 * and that map. InitialiseMap must run once first: it computes the map bounds and camera
 * transform, then creates a button per point, a connection per adjacency link and a player marker.
 * ShowMap and HideMap toggle those controls and input suppression. ShowMap hands UpdateMap to
 * BattleEvent.GameFrameEnded, and HideMap hands it again with false; UpdateMap recolours the
 * buttons from the client AdjacencyMap and moves the marker. AnimateToMap and AnimateToSpawn hook
 * CustomCamera handlers that blend position and field of view over two seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class RaidOverviewMap
    {
        /// <summary>
        /// The corners start inverted and far outside any point, so the first ExpandMapCorners call
        /// sets both to that point's position. They only ever grow, so repeated UpdateTransform
        /// calls keep the union of all positions seen.
        /// </summary>
        private Vector3 _bottomLeft = new Vector3(10000, 10000, 0);
        private Vector3 _topRight = new Vector3(-10000, -10000, 0);

        /// <summary>
        /// Largest side of the bounding box times WORLD_TO_MAP_SCALE. It lifts the camera above the
        /// map and is passed twice to OverviewMapCamera.TurnOn.
        /// </summary>
        private float _overviewMapHeight;
        private const float CAMERA_ANGLE = 90.0f;
        private const float WORLD_TO_MAP_SCALE = 1f;

        private Vector3 _upDirection;
        private Vector3 _rightDirection;

        private Transform _camPosition;

        private Dictionary<int, RaidCapturePointButton> _pointButtons = new Dictionary<int, RaidCapturePointButton>();

        private List<RaidPointConnection> _pointConnections = new List<RaidPointConnection>();
        private List<RaidPointRoad> _pointRoads = new List<RaidPointRoad>();
        

        private AgentIndicator _playerIndicator;

        List<ActivatableCapturablePoint> _points => BelroTo.Raid.NewCapturablePointsManager.ActivatableCapturablePoints;

        public bool IsAttackerMap = false;

        private const float Border = 50f;
        
        
        public bool ZoomInProgress;

        private float _timeIntoZoom;
        private const float ZOOM_CAM_TIME = 2f;

        private Transform _startPosition;
        private Transform _endPosition;
        
        public bool MapShown = false;
        
        /// <summary>
        /// Starts the fly-out from the current viewer position. Removing before adding keeps
        /// exactly one ProcessZoomOutCamera subscription, even when this is called again mid-zoom,
        /// because removing an absent delegate does nothing.
        /// </summary>
        public void AnimateToMap()
        {
            ZoomInProgress = true;
            _startPosition = Camera.ViewerPosition;
            _timeIntoZoom = 0f;
            Camera.CustomCamera -= ProcessZoomOutCamera;
            Camera.CustomCamera += ProcessZoomOutCamera;
        }

        private const float MAP_FOV = 90f;

        /// <summary>
        /// Flies in to a camera centred on the given transform, after switching off the overview
        /// camera. Unlike the fly-out, this handler never removes itself, so EndZoomInCam must be
        /// called to stop it.
        /// </summary>
        public void AnimateToSpawn(Transform position)
        {
            OverviewMapCamera.TurnOff();
            ZoomInProgress = true;
            
            _endPosition = BelroTo.Game.LogicCamera.GetCameraCenteredTransform(position);
            _timeIntoZoom = 0f;
            Camera.CustomCamera -= ProcessZoomInCamera;
            Camera.CustomCamera += ProcessZoomInCamera;

        }

        /// <summary>
        /// With corners (0,0) and (400,300), the size is 400 by 300.
        /// </summary>
        public Size GetSize()
        {
            return new Size(_topRight.X - _bottomLeft.X, _topRight.Y - _bottomLeft.Y);
        }

        public Vector2 GetBottomLeft() => _bottomLeft.XY;
        public Vector2 GetTopRight() => _topRight.XY;

        /// <summary>
        /// Recomputes only _upDirection and IsAttackerMap, the same way UpdateTransform does, and
        /// returns early when there are no points. _rightDirection and the camera transform are
        /// left unchanged.
        /// </summary>
        public void UpdateUpDirection()
        {
            if (_points == null || _points.Count == 0)
            {
                return;
            }

            var left_point = _points.FirstOrDefault(p => p.Id == 1);
            var right_point = _points.FirstOrDefault(p => p.Id == 2);
            
            if (left_point != null && right_point != null)
            {
                var lp = left_point.Prop.Position.Translation;
                var left_point_location = new Vector3(lp.XY, 0);
                lp =  right_point.Prop.Position.Translation;
                var right_point_location = new Vector3(lp.XY, 0);
                
                var origin_point = (left_point_location + right_point_location)/2;

                var player_data = Network.MyPlayer.Get<RaidPlayerData>();
                
                IsAttackerMap = RaidGamemode.IsAttackersTeam(player_data.Team.Id);

                _upDirection = IsAttackerMap ? (right_point_location - origin_point) : (left_point_location - origin_point);
                _upDirection = _upDirection.Normalize();


            }
        }

        public Vector2 GetUpDirection()
        {
            return this._upDirection.XY;
        }

        /// <summary>
        /// Progress is elapsed time over ZOOM_CAM_TIME, clamped to 0..1. After one second it is
        /// 0.5, so the view sits midway between the start position and the map camera, and the
        /// field of view midway between the configured value and MAP_FOV. Once progress reaches 1,
        /// EndZoomOutCam unsubscribes the handler and opens the map. The map camera transform is
        /// what gets returned.
        /// </summary>
        private Transform? ProcessZoomOutCamera(Transform originalCamera, float frameTime)
        {

            var camera = _camPosition;
            
            _timeIntoZoom += frameTime;
            
            var progress = Mathf.Saturate(_timeIntoZoom / ZOOM_CAM_TIME);

            if (ZoomInProgress && progress >= 1.0f)
            {
                EndZoomOutCam();
            }
            
            var pos = TransformHelper.MergeTransform(_startPosition, camera, progress);

            var fov = MathHelper.Lerp(ManualConfig.MyConfig.CameraFieldOfView, MAP_FOV, progress);
            World.View.SetCamera(pos, fov, 0.05f, ManualConfig.MyConfig.CameraViewDistanceFar);


            return camera;
        }

        /// <summary>
        /// Mirrors the fly-out, moving from the map camera to _endPosition while the field of view
        /// returns to the configured value. Progress holds at 1 after two seconds, so the view
        /// stays at _endPosition until EndZoomInCam removes the handler.
        /// </summary>
        private Transform? ProcessZoomInCamera(Transform originalCamera, float frameTime)
        {

            var camera = _camPosition;
            
            _timeIntoZoom += frameTime;
            
            var progress = Mathf.Min(1f, Mathf.Saturate(_timeIntoZoom / ZOOM_CAM_TIME));
            
            var pos = TransformHelper.MergeTransform(camera, _endPosition, progress);

            var fov = MathHelper.Lerp(MAP_FOV, ManualConfig.MyConfig.CameraFieldOfView, progress);
            
            World.View.SetCamera(pos, fov, 0.05f, ManualConfig.MyConfig.CameraViewDistanceFar);
            


            return camera;
        }

        private void EndZoomOutCam()
        {
            Camera.CustomCamera -= ProcessZoomOutCamera;
            ZoomInProgress = false;
            ShowMap(false);
        }

        public void EndZoomInCam()
        {
            Camera.CustomCamera -= ProcessZoomInCamera;
            
            ZoomInProgress = false;
            
        }

        /// <summary>
        /// suppress_barracks defaults to true; EndZoomOutCam passes false, so barracks can still
        /// open once the fly-out ends.
        /// </summary>
        public void ShowMap(bool suppress_barracks = true)
        {
                        
            My.Gamemode.NewCapturablePointsManager.SupressPopups = true;
            My.Gamemode.NewGui.MousePermanentlyEnabled = true;
            My.Gamemode.InteractableObjectClientManager.SupressPopups = true;
            
            
            PlayerControl.SupressCharacterInputs = true;
            My.Barracks.SupressBarracksOpenning = suppress_barracks;
            
            // Must run before SetCamera and TurnOn, because they read the _camPosition, corners
            // and directions that it sets.
            UpdateTransform();

            World.View.SetCamera(_camPosition, MAP_FOV, 0.05f, ManualConfig.MyConfig.CameraViewDistanceFar);
            
            OverviewMapCamera.TurnOn(_camPosition.Translation, _bottomLeft, _topRight, this._upDirection, this._rightDirection, _overviewMapHeight, _overviewMapHeight, CAMERA_ANGLE, false, true, true, MAP_FOV);

            foreach (var pointButton in _pointButtons)
            {
                pointButton.Value.Visible = true;
            }
            
            foreach (var pointButton in _pointRoads)
            {
                pointButton.Visible = true;
            }

            foreach (var button in _pointConnections)
            {
                button.Visible = true;
            }
            BattleEvent.GameFrameEnded(UpdateMap);
            
            MapShown = true;
        }

        /// <summary>
        /// Reverses ShowMap's suppressions, except barracks opening, which AllowBarracksShowing
        /// clears after a 0.1 second timed event. Passing false for remove_override leaves the
        /// overview camera on. The player marker is hidden here, so InitialiseMap must have run
        /// first.
        /// </summary>
        public void HideMap(bool remove_override = true)
        {
            My.Gamemode.NewCapturablePointsManager.SupressPopups = false;
            My.Gamemode.InteractableObjectClientManager.SupressPopups = false;
            My.Gamemode.NewGui.MousePermanentlyEnabled = false;
            PlayerControl.SupressCharacterInputs = false;

            if (remove_override)
            {
                OverviewMapCamera.TurnOff();   
            }

            foreach (var pointButton in _pointButtons)
            {
                pointButton.Value.Visible = false;
            }
            
            foreach (var pointButton in _pointRoads)
            {
                pointButton.Visible = false;
            }

            foreach (var button in _pointConnections)
            {
                button.Visible = false;
            }
            _playerIndicator.Visible = false;

            BattleEvent.GameFrameEnded(UpdateMap, false);
            BattleEvent.TimedEvent(AllowBarracksShowing, 0.1f, true);


            MapShown = false;
        }

        /// <summary>
        /// Re-enables barracks opening, then calls TimedEvent for itself again with false, matching
        /// the true call made in HideMap.
        /// </summary>
        private void AllowBarracksShowing(float time)
        {
            My.Barracks.SupressBarracksOpenning = false;
            BattleEvent.TimedEvent(AllowBarracksShowing, 0.1f, false);
        }
        /// <summary>
        /// Each button takes its state from the client AdjacencyMap and is placed at its point's
        /// prop position set to the ground; the roads and connections are then redrawn.
        /// </summary>
        private void UpdateMap(float time)
        {
            
            foreach (var pointButton in _pointButtons)
            {
                var state = BelroTo.Raid.Client.AdjacencyMap.GetPointCaptureState(pointButton.Key);
                
                pointButton.Value.SetState(state);
                
                var position = _points.FirstOrDefault(p => p.Id == pointButton.Key).Prop;
                ControlHelper.UpdateControlPos(pointButton.Value, position.Position.Translation.SetToGround(100f, 1f), Vector3.Zero);
            }
            
            foreach (var pointButton in _pointRoads)
            {
                pointButton.RedrawConnection();
            }
            
            foreach (var button in _pointConnections)
            {
                button.RedrawConnection();
            }

            // The marker is shown only while the local agent exists, is valid and is alive;
            // otherwise it is hidden at the end.
            var y = Network.MyPlayer.Agent != null && Network.MyPlayer.Agent.Valid && Network.MyPlayer.Agent.IsAlive;
            var player_alive = y;
            if (player_alive)
            {
                var agent = Network.MyPlayer.Agent;
                
                ControlHelper.UpdateControlPos(_playerIndicator, agent.Position.Translation.SetToGround(100f, 1f), Vector3.Zero, false);
                
                var direction = agent.Position.Forward;
                // The heading is the agent's forward angle in the XY plane, from Atan2. An offset
                // per raid type follows: Castle adds 90 degrees for attackers and subtracts it for
                // defenders, and Village and Field do the reverse. Forest applies its own
                // constants, and any other type adds nothing.
                _playerIndicator.Rotation = Mathf.Atan2(direction.Y, direction.X);
                if (BelroTo.Raid.Client.Type == RaidType.Castle)
                {
                    _playerIndicator.Rotation += IsAttackerMap ? MathHelper.Rad90Degrees : -MathHelper.Rad90Degrees;
                }
                else if (BelroTo.Raid.Client.Type == RaidType.Village || BelroTo.Raid.Client.Type == RaidType.Field)
                {
                    _playerIndicator.Rotation += IsAttackerMap ? -MathHelper.Rad90Degrees : MathHelper.Rad90Degrees;
                }
                else if (BelroTo.Raid.Client.Type == RaidType.Forest)
                { 
                    _playerIndicator.Rotation += IsAttackerMap ? -MathHelper.Rad30Degrees/ 2.35f : -MathHelper.Rad180Degrees - MathHelper.Rad30Degrees / 2.35f;

                }
            }

            _playerIndicator.Visible = player_alive;
        }
        /// <summary>
        /// Must run once, before ShowMap or HideMap. A second call throws ArgumentException from
        /// Dictionary.Add, because the point ids are already keys.
        /// </summary>
        public void InitialiseMap()
        {
            UpdateTransform();

            InitialiseVisuals();
        }

        /// <summary>
        /// Creates one button per capturable point, keyed by id, then one connection per entry in
        /// each adjacency list, running from the key's button to the neighbour's. Every id in the
        /// client AdjacencyMap, as key or as neighbour, needs a point, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private void InitialiseVisuals()
        {
            for (var i = 0; i < _points.Count; i++)
            {
                var point = _points[i];
                var button = new RaidCapturePointButton(point.Id);

                BelroTo.Game.NewGui.Add(button);

                _pointButtons.Add(point.Id, button);
            }

            foreach (var point in BelroTo.Raid.Client.AdjacencyMap.Map)
            {
                var connections = point.Value;

                for (var i = 0; i < connections.Count; i++)
                {
                    var connection = new RaidPointConnection();
                    
                    connection.FromPoint = _pointButtons[point.Key];
                    connection.ToPoint = _pointButtons[connections[i]];
                    
                    BelroTo.Game.NewGui.Add(connection);
                    _pointConnections.Add(connection);
                }
            }


            _playerIndicator = new AgentIndicator();
            BelroTo.Game.NewGui.Add(_playerIndicator);

        }

        /// <summary>
        /// Fits the corners around every point, then derives the camera from them. Corners (0,0)
        /// and (400,300) give _overviewMapHeight 400 and a centre of (200,150). Up points from the
        /// midpoint of points 1 and 2 toward point 2 for attackers and toward point 1 for
        /// defenders. With point 1 at (0,0) and point 2 at (100,0), the midpoint is (50,0) and the
        /// attacker's up is (1,0). Points 1 and 2 must exist.
        /// </summary>
        private void UpdateTransform()
        {
            for (var i = 0; i < _points.Count; i++)
            {
                ExpandMapCorners(_points[i].Prop.Position.Translation);
            }

            var width = _topRight.X - _bottomLeft.X;
            var height = _topRight.Y - _bottomLeft.Y;

            _overviewMapHeight = Mathf.Max(width, height) * WORLD_TO_MAP_SCALE;


            var mapCenter = new Vector3(_bottomLeft.X + width / 2, _bottomLeft.Y + height / 2, -10000);

            var translation = _points.FirstOrDefault(p => p.Id == 1).Prop.Position.Translation;
            var point1 = new Vector3(translation.XY, 0);
            translation =  _points.FirstOrDefault(p => p.Id == 2).Prop.Position.Translation;
            var point2 = new Vector3(translation.XY, 0);
            var originPoint = (point1 + point2) / 2;

            var playerData = Network.MyPlayer.Get<RaidPlayerData>();
            
            IsAttackerMap = RaidGamemode.IsAttackersTeam(playerData.Team.Id);
            
            _upDirection = IsAttackerMap ? (point2 - originPoint) : ((point1 - originPoint));
            _upDirection = _upDirection.Normalize();


            // Right is the cross product of up with world up, which keeps it perpendicular to up.
            _rightDirection = _upDirection.Cross(Vector3.Up);

            _camPosition = Transform.Identity;

            // The camera is placed over the map centre and rotated by CAMERA_ANGLE about
            // Vector3.Right. Its rotation is then replaced by one built from right, its forward
            // and up. TransformHelper aligns it to the ground, and a final step raises it by
            // _overviewMapHeight.
            _camPosition = _camPosition.ClearTranslation().Translate(mapCenter);
            _camPosition = TransformHelper.RotateAroundVector(_camPosition.ClearRotation(), Vector3.Right, Mathf.Radians(CAMERA_ANGLE));
            _camPosition = _camPosition.ReplaceRotation(Quaternion.FromVectors(_rightDirection.Normalize(), _camPosition.Forward, _upDirection.Normalize()));
            _camPosition = TransformHelper.GetAlignedToGround(_camPosition, true);

            _camPosition = _camPosition.TranslateZ(_overviewMapHeight);
        }

        /// <summary>
        /// Widens the box on each axis independently, so one point can move one corner on X and the
        /// other corner on Y.
        /// </summary>
        void ExpandMapCorners(Vector3 point_position)
        {
            if (point_position.X < _bottomLeft.X)
            {
                _bottomLeft.X = point_position.X;
            }

            if (point_position.Y < _bottomLeft.Y)
            {
                _bottomLeft.Y = point_position.Y;
            }

            if (point_position.X > _topRight.X)
            {
                _topRight.X = point_position.X;
            }

            if (point_position.Y > _topRight.Y)
            {
                _topRight.Y = point_position.Y;
            }
        }
    }
    
}
