/*
 * Draws a square raid minimap of the capture points and the links between them as container parts,
 * rebuilt on creation and on every update. InitialiseMapDetails must run first: it finds the
 * bounding box of all point positions and a scale that fits the larger side into the control. Draw
 * clears the container, then adds each point's icon chosen by its capture state, optional
 * surrounded and contested-neighbour overlays, and a letter label. It records id, map position and
 * state for each point so that AddConnections can draw one line per adjacency entry.
 * GetPointPosition rotates world positions about the map centre by the up direction before scaling
 * them.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    public class RaidMinimap : Control
    {
        /// <summary>
        /// Read on every access, so the drawn points follow the manager's current list.
        /// </summary>
        private List<ActivatableCapturablePoint> points => BelroTo.Raid.NewCapturablePointsManager.ActivatableCapturablePoints;
        private AdjacencyMap map => BelroTo.Raid.Client.AdjacencyMap;

        private const string _materialPath = "/mod/ui/hud/scores/progresspointbar/";
        private Material _attackerBaseMaterial = Assets.Get<Material>("/mod/ui/seige_mode/attacker_home");
        private Material _defenderBaseMaterial = Assets.Get<Material>("/mod/ui/seige_mode/defender_home");
        private Material _attackerContestedMaterial = Assets.Get<Material>("/mod/ui/seige_mode/attacker_capturepoint");
        private Material _attackerCapturedMaterial = Assets.Get<Material>("/mod/ui/seige_mode/attacker_locked_capturepoint");
        private Material _defenderContestedMaterial = Assets.Get<Material>("/mod/ui/seige_mode/defender_capturepoint");
        private Material _assaultedMaterial = Assets.Get<Material>("/mod/ui/seige_mode/contested_capturepoint");
        
        private Material _defendersNearbyIcon = Assets.Get<Material>("/mod/ui/seige_mode/enemy_point_blue_m");
        private Material _attackersNearbyIcon = Assets.Get<Material>("/mod/ui/seige_mode/enemy_point");

        /// <summary>
        /// Completed in Draw with the number of contested neighbouring points to pick an overlay
        /// material.
        /// </summary>
        private string contested_pieces_path = "/mod/ui/seige_mode/spawn timer ";

        private string _defaultRoadPathEnding = "default_m";
        private string _contestedRoadPathEnding = "contested_m";
        private string _lockedRoadPathEnding = "locked_m";
        /// <summary>
        /// Label materials are loaded from this path plus the lower-cased point name plus
        /// _pointNameTag.
        /// </summary>
        private string _pointNamePath = "/mod/ui/seige_mode/alphabet/";
        private string _pointNameTag = "_m";

        private static Material _material = Assets.Get<Material>("core/default");
        private static Material _playerMaterial = Assets.Get<Material>("/mod/ui/hud/scores/progresspointbar/center");
        private const int BORDER = 5;
        private const float HEIGHT = 325f;
        private const float WIDTH = 325f;
        /// <summary>
        /// Starts beyond any expected coordinate so that the first point seen in
        /// InitialiseMapDetails replaces it.
        /// </summary>
        private Vector2 _bottomLeft = new Vector2(100000f, 100000f);
        /// <summary>
        /// Map pixels per world unit, set by InitialiseMapDetails.
        /// </summary>
        private float _worldToMapRatio;
        private Vector2 _upDirection;
        private Vector2 _baseDirection;
        /// <summary>
        /// Square whose side is the larger world span; GetPointPosition uses it to centre the
        /// bounding box and as the rotation centre.
        /// </summary>
        private Vector2 _worldSize;
        /// <summary>
        /// Chooses the road heading in AddRoads: 0 for the attackers' map, 180 degrees otherwise.
        /// </summary>
        private bool _attackersMap;

        private const float point_height = 60f;
        private const float point_width = 60f;
        /// <summary>
        /// Starts below any expected coordinate so that the first point seen in
        /// InitialiseMapDetails replaces it.
        /// </summary>
        private Vector2 _topRight = new Vector2(-100000f, -1.0E+06f);

        /// <summary>
        /// Sets a fixed 325 by 325 size, anchored bottom-left, and places the control back from the
        /// current UI size by half its own size plus fixed offsets.
        /// </summary>
        public RaidMinimap()
        {
            this.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
            this.Size = new Size(WIDTH, HEIGHT);
            this.Position = new Point(UI.Size.X - (this.Size.Width / 2f + 200f), UI.Size.Y - (this.Size.Height / 2f + 235f));
        }

        /// <summary>
        /// Must run before drawing, because GetPointPosition depends on the bounds, ratio and world
        /// size set here. The bounds only ever grow, so calling it again with the same points
        /// leaves them unchanged.
        /// </summary>
        public void InitialiseMapDetails(Size world_size, Vector2 up_direction, bool attacker_map)
        {
            // Widens the bounds to cover every point; points at (10, 20) and (410, 220) give
            // bottom-left (10, 20) and top-right (410, 220).
            for (int index = 0; index < this.points.Count; ++index)
            {
                Vector2 xy = this.points[index].Prop.Position.Translation.XY;
                if (xy.X > this._topRight.X)
                    this._topRight.X = xy.X;
                if (xy.Y > this._topRight.Y)
                    this._topRight.Y = xy.Y;
                if (xy.X < this._bottomLeft.X)
                    this._bottomLeft.X = xy.X;
                if (xy.Y < this._bottomLeft.Y)
                    this._bottomLeft.Y = xy.Y;
            }
            // Takes the larger side so the map stays square and keeps its aspect, e.g. a 400 by
            // 200 spread gives world_span = 400 and a ratio of 295 / 400 = 0.7375.
            float world_span = Mathf.Max(_topRight.X - _bottomLeft.X, _topRight.Y - _bottomLeft.Y);
            // 295 is the 325 pixel control less room for the point icons. If every point shares
            // one position, world_span is zero and the ratio becomes infinite.
            this._worldToMapRatio = 295f / world_span;
            this._upDirection = up_direction;
            this._worldSize = new Vector2(world_span, world_span);
            _attackersMap = attacker_map;
        }

        /// <summary>
        /// Changes only the rotation; the bounds and scale from InitialiseMapDetails stay as they
        /// were.
        /// </summary>
        public void SetUpDirection(Vector2 up_direction)
        {
            this._upDirection = up_direction;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            this.Draw();
        }

        /// <summary>
        /// Rebuilds every part on each update instead of adjusting existing parts.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();
            this.Draw();
        }

        private void Draw()
        {
            // Clearing first keeps one frame's parts from piling on top of the previous frame's.
            ControlContainer.ClearParts();

            // Each tuple holds a point id, its minimap position and its capture state;
            // AddConnections looks points up in it by id.
            List<Tuple<int, Vector2Int, RaidCaptureState>> point_statuses = new List<Tuple<int, Vector2Int, RaidCaptureState>>();

            //Draw points
            for (int i = 0; i < points.Count; i++)
            {
                ActivatableCapturablePoint point = points[i];

                // A state not matched by the switch below leaves this new, empty material.
                Material point_material = new Material();
                Color colour = Color.White.Alpha(255);
                bool is_attackers_base = RaidGamemode.IsAttackersBase(point.Id);
                bool is_defenders_base = RaidGamemode.IsDefendersBase(point.Id);
                RaidCaptureState point_capture_state = map.GetPointCaptureState(point.Id);
                switch (point_capture_state)
                {
                    case RaidCaptureState.AttackerContested:
                        point_material = _attackerContestedMaterial;
                        break;
                    case RaidCaptureState.AttackerCaptured:
                        // A captured attackers' base uses the base icon instead of the captured
                        // icon; the defenders' base does the same for DefenderContested.
                        point_material = is_attackers_base ? _attackerBaseMaterial : _attackerCapturedMaterial;
                        break;
                    case RaidCaptureState.DefenderContested:
                        point_material = is_defenders_base ? _defenderBaseMaterial : _defenderContestedMaterial;
                        break;
                    case RaidCaptureState.Assaulted:
                        point_material = _assaultedMaterial;
                        break;
                }
                Vector2Int pos = GetPointPosition(point.Prop.Position);
                // Offsets the map position by half a scaled icon. At ScaleFactor 1, a point mapped
                // to (40, 100) gets a 60 by 60 icon at (70, 130).
                float point_x = pos.X + point_width * ScaleFactor / 2f;
                float point_y = pos.Y + point_height * ScaleFactor / 2f;
                float width = point_width * ScaleFactor;
                float height = point_height * ScaleFactor;
                ControlContainer.AddPart(point_material, colour, point_x, point_y, width, height, 0f, 0.7f);
                if (point.FlagIsSurrounded())
                {
                    // For an AttackerContested point the holder's team is used, otherwise the team
                    // opposite the holder; if that team is the attackers, the attackers' icon is
                    // chosen, otherwise the defenders'.
                    Material enemy_icon = ((int)point_capture_state == (int)RaidCaptureState.AttackerContested ? point.TeamHolder.Id : RaidGamemode.GetOppositeTeamId(point.TeamHolder.Id)) == RaidGamemode.AttackersTeam.Id ? _attackersNearbyIcon : _defendersNearbyIcon;
                    float icon_height = 20f;
                    float icon_width = 20f;
                    // Drawn only while the client's flash timer is below 0.8, so the icon is
                    // hidden for the rest of the timer's range.
                    if (BelroTo.Raid.Client.GetFlashTimer() < 0.8f)
                    {
                        ControlContainer.AddPart(enemy_icon, Color.White, point_x + width / 2f, point_y + height / 2f, icon_width, icon_height, 0.0f, 0.9f);
                    }
                }

                // The overlay material name ends in the neighbour count, so three contested
                // neighbours load contested_pieces_path followed by 3. It is tinted red when
                // FullySurrounded returns true, and a count of zero draws nothing.
                if (point_capture_state == RaidCaptureState.DefenderContested)
                {
                    int surrounding_contested_points = BelroTo.Raid.Client.AdjacencyMap.NumberOfSurroundingContestedPoints(point.Id);
                    bool fully_surrounded = BelroTo.Raid.Client.AdjacencyMap.FullySurrounded(point.Id);
                    if (surrounding_contested_points > 0)
                    {
                        Material contested_pieces = Assets.Get<Material>(contested_pieces_path + surrounding_contested_points.ToString());
                        ControlContainer.AddPart(contested_pieces, fully_surrounded ? Color.Red : Color.White, point_x, point_y, width, height, 0.0f, 0.8f);
                    }
                }

                // The label shares the point icon's position and 60 by 60 scaled size, and its
                // material is looked up by the lower-cased point name.
                Material name_material = Assets.Get<Material>(_pointNamePath + RaidGamemode.GetPointName(point.Id).ToLower() + _pointNameTag);
                ControlContainer.AddPart(name_material, Color.White, pos.X + point_width * ScaleFactor / 2f, pos.Y + point_height * ScaleFactor / 2f, point_height * ScaleFactor, point_width * ScaleFactor, 0f, 0.8f);

                var point_status = new Tuple<int, Vector2Int, RaidCaptureState>(point.Id, pos, point_capture_state);
                point_statuses.Add(point_status);
            }

            // Connections are drawn after the loop, because they need the positions of both end
            // points from point_statuses.
            AddConnections(point_statuses);

            Transform world_transform = Sdk.Internals.Network.Network.MyPlayer.Agent.Position;
            Vector3 player_direction = world_transform.Forward;
            Vector2Int player_position = GetPointPosition(world_transform);

            Vector2 main_direction = new Vector2(0f, 1f);

            float angle_to_up = (float)Math.Acos(main_direction.Dot(_upDirection)) * Math.Sign(_upDirection.Y);
            float angle_to_player_direction = Mathf.Atan2(player_direction.Y, player_direction.X);
            float heading_direction = Mathf.Radians(90);
        }

        /// <summary>
        /// Draws one thin line per entry in the adjacency map, so a link listed under both of its
        /// points is drawn twice.
        /// </summary>
        private void AddConnections(List<Tuple<int, Vector2Int, RaidCaptureState>> point_statuses)
        {
            const float width = 5f;

            //Connect them all
            foreach (var item in map.Map)
            {
                var connections = item.Value;
                var start_point = point_statuses.FirstOrDefault(point => point.Item1 == item.Key);
                for (int j = 0; j < connections.Count; j++)
                {
                    var end_point = point_statuses.FirstOrDefault(point => point.Item1 == connections[j]);
                    var delta = end_point.Item2 - start_point.Item2;
                    // Midpoint of the two positions, shifted by half an icon; at ScaleFactor 1,
                    // points at (0, 0) and (100, 0) give (80, 30).
                    var road_middle = new Vector2Int(start_point.Item2.X + delta.X / 2 + (int)(point_width * ScaleFactor / 2f), start_point.Item2.Y + delta.Y / 2 + (int)(point_height * ScaleFactor / 2f));
                    // Length truncates to whole pixels; a delta of (30, 40) gives 50.
                    int road_length = Length(delta);
                    float road_rotation = Mathf.Atan2(delta.Y, delta.X);
                    // Counts the AttackerCaptured ends of the link: none gives a faint black line,
                    // one a darker black, and two a light red.
                    int heavily_defended = 0;
                    if (start_point.Item3 == RaidCaptureState.AttackerCaptured)
                        heavily_defended++;
                    if (end_point.Item3 == RaidCaptureState.AttackerCaptured)
                        heavily_defended++;
                    var colour = Colors.Black.Alpha(75);
                    if (heavily_defended == 1)
                        colour = Colors.Black.Alpha(200);
                    if (heavily_defended == 2)
                        colour = Colors.LightRed.Alpha(200);

                    // Moves left from the road middle by half the scaled length, then adds the
                    // same half-icon offset used for points; the line is turned by the angle of
                    // the delta.
                    ControlContainer.AddPart(_material, colour, road_middle.X - road_length * ScaleFactor / 2f + 60f * ScaleFactor / 2f, road_middle.Y + 60f * ScaleFactor / 2f, road_length * ScaleFactor, width * ScaleFactor, road_rotation, 0.2f);
                }
            }
        }

        /// <summary>
        /// Builds a road material name from both point names and the link's state. For points A and
        /// B with one captured end, it loads ContestedRoadPaths[type] + "a-b-" + "contested_m".
        /// Each road is a 120 by 120 scaled square turned by the map heading.
        /// </summary>
        private void AddRoads(List<Tuple<int, Vector2Int, RaidCaptureState>> point_statuses)
        {
            //Connect them all
            foreach (var item in map.Map)
            {
                var connections = item.Value;
                var start_point = point_statuses.FirstOrDefault(point => point.Item1 == item.Key);
                for (int j = 0; j < connections.Count; j++)
                {
                    var end_point = point_statuses.FirstOrDefault(point => point.Item1 == connections[j]);
                    var delta = end_point.Item2 - start_point.Item2;
                    var road_middle = new Vector2Int(start_point.Item2.X + delta.X / 2 + (int)(point_width * ScaleFactor / 2f), start_point.Item2.Y + delta.Y / 2 + (int)(point_height * ScaleFactor / 2f));
                    int heavily_defended = 0;
                    if (start_point.Item3 == RaidCaptureState.AttackerCaptured)
                        heavily_defended++;
                    if (end_point.Item3 == RaidCaptureState.AttackerCaptured)
                        heavily_defended++;
                    string road_start_name = RaidGamemode.GetPointName(start_point.Item1).ToLower();
                    string road_end_name = RaidGamemode.GetPointName(end_point.Item1).ToLower();
                    string road_matname = road_start_name + "-" + road_end_name + "-";
                    var type = BelroTo.Raid.Client.Type;
                    string path_prefix = RaidPointRoad.DefaultRoadPaths[type];
                    string path_suffix = _defaultRoadPathEnding;
                    if (heavily_defended == 1)
                    {
                        path_prefix = RaidPointRoad.ContestedRoadPaths[type];
                        path_suffix = _contestedRoadPathEnding;
                    }
                    if (heavily_defended == 2)
                    {
                        path_prefix = RaidPointRoad.LockedRoadPaths[type];
                        path_suffix = _lockedRoadPathEnding;
                    }
                    var road_mat = Assets.Get<Material>(path_prefix + road_matname + path_suffix);
                    var heading_direction = _attackersMap ? 0f : Mathf.Radians(180);
                    ControlContainer.AddPart(road_mat, Color.White, road_middle.X - 60f * ScaleFactor / 2f, road_middle.Y - 60f * ScaleFactor / 2f, 120f * ScaleFactor, 120f * ScaleFactor, heading_direction, 0.2f);
                }
            }
        }

        /// <summary>
        /// Converts a world transform to minimap pixels. It centres the bounding box inside the
        /// square world and rotates about the square's middle by the angle between +Y and the up
        /// direction. Finally it scales by the ratio and ScaleFactor and adds a 5 pixel margin, the
        /// same value as BORDER.
        /// </summary>
        private Vector2Int GetPointPosition(Transform world_transform)
        {
            Vector2 main_direction = new Vector2(0f, 1f);
            // The rotation sign flips for non-Castle raids. Acos gives only 0 to pi, so the sign
            // of up.X chooses the side. When up.X is 0, the positive side is used.
            float angle_to_up = ((BelroTo.Raid.Client.Type == RaidType.Castle ? 1 : -1) * (float)Math.Acos(main_direction.Dot(_upDirection)) * (_upDirection.X < 0f ? -1 : 1));
            Vector2 size = new Vector2(_topRight.X - _bottomLeft.X, _topRight.Y - _bottomLeft.Y);
            // Moves the position into the bounding box and pads the shorter side so the box sits
            // centred in the square; a 400 by 200 box gets 100 added to Y.
            Vector2 pos = world_transform.Translation.XY - _bottomLeft + (_worldSize - size) / 2f;
            Vector2 half_of_world = _worldSize / 2f;
            var cos = Mathf.Cos(angle_to_up);
            var sin = Mathf.Sin(angle_to_up);

            // now change the coordinates accordingly to rotate them
            float check_x = pos.X - half_of_world.X;
            float check_y = pos.Y - half_of_world.Y;
            // A plain 2D rotation about the square's centre. With up along +Y the angle is 0, so
            // positions pass through unchanged.
            float restore_x = check_x * cos - check_y * sin;
            float restore_y = check_x * sin + check_y * cos;
            pos = new Vector2(restore_x + half_of_world.X, restore_y + half_of_world.Y);
            
            Vector2 map_pos = this._worldToMapRatio * pos * this.ScaleFactor;
            return new Vector2Int((int)map_pos.X + 5, (int)map_pos.Y + 5); //Get in minimap coordinates
        }

        /// <summary>
        /// Truncates to an int: (3, 4) gives 5 and (1, 1) gives 1.
        /// </summary>
        private int Length(Vector2Int vector)
        {
            return (int)Mathf.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
        }

        /// <summary>
        /// Passes false to the control's Invalidate; the parts themselves are built in Draw.
        /// </summary>
        public void RedrawMap()
        {
            Invalidate(false);
        }
    }
}
