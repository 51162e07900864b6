/*
 * Drives the sequential battle's strategic map. Entering map mode flies the camera from the
 * player's view to an overhead position above all capturable points and main spawnpoints. It then
 * builds a clickable ground marker and a flag indicator for each of those points. Per-frame
 * handlers keep the flags placed and coloured, and turn the mouse ray into hover tints or, for a
 * dead player on an active team, respawn requests. ProcessIcons rebuilds the shared flag
 * dictionaries, polygon map and map bounds, and SwitchToSpawnedMode tears the markers down again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints;
using BelroTo.Mod.GameModes.SequentialBattle.Controllers;
using static BelroTo.Mod.GameModes.SequentialBattle.Controllers.SequentialControllers;
using BelroTo.Mod.GameModes.SequentialBattle.Client.Gui;
using BelroTo.Mod.GameModes.SequentialBattle.Client;

namespace BelroTo.Mod.GameModes.SequentialBattle
{
	internal class SequentialBattleStrategicMap
	{	
		/// <summary>
		/// Maps each clickable ground polygon to its marker entity; AreaEntityRaycast walks this
		/// map, and the entity's UserData carries the point id sent in respawn requests.
		/// </summary>
		private Dictionary<Polygon, Entity> _pointPolygons = new Dictionary<Polygon, Entity>();
		/// <summary>
		/// Flag indicator for each capturable point; GetFlag and GetInfo find entries by comparing
		/// the point's Marker.
		/// </summary>
		private Dictionary<FlagIndicator, SequentialBattlePointClientInfo> _capPointFlags = new Dictionary<FlagIndicator, SequentialBattlePointClientInfo>();
		/// <summary>
		/// Flag indicator for each main spawnpoint, looked up the same way through its Marker.
		/// </summary>
		private Dictionary<FlagIndicator, SequentialBattleMainSpawpoint> _spawnPointFlags = new Dictionary<FlagIndicator, SequentialBattleMainSpawpoint>();
        private readonly List<Entity> _squadMarkers = new List<Entity>();
        public const float MarkersHeight = 20;
		
		private static readonly List<string> _strategicMapPanels = new List<string> { "strategicMapPanel", "CreateSquadPanel", "JoinSquadPanel", "SquadManagementPanel" };

        /// <summary>
        /// Static and writable, so a change affects every instance.
        /// </summary>
        public static Color SelectedPointColor = Color.Green;
		public static Color HoveredPointColor = Color.White;
		public static Color HoveredSelectedPointColor = Color.Cyan;
		public static readonly uint PlayerMarker = GuiColor.Green.Value;
		
		private Entity _playerMarker;
		private Entity _previousHovered;
		/// <summary>
		/// BackColor the hovered flag had before tinting, put back when the hover moves or ends.
		/// </summary>
		private Color _previousHoveredColor;
		private Entity _previousSelection;
		/// <summary>
		/// Gate for flag visibility; UpdateFlagPositions combines it with each capturable point's
		/// Active.
		/// </summary>
		private bool _flagsVisible = false;
		
		private AgentIndicator _playerLabel;		
		
		private Transform _startPosition;
		private Transform _camPosition;
        /// <summary>
        /// Bounds start inverted (min 10000, max -10000) so the first ExpandCorners call sets both;
        /// they are never reset here, so across calls they only grow.
        /// </summary>
        private Vector3 minCorner = new Vector3(10000, 10000, 0);
        private Vector3 maxCorner = new Vector3(-10000, -10000, 0);
		
		/// <summary>
		/// Camera height above the map, set by UpdateCamPosition and also used to size the marker
		/// polygons.
		/// </summary>
		private float _overviewMapHeight = 0;
		/// <summary>
		/// Zero, so the minimum and maximum heights given to OverviewMapCamera.TurnOn are both
		/// _overviewMapHeight.
		/// </summary>
		private const float OVERVIEW_ZOOM = 0f;
		private const float WORLD_TO_MAP_SCALE = 1.19f;
		private const float POLYGON_DISTANCE_RATIO = 0.0769f;

        public void Initialize()
        {
			// Starting value for _camPosition before ProcessIcons first computes it.
			_camPosition = Transform.Identity;
        }
		
		private void UpdateCamPosition()
		{
			// Example: bounds spanning 400 by 300 give a height of 400 * 1.19 = 476. If no point
			// was ever added, both spans are -20000 and the height comes out negative.
			var width = maxCorner.X - minCorner.X;
            var height = maxCorner.Y - minCorner.Y;
            _overviewMapHeight = Mathf.Max(width, height) * WORLD_TO_MAP_SCALE;
			var newPos = new Vector3(minCorner.X + width / 2, minCorner.Y + height / 2, -10000);
			
            // Order matters: move to the bounds centre, rotate about the right axis by
            // _cameraAngle, align to ground, and only then raise by the map height.
            _camPosition = _camPosition.ClearTranslation().Translate(newPos);
            _camPosition = TransformHelper.RotateAroundVector(_camPosition.ClearRotation(), Vector3.Right, Mathf.Radians(_cameraAngle), false);
            _camPosition = TransformHelper.GetAlignedToGround(_camPosition, true);
			_camPosition = _camPosition.TranslateZ(_overviewMapHeight);
		}
		
		// Obtains the point being hovered or selected by the player, and applies the logic for said points.
        private void ProcessStrategicMapRaycast(float time)
        {
			// While the scoreboard is open, neither hover nor click is processed, so any current
			// hover tint stays.
			if (BelroTo.SequentialBattle.Client.Menu.ScoreboardOpen)
            {
                return;
            }
				
			if (InputHandler.KeyClicked(KeyCode.LeftMouseButton, true))
            {
                var mousePos = UI.MousePosition;
				// Dividing by the UI size turns the pixel mouse position into the 0..1 coordinates
				// Unproject takes; the ray is the result's Translation and Forward.
				var mouseRay = World.View.Unproject(mousePos / new Vector2(UI.Size.X, UI.Size.Y));
                var ent = AreaEntityRaycast(mouseRay.Translation, mouseRay.Forward);

				// A click on empty ground does nothing, and that frame's hover state is left as it
				// was.
				if (ent == null) { return; }
				ProcessSelectedEntity(ent);
			}
			else
			{
				var mousePos = UI.MousePosition;
				var mouseRay = World.View.Unproject(mousePos / new Vector2(UI.Size.X, UI.Size.Y));
				var ent = AreaEntityRaycast(mouseRay.Translation, mouseRay.Forward);

				if (ent != null)
				{
					ProcessHoveredEntity(ent);
				}
				else
				{
					UnhoverEntity();
				}
			}
        }

		public void SetOverviewCamera()
		{
			BelroTo.SequentialBattle.Client.Menu.SwitchToViewMapScreen();
			OverviewMapCamera.TurnOn(_camPosition.Translation, minCorner, maxCorner, Vector3.Forward, Vector3.Right, _overviewMapHeight - OVERVIEW_ZOOM, _overviewMapHeight + OVERVIEW_ZOOM, _cameraAngle, true, false, true, MAP_FOV);
            // Per-frame handlers; RemoveOverviewCamera unsubscribes them by passing false.
            BattleEvent.BattleFrameStarted(UpdateFlagPositions);
			BattleEvent.BattleFrameStarted(UpdateAgentPosition);
			
			// The label is created once and reused on later calls.
			if (_playerLabel == null)
			{
				_playerLabel = new AgentIndicator();
				My.Gamemode.NewGui.Add(_playerLabel);
			}
			
			_playerLabel.Visible = true;

            foreach (var flag in _spawnPointFlags)
            {
                flag.Key.Backing.Visible = true;
            }
			foreach (var info in _capPointFlags)
			{
				// Capturable-point flags appear only while their point is active; spawn flags
				// always appear.
				info.Key.Backing.Visible = info.Value.Active;
			}

			_flagsVisible = true;
		}
		
		public void RemoveOverviewCamera()
		{
			BelroTo.SequentialBattle.Client.Menu.HideViewMapScreen();
			OverviewMapCamera.TurnOff();
			BattleEvent.BattleFrameStarted(UpdateFlagPositions, false);
			BattleEvent.BattleFrameStarted(UpdateAgentPosition, false);
			
			// Expects SetOverviewCamera to have run first, since _playerLabel is only created
			// there.
			_playerLabel.Visible = false;

            foreach (var flag in _spawnPointFlags)
            {
                flag.Key.Backing.Visible = false;
            }
            foreach (var flag in _capPointFlags)
            {
                flag.Key.Backing.Visible = false;
            }
			
            _flagsVisible = false;
		}
		
		private void UpdateAgentPosition(float time)
		{
			// No local player yet means nothing to track.
			if (Network.MyPlayer == null) { return; }
			
			var agent = Network.MyPlayer.Agent;
			
            // Uses the same grounded point and offset as the flags, so the label sits at flag
            // height; the projected XY is normalized and scaled to pixels below.
            var markerScreenPos = World.View.Project(Helper.SetToGround(agent.Position.Translation, 100f, 1f, PhysicsObjectFlags.ObjectsAndTerrain) + (Vector3.Up * MarkersHeight + 5)).XY;
            Point indPosScreenPos = new Point(markerScreenPos.X * UI.Size.X, markerScreenPos.Y * UI.Size.Y);
            Vector3 indicatorDir = agent.Position.Forward;
			
			_playerLabel.Position = indPosScreenPos;
            // Example: forward (1,0) gives 0 + 90° rotation, forward (0,1) gives 180°.
            _playerLabel.Rotation = Mathf.Atan2(indicatorDir.Y, indicatorDir.X) + MathHelper.Rad90Degrees;
		}

        private void UpdateFlagPositions(float time)
        {
			// The menu UI is refreshed every frame while this handler is subscribed.
			BelroTo.SequentialBattle.Client.Menu.UpdateUI();
			
			foreach (var info in _capPointFlags)
            {
                SequentialBattlePointClientInfo pointInfo = info.Value;
                FlagIndicator flag = info.Key;
                if (pointInfo.Active)
                {
                    MarkersHelper.UpdateLocationIndicatorPos(info.Key, Helper.SetToGround(pointInfo.Position, 100f, 1f, PhysicsObjectFlags.ObjectsAndTerrain) + (Vector3.Up * MarkersHeight + 5), Vector3.Zero);
					// Contested points flash.
					flag.Flashing = pointInfo.ContestedPoint;
					// Team id -1 marks a neutral point: gray label on a white flag.
					if (pointInfo.TeamId == -1)
					{
						flag.AddNameLabel(pointInfo.Name, Color.Gray);
						flag.BaseColor = Color.White;
					}
					else
					{
						Color c = BelroTo.SequentialBattle.GetTeam(pointInfo.TeamId).Color;
						// Reinforced points override the team colour: team 1 red, any other team
						// blue.
						if (pointInfo.Reinforced)
						{
							c = pointInfo.TeamId == 1 ? Color.Red : Color.Blue;
						}
						flag.AddNameLabel(pointInfo.Name, c);
						flag.BaseColor = c;
					}
				}
				// Set for every point, so a point that turns inactive loses its flag on the next
				// frame even though its position is not updated.
				flag.Backing.Visible = pointInfo.Active && _flagsVisible;
            }
			
			foreach (var info in _spawnPointFlags)
            {
                var p = info.Value;
                FlagIndicator flag = info.Key;
                // Spawn flags are repositioned with no Active check; team 1 is dark red, any other
                // team dark blue, neutral white.
                MarkersHelper.UpdateLocationIndicatorPos(info.Key, Helper.SetToGround(info.Value.Position.Translation, 100f, 1f, PhysicsObjectFlags.ObjectsAndTerrain) + (Vector3.Up * MarkersHeight + 5), Vector3.Zero);
                if (p.Team.Id == -1)
                {
                    flag.BaseColor = Color.White;
                }
                else
                {
                    flag.BaseColor = p.Team.Id == 1 ? Color.DarkRed : Color.DarkBlue;
                }
            }
        }
		
		private void ProcessIcons(float time)
        {
            foreach (var flag in _capPointFlags)
            {
                // Old backings are detached before the dictionaries are cleared, so rebuilt flags
                // do not pile up on top of previous ones.
                Control box = flag.Key.Backing;
                box.Parent.Children.Remove(box);
            }
            foreach (var flag in _spawnPointFlags)
            {
                Control box = flag.Key.Backing;
                box.Parent.Children.Remove(box);
            }
			_capPointFlags.Clear();
			_spawnPointFlags.Clear();
			_pointPolygons.Clear();
			
			// All points widen the bounds before UpdateCamPosition runs, because the marker size
			// below depends on the resulting _overviewMapHeight.
			foreach (var info in BelroTo.SequentialBattle.Client.CapturablePoints.Values)
			{
				ExpandCorners(info.Position);
			}
			
			var spawnpoints = Spawnpoints.Spawnpoints.Where(p => p is SequentialBattleMainSpawpoint);
			foreach (var spawnpoint in spawnpoints.Cast<SequentialBattleMainSpawpoint>())
			{
				ExpandCorners(spawnpoint.Position.Translation);
			}
			
			UpdateCamPosition();
			
			foreach (var info in BelroTo.SequentialBattle.Client.CapturablePoints.Values)
			{
				info.RemoveMarker();
				// Marker size example: height 1000 gives 0.0769 * 1000 = 76.9, rounded to 77.
				var p = info.AddMarker(Mathf.Round(POLYGON_DISTANCE_RATIO * _overviewMapHeight));
				// The point id stored here is what ProcessSelectedEntity casts back to int and
				// sends.
				info.Marker.UserData = info.Id;
				
				FlagIndicator flag = new FlagIndicator();
				flag.HideDistance = true;
				My.Gamemode.NewGui.Add(flag);
				flag.AddBacking();
				
				if (info.TeamId == -1)
				{
					flag.AddNameLabel(info.Name, Color.Gray);
					flag.BaseColor = Color.White;
				}
				else
				{
					Color c = BelroTo.SequentialBattle.GetTeam(info.TeamId).Color;
					if (info.Reinforced)
					{
						c = info.TeamId == 1 ? Color.Red : Color.Blue;
					}
					flag.AddNameLabel(info.Name, c);
					flag.BaseColor = c;
				}
				
				_pointPolygons.Add(p, info.Marker);
				_capPointFlags.Add(flag, info);
				
				// Initial visibility; UpdateFlagPositions takes over afterwards.
				flag.Backing.Visible = info.Active;
			}
			
			foreach (var spawnpoint in spawnpoints.Cast<SequentialBattleMainSpawpoint>())
			{
				spawnpoint.RemoveMarker();
				var p = spawnpoint.AddMarker(Mathf.Round(POLYGON_DISTANCE_RATIO * _overviewMapHeight));
				spawnpoint.Marker.UserData = spawnpoint.Id;
				
				FlagIndicator flag = new FlagIndicator();
				// Spawn flags get their team colour at creation and no name label.
				flag.BaseColor = spawnpoint.Team.Id == 1 ? Color.DarkRed : Color.DarkBlue;
				flag.HideDistance = true;
				My.Gamemode.NewGui.Add(flag);
				flag.AddBacking();
				
				_pointPolygons.Add(p, spawnpoint.Marker);
				_spawnPointFlags.Add(flag, spawnpoint);
			}
        }
		
		private void ExpandCorners(Vector3 point_position)
		{
			// Only X and Y count; height is ignored for the top-down bounds.
			if (point_position.X < minCorner.X)
                minCorner.X = point_position.X;
            if (point_position.Y < minCorner.Y)
                minCorner.Y = point_position.Y;
            if (point_position.X > maxCorner.X)
                maxCorner.X = point_position.X;
            if (point_position.Y > maxCorner.Y)
                maxCorner.Y = point_position.Y;
		}
		
		//
		//  Getters
		//
		
		public FlagIndicator GetFlag(Entity entity)
		{
			// Scans both dictionaries; the last match wins, spawnpoints checked second, and null
			// is returned if the entity marks no point.
			FlagIndicator flag = null;
			
			foreach (var info in _capPointFlags)
			{
				if (info.Value.Marker == entity)
				{
					flag = info.Key;
				}
			}
			
			foreach (var spawn in _spawnPointFlags)
			{
				if (spawn.Value.Marker == entity)
				{
					flag = spawn.Key;
				}
			}
			
			return flag;
		}
		
		/// <summary>
		/// Only capturable points are searched, so a spawnpoint's marker yields null.
		/// </summary>
		public SequentialBattlePointClientInfo GetInfo(Entity entity)
		{
            SequentialBattlePointClientInfo info = null;

            foreach (var i in _capPointFlags)
            {
                if (i.Value.Marker == entity)
                {
                    info = i.Value;
                }
            }
			
			return info;
		}
		
		public SequentialBattleMainSpawpoint GetMainSpawnpoint(Entity entity)
		{
            SequentialBattleMainSpawpoint info = null;

            foreach (var i in _spawnPointFlags)
            {
                if (i.Value.Marker == entity)
                {
                    info = i.Value;
                }
            }
			
			return info;
		}
		
		//
		//  Processors
		//
		
		private void ProcessHoveredEntity(Entity entity)
		{
			if (_flyCam) { return; }
			
			// Work happens only when the hovered entity changes, so staying over one marker
			// neither re-tints nor overwrites the saved colour.
			if (entity != _previousHovered)
            {
                if (_previousHovered != null)
                {
                    // No null check: hovered entities come from _pointPolygons, whose values are
                    // the Marker of some flag dictionary entry.
                    GetFlag(_previousHovered).Backing.BackColor = _previousHoveredColor;
                }
                FlagIndicator haha = GetFlag(entity);

                _previousHovered = entity;
                _previousHoveredColor = haha.Backing.BackColor;
                // A hovered flag that is also the selection gets a stronger cyan tint (alpha 125);
                // otherwise a faint white one (alpha 25).
                haha.Backing.BackColor = (entity == _previousSelection ? HoveredSelectedPointColor.Alpha(125) : HoveredPointColor.Alpha(25));
            }
		}
		
		private void UnhoverEntity()
		{
			// During the fly-in, hover state is left untouched.
			if (_flyCam) { return; }
			
			if (_previousHovered != null)
            {
                GetFlag(_previousHovered).Backing.BackColor = _previousHoveredColor;
                _previousHovered = null;
            }
		}
		
		private void ProcessSelectedEntity(Entity entity)
		{
			if (_flyCam) { return; }
			
			// Also refuses when the player's team is not active.
			if (Network.MyPlayer.Get<PlayerData>().IsAlive() || !Network.MyPlayer.Get<PlayerData>().Team.Active)
			{
				return; // Return if Player is alive.
			}
			
			SequentialBattlePointClientInfo info = GetInfo(entity);
			
			// Main spawnpoints are always accepted; capturable points only while Active.
			if (GetMainSpawnpoint(entity) != null || (info != null && info.Active))
			{
				BelroTo.SequentialBattle.Client.SendRespawnRequest((int)entity.UserData);
			}
		}
		//
		//  Raycasters
		//
		
		private Entity AreaEntityRaycast(Vector3 rayStart, Vector3 rayDirection)
		{
			foreach (var i in _pointPolygons)
			{
				// Intersects the ray with the horizontal plane at the polygon's height, e.g. start
				// Z 500, direction Z -1, vertex Z 20 gives l = 480.
				var l = (i.Key.Vertices[0].Z - rayStart.Z) / rayDirection.Z;
				if (GeomHelper.PointInPolygon(rayStart + rayDirection * l, i.Key.Vertices.ToArray()))
				{
					// The first containing polygon in dictionary order wins, which decides
					// overlapping markers.
					return i.Value;
				}
			}
			
			return null;
		}
		
		public bool IsInteractable()
		{
			// Clicks and hovers make sense only in map mode after the fly-in ends.
			return isActive && !_flyCam;
		}
		
		public void SwitchToMapMode()
        {
			// Fog override stays on for map mode; SwitchToSpawnedMode turns it off.
			BelroTo.SequentialBattle.LogicDayNightCycle.OverrideFog = true;
			
			isActive = true;
			BelroTo.SequentialBattle.Client.ClientState = ClientState.MapMode;

            BelroTo.SequentialBattle.Client.ShowSequentialBattleLabels.RemoveLeftoverLabel();
			
			StartFlyCam();
        }
		
		public void EndFlyCam()
		{
			global::BelroTo.Sdk.Internals.Game.Message("EndFlyCam");
			
			// Guard so the transition runs once, though both ProcessZoomOutCamera and StartFlyCam
			// call it.
			if (_flyCam)
			{
				_flyCam = false;
				_flyCamTime = (float)World.Time;
				
				BattleEvent.BattleFrameStarted(ProcessStrategicMapRaycast);
                // Icons and bounds are rebuilt on every map entry, so markers reflect the current
                // points.
                ProcessIcons(0);
                BattleEvent.BattleFrameStarted(UpdateFlagPositions);
                // Snaps the camera to the final overhead position the fly-in was heading for.
                World.View.SetCamera(_camPosition, MAP_FOV, 0.05f, ManualConfig.MyConfig.CameraViewDistanceFar);
                OverviewMapCamera.TurnOn(_camPosition.Translation, minCorner, maxCorner, Vector3.Backward, Vector3.Right, _overviewMapHeight - OVERVIEW_ZOOM, _overviewMapHeight + OVERVIEW_ZOOM, _cameraAngle, true, false, true, MAP_FOV);
				
				BelroTo.SequentialBattle.Client.Menu.Show(MenuAction.Map);
				_flagsVisible = true;
			}
		}

        void StartFlyCam()
		{
			// The first entry skips the fly-in and goes straight to EndFlyCam, which computes
			// _camPosition, so later fly-ins have a computed target.
			if (_firstMapInstance)
			{
				_flyCam = true;
				EndFlyCam();
				_firstMapInstance = false;
			}
			else
			{
				// Blend origin for ProcessZoomOutCamera.
				_startPosition = Camera.ViewerPosition;
				global::BelroTo.Sdk.Internals.Game.Message("StartFlyCam");
				if (!_flyCam)
				{
					Camera.LockCamera = true;
					_flyCam = true;
					_flyCamTime = (float)World.Time;
					// Removing before adding keeps a single subscription even if this runs again.
					Camera.CustomCamera -= ProcessZoomOutCamera;
					Camera.CustomCamera += ProcessZoomOutCamera;
				}
			}
		}
		
		public void OnExit()
		{	
			// Undoes the camera hook, lock and per-frame handlers set up for map mode.
			Camera.CustomCamera -= ProcessZoomOutCamera;
			Camera.LockCamera = false;
            OverviewMapCamera.TurnOff();
			BattleEvent.BattleFrameStarted(ProcessStrategicMapRaycast, false);
            BattleEvent.BattleFrameStarted(UpdateFlagPositions, false);
		}
		
		Transform? ProcessZoomOutCamera(Transform originalCamera, float frameTime)
        {
            var targetCam = _camPosition;

            // Example: 2 of the 4 fade seconds elapsed gives scale 0.5, so the FOV sits halfway
            // between the configured FOV and 90.
            var scale = Mathf.Saturate((float)(World.Time - _flyCamTime) / FlyCamTimeFadeTime);
            if (_flyCam && scale >= 1.0f)
            {
                // Unsubscribes itself before EndFlyCam; EndFlyCam then clears _flyCam, so this
                // fires only once.
                Camera.CustomCamera -= ProcessZoomOutCamera;
                EndFlyCam();
            }
			
			var fov = MathHelper.Lerp(ManualConfig.MyConfig.CameraFieldOfView, MAP_FOV, scale);

            var currentCam = TransformHelper.MergeTransform(_startPosition, targetCam, scale);
            World.View.SetCamera(currentCam, fov, 0.05f, ManualConfig.MyConfig.CameraViewDistanceFar);
            // The transition itself is applied through SetCamera above; the return value is always
            // the final target.
            return targetCam;
        }
		
		public void RevealPoints()
		{
            // Also shows inactive capturable-point flags; while UpdateFlagPositions is subscribed
            // it hides them again on the next frame.
            foreach (var flag in _capPointFlags)
            {
                flag.Key.Backing.Visible = true;
            }
            foreach (var flag in _spawnPointFlags)
            {
                flag.Key.Backing.Visible = true;
            }
            _flagsVisible = true;
		}
		
		public void HidePoints()
		{
			// Unhovering first restores the saved backing colour before the flags are hidden.
			UnhoverEntity();
			
            foreach (var flag in _capPointFlags)
            {
                flag.Key.Backing.Visible = false;
            }
            foreach (var flag in _spawnPointFlags)
            {
                flag.Key.Backing.Visible = false;
            }
            _flagsVisible = false;
		}
		
		public void SwitchToSpawnedMode()
        {
			BelroTo.SequentialBattle.LogicDayNightCycle.OverrideFog = false;
			
			isActive = false;
			_previousSelection = null;
			OverviewMapCamera.TurnOff();
			
			foreach (var marker in _squadMarkers)
			{
				SuperKludge.RemoveEntity(marker);
			}
			SuperKludge.RemoveEntity(_playerMarker);
			
			HidePoints();
			
			_previousHovered = null;
			_previousSelection = null;
			
			// Marker entities are removed and references nulled so the next ProcessIcons builds
			// fresh ones; the flag dictionaries remain until ProcessIcons detaches and clears
			// them.
			foreach (var poly in _pointPolygons.Values)
			{
				SuperKludge.RemoveEntity(poly);
			}
			
			_pointPolygons.Clear();
			foreach (var cp in BelroTo.SequentialBattle.Client.CapturablePoints.Values)
			{
				cp.Marker = null;
			}
			
			foreach (var sp in Spawnpoints.Spawnpoints.Where(p => p is SequentialBattleMainSpawpoint).Cast<SequentialBattleMainSpawpoint>())
			{
				sp.Marker = null;
			}
			
			BattleEvent.BattleFrameStarted(ProcessStrategicMapRaycast, false);
			BattleEvent.BattleFrameStarted(UpdateFlagPositions, false);
			BelroTo.SequentialBattle.Client.Menu.Show(MenuAction.Spawn);
			_flagsVisible = false;
        }
		
        /// <summary>
        /// In degrees; converted with Mathf.Radians where used.
        /// </summary>
        float _cameraAngle = 90f;

        bool _firstMapInstance = true;
		
		public static string ObjectivePropName = "area_";
        public bool isActive = false;
        private bool _flyCam = false;
        private float _flyCamTime;
        /// <summary>
        /// Length of the fly-in in World.Time units.
        /// </summary>
        public const float FlyCamTimeFadeTime = 4f;

        private void HideUnusedFlags()
		{
            var validFlagsList = new List<int>();
            validFlagsList.AddRange(SequentialCapturablePointsController.VALID_POINTS_OTHER);

			// The id is the single character after the prefix: "area_3b" gives 3, "area_12" gives
			// 1, and a non-digit makes int.Parse throw FormatException.
			var flags = World.Props.Where(p => Helper.Name(p).StartsWith(ObjectivePropName)).OrderBy(flag => int.Parse(Helper.Name(flag).Remove(0, ObjectivePropName.Length)[0].ToString())).ToList();
			for (int i = 0; i < flags.Count; i++)
			{
				var flag = flags[i];
				var id = int.Parse(Helper.Name(flag).Remove(0, ObjectivePropName.Length)[0].ToString());

				// Props whose id is not in VALID_POINTS_OTHER are hidden.
				if (!validFlagsList.Contains(id))
				{
					Helper.SetVisible(flag.Entity, false);
				}
			}
            
		}
		
		private const float MAP_FOV = 90;
		
		private bool PanelsAndMouseIntersects()
		{
			return false;
		}
		
		private static Vector3[] PanelBoundingBox(Vector2 leftCorner, Vector2 size)
		{
			// Corners go around the rectangle, e.g. corner (10,20) with size (100,50) gives
			// (10,20), (10,70), (110,70), (110,20), all at Z 0.
			return new Vector3[]{
					new Vector3(leftCorner.X, leftCorner.Y, 0),
					new Vector3(leftCorner.X, leftCorner.Y + size.Y, 0),
					new Vector3(leftCorner.X + size.X, leftCorner.Y + size.Y, 0),
					new Vector3(leftCorner.X + size.X, leftCorner.Y, 0)
			};
		}
	}
}
