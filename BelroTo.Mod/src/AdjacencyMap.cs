/*
 * Tracks which raid capture points the attackers have contested or captured, over a graph of point
 * ids read from connection_map.json in the current map folder. Map holds each id's listed
 * neighbours, and the neighbour queries read it in both directions, so a link written under either
 * id counts for both. OnPointContested handles a team reaching a point: it may end the raid,
 * capture the point outright when it touches a captured one, or only mark it contested. Captures
 * cascade through contested neighbours and are broadcast to clients, and SyncMapForNewPlayer
 * replays both lists to one player.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class AdjacencyMap
    {
        /// <summary>
        /// Keys are point ids and values are the ids listed as their neighbours; every indexer
        /// lookup below throws KeyNotFoundException for an id that is not a key.
        /// </summary>
        public Dictionary<int, List<int>> Map = new Dictionary<int, List<int>>();
        List<ActivatableCapturablePoint> points => BelroTo.Raid.NewCapturablePointsManager.ActivatableCapturablePoints;

        public List<int> AttackersCapturedPoints = new List<int>();

        public List<int> AttackersContestedPoints = new List<int>();

        public AdjacencyMap()
        {
            var map_path = BelroTo.GetMapPath(SuperKludge.MapName + "/connection_map.json");
            // When the file is missing, Map stays empty and a message is shown instead; on success
            // the early return skips that message.
            if (File.Exists(map_path))
            {
                Map = JsonConvert.DeserializeObject<Dictionary<int, List<int>>>(File.ReadAllText(map_path));
                return;
            }
            Sdk.Internals.Game.Message("Failed to load connection_map json. See guide on creating raid maps for more info", uint.MaxValue);
        }

        public RaidCaptureState GetPointCaptureState(int point_id)
        {
            var point = points.FirstOrDefault(p => p.Id == point_id);

            // Ownership is checked first: when TeamHolder differs from ActivatedTeam the point
            // reads Assaulted whatever the lists hold. Otherwise captured outranks contested, and
            // a point in neither list reads DefenderContested.
            if (point.TeamHolder != point.ActivatedTeam)
            {
                return RaidCaptureState.Assaulted;
            }
            
            var state = RaidCaptureState.DefenderContested;

            if (AttackersContestedPoints.Contains(point_id))
                state = RaidCaptureState.AttackerContested;
            if (AttackersCapturedPoints.Contains(point_id))
                state = RaidCaptureState.AttackerCaptured;
            return state;
        }

        /// <summary>
        /// Counts neighbours in either direction that the attackers hold or contest. A neighbour
        /// linked under both ids appears twice in GetSurroundingPoints and is counted twice.
        /// </summary>
        public int NumberOfSurroundingContestedPoints(int point_id)
        {
            var count = 0;
            var surroundingPoints = GetSurroundingPoints(point_id);
            for (int i = 0; i < surroundingPoints.Count; i++)
            {
                var surroundingPoint = surroundingPoints[i];
                if (AttackersCapturedPoints.Contains(surroundingPoint) || AttackersContestedPoints.Contains(surroundingPoint))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Duplicates count on both sides, and a point with no neighbours gives 0 == 0, so it reads
        /// as fully surrounded.
        /// </summary>
        public bool FullySurrounded(int point_id)
        {
            return NumberOfSurroundingContestedPoints(point_id) == GetSurroundingPoints(point_id).Count;
        }
        /// <summary>
        /// Joins the point's own list with every key whose list names it. With CastleAdjacencyMap,
        /// point 9 gives 2, 8 and 10 from its own list plus 6, and point 2, whose list is empty,
        /// gives 8, 9 and 10.
        /// </summary>
        private List<int> GetSurroundingPoints(int point_id)
        {
            
            var owned_points = new List<int>();
            owned_points.AddRange(Map[point_id]);
            foreach (var point in Map)
            {
                if (point.Value.Contains(point_id))
                    owned_points.Add(point.Key);
            }

            return owned_points;
        }
        
        
        /// <summary>
        /// A point whose holder differs from its activated team blocks both teams. Otherwise
        /// attackers may spawn only on points in one of their lists, and defenders only on points
        /// in neither list.
        /// </summary>
        public bool TeamCanSpawnOnPoint(int point_id, bool attackers)
        {
            var point = points.FirstOrDefault(p => p.Id == point_id);
            
            if (point.ActivatedTeam != point.TeamHolder)
                return false;

            var contested = AttackersContestedPoints.Contains(point_id);
            var captured = AttackersCapturedPoints.Contains(point_id);
            if (attackers && (contested || captured))
            {
                return true;
            }

            if (!attackers && !captured && !contested)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// True when a neighbour in either direction is already captured. With CastleAdjacencyMap
        /// and 3 captured, point 1 passes the first loop because Map[1] holds 3. Point 5 fails the
        /// first loop because Map[5] is {8}, but passes the second because Map[3] holds 5.
        /// </summary>
        public bool PointCanBeCaptured(int point_id)
        {
            foreach (var attacked_point in Map[point_id])
            {
                if (AttackersCapturedPoints.Contains(attacked_point))
                {
                    return true;
                }
            }

            for (var i = 0; i < AttackersCapturedPoints.Count; i++)
            {
                var attacked_point = AttackersCapturedPoints[i];
                if (Map[attacked_point].Contains(point_id))
                {
                    return true;
                }
            }

            return false;
        }
        
        public void OnPointContested(int point_id, int team_id)
        {
            // Contest events after the raid has ended change nothing.
            if (BelroTo.Raid.Server._status == RaidServerState.Ended)
            {
                return;
            }

            if (RaidGamemode.IsAttackersTeam(team_id))
            {
                // On Field and Forest raids, attackers reaching point 2 win the raid at once,
                // before any adjacency check.
                if (point_id == 2 && (BelroTo.Raid.Server.RaidType == RaidType.Field || BelroTo.Raid.Server.RaidType == RaidType.Forest))
                {
                    BelroTo.Raid.Server.OnAttackersWin();
                    return;
                }
            
                // A point touching a captured one is captured directly, skipping the contested
                // stage. Otherwise it joins the contested list and the broadcast carries 0 as the
                // activator.
                if (PointCanBeCaptured(point_id))
                {
                    OnPointCaptured(point_id);
                    return; 
                }
                
                SetPointContested(point_id, RaidGamemode.IsAttackersTeam(team_id));
                RaidNetworkMessages.RaidPointContested.SendToInitializedClientsExcludeServer(point_id, team_id, 0, false);
                
            }
            else
            {
                // On Field and Forest raids, defenders reaching point 1 win the raid at once.
                if (point_id == 1 && (BelroTo.Raid.Server.RaidType == RaidType.Field || BelroTo.Raid.Server.RaidType == RaidType.Forest))
                {
                    BelroTo.Raid.Server.OnDefendersWin();
                    return;
                }
                
                // For defenders this removes the point from the attackers' contested list. The
                // broadcast then carries the activating player's id, or null when there is no
                // activator or player.
                SetPointContested(point_id, RaidGamemode.IsAttackersTeam(team_id));

                // The cast yields null for a point that is not a
                // MultiManActivatableCapturablePoint, and activatablePoint.SuccessfulActivator then throws.
                var activatablePoint = points.Where(p => p.Id == point_id).FirstOrDefault() as MultiManActivatableCapturablePoint;
                var success_activator = activatablePoint.SuccessfulActivator;
                
                RaidNetworkMessages.RaidPointContested.SendToInitializedClientsExcludeServer(point_id, team_id, success_activator?.Player?.Id, false);
            }
        }
        
        /// <summary>
        /// After marking the point, every contested neighbour in its own list is captured
        /// recursively, then every contested point whose list names it. Recursion stops because
        /// SetPointCaptured takes a point off the contested list before the next level checks it.
        /// Example with CastleAdjacencyMap, capturing 3 while 5 and 8 are contested: 5 is captured
        /// because it is in Map[3], and 8 follows because it is in Map[5]. Each level broadcasts
        /// only after its own cascade, so 8 is sent before 5, and 5 before 3.
        /// </summary>
        public void OnPointCaptured(int point_id)
        {
            
            SetPointCaptured(point_id);
            
            BelroTo.Raid.Server.SetPointCaptured(point_id);
            
            var points_to_capture = Map[point_id].ToList();
            for (var i = 0; i < points_to_capture.Count; i++)
            {
                var captured_point = points_to_capture[i];
                if (AttackersContestedPoints.Contains(captured_point))
                {
                    OnPointCaptured(captured_point);
                }
            }

            
            // Recursive calls change only the two attacker lists, never Map, so enumerating Map
            // here stays valid.
            foreach (var point in Map)
            {
                if (AttackersContestedPoints.Contains(point.Key) && point.Value.Contains(point_id))
                    OnPointCaptured(point.Key);
            }
            
            
            RaidNetworkMessages.RaidPointCaptured.SendToInitializedClientsExcludeServer(point_id, false, BelroTo.Raid.Server.GetAttackCaptureExpansionTime());

        }
        
        public void SetPointCaptured(int point_id)
        {
            AttackersContestedPoints.Remove(point_id);
            AttackersCapturedPoints.Add(point_id);
        }
        
        /// <summary>
        /// For attackers the id is added only if not already present; for defenders Remove drops
        /// it.
        /// </summary>
        public void SetPointContested(int point_id, bool attackers_team)
        {
            if (attackers_team)
            {
                if (!AttackersContestedPoints.Contains(point_id))
                    AttackersContestedPoints.Add(point_id);
                return;   
            }

            AttackersContestedPoints.Remove(point_id);
        }
        
        /// <summary>
        /// Replays the current state to one player. Contested points are sent as attackers'
        /// contests with activator 0, then captured points follow; both pass true where the live
        /// broadcasts pass false.
        /// </summary>
        public void SyncMapForNewPlayer(Player player)
        {
            for (var i = 0; i < AttackersContestedPoints.Count; i++)
            {
                RaidNetworkMessages.RaidPointContested.SendToClient(player, AttackersContestedPoints[i], RaidGamemode.AttackersTeam.Id, 0, true);
            }

            for (var i = 0; i < AttackersCapturedPoints.Count; i++)
            {
                RaidNetworkMessages.RaidPointCaptured.SendToClient(player, AttackersCapturedPoints[i], true, BelroTo.Raid.Server.GetAttackCaptureExpansionTime());
            }
        }
    }
}
